/*
 * Data holders for a web API reply: a status string, a numeric code, an error count and a list of
 * errors with descriptions.
 */
using System.Collections.Generic;

namespace RPCViewerDnDUtility.CommonClasses
{
    public class WebApiJson
    {
        public string status { get; set; }
        public int code { get; set; }
        public int errorsCount { get; set; }
        public List<Error> errors { get; set; }
    }

    public class Error
    {
        public string description { get; set; }
    }
}
