/*
 * Lists four icon names, from Tray at 0 to DesktopShortcut at 3.
 */
namespace ObriTo
{
    public enum IconNameEnum
    {
        Tray,
        MainWindowLogo,
        TrayAbout,
        DesktopShortcut
    };
}
