/*
 * Data shapes for an error-report exchange: one carries the sender's machine id, user names, type,
 * host description, folder path and comments, and another wraps a message type and target machine
 * and user around a nested details object.
 */
namespace GalviRio
{
    public class OTPErrorReportClass 
    {
        public string from_machine_id { get; set; }
        public string hostdesc { get; set; }

        public string from_username { get; set; }
    
        public string type { get; set; }

        public string username { get; set; }

        public string sub_folder_path { get; set; }

        public string comments { get; set; }
        
    }

    public class OTPErrorReportClassMsgToClass
    {
        public string message_type { get; set; }
        public string to_machine_id { get; set; }

        public string to_username { get; set; }

        public OTPErrorReportMessageDetails message_details { get; set; }

    }

    public class OTPErrorReportMessageDetails
    {
        public string type { get; set; }

        public string hostdesc { get; set; }

        public string sub_folder_path { get; set; }

    }
}
