namespace ObriTo
{
    /// <summary>
    /// Codes run from 1000 to 1006. Numeric order is not the order of the steps, since
    /// UploadStarted was given the highest value.
    /// </summary>
    public enum S3ProgressStatus
    {
        SendErrorReportStartedProcessing = 1000,
        SendErrorReportInProgress = 1001,
        SendErrorReportNoLog = 1002,
        SendErrorReportFailed = 1003,
        SendErrorReportProgress = 1004,
        SendErrorReportSuccess = 1005,
        SendErrorReportUploadStarted = 1006
    }

    /// <summary>
    /// The Queues that keep track of files that must be uploaded to S3 (per host).
    /// </summary>
    public struct _Jqueue
    {
        public string m_host;                           // The id of the host for which the file is to be uploaded.
        public string m_json;                           // Data that is to be uploaded to S3,
    }

}
