/*
 * Defines four named integer constants; only the first is explicit, so reordering changes values.
 */
namespace RPCDownloader
{
    public enum FolderFileNameEnum
    {
        PerformanceErrorReportZipFile = 0,
        PrinterFolder,
        PerformanceFolder,
        PerformanceRpcAppFolder,
    }
}
