/*
 * Moves output between the physical monitors and virtual displays served by a display adapter
 * process listening on a local TCP port. SwitchToVirtualDisplay records the current screens and
 * sends their count and sizes to that process. When it receives a one-byte go-ahead, it runs
 * DisplaySwitch.exe to use external displays and disconnects the displays that were active before.
 * If the resulting layout differs from the recorded one, it then resizes the new displays to match
 * and disconnects again. The connection stays in a field, because SwitchToRealDisplay closes it
 * and fails if it is not open; display lookup and changes go through MultiMonitorHelper's display
 * model.
 */
using BlackScreenManager;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Windows.Forms;

namespace RemotePCDriverControllerAPI
{
    public class RemotePCControllerAPI
    {
        /// <summary>
        /// Opened by SwitchToVirtualDisplay and left open while the virtual displays are in use;
        /// SwitchToRealDisplay closes it and Dispose disconnects it.
        /// </summary>
        private TcpClient tcpClient;
        private bool _isMultiMonitor = false;
        private int tempHeight = 0;
        private int tempWidth = 0;
        public RemotePCControllerAPI()
        {
        }

        private int FixHeight = 1024;
        private int FixWidth = 768;
        /// <summary>
        /// Marshals the structure into unmanaged memory and copies those bytes back, so the
        /// structure's marshaled layout and size become the bytes sent on the socket.
        /// </summary>
        private Byte[] StructureToByteArray(object obj)
        {
            int len = System.Runtime.InteropServices.Marshal.SizeOf(obj);

            byte[] arr = new byte[len];

            IntPtr ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal(len);

            System.Runtime.InteropServices.Marshal.StructureToPtr(obj, ptr, true);

            System.Runtime.InteropServices.Marshal.Copy(ptr, arr, 0, len);

            System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr);

            return arr;
        }

        public bool SwitchToVirtualDisplay(out string errorMessage)
        {
            try
            {
                // The arrays have four slots, so with more than four screens the loop below throws
                // and the outer catch reports a failure.
                MonitorData mdata = new MonitorData();
                mdata.x = new int[4];
                mdata.y = new int[4];
                mdata.monitor_count = Screen.AllScreens.Length;
                
                // A snapshot of the layout before the switch. SyncRequired compares the new layout
                // against it, and SyncVirtualDisplays uses its entries for the new displays.
                List<ScreenInfo> preScreenInfos = new List<ScreenInfo>();
                for (int i = 0; i < Screen.AllScreens.Length; i++)
                {
                    mdata.x[i] = Screen.AllScreens[i].Bounds.Width;
                    mdata.y[i] = Screen.AllScreens[i].Bounds.Height;
                    preScreenInfos.Add(new ScreenInfo() { Bound = Screen.AllScreens[i].Bounds, IsPrimary = Screen.AllScreens[i].Primary, Name = Screen.AllScreens[i].DeviceName });
                }

                ScreenInfo preScreenPrimaryInfos = new ScreenInfo();
                preScreenPrimaryInfos.IsPrimary = Screen.PrimaryScreen.Primary;
                preScreenPrimaryInfos.Bound = Screen.PrimaryScreen.Bounds;
                preScreenPrimaryInfos.Name = Screen.PrimaryScreen.DeviceName;

                // The displays active before the switch, which DisableOtherMonitors later finds by
                // name and disconnects.
                var previousMonitors = MultiMonitorHelper.DisplayFactory.GetDisplayModel().GetActiveDisplays().ToList<MultiMonitorHelper.Display>();
                var dpiHelper = new DpiHelper();

                // Tries ports 15152, 15153 and 15154 in turn. If none accepts, Connected stays
                // false and the method reports that the adapter is not running.
                tcpClient = new TcpClient();
                try
                {
                    tcpClient.Connect("127.0.0.1", 15152);
                }
                catch (System.Exception ex)
                {
                    try
                    {
                        tcpClient.Connect("127.0.0.1", 15153);
                    }
                    catch (System.Exception exx)
                    {
                        try
                        {
                            tcpClient.Connect("127.0.0.1", 15154);
                        }
                        catch (System.Exception exxx)
                        {

                        }
                    }
                }
                if (tcpClient != null && tcpClient.Connected)
                {
                    // Sends the monitor data, then waits up to 10 seconds for one reply byte, and
                    // only a value of 1 lets the switch go ahead. If the wait times out, Receive
                    // throws and the outer catch returns the adapter failure message.
                    byte[] byteToSnd = StructureToByteArray(mdata);
                    tcpClient.Client.Send(byteToSnd);
                    Boolean bAdapterReady = true;
                    tcpClient.Client.ReceiveTimeout = 10000;
                    Byte[] bytesToSnd = new Byte[1];
                    int len = tcpClient.Client.Receive(bytesToSnd, 1, SocketFlags.None);
                    if(len > 0 && bytesToSnd[0] == 1)
                    {
                        if (bAdapterReady)
                        {
                            // DisplaySwitch runs first to move output to the external displays,
                            // and only then are the previously active displays disconnected.
                            EnableExternalMonitor();
                            DisableOtherMonitors(previousMonitors);
                            // The disconnect is repeated after the new displays are resized.
                            if (SyncRequired(preScreenInfos))
                            {
                                SyncVirtualDisplays(preScreenInfos);
                                DisableOtherMonitors(previousMonitors);
                            }
                        }
                        else
                        {
                            tcpClient.Client.Disconnect(false);
                            tcpClient.Client.Dispose();
                            errorMessage = "Operation Failed, can not enable display adapter";
                            return false;
                        }
                    }
                    else
                    {
                        // Reached on a zero-length read or on any reply byte other than 1; the
                        // connection is not closed on this path.
                        errorMessage = "Operation Failed";
                        return false;
                    }
                }
                else
                {
                    if (_isMultiMonitor)
                    {
                        _isMultiMonitor = false;
                        EnableExternalMonitor();
                        EnableExtendedMonitors();
                    }
                    
                    errorMessage = "Operation Failed, RemptePC Display Adapter is not running";
                    return false;
                }
            }
            catch (System.Exception ex)
            {
                errorMessage = "Operation Failed, can not enable display adapter";
                return false;
            }
            
            errorMessage = "";
            return true;
        }

