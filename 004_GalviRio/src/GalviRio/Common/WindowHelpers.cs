using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Interop;
using System.Windows.Media;

namespace GalviRio
{
    /// <summary>
    /// Usage analytics. The analytics service is not part of this product's code: this stand-in
    /// writes each event to the log, so that the callers run.
    /// </summary>
    public class AnalyticsData
    {
        static readonly AnalyticsData instance = new AnalyticsData();
        public static AnalyticsData GetInstance => instance;

        /// <summary>The last removed-host broadcast, kept for the remove_computer event.</summary>
        public string strRemovedHostDetails = string.Empty;

        public void CaptureAnalyticsData(AnalitycsEventType eventType, RemoteHostModel extDestComputerGUID, string hostViewType, string osType, string eventStatus,
            string sourcecomputer_version = "", string destcomputer_version = "", string viewerType = "")
        {
            Log.WriteLogFile("Analytics [" + eventType + "] host [" + extDestComputerGUID?.MachineID + "] view [" + hostViewType + "] os [" + osType + "] status [" + eventStatus
                + "] versions [" + sourcecomputer_version + "/" + destcomputer_version + "] viewer [" + viewerType + "]");
        }
    }

    public static class StaticElements
    {
        [DllImport("user32.dll")]
        static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        static extern bool IsIconic(IntPtr hWnd);

        /// <summary>Restores the window if minimised and brings it to the front.</summary>
        public static void BringWindowForeground(IntPtr handle)
        {
            if (handle == IntPtr.Zero)
                return;
            if (IsIconic(handle))
                ShowWindow(handle, 9);
            SetForegroundWindow(handle);
        }
    }

    public static class TitleBarThemeHelper
    {
        [DllImport("dwmapi.dll")]
        static extern int DwmSetWindowAttribute(IntPtr hwnd, int attr, ref int attrValue, int attrSize);

        /// <summary>Dark or light title bar ("1" dark) through the DWM immersive dark mode attribute (20, or 19 on older builds).</summary>
        public static void SetWindowTitleBarTheme(Window window, string enableDarkMode)
        {
            try
            {
                IntPtr hwnd = new WindowInteropHelper(window).Handle;
                if (hwnd == IntPtr.Zero)
                    return;
                int dark = enableDarkMode == "1" ? 1 : 0;
                if (DwmSetWindowAttribute(hwnd, 20, ref dark, sizeof(int)) != 0)
                    DwmSetWindowAttribute(hwnd, 19, ref dark, sizeof(int));
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ SetWindowTitleBarTheme [" + ex.Message + "]");
            }
        }
    }

    public static class ImpersonationUtils
    {
        /// <summary>
        /// Starts the program in the session of the user at the console, with that user's token
        /// (013's DesktopUser); the id of the new process, or 0.
        /// </summary>
        public static int LaunchAsCurrentUser(string commandLine, string exeName, string exePath)
        {
            string arguments = commandLine.StartsWith(exeName) ? commandLine.Substring(exeName.Length).Trim() : commandLine;
            RPCDownloader.DesktopUser.RunInSession(-1, exePath, "\"" + exePath + "\" " + arguments, Path.GetDirectoryName(exePath), out int processId);
            return processId;
        }
    }

    /// <summary>SetErrorMode, so a crash of this process shows no Windows error box.</summary>
    internal static class NativeMethods
    {
        [DllImport("kernel32.dll")]
        internal static extern ErrorModes SetErrorMode(ErrorModes mode);
    }
}
