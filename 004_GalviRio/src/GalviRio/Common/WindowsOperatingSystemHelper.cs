/*
 * Tells a Windows Server installation from a desktop one by reading the registry, and answers
 * false whenever the read fails.
 */
using System;
using Microsoft.Win32;

namespace GalviRio
{
    public static class WindowsOperatingSystemHelper
    {
        /// <summary>True on a Windows Server installation (InstallationType of the current version).</summary>
        public static bool IsWindowsServer()
        {
            try
            {
                // A missing key or value becomes an empty string through key? and
                // Convert.ToString, so the test gives false rather than throwing.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
                    return Convert.ToString(key?.GetValue("InstallationType")).StartsWith("Server", StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ IsWindowsServer [" + ex.Message + "]");
                return false;
            }
        }
    }
}
