/*
 * Defines two named constants: Tray equals 0 and TrayAbout equals 1.
 */
namespace RPCDownloader
{
    public enum IconNameEnum
    {
        Tray = 0,
        TrayAbout,
    }
}
