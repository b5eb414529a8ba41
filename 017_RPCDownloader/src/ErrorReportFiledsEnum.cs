/*
 * Defines three named integer constants numbered 0 to 2 in declaration order.
 */
namespace RPCDownloader
{
    public enum ErrorReportFiledsEnum
    {
        Header = 0,
        ReleaseDate,
        PrinterVersion,
    }
}
