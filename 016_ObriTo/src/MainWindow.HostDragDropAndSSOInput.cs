/*
 * Handles the main window's input events: hover and focus hints, Ctrl+A selection in the host
 * list, dragging selected computers onto another group, a timed error banner on a host row, the
 * allow-Windows-login preference, and switching between the SSO and normal login panels. A drag
 * starts with PreviewMouseLeftButtonDown recording _startPoint; PreviewMouseMove then checks the
 * permission gates and the drag distance before StartDrag runs DoDragDrop. While the drag is in
 * progress, PreviewDragOver scrolls the list and DragOver refuses bad targets. Drop resolves the
 * target group, builds the MachineID list from SelectedNodes, moves it through MoveComputers on a
 * background task and passes the result to HandleMoveResponse. Role, connectivity, the ini
 * "AccountStatus" value and CanMoveComputers gate the move handlers in the same order.
 */
using Microsoft.Win32;
using ObriTo.Common;
using ObriTo.Properties;
using System;
using System.ServiceProcess;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;
using System.Windows.Media;
using System.Windows.Interop;
using System.Diagnostics;
using Newtonsoft.Json;
using System.Linq;
using System.Data;
using System.ComponentModel;
using System.Web.Script.Serialization;
using System.Web;
using System.Windows.Media.Converters;
using System.Management;
using System.Reflection;
using System.Threading;
using System.Windows.Controls.Primitives;
using System.Collections.Generic;
using System.Web.Routing;
using Newtonsoft.Json.Linq;


