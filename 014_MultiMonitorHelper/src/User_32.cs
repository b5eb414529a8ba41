/*
 * Declares a second, smaller set of user32 display-mode calls with their flag and result
 * constants. Its EnumDisplaySettings fills a DEVMODE1, while its ChangeDisplaySettings takes the
 * DevMode structure from the PInvoke namespace.
 */
using System.Runtime.InteropServices;
using System.Windows.Forms;

internal class User_32
{
    public const int ENUM_CURRENT_SETTINGS = -1;
    public const int CDS_UPDATEREGISTRY = 0x01;
    public const int CDS_TEST = 0x02;

    public const int DISP_CHANGE_SUCCESSFUL = 0;
    public const int DISP_CHANGE_RESTART = 1;
    public const int DISP_CHANGE_FAILED = -1;

        [DllImport("user32.dll")]
    public static extern int EnumDisplaySettings(string deviceName, int modeNum, ref DEVMODE1 devMode);

    [DllImport("user32.dll")]
    public static extern int ChangeDisplaySettings(ref PInvoke.WindowsResolution.DevMode devMode, int flags);
}
