using GongSolutions.Wpf.DragDrop;
using Microsoft.Web.WebView2.Core;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using ObbeZa.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.IO.Compression;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Policy;
using System.Security.Principal;
using System.Text;
using System.Timers;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;
using WinForms = System.Windows.Forms;

namespace ObbeZa
{
    /// <summary>
    /// Interaction logic for FileTransferMainUI.xaml
    /// </summary>
    public partial class FileTransferMainUI : Window, IDragSource, INotifyPropertyChanged, IDropTarget

    {
        /// <summary>
        /// Static so every window instance serializes XML access through the same lock.
        /// </summary>
        public static readonly object _lockXMLObject = new object();

        private static StringBuilder sbConsoleText = new StringBuilder();
        private static StringBuilder sbRetainLines = new StringBuilder();
        private static object lockObj = new object();

        /// <summary>
        /// Layout must match the native stock-icon structure; cbSize has to be set to the
        /// marshalled size before the struct is passed to native code.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct SHSTOCKICONINFO
        {
            public uint cbSize;
            public IntPtr hIcon;
            public int iSysIconIndex;
            public int iIcon;
            /// <summary>
            /// Fixed 260-character buffer, so paths longer than that cannot be returned here.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szPath;
        }

        /// <summary>
        /// Field order and sixteen-bit widths must match the native SYSTEMTIME layout because it is
        /// embedded in TIME_ZONE_INFORMATION.
        /// </summary>
        public struct SYSTEMTIME
        {
            public UInt16 Year;
            public UInt16 Month;
            public UInt16 DayOfWeek;
            public UInt16 Day;
            public UInt16 Hour;
            public UInt16 Minute;
            public UInt16 Second;
            public UInt16 Milliseconds;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct TIME_ZONE_INFORMATION
        {
            public int Bias;
            /// <summary>
            /// Time zone names are limited to 32 characters including the terminator.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string StandardName;
            public SYSTEMTIME StandardDate;
            public int StandardBias;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string DaylightName;
            public SYSTEMTIME DaylightDate;
            public int DaylightBias;
        }

        /// <summary>
        /// Display name holds up to 260 characters and type name up to 80, matching the native
        /// buffer sizes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        private struct TerminalSendItem
        {
            public byte MsgType;
            public byte[] Payload;
        }

        private delegate void NoArgDelegate();

        private static Dictionary<string, System.Windows.Media.ImageSource> SpecialIconCollection = new Dictionary<string, System.Windows.Media.ImageSource>();

        private static Dictionary<string, System.Windows.Media.ImageSource> LocalSpecialIconCollection = new Dictionary<string, System.Windows.Media.ImageSource>();

        private static Dictionary<string, String> LocaltoRemoteSpecialIconPathsMapping = new Dictionary<string, String>();

        /// <summary>
        /// Shared across all instances and keyed by remote path; callers touching it from several
        /// threads need to coordinate access.
        /// </summary>
        public static Dictionary<string, List<string>> RightListingCache = new Dictionary<string, List<string>>();

        private static Dictionary<string, System.Windows.Media.ImageSource> RemoteSpecialIconCollection = new Dictionary<string, System.Windows.Media.ImageSource>();

        private static Dictionary<string, RemoteDriveInfo> RemoteComboBoxIconCollection = new Dictionary<string, RemoteDriveInfo>();

        private static int currentPage = 0;

        public static string CurentPath = string.Empty;
        public static object _lockSend75Object = new object();
        public class LanRequestStruct
        {
            public bool ping;

            public bool server;

            public int port;

            public string IP;
        }
        private static Random rand9 = new Random();
        public static readonly object FTLogAPICall_lockObject = new object();
        public static readonly object _lockObject_throttle = new object();

        private static object _lockReconnectionObject = new object();
        public static bool bCloseFT = false;

        private static readonly object _ResumeTransferDictLock = new object();

        /// <summary>
        /// Hides the hidden-items view toggles on both panels and shifts the remaining toolbar
        /// controls left to close the gap they leave.
        /// </summary>
        private void CollapseHiddenItemsToggles()
        {
            LeftTopPanelHideViewBtn.Visibility = Visibility.Collapsed;
            LeftTopViewHideSeparator.Visibility = Visibility.Collapsed;
            // These margins are fixed offsets that assume the hide-view button and its separator
            // are collapsed; changing toolbar layout in XAML means recomputing them together.
            LeftDeleteSeparator.Margin = new Thickness(44, 17, 0, -15);
            LeftTopPanelDeleteBtn.Margin = new Thickness(55, 0, 0, -30);
            LeftRefreshBtnSeparator.Margin = new Thickness(84, 17, 0, -15);
            LocalRefreshborder.Margin = new Thickness(90, 0, 0, -30);
            RightTopPanelViewHideBtn.Visibility = Visibility.Collapsed;
            RightTopViewHideSeparator.Visibility = Visibility.Collapsed;
            // Only the create-folder button is moved on the remote side, using a right margin of
            // 90.
            Remotecreatefolder.Margin = new Thickness(0, 0, 90, 0);
            // The toggle was just collapsed but its IsChecked state still decides the message:
            // checked shows the total count including hidden items, otherwise the non-hidden
            // count. A null toggle counts as unchecked.
            LocalItemsCountMsg = (LeftTopPanelHideViewBtn?.IsChecked ?? false) ? _totalLeftFileFolderCountMsg : _nonHiddenLeftFileFolderCountMsg;
        }
            public static readonly object _lockObject_size = new object();
            public static readonly object _lockObject_filecount = new object();

        public static object _lockLanSecondSendObject = new object();
    }
}
