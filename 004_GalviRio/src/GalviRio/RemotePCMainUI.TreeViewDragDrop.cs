using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Resources;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using Path = System.IO.Path;

namespace GalviRio
{
    /// <summary>
    /// Interaction logic for RemotePCMainUI.xaml
    /// </summary>
    public partial class RemotePCMainUI : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Function to get Prev item for Scheduler Treeview.
        /// </summary>
        /// <param name="currentSelectedItem"></param>
        /// <returns></returns>
        private RemoteHostModel GetPreviousSchedulerTreeViewItem(RemoteHostModel currentSelectedItem)
        {
            RemoteHostModel previousItem = null;
            try
            {
                if (currentSelectedItem != null)
                {
                    // If user selects group item, then should go to the previous group or its last child item.
                    if (currentSelectedItem.IsGroup)
                    {
                        // This takes the entry just before the current group in the scheduler
                        // list, or null when the group is first. An expanded previous group with
                        // children leads to its last child instead.
                        var previousGroupItem = RemoteHostObsColDataScheduler.Reverse().SkipWhile(x => x != currentSelectedItem).Skip(1).FirstOrDefault();
                        if (previousGroupItem != null)
                        {
                            if (previousGroupItem.IsGroupExpanded)
                            {
                                if (previousGroupItem.Children.Count > 0)
                                {
                                    previousItem = previousGroupItem.Children.LastOrDefault();
                                }
                                else
                                {
                                    previousItem = previousGroupItem;
                                }
                            }
                            else
                            {
                                previousItem = previousGroupItem;
                            }
                        }
                    }
                    else
                    {
                        // In the scheduler tree, a host is matched to its group by
                        // ResourceSchedulerUid, not by group name.
                        var selectedItemParentGroup = RemoteHostObsColDataScheduler.Where(x => x.ResourceSchedulerUid == currentSelectedItem.ResourceSchedulerUid).FirstOrDefault();
                        if (selectedItemParentGroup != null)
                        {
                            if (selectedItemParentGroup.Children.IndexOf(currentSelectedItem) == 0)
                            {
                                previousItem = selectedItemParentGroup;
                            }
                            else
                            {
                                // If the item is missing from Children, IndexOf is -1, the
                                // sequence is used up and the result is null.
                                previousItem = selectedItemParentGroup.Children.Reverse().SkipWhile(x => x != currentSelectedItem).Skip(1).FirstOrDefault();
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteLogFile("E @ GetPreviousSchedulerTreeViewItem : " + e.ToString());
            }
            return previousItem;
        }

        /// <summary>
        /// Function to get next item for Scheduler treeview on right/down arrow key press
        /// </summary>
        /// <param name="currentSelectedItem"></param>
        /// <returns></returns>
        private RemoteHostModel GetNextSchedulerRightTreeViewItem(RemoteHostModel currentSelectedItem)
        {
            RemoteHostModel nextItem = null;
            // Right on a collapsed group only expands it and returns null, so the selection stays
            // put. A second press moves into the first child.
            if (currentSelectedItem?.IsGroup == true)
            {
                if (currentSelectedItem.IsGroupExpanded)
                {
                    if (currentSelectedItem.Children.Count > 0)
                    {
                        nextItem = currentSelectedItem.Children.FirstOrDefault();
                    }
                }
                else
                {
                    // Expand the collapsed group
                    currentSelectedItem.IsGroupExpanded = true;
                }
            }
            return nextItem;
        }

        /// <summary>
        /// Function to get next item for Scheduler treeview on left/up arrow key press
        /// </summary>
        /// <param name="currentSelectedItem"></param>
        /// <returns></returns>
        private RemoteHostModel GetPreviousSchedulerLeftTreeViewItem(RemoteHostModel currentSelectedItem)
        {
            RemoteHostModel nextItem = null;
            if (currentSelectedItem != null)
            {
                // Left on a group only collapses it and never moves. On a host, it moves to the
                // group row.
                if (currentSelectedItem.IsGroup)
                {
                    if (currentSelectedItem.IsGroupExpanded)
                    {
                        currentSelectedItem.IsGroupExpanded = false;
                    }
                }
                else
                {
                    // If a Parent group of host item press in left key then it should set focus to Group
                    var obsCollectionItem = RemoteHostObsColDataScheduler.Where(x => (x.ResourceSchedulerUid == currentSelectedItem.ResourceSchedulerUid)).FirstOrDefault();
                    if (obsCollectionItem != null)
                    {
                        nextItem = obsCollectionItem;
                    }
                }
            }
            return nextItem;
        }

        /// <summary>
        /// Function to focus Scheduler tree view item
        /// </summary>
        /// <param name="focusItem"></param>
        private void FocusSchedulerTreeViewItem(RemoteHostModel focusItem)
        {
            try
            {
                if (focusItem.IsGroup)
                {
                    TreeViewItem treeViewItem = GetTreeViewItemForItemFromSchedulerTreeView(focusItem);
                    AddFocusToHostTreeViewItem(treeViewItem);
                }
                else
                {
                    var parentItem = RemoteHostObsColDataScheduler.Where(x => x.ResourceSchedulerUid == focusItem.ResourceSchedulerUid).FirstOrDefault();
                    if (parentItem != null)
                    {
                        TreeViewItem treeViewItem = GetTreeViewItemForItemFromSchedulerTreeView(parentItem);
                        if (treeViewItem != null)
                        {
                            // This forces the group to create its child containers. Without it,
                            // ContainerFromItem can return null for a group that was just
                            // expanded.
                            treeViewItem.UpdateLayout();
                            // Set focus in child item view.
                            TreeViewItem childItem = (TreeViewItem)treeViewItem.ItemContainerGenerator.ContainerFromItem(focusItem);
                            AddFocusToHostTreeViewItem(childItem);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteLogFile("E @ FocusSchedulerHostTreeViewItem : " + e.ToString());
            }
        }

        /// <summary>
        /// Function to get Scheduler tree view Item.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private TreeViewItem GetTreeViewItemForItemFromSchedulerTreeView(RemoteHostModel item)
        {
            // Containers exist only after a layout pass, so this tries again once after
            // UpdateLayout. The result can still be null.
            TreeViewItem treeViewItem = (TreeViewItem)RemoteHostListSchedulerTreeView.ItemContainerGenerator.ContainerFromItem(item);
            if (treeViewItem == null)
            {
                RemoteHostListSchedulerTreeView.UpdateLayout();
                treeViewItem = (TreeViewItem)RemoteHostListSchedulerTreeView.ItemContainerGenerator.ContainerFromItem(item);
            }
            return treeViewItem;
        }

        /// <summary>
        /// Function to support scrolling in Scheduler Tree View control.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RemoteHostListSchedulerTreeView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            try
            {
                ScrollViewer scrollViewer = e.OriginalSource as ScrollViewer;
                if (scrollViewer != null)
                {
                    // Added this because we need space for showing HostGrid & child item while scrolling to the last item in the treeview
                    double bufferSpace = 5;
                    // The offset is kept 5 px above the bottom. For example, with ScrollableHeight
                    // 400, any offset from 395 up is set back to 395.
                    if (scrollViewer.VerticalOffset >= scrollViewer.ScrollableHeight - bufferSpace)
                    {
                        scrollViewer.ScrollToVerticalOffset(scrollViewer.ScrollableHeight - bufferSpace);
                    }
                    //Get the width again if the vertical slider is visible after load the data
                    if (scrollViewer.ExtentHeight > scrollViewer.ViewportHeight)
                    {
                        // Widths are recomputed only when the scrollbar's visibility changes, not
                        // on every scroll event.
                        if (!IsSchedulerScrollBarVisible)
                        {
                            IsSchedulerScrollBarVisible = true;
                            GetSchedulerTreeViewWidth();
                        }
                    }
                    else
                    {
                        if (IsSchedulerScrollBarVisible)
                        {
                            IsSchedulerScrollBarVisible = false;
                            GetSchedulerTreeViewWidth();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ RemoteHostListSchedulerTreeView_ScrollChanged : " + ex.ToString());
            }
        }

        /// <summary>
        /// Function to get Scheduler tree view width in Scheduler Mode
        /// </summary>
        private void GetSchedulerTreeViewWidth()
        {
            try
            {
                //Get the width again if the vertical slider is visible after load the data
                int minusWidth = 0;
                if (IsSchedulerScrollBarVisible)
                {
                    // This reserves 8 px for the vertical scrollbar when it is visible.
                    minusWidth = 8;
                }

                double actWidth = brdMainUI.ActualWidth;
                actWidth = Math.Round(actWidth, 0);
                // If the window is no wider than the reserved space, the previous grid width is
                // kept.
                if (actWidth > minusWidth)
                {
                    HostSchedulerTreeViewGridWidth = actWidth - minusWidth;
                }
                double fixedTVColWidths = 150;//Date and Status column widths
                // This threshold uses the rounded window width, not the grid width.
                bool isHugeScreen = actWidth > 780;
                if (isHugeScreen)
                {
                    fixedTVColWidths = 147 + 102 + 105;//Date and Status column widths
                }
                if (HostSchedulerTreeViewGridWidth > fixedTVColWidths)
                {
                    // The machine name column gets half of the width left after the fixed columns.
                    // For example, a width of 1000 with the scrollbar gives 992, and (992 - 354) /
                    // 2 = 319. A width of 700 without the scrollbar gives (700 - 150) / 2 = 275.
                    HostSchedulerTreeViewMachineNamGridWidth = (HostSchedulerTreeViewGridWidth - fixedTVColWidths) / 2;
                }
            }
            catch (Exception e)
            {
                Log.WriteLogFile("E @ GetSchedulerTreeViewWidth : " + e.ToString());
            }
        }


        /// <summary>
        /// Get Keyboard Ctrl key down or not
        /// </summary>
        private bool IsControlKeyDown => (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;

        /// <summary>
        /// Get Keyboard Shift key down or not
        /// </summary>
        private bool IsShiftKeyDown => (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;


        /// <summary>
        /// This raises a change notification so bound column widths follow the new value.
        /// </summary>
        public double HostTreeViewGridWidth
        {
            get
            {
                return _hostTreeViewGridWidth;
            }
            set
            {
                _hostTreeViewGridWidth = value;
                OnPropertyChanged("HostTreeViewGridWidth");
            }
        }

        public double HostTreeViewMachineNamGridWidth
        {
            get
            {
                return _hostTreeViewMachineNameGridWidth;
            }
            set
            {
                _hostTreeViewMachineNameGridWidth = value;
                OnPropertyChanged("HostTreeViewMachineNamGridWidth");
            }
        }

        /// <summary>
        /// Lets to detect the mouse dragging after one mouse button press
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RemoteHostListTreeView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // This stores the press point that the 10 px drag threshold in MouseMove is
                // measured from.
                IsDraggingTreeViewItem = true;
                LastMouseDownPoint = e.GetPosition(RemoteHostListTreeView);
            }
            catch (Exception)
            {
            }
        }

        private void RemoteHostListTreeView_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                IsDraggingTreeViewItem = false;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Lets to drag selected computers from one group to another and it is used to holds the mouse move
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RemoteHostListTreeView_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                //User pressed the left mouse ,move on the treeview seamlessly
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    if (ContextMenu != null)
                    {
                        if (ContextMenu.IsVisible)
                        {
                            return;
                        }
                    }

                    if (menuSendErrorReport.IsVisible)
                    {
                        return;
                    }

                    //While running the functionality via Main UI button press only, drag computers events should be disabled
                    if (ucUpperGrid.IsMenuItemOpenedState())
                    {
                        return;
                    }
                    //while double clicking on the group item, we should not allow drag&drop
                    if ((GetSelectedItemsCount() == 1) && GetFirstSelectedItem().IsGroup)
                    {
                        return;
                    }

                    // The flag is set on mouse down over the tree and cleared on mouse up. A press
                    // that began elsewhere and then moves over the tree does not drag.
                    if (!IsDraggingTreeViewItem)
                    {
                        return;
                    }

                    if (IsSupportsMoveComputer())
                    {
                        // This walks up from the element under the pointer. Dragging a scrollbar
                        // thumb inside the tree must scroll the tree, not start a move.
                        var listViewItem = e.OriginalSource as DependencyObject;
                        while (listViewItem != null)
                        {
                            if (listViewItem is ScrollBar)
                            {
                                return;
                            }
                            listViewItem = VisualTreeHelper.GetParent(listViewItem);
                        }
                        var currentPoint = e.GetPosition(RemoteHostListTreeView);


                        // A drag starts only once the pointer has moved more than 10 px on either
                        // axis from the press point. For example, a press at (100,50) with a move
                        // to (105,61) starts a drag, because Y changed by 11.
                        if (Math.Abs(currentPoint.X - LastMouseDownPoint.X) > 10.0 ||
                            Math.Abs(currentPoint.Y - LastMouseDownPoint.Y) > 10.0)
                        {
                            // The data is only an empty string. The drop handler works from the
                            // current selection, not from the dragged data.
                            DragDrop.DoDragDrop(RemoteHostListTreeView, string.Empty, DragDropEffects.Move);
                            e.Handled = true;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void RemoteHostListTreeView_Drop(object sender, DragEventArgs e)
        {
            try
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                // An empty name means the drop was not over a tree item, and then nothing is
                // moved.
                string targetItemGroupName = GetNearestGroupName(e.OriginalSource as UIElement);
                if (!string.IsNullOrEmpty(targetItemGroupName))
                {
                    // The default group is shown under a localized name, but the move call takes
                    // the fixed name "Default".
                    if (targetItemGroupName == GalviRio.Properties.strings.DEFAULT)
                    {
                        targetItemGroupName = "Default";
                    }

                    var selectedItems = GetSelectedItems();
                    // Hosts already in the target group are left out. Recently Accessed entries
                    // are handled separately on the next line, because their shown group name is
                    // never the target.
                    List<string> moveHostMACIDlist = selectedItems.Where(x => (x.CurrentGroupName != GalviRio.Properties.strings.RECENTLY_ACCESSED) && (x.CurrentGroupName != targetItemGroupName)).Select(x => x.MachineID).ToList();
                    // For Recently Accessed entries, the group they came from is compared with the
                    // target, so a host is not moved into the group it already belongs to.
                    List<string> raMachineIDList = selectedItems.Where(x => x.CurrentGroupName == GalviRio.Properties.strings.RECENTLY_ACCESSED && (GetOrginalGroupNameFromRA(x) != targetItemGroupName)).Select(x => x.MachineID).ToList();
                    moveHostMACIDlist.AddRange(raMachineIDList);
                    //Removed duplicate entries
                    moveHostMACIDlist = moveHostMACIDlist.Distinct().Where(x => !String.IsNullOrEmpty(x)).ToList();
                    //Only call to move the computers if they are modified.
                    if (moveHostMACIDlist.Count > 0)
                    {
                        //Run on a separate STA thread to avoid a drag&drop crash.
                        System.Threading.Thread thread = new System.Threading.Thread(() =>
                        {
                            MoveComputerDragAndDrop(targetItemGroupName, moveHostMACIDlist);
                        });
                        thread.SetApartmentState(System.Threading.ApartmentState.STA);
                        thread.Start();
                    }
                }
            }
            catch (Exception)
            {
            }

        }

        private void RemoteHostListTreeView_PreviewDragOver(object sender, DragEventArgs e)
        {
            Scroll((sender as UIElement), e);
        }

        /// <summary>
        /// This auto-scrolls while dragging near an edge. The margin is the smaller of twice the
        /// font size and half the height, for example min(12*2, 300/2) = 24 px. Only one direction
        /// moves per event, and horizontal is checked first. Since it runs on every drag-over,
        /// holding the pointer at an edge keeps scrolling.
        /// </summary>
        private static void Scroll(DependencyObject visualTarget, DragEventArgs e)
        {
            try
            {
                ScrollViewer scrollViewer = null;
                //if the scrollviewer is a tab control, get its inner scroll viewer
                if (visualTarget is TabControl)
                {
                    TabPanel tabPanel = visualTarget.GetVisualDescendent<TabPanel>();
                    if (tabPanel != null)
                    {
                        scrollViewer = tabPanel.GetVisualAncestor<ScrollViewer>();
                        if (scrollViewer == null)
                        {
                            return;
                        }
                    }
                }
                scrollViewer = scrollViewer
                               ?? visualTarget.GetVisualDescendent<ScrollViewer>();
                if (scrollViewer != null)
                {
                    var point = e.GetPosition(scrollViewer);
                    double scrollMargin = Math.Min(scrollViewer.FontSize * 2,
                                                   scrollViewer.ActualHeight / 2);

                    if (point.X >= scrollViewer.ActualWidth - scrollMargin &&
                        scrollViewer.HorizontalOffset < scrollViewer.ExtentWidth - scrollViewer.ViewportWidth)
                    {
                        scrollViewer.LineRight();
                    }
                    else if (point.X < scrollMargin &&
                             scrollViewer.HorizontalOffset > 0)
                    {
                        scrollViewer.LineLeft();
                    }
                    else if (point.Y >= scrollViewer.ActualHeight - scrollMargin &&
                        scrollViewer.VerticalOffset < scrollViewer.ExtentHeight - scrollViewer.ViewportHeight)
                    {
                        scrollViewer.LineDown();
                    }
                    else if (point.Y < scrollMargin &&
                             scrollViewer.VerticalOffset > 0)
                    {
                        scrollViewer.LineUp();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private static void Scroll(DependencyObject visualTarget, KeyEventArgs e)
        {
            try
            {
                ScrollViewer scrollViewer = null;
                //if the scrollviewer is a tab control, get its inner scroll viewer
                if (visualTarget is TabControl)
                {
                    TabPanel tabPanel = visualTarget.GetVisualDescendent<TabPanel>();
                    if (tabPanel != null)
                    {
                        scrollViewer = tabPanel.GetVisualAncestor<ScrollViewer>();
                        if (scrollViewer == null)
                        {
                            return;
                        }
                    }
                }
                scrollViewer = scrollViewer
                               ?? visualTarget.GetVisualDescendent<ScrollViewer>();
                if (scrollViewer != null)
                {
                    double scrollMargin = Math.Min(scrollViewer.FontSize * 2,
                                                   scrollViewer.ActualHeight / 2);
                    switch (e.Key)
                    {
                        case Key.Right:
                            if (scrollViewer.HorizontalOffset < scrollViewer.ExtentWidth - scrollViewer.ViewportWidth)
                            {
                                scrollViewer.LineRight();
                            }
                            break;
                        case Key.Left:
                            if (scrollViewer.HorizontalOffset > 0)
                            {
                                scrollViewer.LineLeft();
                            }
                            break;
                        case Key.Down:
                            if (scrollViewer.VerticalOffset < scrollViewer.ExtentHeight - scrollViewer.ViewportHeight)
                            {
                                scrollViewer.LineDown();
                            }
                            break;
                        case Key.Up:
                            if (scrollViewer.VerticalOffset > 0)
                            {
                                scrollViewer.LineUp();
                            }
                            break;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void RemoteHostListTreeView_DragOver(object sender, DragEventArgs e)
        {
            UpdateDragDropEffect(e);
        }

        private void RemoteHostListTreeView_DragEnter(object sender, DragEventArgs e)
        {
            UpdateDragDropEffect(e);
        }

        private void RemoteHostListTreeView_DragLeave(object sender, DragEventArgs e)
        {
            UpdateDragDropEffect(e);
        }

        private void UpdateDragDropEffect(DragEventArgs e)
        {
            try
            {
                // Drops into Recently Accessed are refused. An empty name, when the pointer is not
                // over an item, still shows Move, but the drop handler ignores it.
                if (GetNearestGroupName(e.OriginalSource as UIElement) == GalviRio.Properties.strings.RECENTLY_ACCESSED)
                {
                    e.Effects = DragDropEffects.None;
                }
                else
                {
                    e.Effects = DragDropEffects.Move;
                }
                e.Handled = true;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// This walks up to the nearest TreeViewItem and returns its model's group name. A host row
        /// yields its own group, so dropping on a host counts as dropping on that host's group. It
        /// returns an empty string when no item or model is found.
        /// </summary>
        private string GetNearestGroupName(UIElement element)
        {
            try
            {
                if (element != null)
                {
                    DependencyObject parent = element;
                    while ((parent != null) && !(parent is TreeViewItem))
                    {
                        parent = VisualTreeHelper.GetParent(parent);
                    }

                    TreeViewItem objParent = parent as TreeViewItem;
                    if (objParent != null)
                    {
                        RemoteHostModel item = objParent.Header as RemoteHostModel;
                        if (item != null)
                        {
                            return item.CurrentGroupName;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return string.Empty;
        }

        private void RemoteHostListTreeView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Ctrl+A is read from the physical key state. It is always marked handled, so the
                // TreeView's own select behavior never runs, even when moving computers is not
                // supported.
                if (Keyboard.IsKeyDown(Key.A))
                {
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) || (Keyboard.IsKeyDown(Key.RightCtrl)))
                    {
                        if (IsSupportsMoveComputer())
                        {
                            DeselectAllHostItems();
                            List<RemoteHostModel> allHostsList = GetAllHostItems();
                            AddMultipleItemsToSelectedList(allHostsList);
                        }
                        e.Handled = true;
                        return;
                    }
                }

                //arrow key handling for its item selections
                if (IsControlKeyDown)
                {
                    if (e.Key == Key.Down || e.Key == Key.Up)
                    {
                        int selectedHostItemsCount = GetSelectedItemsCount();
                        if (selectedHostItemsCount > 0)
                        {
                            RemoteHostModel currentlySelectedItem = GetLastSelectedItem();
                            LastCtrlKeyboardNavigationItem = currentlySelectedItem;
                        }

                        foreach (RemoteHostModel item in GetSelectedItems())
                        {
                            if (!item.IsGroup)
                            {
                                CollapseButtonsInHostGridRow(item);
                            }
                        }

                        DeselectAllHostItems();

                        Scroll((sender as UIElement), e);//for scrolling with ctrl+arrow keys
                    }
                    e.Handled = true;
                    return;
                }

                RemoteHostModel nextItem = null;
                bool isSelectItem = true;
                // This is also false for Left and Right, but it is read only in the Shift paths of
                // Up and Down.
                bool isDownDirection = e.Key == Key.Down ? true : false;

                //For arrow key selection
                if (e.Key == Key.Down)
                {
                    int selectedHostItemsCount = GetSelectedItemsCount();
                    if (selectedHostItemsCount > 0)
                    {
                        RemoteHostModel currentlySelectedItem = GetLastSelectedItem();
                        nextItem = GetNextTreeViewItem(currentlySelectedItem);

                        if ((Keyboard.IsKeyDown(Key.LeftShift)) || (Keyboard.IsKeyDown(Key.RightShift)))
                        {
                            ValidateShiftSelection(ref isSelectItem, currentlySelectedItem, ref nextItem, isDownDirection);
                        }
                        // Once a selection exists again, the Ctrl anchor is no longer needed.
                        LastCtrlKeyboardNavigationItem = null;
                    }
                    else if (LastCtrlKeyboardNavigationItem != null)
                    {
                        nextItem = GetNextTreeViewItem(LastCtrlKeyboardNavigationItem);
                        if ((Keyboard.IsKeyDown(Key.LeftShift)) || (Keyboard.IsKeyDown(Key.RightShift)))
                        {
                            ValidateShiftSelection(ref isSelectItem, LastCtrlKeyboardNavigationItem, ref nextItem, isDownDirection);
                        }
                    }
                }
                else if (e.Key == Key.Up)
                {
                    int selectedHostItemsCount = GetSelectedItemsCount();
                    if (selectedHostItemsCount > 0)
                    {
                        RemoteHostModel currentlySelectedItem = GetLastSelectedItem();
                        nextItem = GetPreviousTreeViewItem(currentlySelectedItem);

                        if ((Keyboard.IsKeyDown(Key.LeftShift)) || (Keyboard.IsKeyDown(Key.RightShift)))
                        {
                            ValidateShiftSelection(ref isSelectItem, currentlySelectedItem, ref nextItem, isDownDirection);
                        }
                        LastCtrlKeyboardNavigationItem = null;
                    }
                    else if (LastCtrlKeyboardNavigationItem != null)
                    {
                        nextItem = GetPreviousTreeViewItem(LastCtrlKeyboardNavigationItem);
                        if ((Keyboard.IsKeyDown(Key.LeftShift)) || (Keyboard.IsKeyDown(Key.RightShift)))
                        {
                            ValidateShiftSelection(ref isSelectItem, LastCtrlKeyboardNavigationItem, ref nextItem, isDownDirection);
                        }
                    }
                }
                else if (e.Key == Key.Right)
                {
                    int selectedHostItemsCount = GetSelectedItemsCount();
                    if (selectedHostItemsCount > 0)
                    {
                        RemoteHostModel currentlySelectedItem = GetLastSelectedItem();
                        nextItem = GetNextRightTreeViewItem(currentlySelectedItem);
                    }
                }
                else if (e.Key == Key.Left)
                {
                    int selectedHostItemsCount = GetSelectedItemsCount();
                    if (selectedHostItemsCount > 0)
                    {
                        RemoteHostModel currentlySelectedItem = GetLastSelectedItem();
                        nextItem = GetPreviousLeftTreeViewItem(currentlySelectedItem);
                    }
                }

                if (nextItem != null)
                {
                    //Collapse the Host grid
                    foreach (RemoteHostModel item in GetSelectedItems())
                    {
                        // Button rows are collapsed for every selected host except the one about
                        // to be selected.
                        if (!item.IsGroup && item != nextItem)
                        {
                            CollapseButtonsInHostGridRow(item);
                        }
                    }

                    GridSelectTreeViewHostItem(nextItem, isSelectItem);
                    FocusHostTreeViewItem(nextItem);
                    //Auto scrolling updated to up/down only
                    var treeviewItem = RemoteHostListTreeView.ItemContainerGenerator.ContainerFromItem(nextItem) as FrameworkElement;
                    if (treeviewItem != null)
                    {
                        treeviewItem.BringIntoView();
                    }
                }
                // Every key that reaches here is marked handled, including keys that are not
                // arrows, so the TreeView's built-in keyboard navigation never runs.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ RemoteHostListTreeView_PreviewKeyDown : " + ex.ToString());
            }
        }

        private void ValidateShiftSelection(ref bool isSingleSelection, RemoteHostModel lastSelectedItem, ref RemoteHostModel nextItem, bool isDownDirection)
        {
            if (nextItem != null)
            {
                if (nextItem.IsGroup)
                {
                    // Shift selection passes over groups, including several in a row such as
                    // collapsed or empty ones, until it reaches a host. If the end of the list is
                    // reached, nextItem becomes null.
                    while (nextItem.IsGroup)
                    {
                        nextItem = isDownDirection ? GetNextTreeViewItem(nextItem) : GetPreviousTreeViewItem(nextItem);
                        if (nextItem == null) { break; }
                    }
                }
            }

            if (lastSelectedItem != null && lastSelectedItem.IsGroup) { CollapseButtonsInHostGridRow(lastSelectedItem); }
            // The flag is cleared only when a host was found, and the caller then passes false to
            // GridSelectTreeViewHostItem.
            if (nextItem != null) { isSingleSelection = false; }
        }

        private RemoteHostModel GetNextTreeViewItem(RemoteHostModel currentSelectedItem)
        {

            RemoteHostModel nextItem = null;
            try
            {
                if (currentSelectedItem != null)
                {
                    if (currentSelectedItem.IsGroup)
                    {
                        if (currentSelectedItem.IsGroupExpanded)
                        {
                            if (currentSelectedItem.Children.Count > 0)
                            {
                                nextItem = currentSelectedItem.Children.FirstOrDefault();
                            }
                            else
                            {
                                // An expanded group with no children behaves like a collapsed one
                                // and moves to the next top-level entry. For the last entry the
                                // result is null, so navigation does not wrap.
                                nextItem = RemoteHostObsColData.SkipWhile(x => x != currentSelectedItem).Skip(1).FirstOrDefault();
                            }
                        }
                        else
                        {
                            nextItem = RemoteHostObsColData.SkipWhile(x => x != currentSelectedItem).Skip(1).FirstOrDefault();
                        }
                    }
                    else
                    {
                        // The parent is the first top-level entry whose group name matches the
                        // host's.
                        RemoteHostModel currentSelectedGroupItem = RemoteHostObsColData.Where(x => x.CurrentGroupName == currentSelectedItem.CurrentGroupName).FirstOrDefault();
                        if (currentSelectedGroupItem != null)
                        {
                            int childIndex = currentSelectedGroupItem.Children.IndexOf(currentSelectedItem);
                            // From the last child, navigation moves on to the next top-level
                            // entry. If the item is not found, IndexOf gives -1, which matches
                            // only when Children is empty.
                            if (currentSelectedGroupItem.Children.Count - 1 == childIndex)
                            {
                                nextItem = RemoteHostObsColData.SkipWhile(x => x != currentSelectedGroupItem).Skip(1).FirstOrDefault();
                            }
                            else
                            {
                                nextItem = currentSelectedGroupItem.Children.SkipWhile(x => x != currentSelectedItem).Skip(1).FirstOrDefault();
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteLogFile("E @ GetNextTreeViewItem : " + e.ToString());
            }

            return nextItem;
        }

        private RemoteHostModel GetPreviousTreeViewItem(RemoteHostModel currentSelectedItem)
        {
            RemoteHostModel previousItem = null;
            try
            {
                if (currentSelectedItem != null)
                {
                    if (currentSelectedItem.IsGroup)
                    {
                        // This takes the entry just before the current group in the top-level
                        // list, or null if the group is first. An expanded previous group with
                        // children leads to its last child instead.
                        var previousGroupItem = RemoteHostObsColData.Reverse().SkipWhile(x => x != currentSelectedItem).Skip(1).FirstOrDefault();
                        if (previousGroupItem != null)
                        {
                            if (previousGroupItem.IsGroupExpanded)
                            {
                                if (previousGroupItem.Children.Count > 0)
                                {
                                    previousItem = previousGroupItem.Children.LastOrDefault();
                                }
                                else
                                {
                                    previousItem = previousGroupItem;
                                }
                            }
                            else
                            {
                                previousItem = previousGroupItem;
                            }
                        }
                    }
                    else
                    {
                        var obsCollectionItem = RemoteHostObsColData.Where(x => x.CurrentGroupName == currentSelectedItem.CurrentGroupName).FirstOrDefault();
                        if (obsCollectionItem != null)
                        {
                            // From the first child, navigation goes up to the group row itself.
                            if (obsCollectionItem.Children.IndexOf(currentSelectedItem) == 0)
                            {
                                previousItem = obsCollectionItem;
                            }
                            else
                            {
                                previousItem = obsCollectionItem.Children.Reverse().SkipWhile(x => x != currentSelectedItem).Skip(1).FirstOrDefault();
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteLogFile("E @ GetPreviousTreeViewItem : " + e.ToString());
            }
            return previousItem;
        }

        private RemoteHostModel GetNextRightTreeViewItem(RemoteHostModel currentSelectedItem)
        {
            RemoteHostModel nextItem = null;
            if (currentSelectedItem?.IsGroup == true)
            {
                if (currentSelectedItem.IsGroupExpanded)
                {
                    if (currentSelectedItem.Children.Count > 0)
                    {
                        nextItem = currentSelectedItem.Children.FirstOrDefault();
                    }
                }
                else
                {
                    // Expand the collapsed group
                    currentSelectedItem.IsGroupExpanded = true;
                }
            }
            return nextItem;
        }

        private RemoteHostModel GetPreviousLeftTreeViewItem(RemoteHostModel currentSelectedItem)
        {
            RemoteHostModel nextItem = null;
            if (currentSelectedItem != null)
            {
                if (currentSelectedItem.IsGroup)
                {
                    if (currentSelectedItem.IsGroupExpanded)
                    {
                        currentSelectedItem.IsGroupExpanded = false;
                    }
                }
                else
                {
                    // If a Parent group of host item press in left key then it should set focus to Group
                    var obsCollectionItem = RemoteHostObsColData.Where(x => (x.CurrentGroupName == currentSelectedItem.CurrentGroupName)).FirstOrDefault();
                    if (obsCollectionItem != null)
                    {
                        nextItem = obsCollectionItem;
                    }
                }
            }
            return nextItem;
        }

    }
}
