/*
 * Property-only classes with no logic: two status/code/message envelopes, one nesting a
 * ShareMyScreenAPI as its message.
 */
namespace GalviRio
{
    public class ShareMyScreenAPI
    {
        public string access_token { get; set; }
        public string broker_server { get; set; }
        public string client_id { get; set; }
        public string link { get; set; }
    }

    public class ShareMyScreenAPIClass
    {
        public string status { get; set; }
        public int code { get; set; }
        public ShareMyScreenAPI message { get; set; }
    }

    public class DeleteShareMyScreenID
    {
        public string status { get; set; }
        public int code { get; set; }
        /// <summary>
        /// Unlike ShareMyScreenAPIClass, message here is a plain string, not a nested object.
        /// </summary>
        public string message { get; set; }
    }
}
