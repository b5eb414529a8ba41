/*
 * Lists five error report field names, numbered by position from zero.
 */
namespace ObriTo
{
    public enum ErrorReportFiledsEnum
    {
        Header,
        ReleaseDate,
        PrinterVersion,
        ServiceStatus,
        SupportEmailID
    }
}
