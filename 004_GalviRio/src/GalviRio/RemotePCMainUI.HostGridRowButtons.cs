/*
 * Decides which action buttons a host grid row shows. PopuplateButtonsHostGridRow picks between
 * three row layouts: the self machine, a row with a display message, or a normal host. For a
 * normal host it combines the helper checks (version support, open viewer windows, INI permissions
 * and status) into Visibility values, then writes them all to the row model together. The INI
 * per-user settings are read under the name stored as Username in the DesktopIconClick section.
 * Hidden keeps a button's space in the WPF layout and Collapsed removes it, and the helpers choose
 * between them deliberately.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;

namespace GalviRio
{
    public partial class RemotePCMainUI : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// An empty host name leaves the row untouched. The self-machine row only gets the More
        /// button. A row with a display message shows the message and a cancel button, except for
        /// the refused-connection message, which has no cancel button; the action buttons are then
        /// collapsed. Any exception, such as a null HostOSVersion reaching the helpers, is logged
        /// and leaves the row partly set.
        /// </summary>
        public void PopuplateButtonsHostGridRow(RemoteHostModel heldItem, bool isShowConnectButton = true)
        {
            try
            {
                if (String.IsNullOrEmpty(heldItem.HostName))
                {
                    return;
                }

                if (heldItem.ShowSelfComputer == Visibility.Visible)
                {
                    heldItem.ShowContextMenuMoreButton = BoolToVisibility(IsContextMenuMoreVisible(heldItem));
                }
                else if (!String.IsNullOrEmpty(heldItem.DisplayMessage))
                {
                    heldItem.ShowDisplayMessage = Visibility.Visible;
                    if (heldItem.DisplayMessage == GalviRio.Properties.strings.String_RemoteUserRefusedConn1)
                    {
                        heldItem.ShowCancelButton = Visibility.Collapsed;
                    }
                    else
                    {
                        heldItem.ShowCancelButton = Visibility.Visible;
                    }
                    CollapseButtonsInHostGridRow(heldItem);
                }
                else
                {
                    // Every button starts Collapsed. Only the branches below turn them on, so
                    // anything not chosen stays out of the layout.
                    Visibility showEndSession = Visibility.Collapsed;

                    Visibility showClassicConnectButton = Visibility.Collapsed;
                    Visibility showPerfConnectButton = Visibility.Collapsed;

                    Visibility showFtButton = Visibility.Collapsed;
                    Visibility showChatButton = Visibility.Collapsed;

                    Visibility showContextMenuMoreButton = Visibility.Collapsed;

                    Visibility showConnectSeperator = Visibility.Collapsed;

                    // A host whose build is below the M2O threshold for its OS and which is
                    // already being accessed gets only End Session: no connect or file transfer
                    // buttons.
                    if (!VersionCheckForHostSupportM2O(heldItem.iHostVersion, heldItem.HostOS) && heldItem.HostStatus == (int)RemotePCConstants.M2OCommandType.RM_HostStatus_InAcess)
                    {
                        showEndSession = Visibility.Visible;
                    }
                    else
                    {
                        IsConnectButtonVisible(heldItem, ref showClassicConnectButton, ref showPerfConnectButton);
                        // When the caller asks for no connect button, both connect buttons become
                        // Hidden rather than Collapsed, so they keep their space in the row.
                        if (!isShowConnectButton)
                        {
                            showClassicConnectButton = Visibility.Hidden;
                            showPerfConnectButton = Visibility.Hidden;
                        }

                        showFtButton = IsFTButtonVisible(heldItem);
                    }
                    showChatButton = IsChatButtonVisible(heldItem.HostStatus, heldItem.HostOS, heldItem.iHostVersion);
                    showContextMenuMoreButton = BoolToVisibility(IsContextMenuMoreVisible(heldItem));
                    // The separator is Visible only when the classic connect button sits beside a
                    // file transfer or chat button. In an end-session row it is Collapsed;
                    // otherwise it is Hidden and keeps its space.
                    if (showClassicConnectButton == Visibility.Visible && (showFtButton == Visibility.Visible || showChatButton == Visibility.Visible))
                    {
                        showConnectSeperator = Visibility.Visible;
                    }
                    else if (showEndSession == Visibility.Visible)
                    {
                        showConnectSeperator = Visibility.Collapsed;
                    }
                    else
                    {
                        showConnectSeperator = Visibility.Hidden;
                    }

                    // All values are assigned together at the end, so each property is set once
                    // per pass.
                    heldItem.ShowClassicConnectButton = showClassicConnectButton;
                    heldItem.ShowPerfConnectButton = showPerfConnectButton;
                    heldItem.ShowFTButton = showFtButton;
                    heldItem.ShowEndSession = showEndSession;
                    heldItem.ShowContextMenuMoreButton = showContextMenuMoreButton;
                    heldItem.ShowChatButton = showChatButton;
                    heldItem.ShowConnectSeperator = showConnectSeperator;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ PopuplateButtonsHostGridRow: " + ex.ToString());
            }
        }

        /// <summary>
        /// Rows outside group "-3" always get the More button. For a "-3" row it appears only when
        /// at least one menu section would show: reboot, command-line viewer, clear credentials or
        /// desktop shortcut. backedUpCred is always passed as false. An exception gives false.
        /// </summary>
        private bool IsContextMenuMoreVisible(RemoteHostModel hostItem)
        {
            try
            {
                if (hostItem.GroupInfo == "-3")
                {
                    bool backedUpCred = false;
                    int status = hostItem.HostStatus;
                    int os = hostItem.HostOS;
                    int hostVersion = hostItem.iHostVersion;
                    string machineName = hostItem.HostName;
                    string machineID = hostItem.MachineID;
                    int majorVersion = 0;
                    if (os == (int)HostMachineType.Windows)
                    {
                        try
                        {
                            // For Windows hosts the dotted OS version is turned into one integer
                            // by removing the dots; for example, "10.0" becomes 100. A value that
                            // won't parse leaves it at 0.
                            majorVersion = Convert.ToInt32(hostItem.HostOSVersion.Replace(".", ""));
                        }
                        catch (Exception) { }
                    }
                    string osVersion = hostItem.HostOSVersion;
                    if (IsRebootVisibile(backedUpCred, status, os, hostVersion, majorVersion, osVersion))
                    {
                        return true;
                    }

                    if (IsCommandLineViewerVisible(backedUpCred, status, os, hostVersion, osVersion))
                    {
                        return true;
                    }

                    if (IsClearCredVisibile(backedUpCred, machineName, machineID))
                    {
                        return true;
                    }

                    if (GetDesktopShortCutSubRegion(machineName, machineID, backedUpCred, hostItem.HostOSVersion, os, hostVersion, hostItem.IsSchedulerItem).IsRegionVisible)
                    {
                        return true;
                    }
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ IsContextMenuMoreVisible: " + ex.ToString());
            }
            return false;
        }

        private Visibility BoolToVisibility(bool isVisible)
        {
            try
            {
                if (isVisible)
                {
                    return Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ BoolToVisibility : " + ex.ToString());
            }
            return Visibility.Collapsed;
        }

        /// <summary>
        /// Visible only when ObjUt.User is false and the personal-key flag is "1". The self machine
        /// also has to be online. Other hosts may be online or already being accessed.
        /// </summary>
        private Visibility IsPersonalKeyButtonVisible(int machineStatus, string personalKeySet, bool isSelfMachine)
        {
            if (!ObjUt.User && personalKeySet == "1")
            {
                if (isSelfMachine)
                {
                    if (machineStatus == (int)RemotePCConstants.M2OCommandType.RM_HostStatus_Online)
                    {
                        return Visibility.Visible;
                    }
                }
                else if (machineStatus == (int)RemotePCConstants.M2OCommandType.RM_HostStatus_Online || machineStatus == (int)RemotePCConstants.M2OCommandType.RM_HostStatus_InAcess)
                {
                    return Visibility.Visible;
                }
            }
            return Visibility.Collapsed;
        }

        /// <summary>
        /// Minimum host builds per OS: Windows 7663, Mac 7710, Linux 460, Chrome 140. For example,
        /// a Mac host at 7709 returns false and one at 7710 returns true. Any other OS value
        /// returns false.
        /// </summary>
        public bool VersionCheckForHostSupportM2O(int hostVersion, int machineOS)
        {
            if (machineOS == (int)HostMachineType.Windows && hostVersion >= 7663)
            {
                return true;
            }
            else if (machineOS == (int)HostMachineType.Mac && hostVersion >= 7710)
            {
                return true;
            }
            else if (machineOS == (int)HostMachineType.Linux && hostVersion >= 460)
            {
                return true;
            }
            else if (machineOS == (int)HostMachineType.Chrome && hostVersion >= 140)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// For an offline host the ref values are left as the caller set them. "-cb" in the OS
        /// version, or an open classic viewer window, hides both buttons. A host that supports
        /// performance connections shows both, unless a performance window is already open.
        /// Otherwise only classic shows. The concurrent-session rule runs last and overrides the
        /// earlier choice.
        /// </summary>
        private void IsConnectButtonVisible(RemoteHostModel heldItem, ref Visibility classicVisible, ref Visibility performanceVisible)
        {
            if (heldItem.HostStatus != (int)RemotePCConstants.M2OCommandType.RM_HostStatus_offline)
            {
                if (heldItem.HostOSVersion.Contains("-cb"))
                {
                    classicVisible = Visibility.Hidden;
                    performanceVisible = Visibility.Hidden;
                    return;
                }

                if (CheckRegularConnectedORNotExists(heldItem.HostName))
                {
                    classicVisible = Visibility.Hidden;
                    performanceVisible = Visibility.Hidden;
                    return;
                }

                if (VersionCheckForPerformanceConnection(heldItem))
                {
                    if (CheckPerfConnectedORNotExists(heldItem.HostName))
                    {
                        classicVisible = Visibility.Hidden;
                        performanceVisible = Visibility.Hidden;
                        return;
                    }
                    classicVisible = Visibility.Visible;
                    performanceVisible = Visibility.Visible;
                }
                else
                {
                    classicVisible = Visibility.Visible;
                    performanceVisible = Visibility.Hidden;
                }

                if (IsConcurrentSessionDisable(heldItem))
                {
                    classicVisible = Visibility.Hidden;
                    performanceVisible = Visibility.Hidden;
                    return;
                }
            }
        }

        /// <summary>
        /// Gives a yes/no answer in the same way as the ref overload. It checks running core
        /// viewers through CommonMethods instead of window titles, and adds one more rule: a Chrome
        /// host that is being accessed and is below the M2O build can't be connected.
        /// </summary>
        private bool IsConnectButtonVisible(RemoteHostModel heldItem)
        {
            if (heldItem.HostStatus == (int)RemotePCConstants.M2OCommandType.RM_HostStatus_offline)
            {
                return false;
            }
            if (heldItem.HostOSVersion.Contains("-cb"))
            {
                return false;
            }
            if (CommonMethods.GetInstance.IsClassicCoreViewerRunningAndBringFront(heldItem.HostName))
            {
                return false;
            }
            if (VersionCheckForPerformanceConnection(heldItem))
            {
                if (CommonMethods.GetInstance.IsPerformanceCoreViewerRunningAndBringFront(heldItem.HostName))
                {
                    return false;
                }
            }
            if (heldItem.HostOS == (int)HostMachineType.Chrome && heldItem.HostStatus == (int)RemotePCConstants.M2OCommandType.RM_HostStatus_InAcess && !VersionCheckForHostSupportM2O(heldItem.iHostVersion, heldItem.HostOS))
            {
                return false;
            }

            if (IsConcurrentSessionDisable(heldItem))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// A performance session counts as open when a window is found whose title starts with the
        /// machine name followed by the performance header text. A non-zero handle means such a
        /// window exists.
        /// </summary>
        public bool CheckPerfConnectedORNotExists(string machineName)
        {
            try
            {
                IntPtr windowHandle = IntPtr.Zero;
                string windowNamePrefix = machineName + SetupProductTypeMapping.GetInstance.GetHeaderName(HeaderNameEnum.Performance);
                windowHandle = CommonMethods.GetInstance.GetHandleWindow(windowNamePrefix);
                if (windowHandle.ToString() != "0")
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ CheckPerfConnectedORNotExists : " + ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Reads the main window titles of both core viewer executables, the false and the true
        /// variants. A title containing the machine name followed by " - " counts as an open
        /// session; for example, host "PC1" matches "PC1 - ...". Any error gives false.
        /// </summary>
        public bool CheckRegularConnectedORNotExists(string machineName)
        {
            try
            {
                try
                {
                    List<string> pList = new List<string>();
                    pList.AddRange(GetListOfWindowsTitle(GetCoreViewerExeName(false)));
                    pList.AddRange(GetListOfWindowsTitle(GetCoreViewerExeName(true)));

                    foreach (string title in pList)
                    {
                        if (title.Contains(machineName + " - "))
                        {
                            return true;
                        }
                    }
                }
                catch (Exception) { }

                return false;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ CheckRegularConnectedORNotExists: " + ex.ToString());
            }
            return false;
        }

        public List<string> GetListOfWindowsTitle(string processName)
        {
            List<string> windowsTitle = new List<string>();
            try
            {
                foreach (Process process in Process.GetProcessesByName(processName))
                {
                    // Processes with no visible main window report an empty title, and those are
                    // skipped.
                    if (process.MainWindowTitle != "")
                    {
                        windowsTitle.Add(process.MainWindowTitle);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ while getting windows titles [" + ex.ToString() + "]");
            }
            return windowsTitle;
        }

        /// <summary>
        /// Applies only when the user's concurrent_remote_sessions setting is "0". In that case a
        /// host already being accessed, or one whose in-session indicator is disabled, can't take a
        /// new connection.
        /// </summary>
        private bool IsConcurrentSessionDisable(RemoteHostModel heldItem)
        {
            string userName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
            if (ConfigurationIniFile.GetInstance.Read("concurrent_remote_sessions", userName) == "0")
            {
                if (heldItem.HostStatus == (int)RemotePCConstants.M2OCommandType.RM_HostStatus_InAcess || IsInsessionIndicatorDisabled(heldItem))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Only sub-users are affected. For one, both the user's in-session_indicator setting must
        /// be "0" and the host must have DisableInsessionIndicator set.
        /// </summary>
        public bool IsInsessionIndicatorDisabled(RemoteHostModel heldItem)
        {
            if (ObjUt.SubUser)
            {
                string userName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                if (ConfigurationIniFile.GetInstance.Read("in-session_indicator", userName) == "0" && heldItem.DisableInsessionIndicator)
                {
                    return true;
                }
            }
            return false;
        }

        private Visibility IsFTButtonVisible(RemoteHostModel heldItem)
        {
            if (heldItem.HostStatus == (int)RemotePCConstants.M2OCommandType.RM_HostStatus_offline)
            {
                return Visibility.Collapsed;
            }
            return IsFTEnabledForHost(heldItem.HostOS, heldItem.HostOSVersion, heldItem.iHostVersion);
        }
        /// <summary>
        /// If the user's FTAllowed setting is "0", the button is Collapsed on every host. On Linux,
        /// a build below 460, or a "-cli" host below 4182, gets Hidden. For example, a -cli build
        /// at 4000 is Hidden and a plain build at 500 is Visible.
        /// </summary>
        public Visibility IsFTEnabledForHost(int machineOS, string hostOSDetail, int hostVersion)
        {
            string userName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
            if (ConfigurationIniFile.GetInstance.Read("FTAllowed", userName) == "0")
            {
                return Visibility.Collapsed;
            }

            if (machineOS == (int)HostMachineType.Linux)
            {
                if ((hostOSDetail.Contains("-cli") && hostVersion < 4182) || hostVersion < 460)
                {
                    return Visibility.Hidden;
                }
            }
            return Visibility.Visible;
        }

        /// <summary>
        /// Looks for an open window whose title starts with File Transfer to "name"; a non-zero
        /// handle means one exists.
        /// </summary>
        public bool CheckPerfFTConnectedORNotExists(string machineName)
        {
            try
            {
                IntPtr windowHandle = IntPtr.Zero;
                string windowNamePrefix = "File Transfer to \"" + machineName + "\"";
                windowHandle = CommonMethods.GetInstance.GetHandleWindow(windowNamePrefix);
                if (windowHandle.ToString() != "0")
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ CheckPerfFTConnectedORNotExists: " + ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Chat shows only for the RemotePC product type, on hosts that are online or being
        /// accessed, at or above the minimum build per OS. A Chrome host never qualifies. The
        /// user's video_chat_presession setting must also be missing or "1"; any other value hides
        /// the button.
        /// </summary>
        private Visibility IsChatButtonVisible(int machineStatus, int machineOS, int hostVersion)
        {
            if (ProductInfo.ProductType != ProductTypeEnum.RemotePC)
            {
                return Visibility.Collapsed;
            }

            if (machineStatus == (int)RemotePCConstants.M2OCommandType.RM_HostStatus_Online || machineStatus == (int)RemotePCConstants.M2OCommandType.RM_HostStatus_InAcess)
            {
                if ((machineOS == (int)HostMachineType.Windows && hostVersion >= 7669) ||
                    (machineOS == (int)HostMachineType.Mac && hostVersion >= 7720) ||
                    (machineOS == (int)HostMachineType.Linux && hostVersion >= 4123))
                {
                    string userName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                    string videoChatKey = ConfigurationIniFile.GetInstance.Read("video_chat_presession", userName);
                    if (string.IsNullOrEmpty(videoChatKey) || videoChatKey == "1")
                    {
                        return Visibility.Visible;
                    }
                }
            }
            return Visibility.Collapsed;
        }
    }
}
