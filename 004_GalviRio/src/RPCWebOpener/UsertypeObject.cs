/*
 * Carries a string status, an integer code and a message, all with public setters.
 */
namespace RPCWebOpener
{
    public class UsertypeObject
    {
        public string status { get; set; }
        public int code { get; set; }
        public string message { get; set; }
    }
}
