/*
 * Shows a window where the user picks a reachable remote host to send files to. The files come
 * from a numbered SendToFiles JSON list in the app data folder. The constructor copies the
 * qualifying hosts from RemotePCMainUI's shared host list, subscribes to each host's changes, and
 * wraps the copy in a filtered view that HostFilter refreshes. Hosts whose HostStatus changes to 0
 * are removed from the list on the dispatcher. OK runs a network check and a block-time check,
 * then closes the window and queues the transfer with Counter. Close deletes the JSON file.
 * OnClosed detaches every host handler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GalviRio.PopUpWindows
{
    /// <summary>
    /// Interaction logic for ftSendToHostSelector.xaml
    /// </summary>
    public partial class FTSendToHostSelector : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// The number used in the JSON file name. It is also passed on to LaunchFileTransferToHost.
        /// </summary>
        int Counter;
        /// <summary>
        /// The default view over HostCollection. Its filter reads HostFilter, so Refresh must be
        /// called whenever HostFilter changes.
        /// </summary>
        private System.ComponentModel.ICollectionView HostCollectionFilterView;


        private string hostFilter;

        #region Properties
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private System.Collections.ObjectModel.ObservableCollection<RemoteHostModel> _hostCollection = new System.Collections.ObjectModel.ObservableCollection<RemoteHostModel>();
        public System.Collections.ObjectModel.ObservableCollection<RemoteHostModel> HostCollection
        {
            get => _hostCollection;
            set
            {
                _hostCollection = value;
                OnPropertyChanged("HostCollection");
            }
        }

        public string HostFilter
        {
            get => hostFilter;
            set
            {
                if (value != hostFilter)
                {
                    // While the list is empty the filter is reset to empty, and no refresh or
                    // notification is raised.
                    if (HostCollection.Count == 0)
                    {
                        hostFilter = string.Empty;
                        return;
                    }
                    hostFilter = value;
                    HostCollectionFilterView.Refresh();
                    OnPropertyChanged("ComputerFilter");
                }
            }
        }
        #endregion

        public FTSendToHostSelector(int counter)
        {
            try
            {
                // This switches rendering for the whole process to software, not just for this
                // window.
                System.Windows.Media.RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
                InitializeComponent();
                this.DataContext = this;
                Counter = counter;

                // Keeps hosts with status 1 or 2 whose ShowSelfComputer is Collapsed and which
                // pass the version check. The result is a new collection, so later removals do not
                // change CompleteHostList.
                HostCollection = new System.Collections.ObjectModel.ObservableCollection<RemoteHostModel>(
                    RemotePCMainUI.GetInstance.CompleteHostList.Where(h => (h.HostStatus == 2 || h.HostStatus == 1) && h.ShowSelfComputer == System.Windows.Visibility.Collapsed && VersionCheckForSendTo(h.HostOS, h.iHostVersion)));

                foreach (var host in HostCollection)
                {
                    // These handlers are attached to shared host objects and must be removed in
                    // OnClosed, otherwise the hosts keep this window reachable.
                    host.PropertyChanged += Host_PropertyChanged;
                }

                HostCollectionFilterView = System.Windows.Data.CollectionViewSource.GetDefaultView(HostCollection);
                // A case-insensitive substring match on HostName. For example, the filter "lab"
                // keeps "Lab-PC2", and an empty filter shows every host.
                HostCollectionFilterView.Filter = a => string.IsNullOrEmpty(HostFilter) || ((RemoteHostModel)a).HostName.ToLower().Contains(HostFilter.ToLower());

                string jsonFilePath = Path.Combine(RemotePCMainUI.GetInstance.strAppdataFolder, $"SendToFiles{counter}.json");
                // When the list file is missing, the window closes right away. The finally block
                // still runs.
                if (!File.Exists(jsonFilePath))
                {
                    Log.WriteLogFile($"json file: '{jsonFilePath}' could not be found. Hence skipping the process");
                    this.Close();
                    return;
                }

                string json = File.ReadAllText(jsonFilePath);
                List<string> filesToSend = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(json);
                if (filesToSend != null && filesToSend.Count > 0)
                {
                    // Only the first file's name is shown. For example, with 3 files the suffix is
                    // formatted with 2 for the other files.
                    string fileName = Path.GetFileName(filesToSend[0]);
                    txtFileName.Text = fileName;

                    if (filesToSend.Count == 1)
                    {
                        txtSuffix.Text = Properties.strings.String_SendTOTittle1;
                    }
                    else
                    {
                        int otherFileCount = filesToSend.Count - 1;
                        txtSuffix.Text = string.Format(Properties.strings.String_SendTOTittle2, otherFileCount);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile($"SendTo -> @E Exception FTSendToHostSelector - FTSendToHostSelector Constructor : {ex.ToString()}");
            }
            finally
            {
                // This flag is cleared on every way out of the constructor: success, early return
                // or exception.
                App.isSendTo = false;
            }
        }

        private void Host_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Only a change to HostStatus 0 matters here, and the property event may be raised
                // off the UI thread.
                if (e.PropertyName == "HostStatus" && sender is RemoteHostModel host && host.HostStatus == 0)
                {
                    // The removal is queued on the dispatcher because an ObservableCollection
                    // bound to the list must be changed on the UI thread.
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // The Contains check stops a second queued removal for the same host,
                        // which can happen when two status events arrive before the first action
                        // runs.
                        if (HostCollection.Contains(host))
                        {
                            HostCollection.Remove(host);
                            host.PropertyChanged -= Host_PropertyChanged;
                            Log.WriteLogFile($"SendTo -> Host {host.HostName} removed from SendTo list due to status change to offline (0)");
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile($"SendTo -> @E Exception in Host_PropertyChanged : {ex.ToString()}");
            }
        }

        private bool VersionCheckForSendTo(int hostOS, int hostOSVersion)
        {
            // Each OS value has its own minimum version, and any other hostOS value fails. For
            // example, OS 2 with version 7700 fails because it is below 7744, while OS 1 with 7700
            // passes.
            return (hostOS == 1 && hostOSVersion >= 7698) || (hostOS == 2 && hostOSVersion >= 7744);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only Close deletes the list file. The OK path leaves the file in place and
                // passes Counter on instead.
                DeleteJsonFile();
                this.Close();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile($"SendTo -> @E Exception FTSendToHostSelector - btnok_Click : {ex.ToString()}");
            }
        }

        private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (txtSearch.Text.Length > 0)
                {
                    btnSearchClear.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    // Hidden keeps the button's layout space, so the search box does not shift.
                    btnSearchClear.Visibility = System.Windows.Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile($"SendTo -> @E Exception FTSendToHostSelector - btnok_Click : {ex.ToString()}");
            }
        }

        private void btnSearchClear_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clearing the text raises TextChanged, which hides this button again.
                txtSearch.Text = string.Empty;
                // Marks the click as handled so it does not bubble up to parent handlers.
                e.Handled = true;
            }
            catch (Exception)
            {
            }
        }

        private void btnok_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // When the network check returns false, the window stays open and nothing else
                // happens.
                if (!NetWorkMonitor.GetInstance.ShowNetWorkErrorWindow())
                    return;

                RemoteHostModel selectedItem = (RemoteHostModel)lstSendToHostList?.SelectedItem;
                // The OK button's style changes with the selection but it stays clickable, so an
                // empty selection is handled here with a message.
                if (selectedItem != null)
                {
                    Log.WriteLogFile($"SendTo -> FTSendToHostSelector - lstSearhcomputers_SelectionChanged - {selectedItem.HostName}");

                    if (!VerifyFTBlockTime(selectedItem))
                    {
                        return;
                    }

                    // The window is closed first. The launch is queued at Background priority, so
                    // it runs after the close and other pending dispatcher work.
                    this.Close();
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        RemotePCMainUI.GetInstance.LaunchFileTransferToHost(selectedItem, !RemotePCMainUI.GetInstance.IsPerformanceViewerDeepIntegration, "", false, ResponseFromHostMessageTo.Default, Counter);
                    }), System.Windows.Threading.DispatcherPriority.Background);
                }
                else
                {
                    lblSendToErrorMsg.Content = "Select the host machine";
                    lblSendToErrorMsg.Visibility = System.Windows.Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile($"SendTo -> @E Exception FTSendToHostSelector - btnok_Click : {ex.ToString()}");
            }
        }

        public void DeleteJsonFile()
        {
            try
            {
                // File.Delete does not throw for a missing file. Other failures, such as access
                // errors, are logged and ignored.
                File.Delete(Path.Combine(RemotePCMainUI.GetInstance.strAppdataFolder, $"SendToFiles{Counter}.json"));
            }
            catch (Exception ex)
            {
                Log.WriteLogFile($"SendTo -> @E Exception FTSendToHostSelector - DeleteJsonFile : {ex.ToString()}");
            }
        }

        private bool VerifyFTBlockTime(RemoteHostModel hostModel)
        {
            // A BlockMessage of "1" skips the block-time check entirely.
            if (hostModel.BlockMessage != "1")
            {
                try
                {
                    int blockTimeinMs = 0;
                    // IsBlockTimeExpired fills blockTimeinMs through ref, and that value is then
                    // used to build the message.
                    bool blockTimeExpired = RemotePCMainUI.GetInstance.IsBlockTimeExpired(hostModel, ref blockTimeinMs);
                    if (!blockTimeExpired)
                    {
                        string sBlockTimeMsg = RemotePCMainUI.GetInstance.GetBlockTimeMessage(blockTimeinMs, hostModel.HostName);
                        lblSendToErrorMsg.Content = sBlockTimeMsg;
                        lblSendToErrorMsg.Visibility = System.Windows.Visibility.Visible;
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    // An exception here is logged and the method falls through to true, so the
                    // transfer goes ahead.
                    Log.WriteLogFile("Exception @ UnAttened FT, showing many attempts failed case [" + ex.ToString() + "]");
                }                
            }
            return true;
        }

        private void lstSendToHostList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any earlier error message is hidden whenever the selection changes.
            lblSendToErrorMsg.Visibility = System.Windows.Visibility.Hidden;
            if (lstSendToHostList.SelectedItems.Count > 0)
            {
                btnok.Style = (System.Windows.Style)System.Windows.Application.Current.Resources["PopupWindowOKButtonStyle"];
            }
            else
            {
                btnok.Style = (System.Windows.Style)System.Windows.Application.Current.Resources["PopupWindowOKDisableButtonStyle"];
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Force focus on searchbox for search functionality
            this.txtSearch.Focus();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            if (HostCollection != null)
            {
                // Detaching each handler before clearing the local copy stops the shared host
                // objects from calling back into a closed window.
                foreach (var host in HostCollection)
                {
                    host.PropertyChanged -= Host_PropertyChanged;
                }
                HostCollection.Clear();
            }
        }

        private void lstSendToHostList_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // btnok_Click does not use its arguments, so null is passed for both.
                btnok_Click(null, null);
            }
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left mouse button is not pressed, and that exception is
                // ignored here.
                this.DragMove();
            }
            catch (System.Exception)
            {
            }
        }
    }
}
