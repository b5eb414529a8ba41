namespace ObbeZa
{
    /// <summary>
    /// Stand-in for the product's usage-analytics service, which is not rebuilt here: an operation
    /// event is only written to the viewer's log.
    /// </summary>
    public class AnalyticsData
    {
        private static readonly AnalyticsData instance = new AnalyticsData();

        public static AnalyticsData GetInstance
        {
            get { return instance; }
        }

        public void CaptureOperationAnalytics(string count, string operation)
        {
            RPCFTLog.WriteLogFile("Analytics : " + operation + " (" + count + ")");
        }
    }
}
