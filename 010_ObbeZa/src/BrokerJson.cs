using System.Collections.Generic;

namespace ObbeZa
{
    /// <summary>
    /// The property names are the JSON keys the relay and host read, so renaming any of them
    /// changes the wire format.
    /// </summary>
    public class FTMessageTO
    {
        public string message_type { get; set; } = string.Empty;
        public string to_machine_id { get; set; } = string.Empty;
        public string to_username { get; set; } = string.Empty;
        public FTMessageToDetails message_details { get; set; }
    }

    /// <summary>
    /// Every field starts out empty so the JSON always carries each key, even when a version check
    /// left it unset.
    /// </summary>
    public class FTMessageToDetails
    {
        public string type { get; set; } = string.Empty;
        public string hostdesc { get; set; } = string.Empty;
        public string conntype { get; set; } = string.Empty;
        public string vproxy { get; set; } = string.Empty;
        public string firstname { get; set; } = string.Empty;
        public string hostOsname { get; set; } = string.Empty;
        public string hostOspass { get; set; } = string.Empty;
        public string localip { get; set; } = string.Empty;
        public string ip { get; set; } = string.Empty;
        public string emailid { get; set; } = string.Empty;
        public string allow_deny { get; set; } = string.Empty;
        public string reconnect { get; set; } = string.Empty;
        public string unicode { get; set; } = string.Empty;
        public string viewer_u_desc { get; set; } = string.Empty;
        public string use_old_websocket { get; set; } = string.Empty;
    }

    /// <summary>A message from the broker to this viewer (type "Error" with a reason in desc).</summary>
    public class FTBrokerResponse
    {
        public string type { get; set; }
        public string from_machine_id { get; set; }
        public string desc { get; set; }
    }

    /// <summary>The broker's list of this account's hosts.</summary>
    public class HostsJsonData
    {
        public List<RemoteHostModel> host_details { get; set; }
    }

    public class RemoteHostModel
    {
        public string machine_id { get; set; }
        public string host_status { get; set; }
        public string host_name { get; set; }
    }
}
