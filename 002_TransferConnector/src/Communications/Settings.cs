namespace Communications.Utils
{
    /// <summary>
    /// Connection settings shared by the transfer pieces: the peer's address as "host:port".
    /// </summary>
    public class Settings
    {
        public static Settings Instance { get; } = new Settings();

        public string ClientAddress { get; set; } = string.Empty;
    }
}
