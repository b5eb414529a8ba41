using ObriTo.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Web.UI;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Newtonsoft.Json;
using FrameworkElement = System.Windows.FrameworkElement;
using Path = System.IO.Path;
using Application = System.Windows.Application;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using System.Windows.Media.Animation;

namespace ObriTo
{
    public partial class RemotePCSuit : Window
    {

                                    #region SelfComputer
                                    #endregion


        #region RenameHost

        /// <summary>
        /// Button version of RenameHost: it takes the new name from the RenameComputer text box
        /// bound to the clicked item. This version also swallows list-update exceptions without
        /// logging, signals the event after the local list update, and clears TobeRenamedList.
        /// </summary>
        private void RenameHost_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                ContextMenuClickedItem.RenameComputerGridHeight = 32;
                ContextMenuClickedItem.RenameError = "";
                Dictionary<string, int> HostNames = new Dictionary<string, int>();
                String NewHostName = String.Empty;
                // Walks every TextBox in the window and keeps the last RenameComputer box whose
                // item has the clicked MachineName. If none matches, the name stays empty and
                // fails the blank check.
                foreach (TextBox item in FindVisualChildren<TextBox>(this))
                {
                    if (item.Name == "RenameComputer")
                    {
                        // A direct cast: a RenameComputer box whose DataContext is not a
                        // GroupListDataModel throws, and the outer catch handles it.
                        if (((GroupListDataModel)item.DataContext).MachineName == ContextMenuClickedItem.MachineName)
                            NewHostName = item.Text.Trim();
                    }
                }

                if (App.OldHostListData.Count() > 0)
                {
                    foreach (KeyValuePair<string, int> item in App.OldHostListData)
                    {
                        if (item.Value == 1)
                        {
                            if (!HostNames.ContainsKey(item.Key.ToLower()))
                                HostNames.Add(item.Key.ToLower(), 1);
                        }
                        else if (item.Value == 2)
                        {
                            if (!HostNames.ContainsKey(item.Key.ToLower()))
                                HostNames.Add(item.Key.ToLower(), 2);

                        }
                    }

                }

                ServerCommunicator ConfObj = new ServerCommunicator(this);
                int HostNameExists = 0;

