using System;

namespace GalviRio
{
    /// <summary>
    /// Operating system details
    /// </summary>
    public class OSInfo
    {
        /// <summary>
        /// Every field starts as an empty string, so a detail that was never filled reads as empty
        /// rather than null.
        /// </summary>
        public string Name = "";
        public string fullName = "";
        public string UserAgent = "";
        public string Type = "";
        public string codeName = "";
        public string Version = "";  //buildVersion
        public string buildNumber = "";
    }

    /// <summary>
    /// Default response structure
    /// </summary>
    public class APIResponse
    {
        //Status values 
        public bool IsSuccess;
        //success data  value
        public string response = string.Empty;
        //error exception value
        public string WebExceptionResponse = string.Empty;


        /// <summary>
        /// Defaults to empty, like response, when the reply carries no account status.
        /// </summary>
        public string accountStatus = string.Empty;
    }
}
