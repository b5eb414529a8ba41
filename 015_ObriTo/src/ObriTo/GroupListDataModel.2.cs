namespace ObriTo
{
    /// <summary>
    /// Fields of a host or group that the group sidebar, the shortcut pipe and wake-on-LAN use.
    /// </summary>
    public partial class GroupListDataModel
    {
        /// <summary>
        /// The session step that the desktop-shortcut program last reported for this host.
        /// </summary>
        public int SessionNo { get; set; }

        /// <summary>
        /// "3" while a desktop shortcut of this host is connecting.
        /// </summary>
        public string isStatus { get; set; }

        public string team_Key_ID { get; set; }
        public string computer_id { get; set; }
        public string computer_name { get; set; }
        public bool IsSelfHost { get; set; }
        public int eGroupsCatagory { get; set; }

        /// <summary>
        /// The MAC address of the host's wired network card, for wake-on-LAN.
        /// </summary>
        public string EthernetMacID { get; set; }
    }
}
