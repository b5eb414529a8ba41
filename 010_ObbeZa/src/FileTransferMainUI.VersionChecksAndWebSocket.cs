/*
 * Decides which transfer features the viewer may use, based on the host's OS type, its version
 * string (App.hostVersion) and its file-transfer level (App.m_iFTHostVersion). It also opens and
 * watches the websocket channels that run through the proxy. Integer checks return the sign of a
 * Version comparison, so callers test for zero or more, while bool checks answer directly; several
 * of them read RPCSettings.ini through IniFile. InitializeClientSocketForWebSocket builds both
 * proxy URLs, connects the first socket and stores strUrl2, so it must run before
 * StartParallel_SecTCPConnection opens the second socket. Connected sockets go to
 * SocketCommunication, keep-alive threads send one byte while a channel is idle, session start and
 * end times go to a web API, and webSock_onDisconnected closes both sockets and starts
 * reconnection.
 */
using GongSolutions.Wpf.DragDrop;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ObbeZa.Common;
using ObbeZa.Properties;
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Management.Instrumentation;
using System.Net.NetworkInformation;
using System.Net.WebSockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.Threading;
using System.Timers;
using System.Web.UI;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Resources;
using System.Windows.Shell;
using System.Windows.Threading;
using Image = System.Drawing.Image;
using MessageBox = System.Windows.MessageBox;
using MethodInvoker = System.Windows.Forms.MethodInvoker;
using Path = System.IO.Path;
using Timer = System.Timers.Timer;
using ComboBox = System.Windows.Controls.ComboBox;