namespace ObriTo
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class RemotePCSuit : Window ,INotifyPropertyChanged
    {
        /// <summary>
        /// Resets every child row whose background is not "#c5eaf8" to white, so rows in that
        /// colour keep it and any other highlight is cleared; each group's Children is copied with
        /// ToList before the loop.
        /// </summary>
        private void ToggledGrid_MouseEnter(object sender, MouseEventArgs e)
        {
            //check if any row is toggled which is not null and reset its color
            Ent_ObsColGrpHostListData.ForEach(x =>
            {
                x.Children.ToList().ForEach(y =>
                {
                    if (y.GridBgColour != "#c5eaf8")
                    {
                        y.GridBgColour = "#ffffff";
                    }
                });
            });
        }
        #region Filter feature
        private void MultiSelectGroupHostListView_Loaded(object sender, RoutedEventArgs e)
        {
        }
        #endregion

        #region Tree Search
        /// <summary>
        /// Tag carries the box's hint text; it is cleared on focus only when the box is blank, and
        /// Trim makes whitespace-only text count as blank.
        /// </summary>
        private void treeSearchBox_GotFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(treeSearchBox.Text.Trim()))
            {
                treeSearchBox.Tag = string.Empty;
            }
        }
        /// <summary>
        /// Puts the " Search" hint back when the box is left blank or holds only whitespace.
        /// </summary>
        private void treeSearchBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(treeSearchBox.Text.Trim()))
            {
                treeSearchBox.Tag = " Search";
            }
        }
        #endregion

        #region Empty box focus for [Access remote Computer]
        /// <summary>
        /// Restores the hint when the box is left empty; unlike the tree search box there is no
        /// Trim, so whitespace-only text keeps the hint hidden.
        /// </summary>
        private void SessionIdBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(SessionIdBox.Text.ToString()))
            {
                SessionIdBox.Tag = "Partner's Access ID";
            }
        }
        #endregion

        /// <summary>
        /// Clicking this area drops any pending rename list, and marking the event handled stops it
        /// from reaching parent elements.
        /// </summary>
        private void AccessRemoteComputerGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TobeRenamedList.Clear();
            e.Handled = true;
        }
        /// <summary>
        /// The tooltip shows, in lower case, whichever username box matches the current login mode;
        /// bSSOLogin is switched by SSOButton_Click and NonSSOButton_Click.
        /// </summary>
        internal void UsernameDisplayStack_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                if (bSSOLogin == false)
                {
                    UsernameDisplayStack.ToolTip = username.Text.ToString().ToLower();
                }
                else 
                {
                    UsernameDisplayStack.ToolTip = ssousername.Text.ToString().ToLower();
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ UsernameDisplayStack_MouseEnter [" + ex.ToString() + "]");
            }
        }

        private void DockPanelGrid_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            try
            {
                TobeRenamedList.Clear();
            }
            catch (Exception)
            {

               
            }
        }

        /// <summary>
        /// Uses the live keyboard state instead of e.Key, so Ctrl+A is caught whichever of the two
        /// keys raised the event.
        /// </summary>
        private void GroupHostListView_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (Keyboard.IsKeyDown(Key.A))
                {
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                    {
                        // Select-all is allowed only on the enterprise plan, for users who are not
                        // sub users, and when CanMoveComputers is true.
                        if (GetUserPlanTye() != "enterprise" ||  App.IsSubUser == true || CanMoveComputers == false)
                        {
                            return;
                        }
                        
                        
                        this.Ent_ObsColGrpHostListData.ForEach(x =>
                        {

                            if (x != null)
                            {
                                // Only children of expanded groups are selected; a collapsed
                                // group's hosts stay as they were.
                                if (x.IsGroup == true)
                                {
                                    if (x.IsExpanded)
                                    {
                                        x.Children.ToList().ForEach(y =>
                                        {
                                            if (y.IsSelected != true)
                                            {
                                                y.IsSelected = true;
                                            }
                                        });
                                    }
                                }

                                // Group rows are deselected so the selection holds hosts only,
                                // which StartDrag and GetHostMoveList rely on.
                                if (x.IsGroup == true)
                                {
                                    if (x.IsSelected == true)
                                    {
                                        x.IsSelected = false;
                                    }
                                }
                            }
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile($"Error in {MethodBase.GetCurrentMethod().Name} ,Error :  " + ex?.Message);
            }
        }
        /// <summary>
        /// PreviewKeyDown fires before the key's character is inserted, so Length is the count
        /// before this key. With 49 characters, typing the 50th shows nothing; the next key at 50
        /// shows the message. The key is not suppressed here, and the message is hidden again at
        /// the start of every press.
        /// </summary>
        internal void EnterPrisehostHostDesc_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            EntConfigErrorMessage.Visibility = Visibility.Collapsed;
            if (EnterPrisehostHostDesc.Text.Length >= 50)
            {
                EntConfigErrorMessage.Text = "Computer name should be between 1-50 characters";
                EntConfigErrorMessage.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// Same length warning as the enterprise description box, shown in CRAErrorText.
        /// </summary>
        internal void hostHostDesc_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            CRAErrorText.Visibility = Visibility.Collapsed;
            if (hostHostDesc.Text.Length >= 50)
            {
                CRAErrorText.Text = "Computer name should be between 1-50 characters";
                CRAErrorText.Visibility = Visibility.Visible;
            }
        }

        #region Multi selection move computers
        /// <summary>
        /// Arrow keys reuse the hover handlers: the leave handler runs before the selection moves
        /// and the enter handler runs on key up, so hover styling follows keyboard navigation. The
        /// KeyEventArgs is passed as sender with null event args, so those handlers must accept a
        /// null second argument.
        /// </summary>
        private void GroupHostListView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e != null)
                {
                    if (e.Key == Key.Down || e.Key == Key.Up)
                    {
                        Grid_MouseLeave(e, null);
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("RPC host list key down selection " + ex.ToString());
            }
        }

        private void GroupHostListView_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                if (e != null)
                {
                    if (e.Key == Key.Down || e.Key == Key.Up)
                    {
                        Grid_MouseEnter(e, null);
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("RPC host list key up selection " + ex.ToString());
            }
        }

        /// <summary>
        /// Starts a drag only while the left button is held and no drag is running. Each failed
        /// gate marks the event handled and returns: not a super or sub admin, no internet, account
        /// status "S", or CanMoveComputers false.
        /// </summary>
        private void GroupHostListView_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                if (e.LeftButton == MouseButtonState.Pressed && !_IsDragging)
                {
                    if (!App.IsSuperAdmin && !App.IsSubAdmin)
                    {
                        e.Handled = true;
                        return;
                    }
                    else
                    {
                        if (!bInternet)
                        {
                            e.Handled = true;
                            return;
                        }
                        else
                        {
                            // The ini file is read on every mouse move while the button is down,
                            // so a status change takes effect without a restart.
                            var accStatus = ini.Read("AccountStatus", "General Settings");
                            if (accStatus == "S")
                            {
                                e.Handled = true;
                                return;
                            }
                            else
                            {
                                if (!CanMoveComputers)
                                {
                                    e.Handled = true;
                                    return;
                                }
                            }
                        }
                    }
                    // The pointer may be over a content element such as a text run rather than a
                    // FrameworkElement, so both kinds are tried to find the row's model.
                    var item = (e.OriginalSource as FrameworkElement)?.DataContext as GroupListDataModel;
                    if (item is null)
                    {
                        try
                        {
                            item = (e.OriginalSource as FrameworkContentElement).DataContext as GroupListDataModel;
                        }
                        catch (Exception)
                        {

                        }

                    }
                    if (item != null)
                    {
                        // Drags cannot start from a group header row.
                        if (item.IsGroup == true)
                        {
                            e.Handled = true;
                            return;
                        }
                    }

                    // Both this point and _startPoint come from GetPosition(null), so they share
                    // window coordinates. For example, with a start of (100,50) and a system
                    // minimum of 4, moving to (103,50) does nothing while (105,50) starts the
                    // drag.
                    Point point = e.GetPosition(null);
                    if (Math.Abs(point.X - _startPoint.X) > SystemParameters.MinimumHorizontalDragDistance ||
                        Math.Abs(point.Y - _startPoint.Y) > SystemParameters.MinimumVerticalDragDistance)
                    {
                        StartDrag(e);
                    }
                }
            }
            catch (Exception)
            {

            }

        }
        /// <summary>
        /// DoDragDrop blocks until the drop or cancel, and _IsDragging stays true for that whole
        /// time so mouse moves raised meanwhile cannot start a second drag.
        /// </summary>
        private void StartDrag(MouseEventArgs e)
        {

            try
            {

                _IsDragging = true;

                if (null != SelectedNodes)
                {
                    if (SelectedNodes.ToList().Count > 0)
                    {
                        // The drag runs only when at least one selected node is a host; a
                        // selection of only groups starts nothing. The payload is an empty string
                        // because Drop reads the moved hosts from SelectedNodes, not from the drag
                        // data.
                        if (!SelectedNodes.ToList().TrueForAll(x => x.IsGroup == true))
                        {
                            var questionResult = DragDrop.DoDragDrop(GroupHostListView, string.Empty, DragDropEffects.Move);
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
            finally
            {
                // Cleared in finally so a failed or cancelled drag does not leave dragging locked
                // on.
                _IsDragging = false;
                e.Handled = true;
            }
        }
        /// <summary>
        /// Preview stage, so the start point is recorded before the list view handles the click
        /// itself.
        /// </summary>
        private void GroupHostListView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            try
            {

                _startPoint = e.GetPosition(null);
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Applies the same permission gates as the drag start; setting Effects to None shows the
        /// no-drop cursor.
        /// </summary>
        private void GroupHostListView_DragOver(object sender, DragEventArgs e)
        {

            try
            {

                if (!App.IsSuperAdmin && !App.IsSubAdmin)
                {
                    e.Effects = DragDropEffects.None;
                    e.Handled = true;
                    return;
                }
                else
                {
                    if (!bInternet)
                    {
                        e.Effects = DragDropEffects.None;
                        e.Handled = true;
                        return;
                    }
                    else
                    {
                        var accStatus = ini.Read("AccountStatus", "General Settings");
                        if (accStatus == "S")
                        {
                            e.Effects = DragDropEffects.None;
                            e.Handled = true;
                            return;
                        }
                        else
                        {
                            if (!CanMoveComputers)
                            {
                                e.Effects = DragDropEffects.None;
                                e.Handled = true;
                                return;
                            }
                        }
                    }
                }

                DisableVirtualization();
                // Resolves the model under the pointer the same way as the drag start, trying a
                // FrameworkElement first and then a content element.
                var dataContext = (e.OriginalSource as FrameworkElement)?.DataContext;
                if (dataContext is null)
                {
                    try
                    {
                      dataContext = (e.OriginalSource as FrameworkContentElement).DataContext as GroupListDataModel;
                    }
                    catch (Exception)
                    {

                    }

                }

                if (dataContext != null&& dataContext is GroupListDataModel)
                {
                    var groupData = dataContext as GroupListDataModel;
                    if (groupData != null)
                    {
                        // Rejects the "Recently Accessed" group, whether the pointer is on its
                        // header (group_name) or on a host inside it (CurrentGroupName).
                        if (groupData.IsGroup)
                        {
                            if (groupData.group_name == "Recently Accessed")
                            {
                                e.Effects = DragDropEffects.None;
                                e.Handled = true;
                                return;
                            }
                        }
                        else
                        {
                            if (groupData.CurrentGroupName == "Recently Accessed")
                            {
                                e.Effects = DragDropEffects.None;
                                e.Handled = true;
                                return;
                            }
                        }
                    }
                }
                else
                {
                    e.Effects = DragDropEffects.None;
                    e.Handled = true;
                    return;
                }

                
            }
            catch (Exception)
            {

            }
        }

       /// <summary>
       /// async void, so callers can start the banner and continue; all the work happens in
       /// PutTaskDelay.
       /// </summary>
       public async void ShowErrorMessage(GroupListDataModel host, bool bShowConnectionBlockMsg, string BlockTimeStr)
       {
           await PutTaskDelay(host, bShowConnectionBlockMsg, BlockTimeStr);
       }

        /// <summary>
        /// Runs on a thread-pool thread for about ten seconds. While App.showErrorMessage is true
        /// it keeps showing the error on the host row and on the matching row in "Recently
        /// Accessed"; when the time is up it clears both and resets the shared state.
        /// </summary>
        private async Task PutTaskDelay(GroupListDataModel host, bool bShowConnectionBlockMsg, string BlockTimeStr)
        {
           await Task.Run(() =>
            {

                // The end time is ten seconds from now. The loop keeps running until then even if
                // App.showErrorMessage turns false, but it only writes the error while the flag is
                // set.
                DateTime StartTime = DateTime.Now.AddSeconds(10);
                RPCSuiteLog.WriteLogFile("DateTime :" + DateTime.Now.ToString());
                RPCSuiteLog.WriteLogFile("DateTime :" + StartTime.ToString());
                while (DateTime.Now <= StartTime)
                {
                    if (App.showErrorMessage)
                    {
                        // Shows BlockTimeStr when the connection is blocked, otherwise the fixed
                        // credentials message.
                        if (bShowConnectionBlockMsg)
                        {
                            host.ErrorHostKey = BlockTimeStr;
                        }
                        else
                        {
                            host.ErrorHostKey = "Invalid username or password";
                        }

                        


                        host.ShowErrorHostKey = Visibility.Visible;
                        // The row grows from 32 to 48 and the name margin moves up from -30 to -38
                        // to make room for the error line; the clean-up below reverses both.
                        host.GridHeight = 48;
                        host.ConnectMachineNameMargiin = new Thickness(30, -38, 0, 10);


                        var ConnectedHost1 = ini.Read("connectedhost", "AWL");
                        Ent_ObsColGrpHostListData.ToList().Where(x => x.group_name == "Recently Accessed").ToList().ForEach(y =>
                        {
                            y.Children.ToList().ForEach(z =>
                            {
                                if (!string.IsNullOrEmpty(ConnectedHost1))
                                {
                                    // Only MachineName is lowercased; the stored connectedhost
                                    // value is compared as read, so a row matches only if that
                                    // value is already lower case.
                                    if (z.MachineName.ToLower() == ConnectedHost1)
                                    {

                                        if (bShowConnectionBlockMsg)
                                        {
                                            z.ErrorHostKey = BlockTimeStr;
                                        }
                                        else
                                        {
                                            z.ErrorHostKey = "Invalid username or password";
                                        }
                                        z.ShowErrorHostKey = Visibility.Visible;
                                        z.GridHeight = 48;
                                        z.ConnectMachineNameMargiin = new Thickness(30, -38, 0, 10);
                                    }
                                }


                            });



                        });
                    }
                }
                // Once the time is up the flag is reset, so an error raised later needs the flag
                // set again to be shown.
                App.showErrorMessage = false;
                host.ErrorHostKey = string.Empty;

                host.ShowErrorHostKey = Visibility.Collapsed;
                host.GridHeight = 32;
                host.ErrorHostKey = string.Empty;
                host.ConnectMachineNameMargiin = new Thickness(30, -30, 0, 10);

                // Repeats the Recently Accessed lookup to collapse the same error row that was
                // shown above.
                var ConnectedHost = ini.Read("connectedhost", "AWL");
                Ent_ObsColGrpHostListData.ToList().Where(x => x.group_name == "Recently Accessed").ToList().ForEach(y =>
                {
                    y.Children.ToList().ForEach(z =>
                    {
                        if (!string.IsNullOrEmpty(ConnectedHost))
                        {
                            if (z.MachineName.ToLower() == ConnectedHost)
                            {
                                z.ErrorHostKey = string.Empty;


                                z.ShowErrorHostKey = Visibility.Collapsed;
                                z.GridHeight = 32;
                                z.ConnectMachineNameMargiin = new Thickness(30, -30, 0, 10);
                            }
                        }


                    });


                });

                // Clears the stored and in-memory connected host so a later error banner does not
                // target this machine.
                ini.Write("connectedhost", "", "AWL");
                App.ConnectedHost = string.Empty;
                RPCSuiteLog.WriteLogFile("DateTime collapse eerror message :" + DateTime.Now.ToString());

            });
        }
        /// <summary>
        /// Repeats the drag gates, because a drop can arrive even where DragOver refused it.
        /// </summary>
        private async void GroupHostListView_Drop(object sender, DragEventArgs e)
        {

            try
            {

                if (!App.IsSuperAdmin && !App.IsSubAdmin)
                {
                    e.Effects = DragDropEffects.None;
                    e.Handled = true;
                    return;
                }
                else
                {
                    if (!bInternet)
                    {
                        e.Effects = DragDropEffects.None;
                        e.Handled = true;
                        return;
                    }
                    else
                    {
                        var accStatus = ini.Read("AccountStatus", "General Settings");
                        if (accStatus == "S")
                        {
                            e.Effects = DragDropEffects.None;
                            e.Handled = true;
                            return;
                        }
                        else
                        {
                            if (!CanMoveComputers)
                            {
                                e.Effects = DragDropEffects.None;
                                e.Handled = true;
                                return;
                            }
                        }
                    }
                }

                var msg = string.Empty;
                var _groupListData = (e.OriginalSource as FrameworkElement)?.DataContext as GroupListDataModel;
                if (_groupListData is null)
                {
                    try
                    {
                        _groupListData = (e.OriginalSource as FrameworkContentElement).DataContext as GroupListDataModel;
                    }
                    catch (Exception)
                    {

                    }

                }
                #region move to group

                // Dropping on a group header moves the selected hosts into that group; "Recently
                // Accessed" is refused whichever name field carries it.
                if (_groupListData != null && _groupListData.IsGroup)
                {
                    if (_groupListData.CurrentGroupName == "Recently Accessed"|| _groupListData.group_name == "Recently Accessed")
                    {
                        e.Handled = true;
                        e.Effects = DragDropEffects.None;
                        return;
                    }
                    else
                    {
                        // The list holds MachineIDs of selected hosts that are not already in the
                        // target group. For example, with hosts A (group "3") and B (group "5")
                        // dropped on group 5, only A's ID is sent.
                        var _hostMoveList = this.GetHostMoveList(_groupListData.Groupinfonumber);
                        var _hostMoveComputerList = this.GetHostMoveComputerList(_groupListData.Groupinfonumber);
                        if (_hostMoveList.Count == 0)
                        {
                            e.Handled = true;
                            e.Effects = DragDropEffects.None;
                            return;
                        }
                        DisableVirtualization();
                        var _moveComputer = MoveComputers.GetInstance;

                        Result _result = null;
                        // The selection is cleared before the await; the IDs were already copied
                        // into _hostMoveList.
                        SelectedNodes.Clear();
                        // The move request runs on the thread pool. Because this handler is async
                        // void on the UI thread, the code after the await, HandleMoveResponse,
                        // resumes on the UI thread.
                        await Task.Run(async () =>
                        {
                            _result = await _moveComputer.MoveComputerAsync(_groupListData.Groupinfonumber, _hostMoveList);
                        });
                        HandleMoveResponse(_result, _hostMoveList);
                    }
                    return;
                }
                #endregion move to group

                #region list host name
                // Dropping on a host row uses that host's group as the target. Convert.ToInt32
                // turns a null group_info into 0, and 0 means no move is made; a non-numeric value
                // throws and ends in the catch.
                var _groupInfoNumber = Convert.ToInt32(_groupListData.group_info);
                if (0 != _groupInfoNumber)
                {
                    var _hostMoveList = this.GetHostMoveList(_groupInfoNumber);
                    var _hostMoveComputerList = this.GetHostMoveComputerList(_groupListData.Groupinfonumber);
                    if (_hostMoveList.Count == 0)
                    {
                        e.Handled = true;
                        e.Effects = DragDropEffects.None;
                        return;
                    }
                    DisableVirtualization();
                    var _moveComputer = MoveComputers.GetInstance;

                    Result _result = null;
                    SelectedNodes.Clear();
                    await Task.Run(async () =>
                    {
                        _result = await _moveComputer.MoveComputerAsync(_groupInfoNumber, _hostMoveList);
                    });
                    HandleMoveResponse(_result, _hostMoveList);
                }
                #endregion list host name
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Runs on every drag-over event, so holding the pointer near an edge keeps scrolling one
        /// line per event.
        /// </summary>
        private void GroupHostListView_PreviewDragOver(object sender, DragEventArgs e)
        {
            Scroll(sender as UIElement, e);
        }
        #endregion Multi selection move computers

        #region MULTI SELECTION MOVE COMPUTERS GROUP SCROLL
        /// <summary>
        /// Same filter as GetHostMoveList but returns machine names; an exception yields an empty
        /// list.
        /// </summary>
        private List<string> GetHostMoveComputerList(int _groupInfoNumber)
        {
            var _hostMoveList = new List<string>();
            try
            {

                _hostMoveList = SelectedNodes.ToList().Where(x => x != null
           && x.group_info != _groupInfoNumber.ToString()
           && x.IsGroup == false).Select(x => x.MachineName).ToList();
          }
            catch (Exception)
            {

            }
            return _hostMoveList;
        }
        /// <summary>
        /// Filters SelectedNodes against a copy of the selection. Hosts are kept when their
        /// group_info string differs from the target number's text, so "03" and "3" count as
        /// different groups. Null entries and groups are skipped, and an exception yields an empty
        /// list.
        /// </summary>
        private List<string> GetHostMoveList(int _groupInfoNumber)
        {
            var _hostMoveList = new List<string>();
            try
            {

                _hostMoveList = SelectedNodes.ToList().Where(x => x != null
                && x.group_info != _groupInfoNumber.ToString()
                && x.IsGroup == false).Select(x => x.MachineID).ToList();
            }
            catch (Exception)
            {

            }
            return _hostMoveList;
        }
        /// <summary>
        /// Auto-scrolls the nearest ScrollViewer when the drag pointer sits in a band along one of
        /// its edges. At most one direction moves per event, and the checks run in the order right,
        /// left, down, up.
        /// </summary>
        private static void Scroll(DependencyObject visualTarget, DragEventArgs e)
        {
            try
            {

                ScrollViewer scrollViewer = null;
                // A TabControl is scrolled through the ScrollViewer around its TabPanel; if that
                // panel has no ScrollViewer around it, nothing scrolls. If no TabPanel is found,
                // the search falls back to the first ScrollViewer inside the target.
                if (visualTarget is TabControl)
                {
                    TabPanel tabPanel = visualTarget.GetVisualDescendent<TabPanel>();
                    if (tabPanel != null)
                    {
                        scrollViewer = tabPanel.GetVisualAncestor<ScrollViewer>();
                        if (scrollViewer is null)
                        {
                            return;
                        }
                    }
                }
                scrollViewer = scrollViewer ?? visualTarget.GetVisualDescendent<ScrollViewer>();


                if (scrollViewer is null)
                {
                    return;
                }
                var position = e.GetPosition(scrollViewer);
                // The band is twice the font size, capped at half the height so the top and bottom
                // bands cannot overlap. For example, FontSize 12 and height 400 give a 24-pixel
                // band, so a pointer at y=380 scrolls down unless the view is already at the
                // bottom. The same band width is used for the left and right edges.
                var size = Math.Min(scrollViewer.FontSize * 2, scrollViewer.ActualHeight / 2);
                if (position.X >= scrollViewer.ActualWidth - size && scrollViewer.HorizontalOffset < (scrollViewer.ExtentWidth - scrollViewer.ViewportWidth))
                {
                    scrollViewer.LineRight();
                }
                else if (position.X < size && scrollViewer.HorizontalOffset > 0)
                {
                    scrollViewer.LineLeft();
                }
                else if (position.Y >= scrollViewer.ActualHeight - size && scrollViewer.VerticalOffset < (scrollViewer.ExtentHeight - scrollViewer.ViewportHeight))
                {
                    scrollViewer.LineDown();
                }
                else if (position.Y < size && scrollViewer.VerticalOffset > 0)
                {
                    scrollViewer.LineUp();
                }
            }
            catch (Exception)
            {

            }
        }
        #endregion MULTI SELECTION MOVE COMPUTERS GROUP SCROLL

        #region BLOCK number
        private void InactivitySlider_KeyUp(object sender, KeyEventArgs e)
        {
        }
        /// <summary>
        /// The Left key calls the slider's value-changed handler directly with null event args, so
        /// that handler must accept a null argument.
        /// </summary>
        private void InactivitySlider_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Left)
            {
                InactivitySlider_ValueChanged(sender, null);
            }
        }

        #endregion

        #region Feedback
        internal void fbContactNo_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // The pattern matches any run of characters other than digits and '+'. Setting Handled
            // rejects that input, so "5" and "+" are accepted while "a" or "-" are dropped.
            Regex regex = new Regex("[^0-9+]+");
            e.Handled = regex.IsMatch(e.Text);
        }
        #endregion

        #region SSO

        /// <summary>
        /// Switches to SSO login, swapping the visible panels and clearing both error texts so an
        /// old message does not carry over.
        /// </summary>
        internal void SSOButton_Click(object sender, RoutedEventArgs e)
        {
            bSSOLogin = true;
            SSOLoginGrid.Visibility = Visibility.Visible;
            LoginGrid.Visibility = Visibility.Collapsed;
            SSOLoginErrorText.Text = LoginErrorText.Text = "";
            LoginErrorText.Visibility = Visibility.Collapsed;
            SSOLoginErrorText.Visibility = Visibility.Collapsed;
            try
            {
                // Focus is set both logically and for the keyboard, then Refresh is called on the
                // box; any failure here is swallowed so the panel switch still stands.
                ssousername.Focus();
                Keyboard.Focus(ssousername);
                Refresh(ssousername);
                // With RememberMe set to "1", the box is filled with the stored username from the
                // DesktopIconClick section.
                if (ini.Read("RememberMe", "General Settings") == "1")
                {
                    ssousername.Text = ini.Read("Username", "DesktopIconClick");
                    ssousername.Focus();
                }
                else
                {
                    ssousername.Focus();
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Mouse.OverrideCursor applies to the whole application. It is left alone while the window
        /// shows the wait cursor, so a busy indicator is not replaced.
        /// </summary>
        internal void AllowWindowsLogin_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        internal void AllowWindowsLogin_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// User enaled AWL from preference
        /// update AWL values in preference and UserData
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        internal void AllowWindowsLogin_Checked(object sender, RoutedEventArgs e)
        {
            if (!PreferenceLoading)
            {
                UpdateAllowWindowsLogin(false);
            }
            PreferenceLoading = false;
        }

        /// <summary>
        /// Mirrors the Checked handler; UpdateAllowWindowsLogin reads the checkbox state itself, so
        /// both handlers pass the same argument.
        /// </summary>
        internal void AllowWindowsLogin_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!PreferenceLoading)
            {
                UpdateAllowWindowsLogin(false);
            }
            PreferenceLoading = false;
        }

        /// <summary>
        /// Keeps the per-user AWL value (section "AWL", key = stored user ID) and the AllowWinAuth
        /// flag in sync. AllowWinAuth is written under two sections: one named by the Username
        /// member and one named by the stored user ID. On the enterprise plan, and when autoLogin
        /// is true, the stored AWL value is copied out; values other than "1" or "0" write nothing.
        /// Otherwise the checkbox state is saved.
        /// </summary>
        private void UpdateAllowWindowsLogin(bool autoLogin = false)
        {
            string ConnectedUsername = "", ConnectedPassword = "";
            string UserID = ini.Read("Username", "DesktopIconClick");
            string CheckAWLValue = ini.Read(UserID, "AWL");
            if (App.UserTypePlanDescription == "enterprise")
            {
                // Enterprise users never see the option, so their setting comes only from the
                // stored AWL value.
                AllowWindowsLoginVis = Visibility.Collapsed;
                if (CheckAWLValue == "1")
                {
                    ini.Write("AllowWinAuth", "1", Username);
                    ini.Write("AllowWinAuth", "1", ini.Read("Username", "DesktopIconClick"));
                }
                else if (CheckAWLValue == "0")
                {
                    ini.Write("AllowWinAuth", "0", Username);
                    ini.Write("AllowWinAuth", "0", ini.Read("Username", "DesktopIconClick"));
                }
            }
            else
            {
                AllowWindowsLoginVis = Visibility.Visible;

                if (autoLogin == true)
                {
                    CheckAWLValue = ini.Read(UserID, "AWL");
                    if (CheckAWLValue == "1")
                    {
                        ini.Write("AllowWinAuth", "1", Username);
                        ini.Write("AllowWinAuth", "1", ini.Read("Username", "DesktopIconClick"));
                    }
                    else if (CheckAWLValue == "0")
                    {
                        ini.Write("AllowWinAuth", "0", Username);
                        ini.Write("AllowWinAuth", "0", ini.Read("Username", "DesktopIconClick"));
                    }
                }
                else
                {
                    if (AllowWindowsLoginCB.IsChecked == true)
                    {
                        ini.Write(UserID, "1", "AWL");
                        ini.Write("AllowWinAuth", "1", Username);
                        ini.Write("AllowWinAuth", "1", ini.Read("Username", "DesktopIconClick"));
                    }
                    else
                    {
                        ini.Write(UserID, "0", "AWL");
                        ini.Write("AllowWinAuth", "0", Username);
                        ini.Write("AllowWinAuth", "0", ini.Read("Username", "DesktopIconClick"));
                    }
                }
            }


            // The running service is notified only when ServiceType is "2" or "3" and
            // ServiceStarted is "1"; in every other case a log line is written instead.
            if (ini.Read("ServiceType", "General Settings").Trim() == "2" ||
                ini.Read("ServiceType", "General Settings").Trim() == "3")
            {
                if (ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                {
                    // The "Global\" prefix places the named event in the machine-wide namespace so
                    // the service, running in another session, opens the same object. Being
                    // manual-reset, it stays signalled until something resets it.
                    EventWaitHandle waitHandleAllowWindowLogin = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\RPCAllowWindowAuthEventforService");
                    waitHandleAllowWindowLogin.Set();
                    RPCSuiteLog.WriteLogFile("Enable/Disable windows login event set from service");
                    return;
                }
            }
            RPCSuiteLog.WriteLogFile("unable to set allow windows login event as machine is not configured or service is not running");
        }

        /// <summary>
        /// Darkens the link text while hovered; the colour is restored in SSOLabel_MouseLeave. The
        /// sender must be a TextBlock.
        /// </summary>
        internal void SSOLabel_MouseEnter(object sender, MouseEventArgs e)
        {
            var brush = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#005d9b");
            if (this.Cursor != Cursors.Wait)
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
                (sender as System.Windows.Controls.TextBlock).Foreground = new SolidColorBrush(brush);
            }
        }

        internal void SSOLabel_MouseLeave(object sender, MouseEventArgs e)
        {
            var brush = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#0071bc");
            if (this.Cursor != Cursors.Wait)
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                (sender as System.Windows.Controls.TextBlock).Foreground = new SolidColorBrush(brush);
            }
        }

        /// <summary>
        /// Switches back to username and password login, mirroring SSOButton_Click but without
        /// filling in a remembered username.
        /// </summary>
        internal void NonSSOButton_Click(object sender, RoutedEventArgs e)
        {
            bSSOLogin = false;
            SSOLoginGrid.Visibility = Visibility.Collapsed;
            LoginGrid.Visibility = Visibility.Visible;
            SSOLoginErrorText.Text = LoginErrorText.Text = "";
            LoginErrorText.Visibility = Visibility.Collapsed;
            SSOLoginErrorText.Visibility = Visibility.Collapsed;
            try
            {
                username.Focus();
                Keyboard.Focus(username);
                Refresh(username);
            }
            catch (Exception ex)
            {

            }
        }
        #endregion

        #region Username intellisense

        /// <summary>
        /// The picked suggestion is copied into both username boxes so it applies in either login
        /// mode, then the list closes and focus moves to the password box.
        /// </summary>
        private void UsernameIntellisense_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                mouseclickdownUsername = true;
                if (UsernameIntellisense.SelectedItem != null)
                {
                    username.Text = UsernameIntellisense.SelectedItem.ToString();
                    ssousername.Text = UsernameIntellisense.SelectedItem.ToString();
                    UsernameIntellisense.Visibility = Visibility.Collapsed;
                    password.Focus();
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ UsernameIntellisense_MouseLeftButtonDown [" + ex.ToString() + "]");
            }
        }

        #endregion
        #region For Meeting page
        /// <summary>
        /// Same hand-cursor rule as the other hover handlers, skipped while the window shows the
        /// wait cursor.
        /// </summary>
        private void MeetingButton_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }
        private void MeetingButton_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }
        /// <summary>
        /// Opens the meeting web page through the shell's default handler.
        /// </summary>
        private void MeetingButton_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("https://www.vendor-portal.example/meeting.htm");
        }
        #endregion For Meeting page 
        /// <summary>
        /// Opens the username suggestions when the SSO box gets focus, then sets the Intellisense
        /// flag.
        /// </summary>
        internal void ssousername_GotFocus(object sender, RoutedEventArgs e)
        {
            IntellisenseForUsername();
            Intellisense = true;
        }

        /// <summary>
        /// A click also opens the suggestions, which covers clicking a box that already has focus.
        /// </summary>
        internal void ssousername_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            IntellisenseForUsername();
            Intellisense = true;
        }

        /// <summary>
        /// Hides the suggestion list when the SSO username box loses focus.
        /// </summary>
        internal void ssousername_LostFocus(object sender, RoutedEventArgs e)
        {
            UsernameIntellisense.Visibility = Visibility.Collapsed;
        }
    }
}
