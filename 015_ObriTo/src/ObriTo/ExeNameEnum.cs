/*
 * Lists seven executable names, from Printer at 0 to Downloader at 6.
 */
namespace ObriTo
{
    public enum ExeNameEnum
    {
        Printer,
        UI,
        ZaldaRio,
        BHS,
        ViewerHostKeyPopup,
        DnDConsole,
        Downloader
    };
}
