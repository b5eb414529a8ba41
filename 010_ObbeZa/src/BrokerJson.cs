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
}