namespace ObbeZa
{
    public partial class FileTransferMainUI : Window, IDragSource, INotifyPropertyChanged, IDropTarget
    {
        /// <summary>
        /// Returns true only when both public IPs are known and hold the same text. A null or empty
        /// value on either side gives false, and so does any difference in the strings, including
        /// spacing or case.
        /// </summary>
        private bool CheckHostViewerSameIP()
        {
            RPCFTLog.WriteLogFile("Check if host & viewer same IP, Host Public IP : " + App.HostPublicIP + " and viewer public IP: " + App.ViewerPublicIP);
            if (string.IsNullOrEmpty(App.HostPublicIP) == false && string.IsNullOrEmpty(App.ViewerPublicIP) == false)
            {
                if (App.HostPublicIP == App.ViewerPublicIP)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Static check against the minimum version 7.6.37. A Mac host or OS type "2" or "6" gets 1
        /// without any comparison. Every other host gets the sign of hostVersion compared with
        /// 7.6.37: "7.6.40" gives a positive result and "7.6.36" a negative one. App.hostVersion is
        /// parsed before the shortcut, so it must be a string Version accepts even for hosts that
        /// end up with 1.
        /// </summary>
        public static int VersionCheckForlogOut()
        {
            Version vertion763 = new Version("7.6.37");
            Version ver = new Version(App.hostVersion);

            if (App.ISHostMAC || App.hostOsType == "2" || App.hostOsType == "6")
            {
                return 1;
            }

            return ver.CompareTo(vertion763);
        }

        /// <summary>
        /// The minimum is 7.6.49, lowered to 7.6.34 for a Mac host or OS type "2". Callers read a
        /// result of zero or more as supported.
        /// </summary>
        public int VersionCheckForUnicodeSupport()
        {
            Version verdwordmin = new Version("7.6.49");
            Version ver = new Version(App.hostVersion);

            if (App.ISHostMAC || App.hostOsType == "2")
            {
                verdwordmin = new Version("7.6.34");
            }

            // RPCSettings.ini is opened on every call; the host OS gate below reads the
            // HostOSDetails key from the section named by App.hostMacID.
            IniFile iniFile = new IniFile("RPCSettings.ini");
            if (App.hostOsType == "1")
            {
                string hostOsDetails = iniFile.Read("HostOSDetails", App.hostMacID);
                string[] arrHostOsDetails = hostOsDetails.Split('.');
                // Because && binds tighter than ||, this test means major <= 5, or major 6 with
                // minor <= 0. "6.0" and "5.2" return -1, while "6.1" and "10.0" go on to the
                // version comparison. The minor part is only read when the major part is 6.
                if (int.Parse(arrHostOsDetails[0]) <= 5 || int.Parse(arrHostOsDetails[0]) == 6 && int.Parse(arrHostOsDetails[1]) <= 0)
                {
                    RPCFTLog.WriteLogFile("HostOS outside [" + hostOsDetails + " ] " + arrHostOsDetails[0] + " " + arrHostOsDetails[1]);
                    return -1;
                }
                RPCFTLog.WriteLogFile("HostOS  [" + hostOsDetails + " ] " + arrHostOsDetails[0] + " " + arrHostOsDetails[1]);
            }
            else if (App.hostOsType == "4")
            {
                return 1;
            }

            // Reached by OS type "1" hosts that pass the gate and by every type other than "4".
            // For example, "7.6.49" compared with 7.6.49 gives 0, which callers count as
            // supported.
            return ver.CompareTo(verdwordmin);
        }

        /// <summary>
        /// The default minimum 7.6.63 is replaced per OS type in the order shown: type "6" uses
        /// 4.6.0, type "4" uses 1.4.0, and a Mac host or type "2" uses 7.7.10. A type "6" host
        /// keeps 4.6.0 even when ISHostMAC is set.
        /// </summary>
        public int VersionCheckForManyToOne()
        {
            Version verGTRMin = new Version("7.6.63");
            Version ver = new Version(App.hostVersion);

            if (App.hostOsType == "6")
            {
                verGTRMin = new Version("4.6.0");
            }
            else if (App.hostOsType == "4")
            {
                verGTRMin = new Version("1.4.0");
            }
            else if (App.ISHostMAC || App.hostOsType == "2")
            {
                verGTRMin = new Version("7.7.10");
            }

            // Type "1" hosts go through the same HostOSDetails gate as
            // VersionCheckForUnicodeSupport: major 5 or lower, or "6.0", returns -1 before the
            // version is compared.
            IniFile iniFile = new IniFile("RPCSettings.ini");
            if (App.hostOsType == "1")
            {
                string hostOsDetails = iniFile.Read("HostOSDetails", App.hostMacID);
                string[] arrHostOsDetails = hostOsDetails.Split('.');
                if (int.Parse(arrHostOsDetails[0]) <= 5 || int.Parse(arrHostOsDetails[0]) == 6 && int.Parse(arrHostOsDetails[1]) <= 0)
                {
                    RPCFTLog.WriteLogFile("HostOS outside [" + hostOsDetails + " ] " + arrHostOsDetails[0] + " " + arrHostOsDetails[1]);
                    return -1;
                }
                RPCFTLog.WriteLogFile("HostOS  [" + hostOsDetails + " ] " + arrHostOsDetails[0] + " " + arrHostOsDetails[1]);
            }

            return ver.CompareTo(verGTRMin);
        }

        /// <summary>
        /// RPC_FT_H_OSTYPE 7 and OS types "6" and "4" get 1 before App.hostVersion is parsed, so
        /// those hosts never reach new Version. The threshold is lowered to 7.6.17 only through
        /// ISHostMAC; OS type "2" alone keeps 7.6.24.
        /// </summary>
        public int VersionCheckForAckFix()
        {
            if (RPC_FT_H_OSTYPE == 7 || App.hostOsType == "6" || App.hostOsType == "4")
            {
                return 1;
            }

            Version vertionforACk1 = new Version("7.6.24");
            Version ver = new Version(App.hostVersion);

            if (App.ISHostMAC)
            {
                vertionforACk1 = new Version("7.6.17");
            }

            return ver.CompareTo(vertionforACk1);
          
        }

        /// <summary>
        /// The minimum is 7.6.44, or 7.6.30 for a Mac host or type "2". The log line joins the Mac
        /// flag, the OS type and the result with no separators, for example "Host Type
        /// False1result1".
        /// </summary>
        public int VersionCheckForAllowDeny()
        {
            Version vertion7643 = new Version("7.6.44");
            Version ver = new Version(App.hostVersion);

            if (App.ISHostMAC || App.hostOsType == "2")
            {
                vertion7643 = new Version("7.6.30");
            }
            RPCFTLog.WriteLogFile("Host Type " + (App.ISHostMAC).ToString() + App.hostOsType + "result" + ver.CompareTo(vertion7643).ToString());
            return ver.CompareTo(vertion7643);
        }

        /// <summary>
        /// Session-id support thresholds: type "6" needs 4.6.0, a Mac host or type "2" needs
        /// 7.6.31, type "4" needs 1.0.5 and every other host needs 7.6.45. UpdateSessionTimeToWeb
        /// only reports session times when this is zero or more.
        /// </summary>
        public int VersionCheckForSessionId()
        {
            Version vertion7644 = new Version("7.6.45");
            Version ver = new Version(App.hostVersion);

            if (App.hostOsType == "6")
            {
                vertion7644 = new Version("4.6.0");
            }
            else if (App.ISHostMAC || App.hostOsType == "2")
            {
                vertion7644 = new Version("7.6.31");
            }
            else if (App.hostOsType == "4")
            {
                vertion7644 = new Version("1.0.5");
            }

            return ver.CompareTo(vertion7644);
        }

        /// <summary>
        /// LAN validation needs 7.6.48, or 7.6.33 for a Mac host or type "2". Other OS types get no
        /// special threshold here.
        /// </summary>
        public int VersionCheckForLanValidation()
        {
            Version vertion7648 = new Version("7.6.48");
            Version ver = new Version(App.hostVersion);

            if (App.ISHostMAC || App.hostOsType == "2")
            {
                vertion7648 = new Version("7.6.33");
            }

            return ver.CompareTo(vertion7648);
        }

        /// <summary>
        /// Only a Mac host or type "2" can get a non-negative result, by comparing against 7.7.16.
        /// Every other host gets -1, which a caller testing for zero or more treats as unsupported.
        /// </summary>
        public int VersionCheckForRemoveEncryption()
        {
            if (App.ISHostMAC || App.hostOsType == "2")
            {
                Version version = new Version(App.hostVersion);
                Version remove_Encryption_Enable_JsonMinVersion = new Version("7.7.16");
                return version.CompareTo(remove_Encryption_Enable_JsonMinVersion);
            }
            else
            {
                return -1;
            }
           
        }

        /// <summary>
        /// RPC_FT_H_OSTYPE 7 and type "6" always get 1. Otherwise the minimum is 7.6.33, or 7.6.25
        /// for a Mac host or type "2".
        /// </summary>
        public int VersionCheckForDualEngine()
        {
            if (RPC_FT_H_OSTYPE == 7 || App.hostOsType == "6")
            {
                return 1;
            }

            Version vertion7633 = new Version("7.6.33");
            Version ver = new Version(App.hostVersion);

            if (App.ISHostMAC || App.hostOsType == "2")
            {
                vertion7633 = new Version("7.6.25");
            }

            return ver.CompareTo(vertion7633);
        }

        /// <summary>
        /// Hosts that qualify for big-chunk transfer always get -1 here, so the ack-every-25-chunks
        /// mode and big chunks never apply together.
        /// </summary>
        public int VersionCheckForAckAfter25Chunk()
        {
            if (VersionCheckForBigChunkTransfer())
            {
                return -1;
            }

            // The type "2" level test runs before the ISHostMAC test, so a type "2" host at level
            // 8 gets 1 even when the Mac flag is set. At level 11 or above it already returned -1
            // as a big-chunk host, so type "2" gets 1 only for levels 8 to 10.
            if (App.hostOsType == "2" && App.m_iFTHostVersion >= 8)
            {
                return 1;
            }
            else if(App.ISHostMAC || RPC_FT_H_OSTYPE == 7)
            {
                return -1;
            }
            else if (RPC_FT_H_OSTYPE == 1)
            {
                Version vertion7645 = new Version("7.6.45");
                Version ver = new Version(App.hostVersion);

                return ver.CompareTo(vertion7645);
            }
            return -1;
        }

        /// <summary>
        /// Type "1" hosts decide by level alone. Levels 5 to 7 get 1; level 8 or above already
        /// returned -1 as a big-chunk host; below 5 gives -1. Every other type defers to
        /// VersionCheckForAckAfter25Chunk.
        /// </summary>
        public int VersionCheckForAckAfter25ChunkForV2HResume()
        {
            if (VersionCheckForBigChunkTransfer())
            {
                return -1;
            }

            if (App.hostOsType == "1")
            {
                if (App.m_iFTHostVersion >= 5)
                {
                    return 1;
                }
                return -1;
            }

            return VersionCheckForAckAfter25Chunk();          
        }
        /// <summary>
        /// Big-chunk transfer depends on the level for each OS type: "1" needs 8, "2" needs 11, "4"
        /// needs 2 and "6" needs 6. Any other type is false.
        /// </summary>
        public bool VersionCheckForBigChunkTransfer()
        {
            if (App.hostOsType == "1" && App.m_iFTHostVersion >= 8)
            {
                return true;
            }
            else if (App.hostOsType == "2" && App.m_iFTHostVersion >= 11)
            {
                return true;
            }
            else if (App.hostOsType == "4" && App.m_iFTHostVersion >= 2)
            {
                return true;
            }
            else if (App.hostOsType == "6" && App.m_iFTHostVersion >= 6)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Uses 20480 bytes only when the host supports big chunks and the old websocket path is
        /// off. In every other case, including a big-chunk host with App.bUseOldWebsocket set, it
        /// uses 51200.
        /// </summary>
        public int GetBufferSize()
        {
            if (VersionCheckForBigChunkTransfer() && !App.bUseOldWebsocket)
            {
                return 20480;
            }

            return 51200;
        }

        public bool VersionCheckForOptimizedDeleteSupport()
        {
            // Drops the dots and reads the remaining digits as one number, so "7.6.63" becomes
            // 7663 and passes the test, while "7.6.62" becomes 7662 and fails. Only type "1" hosts
            // can be true.
            int iHostVer = Convert.ToInt32(App.hostVersion.Replace(".", "").Trim());
            if (App.hostOsType == "1" && iHostVer >= 7663)
            {
                return true;
            }
            return false;
        }
        

        private bool VersionCheckForListJson()
        {
            // && binds tighter than ||, so the last line groups as (level >= 2 and type "6") or
            // type "4". A type "4" host therefore passes at any level, while types "1", "2" and
            // "6" need levels 2, 6 and 2.
            if ((App.m_iFTHostVersion >= 2 && App.hostOsType == "1") ||  //windows
                (App.m_iFTHostVersion >= 6 && App.hostOsType == "2") || //MAC
                (App.m_iFTHostVersion >= 2 && App.hostOsType == "6" || App.hostOsType == "4"))//linux & Android
            {
                return true;
            }

            return false;
        }

        public bool VersionCheckForUdpSupport()
        {
            // Setting disable_ftp2p to "1" in the General Settings section turns UDP off for every
            // host before any level is checked.
            IniFile obj = new IniFile("RPCSettings.ini");
            string isftp2pdisable = obj.Read("disable_ftp2p", "General Settings");
            // With UDP allowed, the levels needed are 5 for type "1", 8 for "2", 2 for "4" and 3
            // for "6". Other types are false.
            if (isftp2pdisable != "1")
            {
                if (App.hostOsType == "1" && App.m_iFTHostVersion >= 5) //windows
                {
                    return true;
                }
                if (App.hostOsType == "2" && App.m_iFTHostVersion >= 8) //MAC
                {
                    return true;
                }
                if (App.hostOsType == "4" && App.m_iFTHostVersion >= 2) //Android
                {
                    return true;
                }
                if (App.hostOsType == "6" && App.m_iFTHostVersion >= 3) //linux
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Uses the same thresholds as VersionCheckForUdpSupport but has no type "4" branch and no
        /// INI switch. A type "4" host can therefore support UDP without UDP dual engine.
        /// </summary>
        public bool VersionCheckForUdpDualEngine()
        {
            if (App.hostOsType == "1" && App.m_iFTHostVersion >= 5) //windows
            {
                return true;
            }
            if (App.hostOsType == "2" && App.m_iFTHostVersion >= 8) //MAC
            {
                return true;
            }
            if (App.hostOsType == "6" && App.m_iFTHostVersion >= 3) //linux
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Matches VersionCheckForUdpSupport except that type "2" needs level 10 instead of 8, and
        /// it does not read the INI switch.
        /// </summary>
        public bool VersionCheckForUDPReconnectionSupport()
        {
            if (App.hostOsType == "1" && App.m_iFTHostVersion >= 5) //windows
            {
                return true;
            }
            if (App.hostOsType == "2" && App.m_iFTHostVersion >= 10) //MAC
            {
                return true;
            }
            if (App.hostOsType == "4" && App.m_iFTHostVersion >= 2) //Android
            {
                return true;
            }
            if (App.hostOsType == "6" && App.m_iFTHostVersion >= 3) //linux
            {
                return true;
            }

            return false;
        }

        public bool VersionCheckForMultipleTransferSupport()
        {
            try
            {
                // Digits are joined the same way as in VersionCheckForOptimizedDeleteSupport, so
                // "7.6.78" becomes 7678 and "5.1.10" becomes 5110. A version string with
                // characters other than digits and dots makes Convert.ToInt32 throw, which the
                // catch below turns into false.
                int iHostVer = Convert.ToInt32(App.hostVersion.Replace(".", "").Trim());

                // For products "RPC" and "RD", an Attended value of "1" in the host's section
                // raises the type "1" minimum from 7677 to 7678. Types "2" and "6" need 7729 and
                // 5110 either way.
                if (App.strProductname == "RPC" || App.strProductname == "RD")
                {
                    IniFile obj = new IniFile("RPCSettings.ini");
                    string isattended = obj.Read("Attended", App.hostMacID);
                    if (isattended == "1")
                    {
                        if ((App.hostOsType == "1" && iHostVer >= 7678) ||
                            (App.hostOsType == "2" && iHostVer >= 7729) ||
                            (App.hostOsType == "6" && iHostVer >= 5110))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        if ((App.hostOsType == "1" && iHostVer >= 7677) ||
                            (App.hostOsType == "2" && iHostVer >= 7729) ||
                            (App.hostOsType == "6" && iHostVer >= 5110))
                        {
                            return true;
                        }
                    }
                }
                else if (App.strProductname =="Helpdesk")
                {
                    // For Helpdesk only types "1" and "2" can qualify, at 7679 and 7730. Any other
                    // product name falls through to false.
                    if ((App.hostOsType == "1" && iHostVer >= 7679) ||
                        (App.hostOsType == "2" && iHostVer >= 7730))
                    {
                        return true;
                    }
                }
            }

            catch (Exception ex)
            {
                // Failures are logged and the method returns false, so a bad version string means
                // no multiple-transfer support.
                RPCFTLog.WriteLogFile("E @ VersionCheckForMultipleTransferSupport : " + ex.ToString());
            }
            return false;
        }

        public bool VersionCheckForMultipleFTConnectionIDChange()
        {
            // False only for a type "1" host below level 9. Every other OS type is true at any
            // level.
            if (App.hostOsType == "1" && App.m_iFTHostVersion < 9) //windows
            {
                return false;
            }

            return true;
        }

        public bool VersionCheckForSupportJsonEnum()
        {
            // JSON enum support needs level 8 for type "1", 11 for "2", 2 for "4" and 5 for "6".
            // Other types are false.
            if (App.hostOsType == "1" && App.m_iFTHostVersion >= 8) //windows
            {
                return true;
            }
            if (App.hostOsType == "2" && App.m_iFTHostVersion >= 11) //MAC
            {
                return true;
            }
            if (App.hostOsType == "4" && App.m_iFTHostVersion >= 2) //Android
            {
                return true;
            }
            if (App.hostOsType == "6" && App.m_iFTHostVersion >= 5) //linux
            {
                return true;
            }

            return false;
        }

        //supported only for win & mac os
        public bool VersionCheckForPortNumberMultipleLanConnection()
        {
            // Type "1" needs level 8, while a type "2" host qualifies at any level.
            if (App.hostOsType == "1" && App.m_iFTHostVersion >= 8) //windows
            {
                return true;
            }

            if (App.hostOsType == "2") //MAC
            {
                return true;
            }

            return false;
        }

        public bool VersionCheckForDynamicClientServerSupport()
        {
            // Setting disable_ftlan to "1" in General Settings logs the value and turns the
            // feature off before the level is checked. Otherwise only type "1" at level 9 or above
            // qualifies.
            IniFile obj = new IniFile("RPCSettings.ini");
            string isDisableDynamicLAN = obj.Read("disable_ftlan", "General Settings");
            if (isDisableDynamicLAN == "1")
            {
                RPCFTLog.WriteLogFile("disable_ftlan : "+ isDisableDynamicLAN);
                return false;
            }

            if (App.hostOsType == "1" && App.m_iFTHostVersion >= 9) //windows
            {
                return true;
            }

            return false;
        }

        public bool VersionCheckForDynamicBestProxySupport()
        {
            // Uses the same type "1" level-9 test as VersionCheckForDynamicClientServerSupport but
            // ignores the disable_ftlan switch.
            if (App.hostOsType == "1" && App.m_iFTHostVersion >= 9) //windows
            {
                return true;
            }

            return false;
        }

        public bool VersionCheckForSpeedCheckSupport()
        {
            // Only type "1" hosts at level 17 or above qualify; every other type is false.
            if (App.hostOsType == "1" && App.m_iFTHostVersion >= 17) //windows
            {
                return true;
            }

            return false;
        }
        public bool VersionCheckForLanACKAfterConnectionSupport()
        {
            // Only type "1" hosts at level 13 or above qualify.
            if (App.hostOsType == "1" && App.m_iFTHostVersion >= 13)
            {
                return true;
            }
            return false;
        }

        public bool VersionCheckForViewHiddenFilesSupport()
        {
            // Type "1" needs level 15 and type "2" needs level 14.
            if (App.hostOsType == "1" && App.m_iFTHostVersion >= 15)
            {
                return true;
            }
            if (App.hostOsType == "2" && App.m_iFTHostVersion >= 14)
            {
                return true;
            }

            return false;
        }

        public bool VersionCheckForJsonFileDetailsSupport()
        {
            // Only type "1" hosts at level 16 or above qualify.
            if (App.hostOsType == "1" && App.m_iFTHostVersion >= 16)//Win
            {
                return true;
            }

            return false;
        }

        public bool VersionCheckForModernTerminal()
        {
            // A viewer OS version below 10 turns this off before the host is even considered.
            if (App.ftViewerOSVersion < 10)
            {
                return false;
            }

            return VersionCheckForHostModernTerminalSupport();
        }

        public bool VersionCheckForHostModernTerminalSupport()
        {
            // Type "1" needs level 18 and type "6" needs level 6126. Any other host type is false.
            if (App.hostOsType == "1")//Win
            {
                return App.m_iFTHostVersion >= 18;
            }
            if (App.hostOsType == "6")//Linux
            {
                return App.m_iFTHostVersion >= 6126;
            }

            return false;
        }

        /// <summary>
        /// Connects the main websocket through the proxy and, on success, registers it with
        /// SocketCommunication. On failure it hands off to TimeOutForWS. It blocks the calling
        /// thread for up to about 20 seconds while it waits.
        /// </summary>
        public void InitializeClientSocketForWebSocket(bool Suitelaunch = false)
        {
            try
            {
                // Both flags are cleared at the start so that readers, including the wait loop in
                // StartParallel_SecTCPConnection, see only this attempt's outcome.
                IsWSConnSuccess = false;
                WSFailed = false;

                // App.suiteLaunch is cleared unless the call is a suite launch, and is never set
                // to true here.
                if (Suitelaunch == false)
                {
                    App.suiteLaunch = false;
                }

                //Proxy empty then send TCP as 1st attemp
                if (App.proxy == string.Empty)
                {
                    // With no proxy no socket is created. connType still records 4 for a suite
                    // launch and 2 otherwise, and WSFailed is left true while IsWSConnSuccess
                    // stays false.
                    if (Suitelaunch)
                    {
                        App.connType = 4;
                    }
                    else
                    {
                        App.connType = 2;
                    }
                    WSFailed = true;
                    return;
                }
                string strUrl = string.Empty;
                string ownerid = string.Empty;
                bool isHelpdesk = false;

                if (App.strProductname == "Helpdesk")
                {
                    isHelpdesk = true;
                }

                // The token owner is left empty when the proxy topic equals the host description.
                // It is also empty when OwnerTopicID matches the proxy topic or is null or empty.
                // Only in the remaining case is OwnerTopicID sent as token_owner.
                if (string.Compare(App.proxyTopic, App.hostdesc) == 0) //protopic and hostdesc will be same then token id should be empty.
                {
                    ownerid = string.Empty;
                }
                else
                {
                    //If OwnerTopicID equals to proxytopic or OwnerTopicID is null or empty then send ownerid is empty in strUrl.
                    if (string.Compare(OwnerTopicID, App.proxyTopic) == 0 || string.IsNullOrEmpty(OwnerTopicID))
                    {
                        ownerid = string.Empty;
                    }
                    else
                    {
                        ownerid = OwnerTopicID;
                    }
                }

                // The two URLs differ only in the connection index suffix. strUrl2 is a field, and
                // StartParallel_SecTCPConnection later uses it to open the second socket.
                strUrl = GetViewerWebsocketUrl(isHelpdesk, App.proxyTopic, ownerid, "");
                strUrl2 = GetViewerWebsocketUrl(isHelpdesk, App.proxyTopic, ownerid, "2");

                RPCFTLog.WriteLogFile("wss url 1 :[" + strUrl + "]");
                RPCFTLog.WriteLogFile("wss url 2 :[" + strUrl2 + "]");

                IniFile obj = new IniFile("RPCSettings.ini");
                string proxyaddress = string.Empty;
                string proxyip = string.Empty;
                string proxyport = string.Empty;
                string proxyusernm = string.Empty;
                string proxypasswrd = string.Empty;
                string proxyStr = string.Empty;
                // Only proxy types "1" and "2" read proxy settings. proxyStr is built only when
                // proxyip is set, but the username and password are still passed even when
                // proxyStr stays empty.
                string proxyType = obj.Read("proxytype", "Proxy Settings");

                if (proxyType == "1" || proxyType == "2")
                {
                    proxyip = obj.Read("proxyip", "Proxy Settings");
                    proxyport = obj.Read("proxyport", "Proxy Settings");
                    proxyusernm = obj.Read("username", "Proxy Settings");
                    proxypasswrd = obj.Read("password", "Proxy Settings");
                    if (string.IsNullOrEmpty(proxyip) == false)
                    {
                        proxyStr = "http://" + proxyip + ":" + proxyport;
                    }
                }

                // An existing socket that is still connected is reused. A missing or disconnected
                // one is replaced by a new client with index 0.
                if (webSock == null)
                {
                    webSock = new RPCNinjaWebSocketClient(strUrl, proxyStr, proxyusernm, proxypasswrd, 0);
                    RPCFTLog.WriteLogFile("new websocket.");
                }
                else if (webSock.isConnected == false)
                {
                    webSock = new RPCNinjaWebSocketClient(strUrl, proxyStr, proxyusernm, proxypasswrd, 0);
                    RPCFTLog.WriteLogFile("websocket reconnection.");
                }
                else
                {
                    RPCFTLog.WriteLogFile("old websocket connection.");
                }

                // Polls every 200 ms and logs on the 1st, 11th, 21st and later passes. On the
                // 100th pass it breaks before sleeping, so the wait is 99 sleeps, about 19.8
                // seconds.
                int timercount = 0;
                while (webSock.isConnected == false)
                {
                    timercount++;
                    if (timercount % 10 == 1)
                    {
                        RPCFTLog.WriteLogFile("WSFailed");
                    }
                    if (timercount == 100)
                    {
                        RPCFTLog.WriteLogFile("WebSock 20 secs Timeout");
                        break;
                    }
                    //wait for proper connection in 20 secs.
                    Thread.Sleep(200);
                }

                // The socket is checked again after the loop, since it may have connected during
                // the last sleep or the loop may have ended on the timeout.
                if (webSock.isConnected )
                {
                    IsWSConnSuccess = true;

                    // Dispatcher.Invoke waits until the UI thread has applied the opacity change,
                    // so this worker thread blocks briefly here.
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(delegate ()
                    {
                        // Code to execute in UI thread
                        FTGrid.Opacity = 1; // Your UI changes go here
                    }));

                    RPCFTLog.WriteLogFile("Websocket connection established.");
                    
                    // The socket is registered before connType changes and before the main channel
                    // thread starts, so the code that follows can already send through
                    // SocketCommunication.
                    SocketCommunication.GetInstance.SetSocketObject(webSock);

                    // A suite launch sets connType 4. Any other launch sets 2, except in the
                    // Printer module, where connType keeps its current value.
                    if (Suitelaunch)
                    {
                        App.connType = 4; //for websocket
                    }
                    else if (App.ViewerModule != ModuleType.Printer)
                    {
                        App.connType = 2; //for websocket
                    }
                    if (App.ViewerModule == ModuleType.FT)
                    {
                        // Update multiple transfer logs UI textblock with required message
                        UpdateMultipleTransferLogsUI("Connected");

                       LaunchMainChannelStringThread();

                        UpdateConnectionStatus("");
                    }

                        RPCFTLog.WriteLogFile("SuiteReconnect: false");
                    // Success clears App.SuiteReconnect and marks the connection as established
                    // before the disconnect handler is attached.
                    App.SuiteReconnect = false;
                    Connectionestablished = true;
                    // webSock_onDisconnected removes itself when it runs, so each successful
                    // connection attaches it again here.
                    webSock.onDisconnected += webSock_onDisconnected;
                    // Session start and end reporting runs only for FT or CommandLine viewers on
                    // connType 4.
                    if ((App.ViewerModule == ModuleType.FT || App.ViewerModule == ModuleType.CommandLine) && App.connType == 4)
                    {
                        CheckPreviousEndSessionAndCurrentStartTime();
                    }
                }
                else
                {
                    // The failure message reaches the transfer log UI only for an FT viewer on a
                    // launch that is not a suite launch.
                    if(App.ViewerModule == ModuleType.FT && Suitelaunch == false)
                    {
                        UpdateMultipleTransferLogsUI("Connection failed");
                    }
                  
                    RPCFTLog.WriteLogFile("SuiteReconnect : "+ Suitelaunch.ToString() +" - WS Failed");
                    App.SuiteReconnect = false;
                    Connectionestablished = false;
                    // TimeOutForWS closes the socket and may start suite reconnection, depending
                    // on connType and IsViewerFTReconnection.
                    TimeOutForWS();
                }
            }

            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown. The flags keep whatever values were set
                // before the failure.
                RPCFTLog.WriteLogFile("E @ InitializeClientSocketForWebSocket : " + ex.ToString());
            }
        }

        public string GetViewerWebsocketUrl(bool isheldesk, string susername, string stokenowner, string conindex)
        {
            string url = string.Empty;
            
            string helpdesk = string.Empty;
            string tokenowner = string.Empty;
            string _ft = string.Empty;
            string ping = string.Empty;

            // The helpdesk flag goes after auth and before token, and is left out entirely for
            // other products.
            if (isheldesk)
            {
                helpdesk = "&helpdesk=yes";
            }

            // username comes first and has no leading ampersand because it opens the query string.
            string username = "username=" + susername;

            // token_owner is sent only when an owner was given; an empty or null owner leaves the
            // parameter out.
            if (string.IsNullOrEmpty(stokenowner) == false)
            {
                tokenowner = "&token_owner=" + stokenowner;
            }

            // conindex "" gives "_ft" and "2" gives "_ft2" ("_ftcl"/"_ftcl2" for command line,
            // "_print" for the printer, as the host registers it). It
            // is appended with no separator, so machine_id "M1" is sent as "M1_ft2".
            _ft = "_ft" + conindex;

            if (App.ViewerModule == ModuleType.CommandLine)
            {
                _ft = "_ftcl" + conindex;
            }
            else if (App.ViewerModule == ModuleType.Printer)
            {
                _ft = "_print";
            }

            ping = "&ping=yes";
            string action = "&action=connect_to_host_machine";
            // Only the machine id is percent-encoded. The username, token owner and token are
            // appended exactly as given.
            string machine_id = "&machine_id=" + Uri.EscapeDataString(App.connFromMacIdOrHostdesc);
            string auth = "&auth=true";
            string token = "&token=" + App.token;
            // string.Format gets a single argument with no format items here, so the result is the
            // plain concatenation of the parts.
            url = string.Format("wss://" + App.proxy + "/proxy/connect?"
          + username
          + tokenowner
          + action
          + machine_id
          + _ft
          + ping
          + auth

          + helpdesk

          + token
          ); ;

            return url;
        }

        /// <summary>
        /// Marks the websocket as failed, logs whether the proxy answers a ping, closes the socket
        /// and, for a first websocket attempt, starts suite reconnection on a new thread.
        /// </summary>
        private void TimeOutForWS()
        {
            RPCFTLog.WriteLogFile("WebSock Timeout");
            WSFailed = true;

            try
            {
                //check proxy status when websocket failed
                bool AgentStatus = App.PingHost(App.proxy);
                RPCFTLog.WriteLogFile("TimeOutForWS Ping to Proxy : " + App.proxy + " is " + AgentStatus.ToString());
            }
            catch (Exception)
            {

            }

            try
            {
                if (webSock != null)
                {
                    //close websocket connection
                    webSock.CloseConnection();
                }
            }
            catch (Exception)
            {

            }

            // Suite reconnection starts only when connType is 2 and this failure is not part of a
            // viewer FT reconnection. IsFirstConnectionShiftToSuiteFT marks that handoff.
            if (App.connType == 2 && !(IsViewerFTReconnection)) // for first attempt of websocket
            {
                IsFirstConnectionShiftToSuiteFT = true;
                SuiteReconnectionThread = new Thread(StartSuiteReconnection);
                if (SuiteReconnectionThread != null)
                {
                    SuiteReconnectionThread.Start();
                }
            }

            // The reconnection flag is cleared on every path, so the next timeout is treated as a
            // fresh attempt.
            IsViewerFTReconnection = false;
        }

        /// <summary>
        /// One-shot timer callback that runs on a thread-pool thread. It sets WSFailed only if the
        /// second socket is missing or still not connected when the timer fires.
        /// </summary>
        private void TimeOutForWS_Con2(Object state)
        {
            if (webSock2 == null || webSock2.isConnected == false)
            {
                RPCFTLog.WriteLogFile("WebSock Timeout");
                WSFailed = true;

                try
                {
                    if (webSock2 != null)
                    {
                        //close websocket connection
                        webSock2.CloseConnection();
                    }
                }
                catch (Exception)
                {

                }
            }
            else
            {
                // Runs when the second socket connected before the 20000 ms timer fired. The timer
                // is not cancelled on success, so this line is still logged.
                RPCFTLog.WriteLogFile("WebSock 2 Connection Success : timeout check");
            }

        }

        /// <summary>
        /// Opens the second websocket with strUrl2 and client index 2, waits for it, then registers
        /// it as the second SocketCommunication channel and starts its keep-alive thread.
        /// </summary>
        public void StartParallel_SecTCPConnection()
        {
            try
            {
                IniFile obj = new IniFile("RPCSettings.ini");
                string proxyType = obj.Read("proxytype", "Proxy Settings");

                string proxyStr = string.Empty;
                string proxyusernm = string.Empty;
                string proxypasswrd = string.Empty;
                // Proxy settings are read the same way as for the first socket, so both sockets go
                // through the same proxy.
                if (proxyType == "1" || proxyType == "2")
                {
                    string proxyip = obj.Read("proxyip", "Proxy Settings");
                    string proxyport = obj.Read("proxyport", "Proxy Settings");
                    proxyusernm = obj.Read("username", "Proxy Settings");
                    proxypasswrd = obj.Read("password", "Proxy Settings");
                    if (string.IsNullOrEmpty(proxyip) == false)
                    {
                        proxyStr = "http://" + proxyip + ":" + proxyport;
                    }
                }
                // As with the first socket, a connected webSock2 is reused and a missing or
                // disconnected one is replaced.
                if (webSock2 == null)
                {
                    webSock2 = new RPCNinjaWebSocketClient(strUrl2, proxyStr, proxyusernm, proxypasswrd,2);
                    RPCFTLog.WriteLogFile("new websocket 2.");
                }
                else if (webSock2.isConnected == false)
                {
                    webSock2 = new RPCNinjaWebSocketClient(strUrl2, proxyStr, proxyusernm, proxypasswrd,2);
                    RPCFTLog.WriteLogFile("websocket 2 reconnection.");
                }
                else
                {
                    RPCFTLog.WriteLogFile("old websocket 2 connection.");
                }

                RPCFTLog.WriteLogFile("Waiting for websocket 2 connection.");
                // The period of Timeout.Infinite makes the timer fire once, after 20000 ms.
                System.Threading.Timer TimeOutTimer = new System.Threading.Timer(TimeOutForWS_Con2, null, 20000, System.Threading.Timeout.Infinite);
                // The loop ends only when webSock2 connects or WSFailed becomes true.
                // TimeOutForWS_Con2 sets WSFailed after 20000 ms, and only if webSock2 is still
                // not connected at that point.
                while (webSock2.isConnected == false)
                {
                    // WSFailed is shared with the first socket's code. A true value on entry ends
                    // this loop at once.
                    if (WSFailed)
                    {
                        break;
                    }
                    
                    //wait for proper connection in 20 secs.
                    Thread.Sleep(150);
                }
                // Keeps the timer object reachable until the loop has finished, so it cannot be
                // collected before its callback fires.
                GC.KeepAlive(TimeOutTimer);

                if (WSFailed == false)
                {
                    IsWSConnSuccess = true;
                    RPCFTLog.WriteLogFile("Websocket 2 connection established.");
                    // The second socket is registered as its own channel, separate from the first.
                    SocketCommunication.GetInstance.SetSecondSocketObject(webSock2);
                    Connectionestablished = true;

                    UpdateConnectionStatus("");

                    // The same handler serves both sockets, so a drop on the second socket also
                    // closes the first and starts reconnection.
                    webSock2.onDisconnected += webSock_onDisconnected;
                    if(App.connType == 2 || App.connType == 4)
                    {
                        //send dummy byte to check all network path working or NOT.
                        byte[] buffer = new byte[1] { 171 };
                        // For websocket connection types 2 and 4, one byte is sent on channel 1,
                        // and IsWebSocketFreeDic[1] is set to false to mark the channel busy.
                        SocketCommunication.GetInstance.Send(buffer, 1, 1, false);
                        App.IsWebSocketFreeDic[1] = false;

                        // Any keep-alive thread still running from an earlier connection is
                        // aborted before a new one starts, so only one runs for channel 1.
                        if (WebSockDummyThread2 != null && WebSockDummyThread2.IsAlive)
                            WebSockDummyThread2.Abort();

                        WebSockDummyThread2 = new Thread(DummyThreadForWebsocket2);
                        WebSockDummyThread2.SetApartmentState(ApartmentState.STA);
                        WebSockDummyThread2.Start();
                    }
                }
                else
                {
                    // On a timeout, App.SuiteReconnect and Connectionestablished are cleared.
                    // Unlike the first socket, no TimeOutForWS handoff happens here.
                    RPCFTLog.WriteLogFile("SuiteReconnect: false - WS Failed in Websocket 2");
                    App.SuiteReconnect = false;
                    Connectionestablished = false;
                }
            }
            catch (Exception ex)
            {
                // Unlike InitializeClientSocketForWebSocket, this method logs the exception and
                // then rethrows it to the caller.
                RPCFTLog.WriteLogFile("Exception while starting the second connection : " + ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Keep-alive loop for channel 1. Every WAIT_20_SECONDS, while the FT UI is open, it sends
        /// one byte if the channel is free. It stops when the second socket is disconnected or a
        /// send throws.
        /// </summary>
        public void DummyThreadForWebsocket2()
        {
            try
            {
                Thread.Sleep(WAIT_20_SECONDS);
                while (App.IsFTUIOpen)
                {
                    try
                    {
                        // The byte is sent only when GetIsWebSocketFree(1) reports the channel as
                        // free. While a transfer uses the channel, the loop just sleeps again.
                        if (App.GetIsWebSocketFree(1))
                        {
                           
                            //send dummy byte to check all network path working or NOT.
                            if (SocketCommunication.GetInstance.CheckIfWebSock2Connected())
                            {
                                byte[] buffer = new byte[1] { 171 };
                                SocketCommunication.GetInstance.Send(buffer, 1, 1, false);
                            }
                            else
                            {
                                //break from the thread
                                RPCFTLog.WriteLogFile("Dual Engine Websocket is disconnected so break");
                                break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any error in one pass ends the thread instead of retrying.
                        RPCFTLog.WriteLogFile("E @ DummyThreadForWebsocket2 : " + ex.ToString());
                        break;
                    }

                    if (App.TestingLogEnable)
                        RPCFTLog.WriteLogFileWSstring("IsWebSocket2Free : " + App.GetIsWebSocketFree(1).ToString());
                    Thread.Sleep(WAIT_20_SECONDS);
                }
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Runs when either socket reports a disconnect. It closes both sockets, logs the proxy's
        /// ping state and, for FT viewers, starts reconnection.
        /// </summary>
        private void webSock_onDisconnected(object sender, EventArgs e)
        {
            count++;
            // The handler is removed from webSock whichever socket raised the event, because the
            // sender argument is not read. It is removed before the dynamic LAN check, so even an
            // ignored disconnect detaches it.
            webSock.onDisconnected -= webSock_onDisconnected;

            // In dynamic LAN client or server mode a proxy disconnect is only logged, and both
            // sockets are left as they are.
            if (lanConnectionType == LanConnectionType.dynamicclient || lanConnectionType == LanConnectionType.dynamicserver)
            {
                RPCFTLog.WriteLogFile("Ignore WebSock Disconnection on host end");
                return;
            }

            // Both sockets are closed, because a drop on either one ends the session.
            if (webSock != null)
            {
                //close websocket connection
                webSock.CloseConnection();
            }
            
            if (webSock2 != null)
            {
                //close websocket2 connection
                webSock2.CloseConnection();
            }
            

            RPCFTLog.WriteLogFile("WebSock Disconnected on host end.");

            try
            {
                //check proxy status when websocket is closed
                bool AgentStatus = App.PingHost(App.proxy);
                RPCFTLog.WriteLogFile("Ping to Proxy : " + App.proxy + " is " + AgentStatus.ToString());
            }
            catch (Exception)
            {

            }

            // Nothing more happens for connType 5 or after an authentication failure; the sockets
            // are only closed and the ping logged.
            if (App.connType != 5 && !App.AuthFailed)
            {
                // The end time is sent only when UpdateSessionStartTime recorded a session id
                // (IsStartSession) during a suite-launched FT session.
                if (IsStartSession && App.suiteLaunch && App.ViewerModule == ModuleType.FT)
                {
                    // send end session time to API during normal websocket disconnection
                    UpdateSessionEndTime(false);
                }

                bool bShowPopup = false;

                // The dispatcher call runs on the UI thread and blocks this handler until it
                // finishes. CommandLine viewers get their UI updated here.
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(delegate ()
                {
                    if (App.ViewerModule == ModuleType.FT)
                    {
                        if (bShowPopup)
                        {
                            RPCFTLog.WriteLogFile("Show Connection Failed popup when Host Websocket Disconnected");
                            CommonUtilityFunctions.ShowMsgBox(this, Properties.strings.ReconnectionMessage_Connectionfailed, 0, string.Format(Properties.strings.RemotePCHeader, ProductInfo.Name));
                            Environment.Exit(0);
                            Application.Current.Shutdown();
                            Process.GetCurrentProcess().Kill();
                        }
                    }
                    else if (App.ViewerModule == ModuleType.CommandLine)
                    {
                        RPCFTLog.WriteLogFile("WebSock Disconnected on host end.");
                        this.UpdateCMDUIOnWebSocketDisconnected();
                    }
                }));

                // Only the FT module starts reconnection from this handler.
                if (App.ViewerModule == ModuleType.FT)
                {
                    InitiateReconnection("webSock_onDisconnected", 0, "WebSock Disconnection on host end");
                }
            }
        }

        /// <summary>
        /// Handler for the printer socket. It detaches itself, closes the printer socket and logs
        /// whether the proxy answers a ping, without any reconnection.
        /// </summary>
        private void PrinterwebSock_onDisconnected(object sender, EventArgs e)
        {
            count++;
            PrinterwebSock.onDisconnected -= PrinterwebSock_onDisconnected;
            if (PrinterwebSock != null)
            {
                PrinterwebSock.CloseConnection();
            }
            RPCFTLog.WriteLogFile("Printer WebSock Disconnected on host end.");

            try
            {
                //check proxy status when websocket is closed
                bool AgentStatus = App.PingHost(App.proxy);
                RPCFTLog.WriteLogFile("Ping to Proxy : " + App.proxy + " is " + AgentStatus.ToString());
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Keep-alive loop for channel 0. It works like DummyThreadForWebsocket2 but checks and
        /// sends on the main socket.
        /// </summary>
        public void DummyThreadForWebsocket1()
        {
            try
            {
                Thread.Sleep(WAIT_20_SECONDS);
                while (App.IsFTUIOpen)
                {
                    try
                    {
                        if (App.GetIsWebSocketFree(0))
                        {
                            
                            //send dummy byte to check all network path working or NOT.
                            if (SocketCommunication.GetInstance.CheckIfWebSock1Connected())
                            {
                                byte[] buffer = new byte[1] { 171 };
                                // The last channel argument is 0 here and 1 in
                                // DummyThreadForWebsocket2, which keeps the two loops on separate
                                // channels.
                                SocketCommunication.GetInstance.Send(buffer, 1, 0, false);
                            }
                            else
                            {
                                //break from the thread
                                RPCFTLog.WriteLogFile("Main Websocket is disconnected so break");
                                break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        RPCFTLog.WriteLogFile("E @ DummyThreadForWebsocket1 : " + ex.ToString());
                        break;
                    }
                    if (App.TestingLogEnable)
                        RPCFTLog.WriteLogFileWSstring("IsWebSocket1Free : " + App.GetIsWebSocketFree(0).ToString());
                    Thread.Sleep(WAIT_20_SECONDS);
                }
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Starts session time reporting on a new STA thread, so the websocket connect path does
        /// not wait for the web calls. Performance viewer FT sessions skip it.
        /// </summary>
        private void CheckPreviousEndSessionAndCurrentStartTime()
        {
            try
            {
                if (App.IsPerformanceViewerFT)
                {
                    RPCFTLog.WriteLogFile("Ignore Session start api call for performance viewer FT");
                    return;
                }
                // A reporting thread still running from an earlier connection is aborted before
                // the new one starts.
                if (UpdateSessionTimeToWebThread != null && UpdateSessionTimeToWebThread.IsAlive)
                    UpdateSessionTimeToWebThread.Abort();

                UpdateSessionTimeToWebThread = new Thread(UpdateSessionTimeToWeb);
                UpdateSessionTimeToWebThread.SetApartmentState(ApartmentState.STA);
                UpdateSessionTimeToWebThread.Start();
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ CheckPreviousEndSessionAndCurrentStartTime : "+ ex.ToString());
            }
        }

        private void UpdateSessionTimeToWeb()
        {
            try
            {
                RPCFTLog.WriteLogFile("Before UpdateSessionTimeToWeb");
                // Runs for suite launches on connType 3 that are not suite reconnects, and for any
                // connType 4 session.
                if ((App.suiteLaunch && App.SuiteReconnect == false && App.connType == 3) ||
                        App.connType == 4)//suitelaunch
                {
                    // Helpdesk and hosts below the session-id version threshold get no session
                    // reporting.
                    if (VersionCheckForSessionId() >= 0 && App.strProductname != "Helpdesk")
                    {
                        IniFile obj = new IniFile("RPCSettings.ini");
                        string cmdtype = string.Empty;
                        if (App.ViewerModule == ModuleType.CommandLine)
                        {
                            cmdtype = "_CMD";
                        }
                        // CommandLine sessions use keys with a "_CMD" suffix, for example
                        // PreviousEndTime_CMD, so FT and command-line session records stay
                        // separate in General Settings.
                        string previousendtime = "PreviousEndTime" + cmdtype;
                        string previoussessionid = "PreviousSessionId" + cmdtype;
                        string previousEndTime = obj.Read(previousendtime, "General Settings");
                        string previousSessionId = obj.Read(previoussessionid, "General Settings");

                        // When a previous end time and session id are both stored, that earlier
                        // session is closed on the API before the new start time is sent.
                        if (string.IsNullOrEmpty(previousEndTime) == false && string.IsNullOrEmpty(previousSessionId) == false)
                        {
                            RPCFTLog.WriteLogFile("Previous End Session time update before start");
                            UpdateSessionEndTime(true);
                        }

                        // The start-time call runs on yet another STA thread. Any earlier one is
                        // aborted first, as with the reporting thread above.
                        if (UpdateSessionStartTimeThread != null && UpdateSessionStartTimeThread.IsAlive)
                            UpdateSessionStartTimeThread.Abort();

                        UpdateSessionStartTimeThread = new Thread(UpdateSessionStartTime);
                        UpdateSessionStartTimeThread.SetApartmentState(ApartmentState.STA);
                        UpdateSessionStartTimeThread.Start();
                    }
                }
                RPCFTLog.WriteLogFile("After UpdateSessionTimeToWeb");
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ UpdateSessionTimeToWeb : " + ex.ToString());
            }
        }

        /// <summary>
        /// Posts the session start to the web API and stores the returned session id. Setting
        /// IsStartSession lets webSock_onDisconnected later send the end time.
        /// </summary>
        private void UpdateSessionStartTime()
        {
            try
            {
                RPCFTLog.WriteLogFile("Before UpdateSessionStartTime");
                if (App.connType == 2 || App.connType == 4)//websocket
                {
                    // UpdateSessionStartTimeEvent runs first only for websocket connection types 2
                    // and 4 with module value 0, before the post data is built.
                    if (App.ViewerModule == 0)//RDM + Suite viewer
                    {
                        RPCFTLog.WriteLogFile("Wait UpdateSessionStartTime Start");
                        UpdateSessionStartTimeEvent();
                        RPCFTLog.WriteLogFile("Wait UpdateSessionStartTime End");
                    }
                }

                string url = APIURLS.GetWebUrl(WebUrlEnum.UpdateStartTime);
                string postdata = GetSessionStartTimePostData();

                // The WEBAPICALL is constructed with 30 * 1000, and the post is sent as
                // form-encoded UTF-8.
                WEBAPICALL w = new WEBAPICALL(30 * 1000);
                string response = string.Empty;
                string contentType = "application/x-www-form-urlencoded; charset=utf-8";
                string strJsonRes = "";
                string strAPIResult = "";
                if (w.ExecutePostURL(url, postdata, contentType, ref response, ref strJsonRes, ref strAPIResult))
                {
                    string sessionid = string.Empty;
                    // If deserialization throws, oResp stays this empty instance. A JSON null
                    // reply makes it null, which the null-conditional checks below handle.
                    StartTimeAPIV4 oResp = new StartTimeAPIV4();
                    try
                    {
                        oResp = JsonConvert.DeserializeObject<StartTimeAPIV4>(response);
                    }
                    catch (Exception ex)
                    {

                    }

                    // A session id is taken only when status is "OK", code is 200 and message is
                    // present. Any other reply leaves the id empty.
                    if (oResp?.status == "OK" && oResp?.code == 200 && oResp?.message != null)
                    {
                        sessionid = oResp.message.log_session_id;
                    }

                    RPCFTLog.WriteLogFile("response = " + response + " session id = " + sessionid);
                    if (string.IsNullOrEmpty(sessionid) == false)
                    {
                        IniFile obj = new IniFile("RPCSettings.ini");
                        // Module value 0 stores the id as FTSessionID and CommandLine stores it as
                        // CMDSessionID, both in the host's section. Other modules store nothing
                        // but still set IsStartSession.
                        if (App.ViewerModule == 0)
                        {
                            obj.Write("FTSessionID", sessionid, App.hostMacID);
                        }
                        else if (App.ViewerModule == ModuleType.CommandLine)
                        {
                            obj.Write("CMDSessionID", sessionid, App.hostMacID);
                        }
                        IsStartSession = true;
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile("Start time api given wrong result");
                    }
                }
                RPCFTLog.WriteLogFile("After UpdateSessionStartTime");
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, leaving IsStartSession unchanged, so no end
                // time is sent for a start that failed.
                RPCFTLog.WriteLogFile("E @ UpdateSessionStartTime : " + ex.ToString());
            }
        }
    }
}
