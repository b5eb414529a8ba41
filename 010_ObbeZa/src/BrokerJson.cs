using System.Collections.Generic;

namespace ObbeZa
{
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
