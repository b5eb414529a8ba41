namespace RPCViewerDnDUtility.CommonClasses
{
    /// <summary>
    /// The dynamic LAN request and answer (JSON after opcode 72) between the file-transfer viewer
    /// and host: server asks the host to listen and answer its port; otherwise IP and port are
    /// the viewer's listener and ping tells whether the host reached it.
    /// </summary>
    public class LanRequestStruct
    {
        public bool ping;

        public bool server;

        public int port;

        public string IP;
    }
}
