/*
 * Adds the UDP P2P channel to SocketCommunication through its partial hooks. UDP sockets are kept
 * per connection index, apart from the LAN and relay links.
 */
using System.Collections.Generic;

namespace ObbeZa
{
    /// <summary>
    /// The UDP P2P channel of each connection: used when a transfer asks for it, or when the
    /// connection has no LAN or relay link.
    /// </summary>
    public partial class SocketCommunication
    {
        private readonly Dictionary<int, RPCUDPSocket> udpLinks = new Dictionary<int, RPCUDPSocket>();

        /// <summary>
        /// Replaces any UDP socket already set for this con.
        /// </summary>
        public void SetSocketObject(RPCUDPSocket udpSocket, int con = 0) { lock (udpLinks) udpLinks[con] = udpSocket; }
        public void SetSocketSecondObject(RPCUDPSocket udpSocket) { SetSocketObject(udpSocket, 1); }

        private RPCUDPSocket GetUdp(int con)
        {
            lock (udpLinks)
                return udpLinks.TryGetValue(con, out RPCUDPSocket udp) ? udp : null;
        }

        public bool CheckIfUdpSockConnected(int con) => GetUdp(con) != null;

        partial void SendUdp(int con, byte[] data, int len, bool transfer, bool streamSet, ref bool handled)
        {
            RPCUDPSocket udp = GetUdp(con);
            // streamSet is true when a LAN or relay link exists for con, so UDP serves a transfer
            // call or a con that has only UDP. Example: con 3 with a LAN link sends over LAN when
            // transfer is false and over UDP when it is true.
            if (udp != null && (transfer || !streamSet))
            {
                udp.SendData(data, len);
                handled = true;
            }
        }

        partial void ReceiveUdp(int con, ref byte[] data, int len, int timeout, bool transfer, bool streamSet, ref bool handled)
        {
            RPCUDPSocket udp = GetUdp(con);
            if (udp != null && (transfer || !streamSet))
            {
                udp.RecieveDataAsBinary(ref data, len, timeout);
                handled = true;
            }
        }

        /// <summary>
        /// Lets IsConnected report a con with no LAN or relay link as connected when it has a UDP
        /// socket.
        /// </summary>
        partial void HasUdp(int con, ref bool hasUdp)
        {
            hasUdp = GetUdp(con) != null;
        }
    }
}