        /// <summary>
        /// Closes the connection opened by SwitchToVirtualDisplay. If that connection is not open,
        /// the method fails without touching any display.
        /// </summary>
        public bool SwitchToRealDisplay(out string errorMessage)
        {
            try
            {
                if (tcpClient != null && tcpClient.Connected)
                {
                    tcpClient.Close();
                }
                else
                {
                    errorMessage = "Operation Failed";
                    return false;
                }
                if(_isMultiMonitor)
                {
                    _isMultiMonitor = false;
                    EnableExternalMonitor();
                    EnableExtendedMonitors();
                }
            }
            catch (System.Exception ex)
            {
                errorMessage = "Operation Failed|" + ex.Message;
                return false;
            }
            errorMessage = "";
            return true;
        }

        /// <summary>
        /// Disconnects the socket, and any error is only written to the console.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (tcpClient != null && tcpClient.Connected)
                {
                    tcpClient.Client.Disconnect(false);
                }
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Returns true when the screen count differs, or when some recorded screen has no current
        /// screen with the same primary flag and identical bounds. Names are not compared, so a
        /// different display with the old position and size counts as a match.
        /// </summary>
        private bool SyncRequired(List<ScreenInfo> preScreenInfos)
        {
            var currentScreens = Screen.AllScreens;
            if (currentScreens.Length != preScreenInfos.Count)
            {
                return true;
            }
            foreach (ScreenInfo srn in preScreenInfos)
            {
                if (!Array.Exists(currentScreens, (s) => (s.Primary == srn.IsPrimary && s.Bounds == srn.Bound)))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Goes through the active displays not named in the snapshot and pairs the k-th such
        /// display with the k-th snapshot entry. At the first pair whose entry is primary, it calls
        /// SetPrimary with that entry, stops, and then calls Display.SetAllResolution.
        /// </summary>
        private static void SyncPrimaryDisplays(List<ScreenInfo> srn)
        {
            var currentMonitors = MultiMonitorHelper.DisplayFactory.GetDisplayModel().GetActiveDisplays().ToList<MultiMonitorHelper.Display>();
            int i = 0;
            bool bByPassNext = false;
            for (int c = 0; c < (currentMonitors.Count) && i < srn.Count; c++)
            {
                var display = currentMonitors[c];
                if (!srn.Exists((s) => s.Name == (display.Name)))
                {
                    if (srn[i].IsPrimary)
                    {
                        currentMonitors[c].SetPrimary(srn[i]);
                        bByPassNext = true;
                        break;
                    }
                    i++;
                }
            }
            if(bByPassNext)
                MultiMonitorHelper.Display.SetAllResolution();
        }

        /// <summary>
        /// Pairs displays whose names are not in the snapshot with snapshot entries in order.
        /// Example: with the snapshot [A primary, B] and active displays [A, V1, V2], A is skipped,
        /// V1 pairs with A's entry and V2 with B's. The first pass resizes only the pair whose
        /// entry is primary and the second pass handles the rest, so the primary's size is set
        /// first. SetAllResolution runs once at the end, only if some size differed.
        /// </summary>
        private static void SyncVirtualDisplays(List<ScreenInfo> srn)
        {
            var currentMonitors = MultiMonitorHelper.DisplayFactory.GetDisplayModel().GetActiveDisplays().ToList<MultiMonitorHelper.Display>();
            int i = 0;
            bool bByPassNext = false;
            for (int c = 0; c < (currentMonitors.Count) && i < srn.Count; c++)
            {
                var display = currentMonitors[c];
                if (!srn.Exists((s) => s.Name == (display.Name)))
                {
                    if (srn[i].IsPrimary)
                    {
                        // SetResolution is called only when the recorded width or height differs
                        // from the display's current resolution.
                        if (srn[i].Bound.Width != currentMonitors[c].Resolution.Width || srn[i].Bound.Height != currentMonitors[c].Resolution.Height)
                        {
                            currentMonitors[c].SetResolution(srn[i]);
                            bByPassNext = true;
                        }
                    }
                    i++;
                }
            }
            i = 0;
            for (int c = 0; c < (currentMonitors.Count) && i < srn.Count; c++)
            {
                var display = currentMonitors[c];
                if (!srn.Exists((s) => s.Name == (display.Name)))
                {
                    if (!srn[i].IsPrimary)
                    {
                        if (srn[i].Bound.Width != currentMonitors[c].Resolution.Width || srn[i].Bound.Height != currentMonitors[c].Resolution.Height)
                        {
                            currentMonitors[c].SetResolution(srn[i]);
                            bByPassNext = true;
                        }
                    }
                    i++;
                }
            }
            if(bByPassNext)
                MultiMonitorHelper.Display.SetAllResolution();
        }

        private int GetActiveMonitorCount()
        {
            var currentMonitors = MultiMonitorHelper.DisplayFactory.GetDisplayModel().GetActiveDisplays().ToList<MultiMonitorHelper.Display>();
            return currentMonitors.Count;
        }

        /// <summary>
        /// Works only once more displays are active than the given list holds, and then
        /// disconnects, from the end of the current list, every active display whose name is in the
        /// given list. The loop body returns on its first pass, so it runs once and reports whether
        /// anything was disconnected.
        /// </summary>
        private bool DisableOtherMonitors(List<MultiMonitorHelper.Display> exitingDisplayList)
        {
            bool hasChanged = false;
            int cntr = 0;
            while(cntr++ < 2)
            {
                MultiMonitorHelper.IDisplayModel displayModel = MultiMonitorHelper.DisplayFactory.GetDisplayModel();
                var displayList = displayModel.GetActiveDisplays().ToList();
                if (displayList.Count > exitingDisplayList.Count)
                {
                    for (var i = displayList.Count - 1; i >= 0; i--)
                    {
                        if (exitingDisplayList.Exists((s) => s.Name == (displayList[i].Name)))
                        {
                            displayModel.DisconnectDisplay(i);
                            String name = displayList[i].Name;
                            hasChanged = true;
                        }
                    }
                }
                return hasChanged;
            }
            return false;
        }

        private void SwitchToInternalMonitors()
        {
            string dstring;
            RunCommandOnSwitchDisplay("/internal", out dstring);
        }

        /// <summary>
        /// The three wrappers pass a DisplaySwitch option and discard both its output and whether
        /// it succeeded.
        /// </summary>
        private void EnableExtendedMonitors()
        {
            string dstring;
            RunCommandOnSwitchDisplay("/extend", out dstring);
        }

        private void EnableExternalMonitor()
        {
            string dstring;
            RunCommandOnSwitchDisplay("/external", out dstring);
        }

        /// <summary>
        /// Runs DisplaySwitch.exe from the system folder with the given option and returns true
        /// only on exit code 0. The output is read to the end before WaitForExit so the child
        /// cannot block on a full pipe. The output is printed to the console and result is cleared,
        /// so result is non-empty only when an exception occurs.
        /// </summary>
        private bool RunCommandOnSwitchDisplay(string arg, out String result)
        {
            try
            {
                System.Diagnostics.Process p = new System.Diagnostics.Process();
                p.StartInfo = new System.Diagnostics.ProcessStartInfo(System.Environment.GetFolderPath(System.Environment.SpecialFolder.System) + "\\DisplaySwitch.exe", arg);
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.RedirectStandardError = true;
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                p.Start();
                result = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                System.Console.WriteLine(result);
                result = "";
                if (p.ExitCode == 0)
                {
                    return true;
                }

                return false;
            }
            catch (System.Exception ex)
            {
                result = "Operation Failed";
                return false;
            }
        }
    }
}
