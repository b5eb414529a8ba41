/*
 * Removes printers and their leftovers from the local machine, mostly through WMI queries against
 * Win32_Printer, with Windows Script Host calls for network printer mappings, one registry key
 * removal and deletion of driver files. Each WMI method rebuilds and connects the shared static
 * scope, builds a WQL query from the printer name, and then acts on every match or only on the
 * first. Methods that do work catch all exceptions and log them through PreUninstall.WriteLogFile
 * instead of rethrowing, so a failure shows up as false, zero matches or no effect. No method
 * needs another to be called first.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Threading;

namespace PreUninstall
{
    public class RPCPrinterUninstall
    {
        /// <summary>
        /// Shared by the WMI methods, and each one replaces and connects it before use, so no
        /// method relies on a scope left by an earlier call.
        /// </summary>
        static ManagementScope oManagementScope;

        /// <summary>
        /// Makes a value safe inside a single-quoted WQL string literal. Backslashes must be
        /// doubled before quotes are escaped, or the backslash added for a quote would itself be
        /// doubled: O'Brien\x becomes O\'Brien\\x. A null input returns null.
        /// </summary>
        private static string EscapeWql(string value)
        {
            return value == null ? null : value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// Connects a printer through the static Win32_Printer.AddPrinterConnection method, using
        /// the given name as its Name argument.
        /// </summary>
        public static bool AddPrinter(string sPrinterName)
        {
            try
            {
                oManagementScope = new ManagementScope(ManagementPath.DefaultPath); //For the local Computer
                oManagementScope.Connect();

                // The class object is built from its own path with null options rather than from
                // the connected scope, so it resolves against the default namespace.
                ManagementClass oServerPrinter = new ManagementClass(new ManagementPath("Win32_Printer"), null);
                ManagementBaseObject oPrintParams = oServerPrinter.GetMethodParameters("AddPrinterConnection");
                oPrintParams.SetPropertyValue("Name", sPrinterName);
                // The out-parameters object returned here is discarded, so a true result means
                // only that no exception was thrown, not that the connection succeeded.
                oServerPrinter.InvokeMethod("AddPrinterConnection", oPrintParams, null); //creating printer     
                return true;
            }
            catch (Exception e)
            {
                PreUninstall.WriteLogFile("[Exception @ AddPrinter - " + e.ToString() + "]");
                return false;
            }

        }

        /// <summary>
        /// Deletes every printer whose name matches exactly. The result is false on every path,
        /// including after a successful delete.
        /// </summary>
        public static bool DeletePrinter(string sPrinterName)
        {
            try
            {
                oManagementScope = new ManagementScope(ManagementPath.DefaultPath); //For the local Computer
                oManagementScope.Connect();
                SelectQuery oSelectQuery = new SelectQuery();
                // The escaping mirrors EscapeWql but is done inline. A null name throws here, and
                // the exception is caught and logged.
                oSelectQuery.QueryString = "SELECT * FROM Win32_Printer WHERE Name = '" + sPrinterName.Replace("\\", "\\\\").Replace("'", "\\'") + "'";
                ManagementObjectSearcher oObjectSearcher = new ManagementObjectSearcher(oManagementScope, oSelectQuery);
                ManagementObjectCollection oObjectCollection = oObjectSearcher.Get();
                if (oObjectCollection.Count != 0)
                {

                    foreach (ManagementObject oItem in oObjectCollection)
                    {
                        oItem.Delete();
                    }
                }

            }
            catch (Exception e)
            {
                PreUninstall.WriteLogFile("[Exception @ DeletePrinter - " + e.ToString() + "]");
            }
            return false;
        }

        /// <summary>
        /// Deletes every printer whose name contains the given text and logs the query, the match
        /// count and each deleted path. Example: the text Office matches both Office Printer and
        /// Back Office.
        /// </summary>
        public static bool DeleteOLDPrinter(string sPrinterName)
        {
            try
            {
                PreUninstall.WriteLogFile("[DeleteOLDPrinter @ DeleteOLDPrinter - " + sPrinterName + "]");
                oManagementScope = new ManagementScope(ManagementPath.DefaultPath); //For the local Computer
                oManagementScope.Connect();
                SelectQuery oSelectQuery = new SelectQuery();
                // A null name leaves the pattern as '%%', which matches every printer. The % and _
                // characters inside the name are not escaped and act as LIKE wildcards.
                oSelectQuery.QueryString = "SELECT * from Win32_Printer WHERE Name LIKE '%" + EscapeWql(sPrinterName) + "%'";
                PreUninstall.WriteLogFile("[DeleteOLDPrinter @ DeleteOLDPrinter - " + oSelectQuery.QueryString + "]");
                ManagementObjectSearcher oObjectSearcher = new ManagementObjectSearcher(oManagementScope, oSelectQuery);
                ManagementObjectCollection oObjectCollection = oObjectSearcher.Get();

                PreUninstall.WriteLogFile("[Info @ PrintersCount - " + oObjectCollection.Count.ToString() + "]");
                if (oObjectCollection.Count != 0)
                {
                    PreUninstall.WriteLogFile("[DeleteOLDPrinter @ PrintersCount - " + oObjectCollection.Count.ToString() + "]");
                    foreach (ManagementObject oItem in oObjectCollection)
                    {
                        oItem.Delete();
                        // The path is read after Delete, so the log records the WMI path of the
                        // object just removed, or an empty string if Path is null.
                        PreUninstall.WriteLogFile("[DeleteOLDPrinter @ Deleted - " + oItem.Path?.ToString() + "]");
                    }
                }

            }
            catch (Exception e)
            {
                PreUninstall.WriteLogFile("[Exception @ DeleteOLDPrinter - " + e.ToString() + "]");
            }
            return false;
        }
        /// <summary>
        /// Has the same logic and the same log labels as DeleteOLDPrinter, so log entries from the
        /// two methods cannot be told apart.
        /// </summary>
        public static bool DeleteNEDPrinter(string sPrinterName)
        {
            try
            {
                PreUninstall.WriteLogFile("[DeleteOLDPrinter @ DeleteOLDPrinter - " + sPrinterName + "]");
                oManagementScope = new ManagementScope(ManagementPath.DefaultPath); //For the local Computer
                oManagementScope.Connect();
                SelectQuery oSelectQuery = new SelectQuery();
                oSelectQuery.QueryString = "SELECT * from Win32_Printer WHERE Name LIKE '%" + EscapeWql(sPrinterName) + "%'";
                PreUninstall.WriteLogFile("[DeleteOLDPrinter @ DeleteOLDPrinter - " + oSelectQuery.QueryString + "]");
                ManagementObjectSearcher oObjectSearcher = new ManagementObjectSearcher(oManagementScope, oSelectQuery);
                ManagementObjectCollection oObjectCollection = oObjectSearcher.Get();

                PreUninstall.WriteLogFile("[Info @ PrintersCount - " + oObjectCollection.Count.ToString() + "]");
                if (oObjectCollection.Count != 0)
                {
                    PreUninstall.WriteLogFile("[DeleteOLDPrinter @ PrintersCount - " + oObjectCollection.Count.ToString() + "]");
                    foreach (ManagementObject oItem in oObjectCollection)
                    {
                        oItem.Delete();
                        PreUninstall.WriteLogFile("[DeleteOLDPrinter @ Deleted - " + oItem.Path?.ToString() + "]");
                    }
                }

            }
            catch (Exception e)
            {
                PreUninstall.WriteLogFile("[Exception @ DeleteOLDPrinter - " + e.ToString() + "]");
            }
            return false;
        }


        /// <summary>
        /// Renames only the first printer whose name matches exactly; with no match it does nothing
        /// and logs nothing.
        /// </summary>
        public static void RenamePrinter(string sPrinterName, string newName)
        {
            try
            {
                oManagementScope = new ManagementScope(ManagementPath.DefaultPath); //For the local Computer
                oManagementScope.Connect();
                SelectQuery oSelectQuery = new SelectQuery();
                oSelectQuery.QueryString = "SELECT * FROM Win32_Printer WHERE Name = '" + sPrinterName.Replace("\\", "\\\\").Replace("'", "\\'") + "'";
                ManagementObjectSearcher oObjectSearcher = new ManagementObjectSearcher(oManagementScope, oSelectQuery);
                ManagementObjectCollection oObjectCollection = oObjectSearcher.Get();
                if (oObjectCollection.Count != 0)
                {

                    foreach (ManagementObject oItem in oObjectCollection)
                    {
                        oItem.InvokeMethod("RenamePrinter", new object[] { newName });
                        // Returning inside the loop limits the rename to one printer even when the
                        // query finds several.
                        return;
                    }
                }

            }
            catch (Exception e)
            {
                PreUninstall.WriteLogFile("[Exception @ RenamePrinter - " + e.ToString() + "]");
            }
        }

        /// <summary>
        /// Invokes the WMI SetDefaultPrinter method on the first exact match only. With no match
        /// nothing changes and nothing is logged.
        /// </summary>
        public static void SetDefaultPrinter(string sPrinterName)
        {
            try
            {
                oManagementScope = new ManagementScope(ManagementPath.DefaultPath); //For the local Computer
                oManagementScope.Connect();
                SelectQuery oSelectQuery = new SelectQuery();
                oSelectQuery.QueryString = "SELECT * FROM Win32_Printer WHERE Name = '" + sPrinterName.Replace("\\", "\\\\").Replace("'", "\\'") + "'";
                ManagementObjectSearcher oObjectSearcher = new ManagementObjectSearcher(oManagementScope, oSelectQuery);
                ManagementObjectCollection oObjectCollection = oObjectSearcher.Get();
                if (oObjectCollection.Count != 0)
                {

                    foreach (ManagementObject oItem in oObjectCollection)
                    {
                        oItem.InvokeMethod("SetDefaultPrinter", new object[] { sPrinterName });
                        return;
                    }
                }

            }
            catch (Exception e)
            {
                PreUninstall.WriteLogFile("[Exception @ SetDefaultPrinter - " + e.ToString() + "]");
            }
        }


        /// <summary>
        /// Writes the name, port, driver, device ID and shared flag of each exact match to the
        /// console. A null property value throws on ToString, which stops the listing and logs the
        /// exception.
        /// </summary>
        public static void GetPrinterInfo(string sPrinterName)
        {

            try
            {
                oManagementScope = new ManagementScope(ManagementPath.DefaultPath); //For the local Computer
                oManagementScope.Connect();
                SelectQuery oSelectQuery = new SelectQuery();
                oSelectQuery.QueryString = "SELECT * FROM Win32_Printer WHERE Name = '" + sPrinterName.Replace("\\", "\\\\").Replace("'", "\\'") + "'";
                ManagementObjectSearcher oObjectSearcher = new ManagementObjectSearcher(oManagementScope, oSelectQuery);
                ManagementObjectCollection oObjectCollection = oObjectSearcher.Get();

                foreach (ManagementObject oItem in oObjectCollection)
                {
                    Console.WriteLine("Name : " + oItem["Name"].ToString());
                    Console.WriteLine("PortName : " + oItem["PortName"].ToString());
                    Console.WriteLine("DriverName : " + oItem["DriverName"].ToString());
                    Console.WriteLine("DeviceID : " + oItem["DeviceID"].ToString());
                    Console.WriteLine("Shared : " + oItem["Shared"].ToString());
                    Console.WriteLine("---------------------------------------------------------------");



                }

            }
            catch (Exception e)
            {
                PreUninstall.WriteLogFile("[Exception @ GetPrinterInfo - " + e.ToString() + "]");
            }
        }

        /// <summary>
        /// Reports whether at least one printer has exactly this name. Because count stays 0 when
        /// an exception is caught, a WMI failure is reported the same way as an absent printer.
        /// </summary>
        public static bool IsPrinterInstalled(string sPrinterName)
        {
            int count = 0;
            try
            {
                oManagementScope = new ManagementScope(ManagementPath.DefaultPath); //For the local Computer
                oManagementScope.Connect();
                // These entries are written on the normal path despite their label; the second one
                // records how many printers matched.
                PreUninstall.WriteLogFile("[Exception @ IsPrinterInstalled - ");
                SelectQuery oSelectQuery = new SelectQuery();
                oSelectQuery.QueryString = "SELECT * FROM Win32_Printer WHERE Name = '" + sPrinterName.Replace("\\", "\\\\").Replace("'", "\\'") + "'";
                ManagementObjectSearcher oObjectSearcher = new ManagementObjectSearcher(oManagementScope, oSelectQuery);
                ManagementObjectCollection oObjectCollection = oObjectSearcher.Get();

                PreUninstall.WriteLogFile("[Exception @ IsPrinterInstalled - " + oObjectCollection.Count.ToString() + "]");
                count = oObjectCollection.Count;



            }
            catch (Exception e)
            {
                PreUninstall.WriteLogFile("[Exception @ IsPrinterInstalled - " + e.ToString() + "]");
            }

            return count > 0;
        }

        /// <summary>
        /// Maps a shared printer to a local name through WshNetwork and releases the COM object
        /// once the call returns.
        /// </summary>
        public static void AddNetworkPrinter(string localName, string remoteName)
        {
            try
            {
                IWshRuntimeLibrary.WshNetwork objNetwork = new IWshRuntimeLibrary.WshNetwork();

                // The third argument asks for the mapping to be saved in the user profile; null
                // user name and password make the connection use the current user's credentials.
                object objDefault = true;
                object objUserName = null;
                object objPassword = null;
                objNetwork.AddPrinterConnection(localName, remoteName, ref objDefault, ref objUserName, ref objPassword);

                System.Runtime.InteropServices.Marshal.ReleaseComObject(objNetwork);
            }
            catch (Exception e)
            {
                PreUninstall.WriteLogFile("[Exception @ AddNetworkPrinter - " + e.ToString() + "]");
            }
        }

        /// <summary>
        /// Removes a printer mapping by its local name through WshNetwork, then releases the COM
        /// object.
        /// </summary>
        public static void RemoveNetworkPrinter(string localName)
        {
            try
            {
                IWshRuntimeLibrary.WshNetwork objNetwork = new IWshRuntimeLibrary.WshNetwork();

                // RemovePrinterConnection takes the force flag before the update-profile flag;
                // both are true, so the mapping is removed even when in use and the profile is
                // updated.
                object objDefault = true;
                object objForce = true;

                objNetwork.RemovePrinterConnection(localName, ref objDefault, ref objForce);

                System.Runtime.InteropServices.Marshal.ReleaseComObject(objNetwork);
            }
            catch (Exception e)
            {
                PreUninstall.WriteLogFile("[Exception @ RemoveNetworkPrinter - " + e.ToString() + "]");
            }
        }

        /// <summary>
        /// Starts a hidden cmd.exe that carries the command in its argument string and returns
        /// after a fixed one-second pause, without the command's output or exit code.
        /// </summary>
        private static void ExecuteCommand(string sCommand)
        {
            try
            {

                string sArguments = "/user:Administrator \"cmd /K " + sCommand + "\"";
                Process process = new Process();
                ProcessStartInfo processStartInfo = new ProcessStartInfo();
                processStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                processStartInfo.CreateNoWindow = true;
                processStartInfo.FileName = @"cmd.exe";
                // The runas verb asks the shell to start the process elevated, which can raise a
                // consent prompt.
                processStartInfo.Verb = "runas";

                processStartInfo.Arguments = sArguments;
                process.StartInfo = processStartInfo;
                //Start the process
                process.Start();
                // The pause does not wait for the command to finish; Close and Dispose release
                // this process handle without stopping the child process.
                Thread.Sleep(1000);

                process.Close();
                process.Dispose();

            }
            catch (Exception e)
            {
                PreUninstall.WriteLogFile("[Exception @ ExecuteCommand - " + e.ToString() + "]");
            }
        }

        public static bool StartSpoolerService()
        {
            return false;
        }

        public static bool StopSpoolerService()
        {
            return false;
        }

        /// <summary>
        /// Deletes the fixed printer subkey under the local machine's print Printers key. It
        /// returns true when that parent key is missing and false when any exception is caught.
        /// </summary>
        public static bool DeleteRegkey()
        {
            bool status = true;
            try
            {


                string keyName = "SYSTEM\\CurrentControlSet\\Control\\Print\\Printers\\";
                // Opening the key for writing needs administrator rights; without them the open
                // throws and the method returns false.
                RegistryKey myKey = Registry.LocalMachine.OpenSubKey(keyName, true);
                if (myKey != null)
                {
                    // This DeleteSubKey overload throws when the subkey is absent or still has
                    // child keys, so running the method twice returns false the second time.
                    myKey.DeleteSubKey("RemotePC Printer");
                }
            }
            catch (Exception e)
            {
                status = false;
                PreUninstall.WriteLogFile("[Exception @ DeleteRegkey - " + e.ToString() + "]");
            }
            return status;
        }

        /// <summary>
        /// Deletes the same four named driver files from the 64-bit and 32-bit x86 driver folders
        /// under the system spool directory, checking each file first.
        /// </summary>
        public static void DeletePrinterSupportFiles()
        {
            // A single failed delete, for example a locked file, jumps to the catch and skips
            // every remaining file, including the whole second folder.
            try
            {
                // The folder for 64-bit drivers, version 3; when the folder is missing, its files
                // are skipped and the method moves on to the second folder.
                string sSystem32Folder = Environment.SystemDirectory + "\\spool\\drivers\\x64\\3";
                if (Directory.Exists(sSystem32Folder))
                {
                    string ssFileName = sSystem32Folder + "\\nedip.bud";

                    if (File.Exists(ssFileName) == true)
                    {
                        File.Delete(ssFileName);
                    }
                    ssFileName = sSystem32Folder + "\\nedip.gpd";

                    if (File.Exists(ssFileName) == true)
                    {
                        File.Delete(ssFileName);
                    }

                    ssFileName = sSystem32Folder + "\\nedip.ini";
                    if (File.Exists(ssFileName) == true)
                    {
                        File.Delete(ssFileName);
                    }

                    ssFileName = sSystem32Folder + "\\nedipdrv.dll";
                    if (File.Exists(ssFileName) == true)
                    {
                        File.Delete(ssFileName);
                    }
                }
                // The folder for 32-bit x86 drivers is also built from
                // Environment.SystemDirectory.
                string sSysWow64Folder = Environment.SystemDirectory + "\\spool\\drivers\\W32X86\\3";
                if (Directory.Exists(sSysWow64Folder))
                {
                    if (Directory.Exists(sSysWow64Folder))
                    {
                        string ssFileName = sSysWow64Folder + "\\nedip.bud";

                        if (File.Exists(ssFileName) == true)
                        {
                            File.Delete(ssFileName);
                        }
                        ssFileName = sSysWow64Folder + "\\nedip.gpd";

                        if (File.Exists(ssFileName) == true)
                        {
                            File.Delete(ssFileName);
                        }
                        ssFileName = sSysWow64Folder + "\\nedip.ini";

                        if (File.Exists(ssFileName) == true)
                        {
                            File.Delete(ssFileName);
                        }
                        ssFileName = sSysWow64Folder + "\\nedipdrv.dll";

                        if (File.Exists(ssFileName) == true)
                        {
                            File.Delete(ssFileName);
                        }
                    }

                }

            }
            catch (Exception e)
            {
                PreUninstall.WriteLogFile("[Exception @ DeletePrinterSupportFiles - " + e.ToString() + "]");
            }


        }
    }
}
