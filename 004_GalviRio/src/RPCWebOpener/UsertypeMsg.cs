/*
 * Holds seventeen string values in public get/set properties, with no logic or validation of its
 * own.
 */
namespace RPCWebOpener
{
    public class UsertypeMsg
    {
        /// <summary>
        /// Every property is a string, including ones whose names read like on/off switches, so
        /// callers must parse them. Each stays null until it is assigned.
        /// </summary>
        public string ecomFlag { get; set; }
        public string sys_auth { get; set; }
        public string block_remote_input { get; set; }
        public string remote_reboot { get; set; }
        public string last_name { get; set; }
        public string file_transfer { get; set; }
        public string account_status { get; set; }
        public string plan_desc { get; set; }
        public string hide_tray { get; set; }
        public string blank_host_screen { get; set; }
        public string topic { get; set; }
        public string userType { get; set; }
        public string paid_subscription { get; set; }
        public string first_name { get; set; }
        public string comp_pref { get; set; }
        public string broker_server { get; set; }
        public string remote_print { get; set; }

    }
}
