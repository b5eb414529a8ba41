namespace ObriTo
{
    /// <summary>
    /// Fields of a host or group that the group sidebar, the shortcut pipe and wake-on-LAN use.
    /// </summary>
    public partial class GroupListDataModel
    {
        /// <summary>
        /// The shortcut pipe (StartServer) connects a host only when this is 4 or 15 and isStatus
        /// is "3". Neither the host list reply nor any other part of the tree carries these two
        /// values, so they stay 0 and null and a desktop-shortcut request connects nothing.
        /// </summary>
        public int SessionNo { get; set; }

        /// <summary>
        /// See SessionNo: "3" is the state that the shortcut pipe requires.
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