                if (NewHostName.Trim().ToLower() != ContextMenuClickedItem.MachineName.Trim().ToLower())
                {
                    if (!NewHostName.Trim().Equals(""))
                    {
                        // The text was already trimmed when it was read, so the checks below see
                        // it without surrounding spaces.
                        if(isAlphaNumericSpaceOrUnderscore(NewHostName))
                        {
                            if (NewHostName.Trim().Length >= 1 && NewHostName.Trim().Length <= 50)
                            {
                                if (!HostNames.TryGetValue(NewHostName.ToLower(), out HostNameExists))
                                {
                                    String SendData = string.Empty;
                                    #region SelfComputer
                                    if (ContextMenuClickedItem.SelfComputer == Visibility.Visible)
                                    {
                                        String HID = string.Empty;
                                        HID = ini.Read("HostAT", ini.Read("Username", "DesktopIconClick"));

                                        int HostExst = 0;
                                        if (ConfObj.UpdateHostInfoScript(true, HID, NewHostName.Trim(), ref HostExst))
                                        {
                                            OnlineGridExpanded = false;
                                            ContextMenuClickedItem.RenameGrid = Visibility.Collapsed;
                                            ContextMenuClickedItem.GridHeight = 32;
                                            ContextMenuClickedItem.RenameError = "";

                                            SendData = "{\"message_type\":\"HOST_DETAILS_UPDATE\",\"details\":{\"host_name\":\"" + NewHostName.Trim() + "\"}}";

                                            if (ini.Read("ServiceType", "General Settings").Trim() == "3" && ini.Read("ServiceStarted", "General Settings") == "1")
                                            {
                                                ini.Write("ServiceType", "1", "General Settings");
                                            }
                                            else if (ini.Read("ServiceType", "General Settings").Trim() == "2" && ini.Read("ServiceStarted", "General Settings") == "1")
                                            {
                                                ini.Write("ServiceStarted", "0", "General Settings");                            // Since the service has been initiated, we need to send a total stop request..
                                                ini.Write("ServiceType", "0", "General Settings");
                                                RPCSuiteLog.WriteLogFile("@@@@@@ Stopping Service 16");
                                            }

                                            ini.Write("ScriptHostDesc", NewHostName.Trim(), "RegSettings");
                                            ini.Write("Host Description", NewHostName.Trim(), "RegSettings");

                                            if (ini.Read("ServiceStarted", "General Settings") == "1")
                                            {
                                                if (ini.Read("ServiceType", "General Settings").Trim() == "1")
                                                {
                                                    ini.Write("ServiceType", "3", "General Settings");
                                                }
                                                else
                                                {
                                                    ini.Write("ServiceType", "2", "General Settings");
                                                    ini.Write("ServiceStarted", "1", "General Settings");
                                                }
                                            }
                                            else
                                            {
                                                ini.Write("ServiceType", "2", "General Settings");
                                                ini.Write("ServiceStarted", "1", "General Settings");
                                            }

                                            if (bInternet)
                                            {
                                                try
                                                {
                                                    List<GroupListDataModel> RemainingTabs = Ent_ObsColGrpHostListData.ToList().Where(x => x.Groupinfonumber == Convert.ToInt32(ContextMenuClickedItem.group_info)).ToList();

                                                    string SearchedItemHostName = ContextMenuClickedItem.MachineName;
                                                    if (RemainingTabs != null)
                                                    {
                                                        foreach (GroupListDataModel item in RemainingTabs.ToList())
                                                        {
                                                            GroupListDataModel conItem = item.Children.ToList().FirstOrDefault(x => x.MachineName == SearchedItemHostName);

                                                            if (conItem != null)
                                                                conItem.MachineName = NewHostName;
                                                        }
                                                    }
                                                }
                                                catch (Exception)
                                                {

                                                }
                                            }
                                        }
                                        else
                                        {
                                            // A return here skips the broadcast, the event and the
                                            // TobeRenamedList.Clear at the end.
                                            if (HostExst == 2)
                                            {
                                                Cursor = Cursors.Arrow;

                                                ContextMenuClickedItem.RenameComputerGridHeight = 52;
                                                ContextMenuClickedItem.RenameError = "Computer already exists";
                                                return;
                                            }
                                            else
                                            {
                                                Cursor = Cursors.Arrow;
                                                RPCSuiteLog.WriteLogFile("Updating Host Info Failed");

                                                CommonUtilityFunctions.ShowMsgBox(this, "Unable to Rename, please try later", 1, "");
                                                return;
                                            }

                                        }
                                    }
                                    #endregion
                                    else
                                    {
                                        OnlineGridExpanded = false;
                                        ContextMenuClickedItem.RenameGrid = Visibility.Collapsed;
                                        ContextMenuClickedItem.GridHeight = 32;
                                        ContextMenuClickedItem.RenameError = "";

                                        // Throws when HostVersion is not numeric once its dots are
                                        // removed; the outer catch then shows the error, and
                                        // nothing is broadcast.
                                        Convert.ToInt32((ContextMenuClickedItem.HostVersion).Replace(".", ""));
                                        IniFile iniread = new IniFile("RPCSettings.ini");
                                        string Username = iniread?.Read("Username", "DesktopIconClick");
                                        var tokenid = iniread?.Read(Username, "AT");

                                        SendData = "{\"message_type\":\"MESSAGE_TO\",\"to_machine_id\":\"" + ContextMenuClickedItem.MachineID + "\",\"to_username\":\"" + ContextMenuClickedItem.UserTopic + "\",message_details: {\"type\":\"updatename\",\"hostdesc\":\"" + ContextMenuClickedItem.MachineName + "\",\"newname\":\"" + NewHostName.Trim() + "\",\"viewer_pt\":\"" + tokenid + "\"}}"; ;
                                    }
                                    // Must be written before the event is set at the end of the
                                    // method, so the waiting process finds the message.
                                    ini.Write(ini.Read("Username", "DesktopIconClick"), SendData, "Rename Broadcast");

                                    if (bInternet)
                                    {
                                        try
                                        {
                                            List<GroupListDataModel> RemainingTabs = Ent_ObsColGrpHostListData.ToList().Where(x => x.Groupinfonumber == Convert.ToInt32(ContextMenuClickedItem.group_info)).ToList();

                                            string SearchedItemHostName = ContextMenuClickedItem.MachineName;
                                            if (RemainingTabs != null)
                                            {
                                                foreach (GroupListDataModel item in RemainingTabs.ToList())
                                                {
                                                    GroupListDataModel conItem = item.Children.ToList().FirstOrDefault(x => x.MachineName == SearchedItemHostName);

                                                    if (conItem != null)
                                                        conItem.MachineName = NewHostName;
                                                }
                                            }
                                        }
                                        catch (Exception)
                                        {

                                        }
                                    }

                                    EventWaitHandle RenameEvent = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\RPCRenameHost");
                                    RenameEvent.Set();
                                    RPCSuiteLog.WriteLogFile("Rename event set");
                                    // Cleared only after a rename has been handed off; every
                                    // rejection leaves the list as it was.
                                    TobeRenamedList.Clear();
                                }
                                else
                                {
                                    Cursor = Cursors.Arrow;

                                    ContextMenuClickedItem.RenameComputerGridHeight = 52;
                                    ContextMenuClickedItem.RenameError = "Computer already exists";
                                }
                            }
                            else
                            {
                                Cursor = Cursors.Arrow;

                                ContextMenuClickedItem.RenameComputerGridHeight = 52;
                                ContextMenuClickedItem.RenameError = "Computer name should be between 1-50 characters";
                            }
                        }
                        else
                        {
                            Cursor = Cursors.Arrow;

                            ContextMenuClickedItem.RenameComputerGridHeight = 52;
                            ContextMenuClickedItem.RenameError = "Computer Name Can Only Contain 'a-z', 'A-Z', '0-9',  _, ' and -. ";
                        }
                    }
                    else
                    {
                        Cursor = Cursors.Arrow;

                        ContextMenuClickedItem.RenameComputerGridHeight = 52;
                        ContextMenuClickedItem.RenameError = "Computer name cannot be blank";
                    }
                }
                else
                {
                    Cursor = Cursors.Arrow;

                    ContextMenuClickedItem.RenameComputerGridHeight = 52;
                    ContextMenuClickedItem.RenameError = "Computer already exists";
                }
            }
            catch (Exception ex)
            {
                // Uses 37 here, not the 32 used on success, matching the height TextChanged sets.
                ContextMenuClickedItem.GridHeight = 37;
                RPCSuiteLog.WriteLogFile("error in rename: " + ex.ToString());
                CommonUtilityFunctions.ShowMsgBox(this, "Unable to Rename, please try later", 1, "");
            }
        }

        /// <summary>
        /// Typing again clears a shown error and shrinks the box back to 37.
        /// </summary>
        private void RenameComputer_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Throws if the source is not a FrameworkElement; only a null DataContext, or one of
            // another type, is tolerated.
            GroupListDataModel item = ((e.OriginalSource as FrameworkElement).DataContext as GroupListDataModel);

            if (item != null && item.RenameError != "")
            {
                item.RenameComputerGridHeight = 37;
                item.RenameError = "";
            }
        }
        #endregion

        /// <summary>
        /// Every key is ignored except Enter/Return. Handled stops the key from reaching other
        /// handlers, and RenameHost does its own trimming.
        /// </summary>
        private void RenameComputer_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                String NewHostName = String.Empty;
                NewHostName = ((TextBox)e.OriginalSource).Text;
                if (e.Key != Key.Enter && e.Key != Key.Return)
                {
                    return;
                }
                e.Handled = true;
                RenameHost(NewHostName);
            }
            catch (Exception)
            {

            }
        }


        private void AlwaysOnConnect_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        private void AlwaysOnConnect_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        private void AlwaysOnFT_MouseEnter(object sender, MouseEventArgs e)
        {
            // While the window shows the wait cursor, hover handlers leave the cursor override
            // alone so the busy cursor is not replaced.
            if (Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Hand;
            if (sender is Image)
                (sender as Image).Source = new BitmapImage(new Uri("/Resources/filetransfer-hover.png", UriKind.Relative));
        }

        private void AlwaysOnFT_MouseLeave(object sender, MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Arrow;
            if (sender is Image)
                (sender as Image).Source = new BitmapImage(new Uri("/Resources/filetransfer.png", UriKind.Relative));
        }

        private void close_MouseEnter(object sender, MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Hand;
        }

        private void close_MouseLeave(object sender, MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Arrow;
        }

        internal void LoginButton_MouseEnter(object sender, MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Hand;
        }

        internal void LoginButton_MouseLeave(object sender, MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Arrow;
        }

        internal void TrustedClose_Click(object sender, RoutedEventArgs e)
        {
            Trustedwindow_Grid.Visibility = Visibility.Collapsed;
            SignUpNowGrid.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Also turns on DisableContextMenu while the pointer is over the connect button,
        /// presumably to keep the menu from opening from there; it is cleared again on leave.
        /// Neither flag changes while the wait cursor is shown.
        /// </summary>
        private void ConnectionButton_MouseEnter(object sender, MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
                DisableContextMenu = true;
            }
        }

        private void ConnectionButton_MouseLeave(object sender, MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
                DisableContextMenu = false;
            }
        }

        /// <summary>
        /// Clicking a computer name connects only if the machine is online and its connect button
        /// is visible. A blocked account shows the suspension message and enlarges the row to make
        /// room for it.
        /// </summary>
        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OnlineGridExpanded = false;

            GroupListDataModel item = null;
            item = ((e.OriginalSource as FrameworkElement).DataContext as GroupListDataModel);

            if (item != null && item.IsOnline && item.ShowConnectButton == Visibility.Visible)
            {
                if (item.BlockMessage != "1")
                {
                    // After connecting, the host key and the Windows credentials are cleared from
                    // the item unless the settings keep them ("1").
                    ConnectFunction(item);
                    if (ini.Read("RememberKey", "Advanced Settings") != "1")
                        item.HostKey = "";
                    if (ini.Read("SaveWinCred", "Advanced Settings") != "1")
                    {
                        item.HostOSUser = "";
                        item.HostOSPass = "";
                    }
                }
                else
                {
                    item.ShowErrorHostKey = Visibility.Visible;
                    item.ErrorHostKey = "Your account has been suspended. Contact Admin.";
                    item.GridHeight = 48;
                    // A negative top margin moves the name up into the taller row, above the error
                    // text.
                    item.ConnectMachineNameMargiin = new Thickness(30, -38, 0, 10);
                }
                // Resets only when a connect or block branch ran; the cursor is set directly,
                // without the wait-cursor check.
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Same as the name click, except there is no null check on the item, and a blocked account
        /// does not change the row height or margin.
        /// </summary>
        private void Image_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            OnlineGridExpanded = false;

            GroupListDataModel item = null;
            item = ((e.OriginalSource as FrameworkElement).DataContext as GroupListDataModel);

            if (item.IsOnline && item.ShowConnectButton == Visibility.Visible)
            {
                if (item.BlockMessage != "1")
                {
                    ConnectFunction(item);

                    if (ini.Read("RememberKey", "Advanced Settings") != "1")
                        item.HostKey = "";
                    if (ini.Read("SaveWinCred", "Advanced Settings") != "1")
                    {
                        item.HostOSUser = "";
                        item.HostOSPass = "";
                    }
                }
                else
                {
                    item.ShowErrorHostKey = Visibility.Visible;
                    item.ErrorHostKey = "Your account has been suspended. Contact Admin.";
                }
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// The hand cursor is shown only for online machines other than this one, and not while the
        /// wait cursor is up. MouseLeave uses the same condition so the two stay paired.
        /// </summary>
        private void TextBlock_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                GroupListDataModel item = null;
                item = ((e.OriginalSource as FrameworkElement).DataContext as GroupListDataModel);

                if (item != null)
                {
                    if (item.IsOnline && Cursor != Cursors.Wait && item.SelfComputer != Visibility.Visible)
                    {
                        Mouse.OverrideCursor = Cursors.Hand;
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception in HostName MouseEnter [" + ex.ToString() + "]");
            }
        }


        private void TextBlock_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                GroupListDataModel item = null;
                item = ((e.OriginalSource as FrameworkElement).DataContext as GroupListDataModel);

                if (item != null)
                {
                    if (item.IsOnline && Cursor != Cursors.Wait && item.SelfComputer != Visibility.Visible)
                    {
                        Mouse.OverrideCursor = Cursors.Arrow;
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception in HostName MouseLeave [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// A missing item throws here and the catch swallows it, so the cursor stays unchanged.
        /// </summary>
        private void Image_MouseEnter_2(object sender, MouseEventArgs e)
        {
            try
            {
                GroupListDataModel item = null;
                item = ((e.OriginalSource as FrameworkElement).DataContext as GroupListDataModel);
                if (item.IsOnline && Cursor != Cursors.Wait && item.SelfComputer != Visibility.Visible)
                {
                    Mouse.OverrideCursor = Cursors.Hand;
                }
            }
            catch (Exception)
            {
            }
        }

        private void Image_MouseLeave_2(object sender, MouseEventArgs e)
        {
            try
            {
                GroupListDataModel item = null;
                item = ((e.OriginalSource as FrameworkElement).DataContext as GroupListDataModel);
                if (item.IsOnline && Cursor != Cursors.Wait && item.SelfComputer != Visibility.Visible)
                {
                    Mouse.OverrideCursor = Cursors.Arrow;
                }
            }
            catch (Exception)
            {
            }
        }

        private void ConnectStackpanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
    }
}
