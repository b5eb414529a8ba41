/*
 * Holds four settable strings with no validation; each stays null until assigned.
 */
namespace GalviRio
{
    public class SavedTempCredentials
    {
        public string HostKey { get; set; }
        public string HostOSUser { get; set; }
        public string HostOSPass { get; set; }
        public string MachineID { get; set; }
    }
}
