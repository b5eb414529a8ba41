/*
 * Drives hover feedback for the remote-PC window. A set of MouseEnter/MouseLeave handlers swaps
 * the application-wide override cursor between a hand and an arrow. Grid_MouseEnter and
 * Grid_MouseLeave find the GroupListDataModel behind the hovered host row and set its button
 * Visibility properties from its online state, machine status, OS value, self-computer flag, role
 * flags on App, the plan type and a per-user file-transfer setting read through ini. Both grid
 * handlers then pass the single selected node in SelectedNodes to HostReselection so a selected
 * row keeps its actions while other rows are hovered. The grid handlers and HostReselection
 * discard any exception.
 */
using System;


using System.Windows;
using System.ComponentModel;
using System.Runtime.Serialization.Json;
using System.Windows.Controls;

using System.Windows.Input;
using Microsoft.Win32;
using System.ServiceProcess;
using WebSocketSharp;
using System.Runtime;



namespace ObriTo
{
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {

        #region Button MouseEnter MouseLeave Event
        /// <summary>
        /// Shows a hand cursor while the pointer is over the button. The check against Cursors.Wait
        /// leaves a busy cursor on the window in place. Mouse.OverrideCursor applies to the whole
        /// application, so the matching MouseLeave handler must reset it, or the hand would stay
        /// everywhere.
        /// </summary>
        private void EndSessionBtn_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Hand;
        }
        /// <summary>
        /// Resets the override to Arrow rather than null, so after leaving, the arrow stays forced
        /// over every element until another handler changes OverrideCursor.
        /// </summary>
        private void EndSessionBtn_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Arrow;
        }

        /// <summary>
        /// Uses the same hand-on-enter rule, and the same skip while the window cursor is Wait, as
        /// the other hover pairs in this region.
        /// </summary>
        private void RefreshInstantAccessBtn_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Hand;
        }
        private void RefreshInstantAccessBtn_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Arrow;
        }
        private void SessionBtn_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Arrow;
        }
        /// <summary>
        /// The enter and leave handlers must stay paired on the same element; an enter without its
        /// leave would leave the hand cursor forced application-wide.
        /// </summary>
        private void CancelInstantSessionBtn_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Hand;
        }
        private void CancelInstantSessionBtn_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Arrow;
        }

        /// <summary>
        /// Declared internal, unlike most handlers here, so code elsewhere in the assembly can
        /// attach it as well as the window markup.
        /// </summary>
        internal void enableRemoteAccess_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Hand;
        }
        internal void enableRemoteAccess_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Arrow;
        }


        private void OldUserTextBtn_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Hand;
        }
        private void OldUserTextBtn_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void OldUserSignUpTextBtn_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Hand;
        }
        private void OldUserSignUpTextBtn_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Arrow;
        }
        /// <summary>
        /// Compares this.Cursor, the window's own cursor, with Wait, while it writes
        /// Mouse.OverrideCursor, so a Wait set only through OverrideCursor does not block the
        /// change.
        /// </summary>
        internal void UpgradeAccountBtn_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Hand;
        }
        internal void UpgradeAccountBtn_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Arrow;
        }

        internal void fbSend_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Hand;
        }
        internal void fbSend_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Arrow;
        }
        internal void fbClose_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Hand;
        }
        internal void fbClose_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void Button_MouseEnter_1(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Hand;
        }
        private void Button_MouseLeave_1(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void Button_MouseEnter_2(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Hand;
        }
        private void Button_MouseLeave_2(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Arrow;
        }

        /// <summary>
        /// Follows the same hand/arrow pattern; no state other than Mouse.OverrideCursor is
        /// touched.
        /// </summary>
        private void TriggerWOL_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Hand;
        }
        private void TriggerWOL_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void RenameHost_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Hand;
        }
        private void RenameHost_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void RadioRemoteControl_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Hand;
        }
        private void RadioRemoteControl_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Arrow;
        }

        /// <summary>
        /// Attached to a border rather than a button; the override it sets takes precedence over
        /// any Cursor declared on the element itself.
        /// </summary>
        private void Border_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Hand;
        }
        private void Border_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Arrow;
        }


        internal void removeWPCheck_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Hand;
        }
        internal void removeWPCheck_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Arrow;
        }

        /// <summary>
        /// Ends the cursor region. Every leave handler here writes Arrow under the Wait rule, so
        /// they all agree on the cursor that is left after hovering.
        /// </summary>
        private void TB_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Hand;
        }
        private void TB_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Arrow;
        }
        #endregion

        #region HostReselection
        /// <summary>
        /// Recomputes the action buttons of one host item, normally the sole selected node, with
        /// the same rule sequence as Grid_MouseEnter, so a selected row gets its buttons back after
        /// hover handlers reset them. The blocks run in order and several write
        /// ContextMenuArrowButton, so the last matching block decides its value; for example, a
        /// status 0 row for a sub-user is set Visible twice and then ends Collapsed.
        /// </summary>
        private void HostReselection(GroupListDataModel hostItem)
        {
            try
            {
               
                    GroupListDataModel hoverItem = (GroupListDataModel)hostItem;
                    // Checks the count again here, so a call made while several nodes are selected
                    // leaves the item unchanged; an item with an empty MachineName is also left
                    // alone.
                    if (hoverItem != null && SelectedNodes.Count == 1)
                    {
                        if (!string.IsNullOrEmpty(hoverItem.MachineName))
                        { 
                            // Clears a stale "Enter a valid key" status first, so the online check
                            // below sees no status text and can show the buttons.
                            if (hoverItem.ConnectionStatus == "Enter a valid key")
                                hoverItem.ConnectionStatus = string.Empty;


                            // Turns the buttons on only for an online host with no pending status
                            // text; any other status string leaves these buttons as they were.
                            if (hoverItem.IsOnline && string.IsNullOrEmpty(hoverItem.ConnectionStatus))
                            {
                                hoverItem.ShowContextMenu = Visibility.Visible;
                                hoverItem.ContextMenuArrowButton = Visibility.Visible;
                                hoverItem.ShowConnectButton = Visibility.Visible;

                                // The Username value read from the INI file is then passed with
                                // FTAllowed to look up the file-transfer setting for that user.
                                string username = ini.Read("Username", "DesktopIconClick");
                                string fileTransferStatus = string.Empty;
                                fileTransferStatus = ini.Read("FTAllowed", username);
                                // Treats a missing or empty setting as allowed, so only a value
                                // other than "1" hides the button. Hidden keeps the button's
                                // layout space, where Collapsed would release it.
                                if (fileTransferStatus == "1" || string.IsNullOrEmpty(fileTransferStatus))
                                {
                                    hoverItem.ShowFTButton = Visibility.Visible;
                                }
                                else
                                {
                                    hoverItem.ShowFTButton = Visibility.Hidden;
                                }
                                // Sets the key button only for roles other than User; for
                                // App.IsUser it keeps whatever value it already had.
                                if (!App.IsUser)
                                {
                                    if (hoverItem.AllowPasswordChange == "1")
                                    {
                                        hoverItem.ShowKeyButton = Visibility.Visible;
                                    }
                                    else
                                    {
                                        hoverItem.ShowKeyButton = Visibility.Collapsed;
                                    }
                                }

                                // On the user's own computer, connect, file transfer and key
                                // buttons are withdrawn even though the row is online, while the
                                // context arrow set above stays visible.
                                if (hoverItem.SelfComputer == Visibility.Visible) //Own computer
                                {
                                    hoverItem.ShowConnectButton = Visibility.Collapsed;
                                    hoverItem.ShowFTButton = Visibility.Collapsed;
                                    hoverItem.ShowKeyButton = Visibility.Collapsed;
                                }
                            }

                            // Status 2 shows End Session, clears the status text and hides connect
                            // and file transfer. For admins the arrow follows CanMoveComputers;
                            // other roles keep the value set earlier.
                            if (hoverItem.MachineStatus == 2)
                            {
                                hoverItem.ShowEndSession = Visibility.Visible;
                                hoverItem.ConnectionStatus = string.Empty;

                                if (App.IsSuperAdmin || App.IsSubAdmin)
                                {
                                    if (CanMoveComputers)
                                        hoverItem.ContextMenuArrowButton = Visibility.Visible;
                                    else
                                        hoverItem.ContextMenuArrowButton = Visibility.Collapsed;
                                }

                                if (hoverItem.SelfComputer == Visibility.Visible) //My Own Host
                                {
                                    hoverItem.ShowEndSession = Visibility.Collapsed;
                                    RPCSuiteLog.WriteLogFile("EndSession Button Collapsed, since it' a selfcomputer");
                                }

                                hoverItem.ShowConnectButton = Visibility.Collapsed;
                                hoverItem.ShowFTButton = Visibility.Collapsed;
                            }
                            // For admins, a row at status 0 or 1 with no status text gets the
                            // arrow. Status 2 is excluded here, so the CanMoveComputers decision
                            // above still holds for it.
                            if (App.IsSuperAdmin || App.IsSubAdmin)
                            {
                                if (hoverItem.MachineStatus == 1 || hoverItem.MachineStatus == 0)
                                {
                                    if (string.IsNullOrEmpty(hoverItem.ConnectionStatus))
                                        hoverItem.ContextMenuArrowButton = Visibility.Visible;
                                }
                            }

                            // Own computer at status 1 always ends with the arrow visible. The
                            // second block drops the status-text condition, so ConnectionStatus
                            // has no effect on the result; only the MachineOS 6 sub-user block
                            // below can collapse it again.
                            if (hoverItem.MachineStatus == 1 && hoverItem.SelfComputer == Visibility.Visible && string.IsNullOrEmpty(hoverItem.ConnectionStatus))
                            {
                                hoverItem.ContextMenuArrowButton = Visibility.Visible;
                            }
                            if (hoverItem.MachineStatus == 1 && hoverItem.SelfComputer == Visibility.Visible)
                            {
                                hoverItem.ContextMenuArrowButton = Visibility.Visible;
                            }


                            // For the enterprise plan at status 2 with no status text, admins get
                            // the arrow per CanMoveComputers and every other role loses it.
                            // GetUserPlanTye runs only when the first two conditions hold, because
                            // && short-circuits.
                            if (hoverItem.MachineStatus == 2 && string.IsNullOrEmpty(hoverItem.ConnectionStatus) && GetUserPlanTye() == "enterprise")
                            {
                                if (App.IsSuperAdmin || App.IsSubAdmin)
                                {
                                    if (CanMoveComputers)
                                        hoverItem.ContextMenuArrowButton = Visibility.Visible;
                                    else
                                        hoverItem.ContextMenuArrowButton = Visibility.Collapsed;

                                    hoverItem.ConnectionStatus = string.Empty;
                                }
                                else
                                {
                                    hoverItem.ContextMenuArrowButton = Visibility.Collapsed;
                                }
                            }

                            // Status 0 shows the arrow. The next block sets Visible again and then
                            // collapses it for sub-users, so for status 0 the IsSubUser flag alone
                            // decides the final value.
                            if (hoverItem.MachineStatus == 0)
                            {
                                hoverItem.ContextMenuArrowButton = Visibility.Visible;

                            }

                            if (hoverItem.MachineStatus == 0)
                            {
                                hoverItem.ContextMenuArrowButton = Visibility.Visible;
                                if (App.IsSubUser)
                                    hoverItem.ContextMenuArrowButton = Visibility.Collapsed;
                            }

                            // MachineOS 6 hides file transfer unless the status is 2. At status 2
                            // the button was already collapsed above, so it stays Collapsed.
                            if (hoverItem.MachineOS == 6 && hoverItem.MachineStatus != 2)
                            {
                                hoverItem.ShowFTButton = Visibility.Hidden;
                            }

                            // Sub-users on MachineOS 6 lose file transfer and the arrow. At status
                            // 1 connect is forced visible, even where an earlier rule, such as own
                            // computer or offline, left it collapsed.
                            if (hoverItem.MachineOS == 6 && App.IsSubUser)
                            {
                                hoverItem.ShowFTButton = Visibility.Collapsed;
                                hoverItem.ContextMenuArrowButton = Visibility.Collapsed;

                                if (hoverItem.MachineStatus == 1)
                                {
                                    hoverItem.ShowConnectButton = Visibility.Visible;
                                }

                            }
                        }

                    }


                
            }
            catch (Exception ex)
            {
             
            }
        }
        #endregion

        #region Host Mouse Hover Methods
        //Mouse Enter Event
        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
            // Shows the hovered row's buttons with the same rules as HostReselection. It then
            // re-applies HostReselection to the single selected node, or, when several nodes are
            // selected, removes the arrow from the hovered row.
            try
            {
                 
                GroupListDataModel hoverItem = null;
                if (sender != null)
                {
                    // When a caller passes a KeyEventArgs as sender, the row is taken from that
                    // key event's OriginalSource instead of the mouse event's source.
                    KeyEventArgs keypress = sender as KeyEventArgs; //Keyboard press both Mouse and Keyboard arrow - UP and DOWN Arrow.

                    if (keypress != null)
                    {
                        hoverItem = (keypress.OriginalSource as FrameworkElement).DataContext as GroupListDataModel;
                    }

                }
                // Otherwise the row comes from the mouse event source's DataContext. If that is
                // not a GroupListDataModel, the hard cast to FrameworkContentElement is tried; an
                // exception from either lookup goes to the catch block and nothing is changed.
                if (hoverItem == null)
                {
                    hoverItem = (e.OriginalSource as FrameworkElement).DataContext as GroupListDataModel;
                    if (hoverItem == null)
                        hoverItem = ((FrameworkContentElement)e.OriginalSource).DataContext as GroupListDataModel;
                }

                
                 

                if (hoverItem != null)
                {
                    // Matches the block in HostReselection line for line, apart from the log call
                    // and e.Handled. A change to one should be made in the other, or hover and
                    // reselection will leave different buttons showing.
                    if (!string.IsNullOrEmpty(hoverItem.MachineName))
                    {
                        if (hoverItem.ConnectionStatus == "Enter a valid key")
                            hoverItem.ConnectionStatus = string.Empty;


                        if (hoverItem.IsOnline && string.IsNullOrEmpty(hoverItem.ConnectionStatus))
                        {
                            hoverItem.ShowContextMenu = Visibility.Visible;
                            hoverItem.ContextMenuArrowButton = Visibility.Visible;
                            hoverItem.ShowConnectButton = Visibility.Visible;

                            string username = ini.Read("Username", "DesktopIconClick");
                            string fileTransferStatus = string.Empty;
                            fileTransferStatus = ini.Read("FTAllowed", username);
                            if (fileTransferStatus == "1" || string.IsNullOrEmpty(fileTransferStatus))
                            {
                                hoverItem.ShowFTButton = Visibility.Visible;
                            }
                            else
                            {
                                hoverItem.ShowFTButton = Visibility.Hidden;
                            }
                            if (!App.IsUser)
                            {
                                if (hoverItem.AllowPasswordChange == "1")
                                {
                                    hoverItem.ShowKeyButton = Visibility.Visible;
                                }
                                else
                                {
                                    hoverItem.ShowKeyButton = Visibility.Collapsed;
                                }
                            }

                            if (hoverItem.SelfComputer == Visibility.Visible) //Own computer
                            {
                                hoverItem.ShowConnectButton = Visibility.Collapsed;
                                hoverItem.ShowFTButton = Visibility.Collapsed;
                                hoverItem.ShowKeyButton = Visibility.Collapsed;
                            }
                        }

                        if (hoverItem.MachineStatus == 2)
                        {
                            hoverItem.ShowEndSession = Visibility.Visible;
                            hoverItem.ConnectionStatus = string.Empty;

                            if (App.IsSuperAdmin || App.IsSubAdmin)
                            {
                                if(CanMoveComputers)
                                    hoverItem.ContextMenuArrowButton = Visibility.Visible;
                                else
                                    hoverItem.ContextMenuArrowButton = Visibility.Collapsed;
                            }

                            if (hoverItem.SelfComputer == Visibility.Visible) //My Own Host
                            {
                                hoverItem.ShowEndSession = Visibility.Collapsed;
                            }

                            hoverItem.ShowConnectButton = Visibility.Collapsed;
                            hoverItem.ShowFTButton = Visibility.Collapsed;
                        }
                        if(App.IsSuperAdmin || App.IsSubAdmin)
                        {
                            if (hoverItem.MachineStatus == 1 || hoverItem.MachineStatus == 0)
                            {
                                if (string.IsNullOrEmpty(hoverItem.ConnectionStatus))
                                    hoverItem.ContextMenuArrowButton = Visibility.Visible;
                            }
                        }

                        if (hoverItem.MachineStatus == 1 && hoverItem.SelfComputer == Visibility.Visible && string.IsNullOrEmpty(hoverItem.ConnectionStatus))
                        {
                            hoverItem.ContextMenuArrowButton = Visibility.Visible;
                        }
                        if (hoverItem.MachineStatus == 1 && hoverItem.SelfComputer == Visibility.Visible)
                        {
                            hoverItem.ContextMenuArrowButton = Visibility.Visible;
                        }


                        // As in HostReselection, GetUserPlanTye is called only for status 2 rows
                        // with no status text.
                        if (hoverItem.MachineStatus == 2 && string.IsNullOrEmpty(hoverItem.ConnectionStatus) && GetUserPlanTye() == "enterprise" )
                        {
                            if (App.IsSuperAdmin || App.IsSubAdmin)
                            {
                                if (CanMoveComputers)
                                    hoverItem.ContextMenuArrowButton = Visibility.Visible;
                                else
                                    hoverItem.ContextMenuArrowButton = Visibility.Collapsed;

                                hoverItem.ConnectionStatus = string.Empty;
                            }
                            else
                            {
                                hoverItem.ContextMenuArrowButton = Visibility.Collapsed;
                            }
                        }

                        if (hoverItem.MachineStatus == 0)
                        {
                            hoverItem.ContextMenuArrowButton = Visibility.Visible;

                        }

                        if (hoverItem.MachineStatus == 0)
                        {
                            hoverItem.ContextMenuArrowButton = Visibility.Visible;
                            if (App.IsSubUser)
                                hoverItem.ContextMenuArrowButton = Visibility.Collapsed;
                        }

                        if (hoverItem.MachineOS == 6 && hoverItem.MachineStatus != 2)
                        {
                            hoverItem.ShowFTButton = Visibility.Hidden;
                        }

                        if (hoverItem.MachineOS == 6 && App.IsSubUser)
                        {
                            hoverItem.ShowFTButton = Visibility.Collapsed;
                            hoverItem.ContextMenuArrowButton = Visibility.Collapsed;

                            // Marks the event handled only in this case, so later handlers that
                            // skip handled events will not process it.
                            e.Handled = true;
                            if (hoverItem.MachineStatus == 1)
                            {
                                hoverItem.ShowConnectButton = Visibility.Visible;
                            }

                        }
                    }

                }
                else
                {
                    RPCSuiteLog.WriteLogFile("helditem is null");
                }

                // With exactly one selected node, its buttons are re-applied after the hover
                // rules. For example, hovering row B while row A is selected leaves buttons on
                // both rows.
                if (SelectedNodes.Count == 1)
                {
                    foreach (var selecteditem in SelectedNodes)
                    {
                        if (selecteditem != null)
                        {
                            HostReselection(selecteditem);
                        }
                    }
                }
                // With more than one node selected, the hovered row loses its arrow, so context
                // actions are not offered during multi-select.
                if(SelectedNodes.Count > 1)
                {
                    hoverItem.ContextMenuArrowButton = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
              
            }
        }

        //Mouse Leave Event
        private void Grid_MouseLeave(object sender, MouseEventArgs e)
        {
            // On leaving a row, hides that row's buttons and collapses the buttons of every host
            // in CompleteHostList. It then rebuilds the buttons only if the row is selected, so
            // hover buttons vanish while a selected row keeps its actions. It ends by restoring
            // the single selected node through HostReselection, or by stripping all buttons from
            // the row when several nodes are selected.
            try
            {
                GroupListDataModel hoverItem = null;
                if (sender != null)
                {
                    KeyEventArgs keypress = sender as KeyEventArgs; //Keyboard press both Mouse and Keyboard arrow - UP and DOWN Arrow.

                    if (keypress != null) 
                    {
                        hoverItem = (keypress.OriginalSource as FrameworkElement).DataContext as GroupListDataModel;
                    }
                    // A row reached through a key event is deselected here, so the IsSelected test
                    // below sends it down the unselected path and only End Session can reappear on
                    // it.
                    if (hoverItem != null)
                        hoverItem.IsSelected = false;

                }
                if (hoverItem == null)
                {
                    hoverItem = (e.OriginalSource as FrameworkElement).DataContext as GroupListDataModel;
                    if (hoverItem == null)
                        hoverItem = ((FrameworkContentElement)e.OriginalSource).DataContext as GroupListDataModel;
                }

                // ShowContextMenu is collapsed here and is not set back anywhere in this handler,
                // even for a selected row.
                hoverItem.ShowContextMenu = Visibility.Collapsed;

                if (App.IsSuperAdmin || App.IsSubAdmin)
                {
                    hoverItem.ContextMenuArrowButton = Visibility.Collapsed;
                }


                if (hoverItem.MachineStatus == 0)
                {
                    hoverItem.ContextMenuArrowButton = Visibility.Collapsed; 
                }

                // All four action buttons of the row start collapsed; the selected branch below
                // turns back on only the ones that apply.
                hoverItem.ContextMenuArrowButton = Visibility.Collapsed;
                hoverItem.ShowConnectButton = Visibility.Collapsed;
                hoverItem.ShowKeyButton = Visibility.Collapsed;
                hoverItem.ShowFTButton = Visibility.Collapsed;

                


                // Resets every host, not just this row, so buttons left visible on any other row
                // are cleared. ShowEndSession and ShowSelfKeyButton are not touched in this loop.
                foreach (var item in CompleteHostList)
                {
                    item.ShowConnectButton = Visibility.Collapsed;
                    item.ShowFTButton = Visibility.Collapsed; 
                    item.ContextMenuArrowButton = Visibility.Collapsed;
                    item.ShowKeyButton = Visibility.Collapsed;
                }

                if (hoverItem != null )
                {
                    // Only a selected row gets buttons back. The branches below exclude each
                    // other, so an online row that is not the user's own computer takes the first
                    // branch even at status 2.
                    if (hoverItem.IsSelected)
                    {
                        if (hoverItem.IsOnline && hoverItem.SelfComputer != Visibility.Visible)
                        {
                            // Connect, file transfer and key buttons return only when there is no
                            // status text; otherwise the status label is shown instead.
                            if (hoverItem.ConnectionStatus == null || hoverItem.ConnectionStatus == string.Empty)
                            {

                                hoverItem.ShowConnectButton = Visibility.Visible;
                                string username = ini.Read("Username", "DesktopIconClick");
                                string fileTransferStatus = string.Empty;
                                fileTransferStatus = ini.Read("FTAllowed", username);
                                if (fileTransferStatus == "1" || string.IsNullOrEmpty(fileTransferStatus))
                                {
                                    hoverItem.ShowFTButton = Visibility.Visible;
                                }
                                else
                                {
                                    hoverItem.ShowFTButton = Visibility.Hidden;
                                }
                                hoverItem.ContextMenuArrowButton = Visibility.Visible;
                                if (!App.IsUser)
                                {
                                    if (hoverItem.AllowPasswordChange == "1")
                                    {
                                        hoverItem.ShowKeyButton = Visibility.Visible;
                                    }
                                    else
                                    {
                                        hoverItem.ShowKeyButton = Visibility.Collapsed;
                                    }
                                }
                                // MachineOS 6 hides file transfer; sub-users get Collapsed instead
                                // of Hidden, so the button's space is released too.
                                if (hoverItem.MachineOS == 6)
                                {
                                    hoverItem.ShowFTButton = Visibility.Hidden;

                                    if (App.IsSubUser)
                                        hoverItem.ShowFTButton = Visibility.Collapsed;
                                }

                            }
                            else
                            {
                                hoverItem.ShowConnectionStatus = Visibility.Visible;
                            }
                            // In this branch the arrow was set only on the no-status path, so this
                            // check makes status 0 rows show it even while status text is
                            // displayed.
                            if (hoverItem.MachineStatus == 0)
                            {
                                hoverItem.ContextMenuArrowButton = Visibility.Visible;
                            }

                        }
                        else if(hoverItem.MachineStatus == 0)
                        {

                            // Reached for a row that is offline or is the user's own computer at
                            // status 0. The arrow shows for User and SuperAdmin, and the
                            // enterprise check below also turns it on for SubAdmin.
                            if (App.IsUser || App.IsSuperAdmin)
                            {
                                hoverItem.ContextMenuArrowButton = Visibility.Visible;
                            }
                            else
                            {
                                hoverItem.ContextMenuArrowButton = Visibility.Collapsed; 
                            }

                            if (GetUserPlanTye() == "enterprise" && (App.IsSuperAdmin || App.IsSubAdmin))
                            {
                                hoverItem.ContextMenuArrowButton = Visibility.Visible;
                            }
                        }
                        else if (hoverItem.IsOnline && hoverItem.SelfComputer == Visibility.Visible)
                        {

                            // SelfComputer is already Visible by this branch's condition. The
                            // own-computer key action uses ShowSelfKeyButton rather than
                            // ShowKeyButton, and as above it is set only for roles other than
                            // User.
                            hoverItem.SelfComputer = Visibility.Visible;
                            hoverItem.ContextMenuArrowButton = Visibility.Visible;
                            if (!App.IsUser)
                            {
                                if (hoverItem.AllowPasswordChange == "1")
                                {
                                    hoverItem.ShowSelfKeyButton = Visibility.Visible;
                                }
                                else
                                {
                                    hoverItem.ShowSelfKeyButton = Visibility.Collapsed;
                                }
                            }
                        }
                        else if (hoverItem.MachineStatus == 2 )
                        {

                            // Reached only for rows with IsOnline false, since every online row
                            // took an earlier branch. The arrow is hidden, and End Session returns
                            // unless the row is the user's own computer.
                            hoverItem.ContextMenuArrowButton = Visibility.Collapsed;

                            if (hoverItem.SelfComputer != Visibility.Visible)
                            {
                                hoverItem.ShowEndSession = Visibility.Visible;
                                hoverItem.ConnectionStatus = string.Empty;
                            }
                        }
                    }
                    else
                    {
                        
                        
                        // An unselected row keeps every button collapsed, including
                        // ShowSelfKeyButton, which the loop above does not reset. Only End Session
                        // can come back, for status 2 rows other than the user's own computer.
                        hoverItem.ShowConnectButton = Visibility.Collapsed;
                        hoverItem.ShowFTButton = Visibility.Collapsed;
                        hoverItem.ShowKeyButton = Visibility.Collapsed;
                        hoverItem.ShowSelfKeyButton = Visibility.Collapsed;
                        hoverItem.ContextMenuArrowButton = Visibility.Collapsed;

                        if (hoverItem.MachineStatus == 2)
                        {
                            if (hoverItem.SelfComputer != Visibility.Visible)
                            {
                                hoverItem.ShowEndSession = Visibility.Visible;
                                hoverItem.ConnectionStatus = string.Empty;
                            }
                        }

                    }

                }

                // The MachineOS 6 sub-user rule runs after the selection branches and overrides
                // them. Connect returns only at status 1 when IsItemSelected is set; this tests
                // IsItemSelected, not the IsSelected property used above.
                if (hoverItem.MachineOS == 6 && App.IsSubUser)
                {
                    hoverItem.ContextMenuArrowButton = Visibility.Collapsed;



                    e.Handled = true;
                    if (hoverItem.MachineStatus == 1 && hoverItem.IsItemSelected)
                    {
                        hoverItem.ShowConnectButton = Visibility.Visible;
                    }
                }

             


                // With several nodes selected, the row just left loses all its buttons. Otherwise
                // each entry in SelectedNodes (none or one here) goes through HostReselection,
                // which acts only when exactly one node is selected.
                if (SelectedNodes.Count > 1)
                {
                    hoverItem.ShowConnectButton = Visibility.Collapsed;
                    hoverItem.ShowFTButton = Visibility.Collapsed;
                    hoverItem.ContextMenuArrowButton = Visibility.Collapsed;
                    hoverItem.ShowKeyButton = Visibility.Collapsed;
                    hoverItem.ShowSelfKeyButton = Visibility.Collapsed;
                }
                else 
                {
                    foreach (var selecteditem in SelectedNodes)
                    {
                        if(selecteditem != null)
                        {
                            HostReselection(selecteditem);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
             
            }
        }
        #endregion

    }
}
