using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Threading;
using ObriTo.Common;

namespace ObriTo
{
    /// <summary>
    /// The compact view's link to the main window that opens it, and the members that the main
    /// window calls on it.
    /// </summary>
    public partial class HostCompactView
    {
        private readonly RemotePCSuit rpcSuit;
        private readonly IniFile ini = new IniFile("RPCSettings.ini");
        private bool PreferenceLoading;
        public InternetErrorWindow IEW;

        public event PropertyChangedEventHandler PropertyChanged;

        public HostCompactView(RemotePCSuit rpcSuit) : this()
        {
            this.rpcSuit = rpcSuit;
        }

        private List<GroupListDataModel> Ent_ObsColGrpHostListData
        {
            get { return rpcSuit.Ent_ObsColGrpHostListData; }
        }

        public bool IsNetWorkAvailable()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }

        /// <summary>
        /// Sends the feedback that the main window has gathered.
        /// </summary>
        public void SendMailThread(bool userClicked)
        {
            rpcSuit.StartFeedbackMail();
        }

        /// <summary>
        /// Fills the group list of the enable-remote-access form from the account's groups.
        /// </summary>
        public void UpdateGroupComboBox()
        {
            GroupCombobox.ItemsSource = rpcSuit.lstGroupNameID?.ToList();
            GroupCombobox.DisplayMemberPath = "team_name";
            if (GroupCombobox.SelectedIndex < 0 && GroupCombobox.Items.Count > 0)
            {
                GroupCombobox.SelectedIndex = 0;
            }
        }

        private static void Refresh(UIElement element)
        {
            element.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() => { }));
        }

        /// <summary>
        /// In service mode the computer must not sleep, or it cannot be reached: offers the
        /// Windows power options.
        /// </summary>
        private void launchPowersettingInfo()
        {
            if (CommonUtilityFunctions.ShowMsgBox(this, "To keep this computer reachable, set it never to sleep in the Windows power options. Open them now?", 3, App.ProductName))
            {
                Process.Start("powercfg.cpl");
            }
        }
    }
}
