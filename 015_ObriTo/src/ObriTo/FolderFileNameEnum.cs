/*
 * Lists four folder and file names, numbered zero through three by position.
 */
namespace ObriTo
{
    public enum FolderFileNameEnum
    {
        PerformanceDisplayFolder,
        HostApplicationFoldername,
        PerformanceDNDLogFolder,
        Printer
    };
}
