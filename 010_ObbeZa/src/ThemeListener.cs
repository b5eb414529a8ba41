/*
 * Applies the ini-chosen theme in two places: application resource brushes and the native title
 * bar. ApplyThemeFromIni sets IsDarkTheme and swaps the brushes, and SetThemeToTitleBar uses that
 * flag whenever no theme string is given. Failures in either method are logged and leave the theme
 * as it was.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace ObbeZa
{
    /// <summary>
    /// The light or dark theme chosen in RPCSettings.ini ([General Settings] Theme, "dark" or
    /// anything else for light): it sets the resource brushes the windows look up and the dark
    /// title bar of a window.
    /// </summary>
    public class ThemeListener
    {
        private static readonly ThemeListener instance = new ThemeListener();

        public static ThemeListener GetInstance
        {
            get { return instance; }
        }

        public bool IsDarkTheme { get; private set; }

        [DllImport("dwmapi.dll")]
        private static extern int DwmSetWindowAttribute(IntPtr hwnd, int attribute, ref int value, int size);

        public void ApplyThemeFromIni()
        {
            try
            {
                // The match is case-insensitive, so "Dark" counts as dark, while a missing key or
                // any other value gives light.
                IsDarkTheme = string.Equals(new IniFile("RPCSettings.ini").Read("Theme", "General Settings"), "dark", StringComparison.OrdinalIgnoreCase);
                // Without a running Application only IsDarkTheme is updated.
                if (Application.Current == null)
                    return;
                var resources = Application.Current.Resources;
                // Resource entries are replaced, so elements that look these keys up dynamically
                // change at once.
                resources["FTGridBackground"] = IsDarkTheme ? System.Windows.Media.Brushes.Black : System.Windows.Media.Brushes.White;
                resources["CmdConnectingGridBG"] = IsDarkTheme ? System.Windows.Media.Brushes.Black : System.Windows.Media.Brushes.WhiteSmoke;
                resources["ProgressFG"] = IsDarkTheme ? System.Windows.Media.Brushes.White : System.Windows.Media.Brushes.Black;
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ ApplyThemeFromIni : " + ex.Message);
            }
        }

        public void SetThemeToTitleBar(Window window, string theme)
        {
            try
            {
                if (window == null)
                    return;
                // An explicit theme wins over the ini flag, but only the exact lower-case "dark"
                // turns dark mode on; an empty theme falls back to IsDarkTheme.
                int dark = (string.IsNullOrEmpty(theme) ? IsDarkTheme : theme == "dark") ? 1 : 0;
                // DWMWA_USE_IMMERSIVE_DARK_MODE
                DwmSetWindowAttribute(new WindowInteropHelper(window).Handle, 20, ref dark, sizeof(int));
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ SetThemeToTitleBar : " + ex.Message);
            }
        }
    }
}
