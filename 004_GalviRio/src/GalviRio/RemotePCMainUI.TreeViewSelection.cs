/*
 * Handles selection, keyboard focus and per-row mouse behaviour for the host tree view, plus the
 * video chat flow. Groups in RemoteHostObsColData hold hosts in Children. Mouse handlers route
 * through GridSelectTreeViewHostItem, which chooses single, Ctrl-toggle or Shift-range selection;
 * every change goes through the lock-guarded SelectedItemsList helpers and keeps each model's
 * IsSelected flag in step. Shift ranges depend on list order: the first entry is the anchor and
 * the last is the latest click, while LastShiftItem and LastCtrlItem remember earlier modifier
 * clicks. Video chat posts to a web API, opens the returned host URL and broadcasts the guest URL
 * to the chosen host, and a blocking loop waits on a named system event to open a guest URL read
 * from configuration.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Threading;
using Clipboard = System.Windows.Forms.Clipboard;
using Control = System.Windows.Controls.Control;
using MessageBox = System.Windows.MessageBox;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using Point = System.Windows.Point;
using Screen = System.Windows.Forms.Screen;
using ScrollBar = System.Windows.Controls.Primitives.ScrollBar;
using Window = System.Windows.Window;

namespace GalviRio
{
    /// <summary>
    /// Interaction logic for RemotePCMainUI.xaml
    /// </summary>
    public partial class RemotePCMainUI : Window, INotifyPropertyChanged
    {
        #region Methods use to bring focus to expected item in TreeView
        /// <summary>
        /// Moves keyboard focus to the tree row for a group or a host model. Group rows are
        /// top-level containers, but a host's container lives inside its group's container, so the
        /// group is found first and then asked for the child. If no container is found, focus is
        /// left unchanged; exceptions are logged.
        /// </summary>
        private void FocusHostTreeViewItem(RemoteHostModel focusItem)
        {
            try
            {
                if (focusItem.IsGroup)
                {
                    var focusTreeViewItem = GetTreeViewItemForItemFromTreeView(focusItem);
                    AddFocusToHostTreeViewItem(focusTreeViewItem);
                }
                else
                {
                    // Matches the first top-level entry with the host's group name; top-level
                    // entries are the groups whose Children hold hosts.
                    var focusHostItem = RemoteHostObsColData.FirstOrDefault(x => x.CurrentGroupName == focusItem.CurrentGroupName);
                    if (focusHostItem != null)
                    {
                        var focusTreeViewItemParent = GetTreeViewItemForItemFromTreeView(focusHostItem);
                        if (focusTreeViewItemParent != null)
                        {
                            // UpdateLayout lets the group's ItemContainerGenerator create child
                            // containers that may not exist yet; without it ContainerFromItem can
                            // return null and nothing gets focus.
                            focusTreeViewItemParent.UpdateLayout();
                            var focusTreeViewItem = (TreeViewItem)focusTreeViewItemParent.ItemContainerGenerator.ContainerFromItem(focusItem);
                            AddFocusToHostTreeViewItem(focusTreeViewItem);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ FocusHostTreeViewItem : " + ex.ToString());
            }
        }

        /// <summary>
        /// ContainerFromItem returns null while WPF has not yet generated the row. A null result
        /// triggers one layout pass and a second lookup. The result can still be null, and every
        /// caller checks for that.
        /// </summary>
        private TreeViewItem GetTreeViewItemForItemFromTreeView(RemoteHostModel item)
        {
            var itemContainer = (TreeViewItem)RemoteHostListTreeView.ItemContainerGenerator.ContainerFromItem(item);
            if (itemContainer == null)
            {
                RemoteHostListTreeView.UpdateLayout();
                itemContainer = (TreeViewItem)RemoteHostListTreeView.ItemContainerGenerator.ContainerFromItem(item);
            }

            return itemContainer;
        }

        /// <summary>
        /// BringIntoView scrolls the row into the visible area. Focusable is set before Focus
        /// because Focus does nothing on an element that cannot take focus.
        /// </summary>
        private void AddFocusToHostTreeViewItem(TreeViewItem focusTreeViewItem)
        {
            if (focusTreeViewItem != null)
            {
                var uiElement = focusTreeViewItem as FrameworkElement;
                if (uiElement != null)
                {
                    uiElement.Focusable = true;
                    uiElement.BringIntoView();
                    uiElement.Focus();
                }
            }
        }
        #endregion

        #region Getting HostItems with/without selection
        /// <summary>
        /// Flattens every group's Children into one list in tree order, leaving out the group
        /// entries themselves. A null RemoteHostObsColData gives an empty list. An exception is
        /// logged, and whatever was gathered so far is returned.
        /// </summary>
        private List<RemoteHostModel> GetAllHostItems()
        {
            List<RemoteHostModel> selectionList = new List<RemoteHostModel>();
            try
            {
                if (RemoteHostObsColData != null)
                {
                    RemoteHostObsColData.ToList().ForEach(x =>
                    {
                        selectionList.AddRange(x.Children.ToList());
                    });
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ GetAllHostItems : " + ex.ToString());
            }

            return selectionList;
        }
        #endregion

        #region Resizing GroupGridRow & HostGridRow on TreeView ScrollChanged
        /// <summary>
        /// Tracks whether the vertical scroll bar shows, which is when the content is taller than
        /// the viewport. GetTreeViewWidth runs only when that state flips, not on every scroll
        /// step.
        /// </summary>
        private void RemoteHostListTreeView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            try
            {
                ScrollViewer scrollviewer = e.OriginalSource as ScrollViewer;
                if (scrollviewer != null)
                {
                    if (scrollviewer.ExtentHeight > scrollviewer.ViewportHeight)
                    {
                        if (!IsScrollBarVisible)
                        {
                            IsScrollBarVisible = true;
                            GetTreeViewWidth();
                        }
                    }
                    else
                    {
                        if (IsScrollBarVisible)
                        {
                            IsScrollBarVisible = false;
                            GetTreeViewWidth();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ RemoteHostListTreeView_ScrollChanged : " + ex.ToString());
            }
        }

        private void GetTreeViewWidth()
        {
            try
            {
                // Example: with the bar shown and brdMainUI.ActualWidth at 1000.4, the width
                // rounds to 1000 and HostTreeViewGridWidth becomes 992.
                int scrollBarWidth = 0;
                if (IsScrollBarVisible)
                {
                    scrollBarWidth = 8;
                }

                double MainUIWidth = brdMainUI.ActualWidth;
                MainUIWidth = Math.Round(MainUIWidth, 0);
                // If the rounded width is not above the bar width, for example 0 before the first
                // layout, HostTreeViewGridWidth keeps its previous value.
                if (MainUIWidth > scrollBarWidth)
                {
                    HostTreeViewGridWidth = MainUIWidth - scrollBarWidth;
                }

                double fixedGridSizeWhenSplitterIsShown = 150;
                double splitterCenterPoint = fixedGridSizeWhenSplitterIsShown;
                // Above 780 the fixed part becomes 354 (780 - 426) instead of 150. Example: a
                // width of 992 gives (992 - 354) / 2 = 319 for HostTreeViewMachineNamGridWidth,
                // and a width of 600 gives (600 - 150) / 2 = 225.
                if (HostTreeViewGridWidth > 780)
                {
                    splitterCenterPoint = 780 - 426;
                }

                if (HostTreeViewGridWidth > splitterCenterPoint)
                {
                    HostTreeViewMachineNamGridWidth = (HostTreeViewGridWidth - splitterCenterPoint) / 2;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ GetTreeViewWidth : " + ex.ToString());
            }
        }
        #endregion

        #region Method to Handle LeftButtonDown/RightButtonUp event of Group grid row
        /// <summary>
        /// A left press on a group header makes that group the only selection and toggles its
        /// expanded state. It then asks ucUpperGrid to refresh its expand/collapse button so the
        /// button matches the groups.
        /// </summary>
        private void GroupHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var selectedItem = (sender as FrameworkElement).DataContext as RemoteHostModel;
                if (selectedItem != null)
                {
                    GridSelectTreeViewHostItem(selectedItem, true);
                    selectedItem.IsGroupExpanded = !selectedItem.IsGroupExpanded;
                    ucUpperGrid.UpdateExpandCollapseBtn();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ GroupHeader_MouseLeftButtonDown: " + ex.ToString());
            }
        }

        /// <summary>
        /// A right-click on a group header selects that group alone, so the click acts on that
        /// group only.
        /// </summary>
        private void GroupHeader_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                SelectOnlySingleHostItem(sender);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ GroupHeader_MouseRightButtonUp: " + ex.ToString());
            }
        }

        /// <summary>
        /// Clicking the expander selects the group alone, and the upper grid button is refreshed
        /// afterwards.
        /// </summary>
        private void GroupExpander_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SelectOnlySingleHostItem(sender);
                ucUpperGrid.UpdateExpandCollapseBtn();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ GroupExpander_Click: " + ex.ToString());
            }
        }
        #endregion

        #region Method to Handle LeftButtonDown/RightButtonUp event of Scheduler Group grid row
        /// <summary>
        /// Works like the normal group header press, except that ucUpperGrid is not refreshed here.
        /// </summary>
        private void SchedulerGroupHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var selectedItem = (sender as FrameworkElement).DataContext as RemoteHostModel;
                if (selectedItem != null)
                {
                    GridSelectTreeViewHostItem(selectedItem, true);
                    selectedItem.IsGroupExpanded = !selectedItem.IsGroupExpanded;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ SchedulerGroupHeader_MouseLeftButtonDown: " + ex.ToString());
            }
        }

        private void SchedulerGroupHeader_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                SelectOnlySingleHostItem(sender);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ SchedulerGroupHeader_MouseRightButtonUp: " + ex.ToString());
            }
        }

        private void SchedulerGroupExpander_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SelectOnlySingleHostItem(sender);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ SchedulerGroupExpander_Click: " + ex.ToString());
            }
        }

        /// <summary>
        /// Hovering shows the scheduler group's row buttons and records the group as
        /// LastMouseOverItem. Hover is ignored while the right button is held.
        /// </summary>
        private void SchedulerGroup_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                var selectedItem = (sender as FrameworkElement).DataContext as RemoteHostModel;
                if (selectedItem != null && e.RightButton != MouseButtonState.Pressed)
                {
                    selectedItem.IsMouseOver = true;

                    PopuplateButtonsSchedulerGroupGridRow(selectedItem);
                    LastMouseOverItem = selectedItem;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ SchedulerGroup_MouseEnter: " + ex.ToString());
            }
        }

        /// <summary>
        /// If DataContext is not a RemoteHostModel, the last hovered item is used instead. Buttons
        /// stay visible on a selected row and collapse only on unselected ones.
        /// </summary>
        private void SchedulerGroup_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                RemoteHostModel selectedItem = (sender as FrameworkElement).DataContext as RemoteHostModel ??
                    LastMouseOverItem;

                if (selectedItem != null)
                {
                    selectedItem.IsMouseOver = false;

                    if (!selectedItem.IsSelected)
                    {
                        CollapseButtonsSchedulerGroupGridRow(selectedItem);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ SchedulerGroup_MouseLeave: " + ex.ToString());
            }
        }
        #endregion

        #region Method to Handle MouseLeftButtonDown/MouseLeftButtonUp/MouseRightButtonUp event of Host grid row
        /// <summary>
        /// Uses the same hover logic as scheduler groups, with the host row button helper.
        /// </summary>
        private void HostItem_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                var selectedItem = (sender as FrameworkElement).DataContext as RemoteHostModel;
                if (selectedItem != null && e.RightButton != MouseButtonState.Pressed)
                {
                    selectedItem.IsMouseOver = true;

                    PopuplateButtonsHostGridRow(selectedItem, true);
                    LastMouseOverItem = selectedItem;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ HostItem_MouseEnter: " + ex.ToString());
            }
        }

        /// <summary>
        /// A selected host keeps its buttons only while it is the only selection. With two or more
        /// items selected, or when the host is not selected, the buttons collapse on leave.
        /// </summary>
        private void HostItem_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                RemoteHostModel selectedItem = (sender as FrameworkElement).DataContext as RemoteHostModel ??
                    LastMouseOverItem;

                if (selectedItem != null)
                {
                    selectedItem.IsMouseOver = false;

                    if (selectedItem.IsSelected)
                    {
                        if (GetSelectedItemsCount() > 1)
                        {
                            CollapseButtonsInHostGridRow(selectedItem);
                        }
                    }
                    else
                    {
                        CollapseButtonsInHostGridRow(selectedItem);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ HostItem_MouseLeave: " + ex.ToString());
            }
        }

        /// <summary>
        /// Shared by left-down and right-up. With no modifier key, a left press on a host that is
        /// part of a multi-selection only records MouseDownHostItem, so the selection survives
        /// until the release; any other left press selects the host alone. A right press selects
        /// the host alone only if it is not already selected, so right-clicking inside a
        /// multi-selection keeps that selection.
        /// </summary>
        private void HostItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var selectedItem = (sender as FrameworkElement).DataContext as RemoteHostModel;
                if (selectedItem != null)
                {
                    if (!IsShiftKeyDown && !IsControlKeyDown)
                    {
                        if (e.ChangedButton == MouseButton.Left)
                        {
                            if (selectedItem.IsSelected && GetSelectedItemsCount() > 1)
                            {
                                MouseDownHostItem = selectedItem;
                            }
                            else
                            {
                                GridSelectTreeViewHostItem(selectedItem, true);
                            }
                        }
                        else
                        {
                            if (!selectedItem.IsSelected)
                            {
                                GridSelectTreeViewHostItem(selectedItem, true);
                            }
                        }
                    }
                    else
                    {
                        // With Ctrl or Shift held, the previous last selected item is handled
                        // first. A group is removed from the selection so it is not mixed into a
                        // host selection, while a host only has its row buttons collapsed. Then
                        // the clicked host goes through modifier-aware selection.
                        var lastSelectedItem = GetLastSelectedItem();
                        if (lastSelectedItem != null)
                        {
                            if (lastSelectedItem.IsGroup)
                            {
                                GridDeselect(lastSelectedItem);
                            }
                            else
                            {
                                CollapseButtonsInHostGridRow(lastSelectedItem);
                            }
                        }
                        GridSelectTreeViewHostItem(selectedItem, false);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ HostItem_MouseDown : " + ex.ToString());
            }
        }

        /// <summary>
        /// Forwards to HostItem_MouseDown, where ChangedButton is Left and the left-button branch
        /// runs.
        /// </summary>
        private void HostItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            HostItem_MouseDown(sender, e);
        }

        /// <summary>
        /// Completes a deferred press. If several items are selected and the button is released on
        /// the host recorded at press time, that host's selection is updated; with no modifier
        /// held, it becomes the only selection. MouseDownHostItem is cleared on every release, so
        /// an old press never applies later.
        /// </summary>
        private void HostItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var upperElement = sender as FrameworkElement;

                if (GetSelectedItemsCount() > 1)
                {
                    var selectedItem = upperElement.DataContext as RemoteHostModel;

                    if (selectedItem != null && selectedItem == MouseDownHostItem)
                    {
                        GridSelectTreeViewHostItem(selectedItem, false);
                    }
                }

                MouseDownHostItem = null;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ HostItem_MouseLeftButtonUp : " + ex.ToString());
            }
        }

        /// <summary>
        /// A right button release takes the same path; ChangedButton is Right, so only an
        /// unselected host changes the selection.
        /// </summary>
        private void HostItem_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            HostItem_MouseDown(sender, e);
        }
        #endregion

        #region SelectionList methods
        /// <summary>
        /// Use this method to add host to SelectedItemsList object
        /// </summary>
        /// <param name="treeViewItem"></param>
        private void AddToSelectedList(RemoteHostModel treeViewItem)
        {
            // All access to SelectedItemsList goes through _lockObjectSelection. The list is
            // created on first use and duplicate adds are ignored, so each model appears at most
            // once in insertion order. That order matters because Shift selection treats the first
            // entry as the anchor and the last as the latest click.
            lock (_lockObjectSelection)
            {
                if (SelectedItemsList == null)
                {
                    SelectedItemsList = new List<RemoteHostModel>();
                }

                if (!SelectedItemsList.Contains(treeViewItem))
                {
                    SelectedItemsList.Add(treeViewItem);
                }
            }
        }

        /// <summary>
        /// Use this method to remove host from SelectedItemsList object
        /// </summary>
        /// <param name="treeViewItem"></param>
        /// <param name="isResetSelected"></param>
        public void RemoveFromSelectedList(RemoteHostModel treeViewItem, bool isResetSelected = true)
        {
            lock (_lockObjectSelection)
            {
                // With isResetSelected false, the model stays flagged IsSelected while leaving the
                // list, which RemoveAllselectedHostItemsDuringMapping depends on. Removing an item
                // that is not in the list, or when the list is null, does nothing.
                if (isResetSelected)
                {
                    treeViewItem.IsSelected = false;
                }

                if(SelectedItemsList?.Contains(treeViewItem) ?? false)
                {
                    SelectedItemsList.Remove(treeViewItem);
                }
            }
        }

        /// <summary>
        /// Use this method to get SelectedItemsList ? Count
        /// </summary>
        /// <returns></returns>
        public int GetSelectedItemsCount()
        {
            lock (_lockObjectSelection)
            {
                // A list that was never created counts as zero.
                return SelectedItemsList?.Count ?? 0;
            }
        }

        /// <summary>
        /// Use this method to Get SelectedItemsList Items as List
        /// </summary>
        /// <returns></returns>
        public List<RemoteHostModel> GetSelectedItems()
        {
            lock (_lockObjectSelection)
            {
                // Returns a new list that is never null, so callers can loop over it while
                // GridDeselect removes entries from SelectedItemsList.
                return SelectedItemsList?.Select(x => x).ToList() ??
                    new List<RemoteHostModel>();
            }
        }

        /// <summary>
        /// Use this method to Get First Selected Item
        /// </summary>
        /// <returns></returns>
        public RemoteHostModel GetFirstSelectedItem()
        {
            lock (_lockObjectSelection)
            {
                // Returns the first entry in insertion order, or null when nothing is selected;
                // Shift selection uses it as the range anchor.
                return SelectedItemsList?.FirstOrDefault();
            }
        }

        /// <summary>
        /// Use this method to Get Last Selected Item
        /// </summary>
        /// <returns></returns>
        public RemoteHostModel GetLastSelectedItem()
        {
            lock (_lockObjectSelection)
            {
                // Returns the most recently added entry, or null when nothing is selected.
                return SelectedItemsList?.LastOrDefault();
            }
        }

        /// <summary>
        /// Use this method to check whether the host is there in SelectedItemsList
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool IsItemContainsSelectionList(RemoteHostModel item)
        {
            lock (_lockObjectSelection)
            {
                return SelectedItemsList?.Contains(item) ?? false;
            }
        }
        #endregion

        #region Method to select single host item while using Right-Click
        /// <summary>
        /// Used for right-click and expander events: the sender's DataContext becomes the only
        /// selection. A sender that is not a FrameworkElement throws, and the exception is logged.
        /// </summary>
        private void SelectOnlySingleHostItem(object sender)
        {
            try
            {
                var selectedItem = (sender as FrameworkElement).DataContext as RemoteHostModel;
                if (selectedItem != null)
                {
                    GridSelectTreeViewHostItem(selectedItem, true);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ SelectOnlySingleHostItem: " + ex.ToString());
            }
        }
        #endregion

        #region Selecting and Changing Selection in Treeview
        /// <summary>
        /// Single selection if Ctrl/Shift is Not Down
        /// Otherwise normal/shift selection
        /// </summary>
        /// <param name="treeViewItem"></param>
        private void GridSelectTreeViewHostItem(RemoteHostModel treeViewItem, bool isSingleSelection)
        {
            // Single selection applies when no modifier key is down, when the caller forces it, or
            // when IsSupportsMoveComputer returns false. The list is cleared and both anchors are
            // reset, so the toggle that follows always selects the item.
            if ((!IsControlKeyDown && !IsShiftKeyDown) || isSingleSelection || !IsSupportsMoveComputer())
            {
                DeselectAllHostItems();

                LastShiftItem = null;
                LastCtrlItem = null;
                GridChangeSelectedState(treeViewItem);
            }
            else
            {
                if (IsControlKeyDown)
                {
                    // Ctrl toggles only this item and remembers it as LastCtrlItem, which the next
                    // Shift click uses when choosing its anchor.
                    GridChangeSelectedState(treeViewItem);
                    LastCtrlItem = treeViewItem;
                }
                else if (IsShiftKeyDown)
                {
                    // Shift extends a range. LastCtrlItem is cleared so a later Shift click does
                    // not treat the earlier Ctrl click as still pending.
                    HandleSelectionWithShift(treeViewItem);
                    LastCtrlItem = null;
                }
            }
        }

        /// <summary>
        /// Toggling the selected state
        /// </summary>
        /// <param name="treeViewItem"></param>
        private void GridChangeSelectedState(RemoteHostModel treeViewItem)
        {
            // An item not yet in the list is flagged and added, and a host also gets its row
            // buttons shown. An item already in the list is deselected.
            if (!IsItemContainsSelectionList(treeViewItem))
            {
                AssignToSelectedList(treeViewItem);
                if (!treeViewItem.IsGroup)
                {
                    PopuplateButtonsHostGridRow(treeViewItem, true);
                }
            }
            else
            {
                GridDeselect(treeViewItem);
            }
        }

        /// <summary>
        /// Adding/Highlighting item in SelectedItemsList
        /// </summary>
        /// <param name="treeViewItem"></param>
        public void AssignToSelectedList(RemoteHostModel treeViewItem)
        {
            // The IsSelected flag is set first and the list entry added after it.
            treeViewItem.IsSelected = true;
            AddToSelectedList(treeViewItem);
        }

        /// <summary>
        /// Removing/Deselecting item in SelectedItemsList
        /// </summary>
        /// <param name="treeViewItem"></param>
        public void GridDeselect(RemoteHostModel treeViewItem)
        {
            // Clears the IsSelected flag and the list entry; only host rows have row buttons to
            // collapse.
            RemoveFromSelectedList(treeViewItem, true);
            if (!treeViewItem.IsGroup)
            {
                CollapseButtonsInHostGridRow(treeViewItem);
            }
        }
        #endregion

        #region Dealing with a lot of selection via Shift Key
        /// <summary>
        /// To handle the items between currentSelectedTreeViewItem and previously selected item via Shift Key
        /// </summary>
        /// <param name="currentSelectedTreeViewItem"></param>
        private void HandleSelectionWithShift(RemoteHostModel currentSelectedTreeViewItem)
        {
            // Selects a contiguous range between an anchor and the clicked host. The anchor starts
            // as the last selected item. It is replaced by the first selected item when a
            // Ctrl-clicked item was since deselected, when the click lands inside the selection,
            // or when this click runs opposite to the previous Shift range. Clicking the only
            // selected item again does nothing and leaves LastShiftItem unchanged.
            bool isShiftSelectionMade = false;
            var previousSelectedItem = GetLastSelectedItem();
            if (previousSelectedItem == currentSelectedTreeViewItem && GetSelectedItemsCount() == 1)
            {
                return;
            }
            if (previousSelectedItem != null)
            {
                bool lastShiftItemWasDown = false;
                if (LastShiftItem == null)
                {
                    // On the first Shift click after a plain or Ctrl click, the old selection is
                    // cleared and the range starts from the remembered previous item.
                    DeselectAllHostItems();
                }
                else
                {
                    // Records whether the previous Shift range ran downward, from the first
                    // selected item to LastShiftItem, before any clearing changes the list.
                    lastShiftItemWasDown = GetSelectedViewIsFromTop(GetFirstSelectedItem(), LastShiftItem);
                    if (LastCtrlItem != null)
                    {
                        if (!LastCtrlItem.IsSelected)
                        {
                            previousSelectedItem = GetFirstSelectedItem();
                        }
                        DeselectAllHostItems();
                    }
                }

                // Clicking inside the current range shrinks it: the anchor returns to the first
                // selected item and the range is rebuilt up to the click.
                if (IsItemContainsSelectionList(currentSelectedTreeViewItem))
                {
                    previousSelectedItem = GetFirstSelectedItem();
                    DeselectAllHostItems();
                }

                RemoteHostModel startHostItem = null;
                RemoteHostModel endHostItem = null;
                startHostItem = previousSelectedItem;
                endHostItem = currentSelectedTreeViewItem;
                // Puts the pair in top-to-bottom order. Example: an anchor at index 5 and a click
                // at index 2 in the same group give false, so the click becomes the start and the
                // anchor the end.
                bool selectedItemInTop = GetSelectedViewIsFromTop(
                    startHostItem, endHostItem);
                if (!selectedItemInTop)
                {
                    startHostItem = currentSelectedTreeViewItem;
                    endHostItem = previousSelectedItem;
                }
                // When a Shift click runs the other way from the last one, the first selected item
                // becomes the pivot. Going down, it becomes the start; going up, it becomes the
                // end; the range is then rebuilt from it.
                if (LastShiftItem != null && lastShiftItemWasDown != selectedItemInTop)
                {
                    var selectedItem = GetFirstSelectedItem();
                    if (selectedItem != null)
                    {
                        if (selectedItemInTop)
                        {
                            startHostItem = selectedItem;
                        }
                        else
                        {
                            endHostItem = selectedItem;
                        }
                    }
                    DeselectAllHostItems();
                }

                if (startHostItem != null && endHostItem != null)
                {
                    List<RemoteHostModel> selectionList = GetRangeofItemsFromList(
                        startHostItem, endHostItem);
                    if (selectionList.Count > 0)
                    {
                        // The range comes back top to bottom. When selecting upward it is
                        // reversed, so the anchor is added first and the clicked host last, which
                        // keeps GetFirstSelectedItem as the anchor for the next Shift click.
                        if (!selectedItemInTop)
                        {
                            selectionList.Reverse();
                        }
                        AddMultipleItemsToSelectedList(selectionList);

                        PopuplateButtonsHostGridRow(currentSelectedTreeViewItem, true);
                        isShiftSelectionMade = true;
                    }
                }
            }
            LastShiftItem = currentSelectedTreeViewItem;

            // With no anchor or an empty range, the click falls back to toggling the single host.
            if (!isShiftSelectionMade)
            {
                GridChangeSelectedState(currentSelectedTreeViewItem);
            }
        }

        /// <summary>
        /// Get the view, the selection is from top or bottom
        /// </summary>
        /// <param name="startHostItem"></param>
        /// <param name="endHostItem"></param>
        /// <returns></returns>
        private bool GetSelectedViewIsFromTop(RemoteHostModel startHostItem, RemoteHostModel endHostItem)
        {
            // Returns true when endHostItem sits below startHostItem: by child index inside a
            // shared group, otherwise by the index of their groups in RemoteHostObsColData. Equal
            // positions, unfound groups (both indices -1) and exceptions all return true. Example:
            // groups at indices 3 and 1 give false.
            bool isSelectionAtTop = true;
            try
            {
                int selectedItem = -1;
                int currentItem = -1;
                if (startHostItem.CurrentGroupName == endHostItem.CurrentGroupName)
                {
                    var selectedItemGrp = RemoteHostObsColData.Where(x => x.CurrentGroupName == startHostItem.CurrentGroupName).FirstOrDefault();
                    if (selectedItemGrp != null)
                    {
                        selectedItem = selectedItemGrp.Children.IndexOf(startHostItem);
                        currentItem = selectedItemGrp.Children.IndexOf(endHostItem);
                    }
                }
                else
                {
                    var selectedItemGrp = RemoteHostObsColData.Where(x => x.CurrentGroupName == startHostItem.CurrentGroupName).FirstOrDefault();
                    var currentItemGrp = RemoteHostObsColData.Where(x => x.CurrentGroupName == endHostItem.CurrentGroupName).FirstOrDefault();
                    if (selectedItemGrp != null && currentItemGrp != null)
                    {
                        selectedItem = RemoteHostObsColData.IndexOf(selectedItemGrp);
                        currentItem = RemoteHostObsColData.IndexOf(currentItemGrp);
                    }
                }

                if (currentItem > selectedItem)
                {
                    isSelectionAtTop = true;
                }
                else if (selectedItem > currentItem)
                {
                    isSelectionAtTop = false;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ GetSelectedViewIsFromTop : " + ex.ToString());
            }

            return isSelectionAtTop;
        }

        /// <summary>
        /// Get the list of host items in between startHostItem & endHostItem
        /// </summary>
        /// <param name="startHostItem"></param>
        /// <param name="endHostItem"></param>
        /// <returns></returns>
        private List<RemoteHostModel> GetRangeofItemsFromList(RemoteHostModel startHostItem, RemoteHostModel endHostItem)
        {
            List<RemoteHostModel> returnList = new List<RemoteHostModel>();
            if (startHostItem != null && endHostItem != null)
            {
                var startHostGroup = RemoteHostObsColData.FirstOrDefault(x => x.CurrentGroupName == startHostItem.CurrentGroupName);

                var endHostGroup = RemoteHostObsColData.FirstOrDefault(x => x.CurrentGroupName == endHostItem.CurrentGroupName);
                if (startHostGroup != null && endHostGroup != null)
                {
                    if (startHostGroup == endHostGroup)
                    {
                        // Example: a start at index 2 and an end at index 5 give a length of 4, so
                        // children 2 to 5 are returned. If the end comes before the start, the
                        // length is zero or less and Take returns nothing, which is why callers
                        // order the pair first.
                        int IndexOfStartHost = startHostGroup.Children.IndexOf(startHostItem);
                        int lengthValueForSelection = ((startHostGroup.Children.IndexOf(endHostItem) - IndexOfStartHost) + 1);

                        returnList = startHostGroup.Children.Skip(IndexOfStartHost).Take(lengthValueForSelection).ToList();
                    }
                    else
                    {
                        // Across groups, the range runs from the start item to the end of its
                        // group, then covers every child of the groups strictly between, then runs
                        // from the end group's first child to the end item. Each recursive call
                        // stays inside one group, so the recursion is only one level deep.
                        var startGrpLastItem = startHostGroup.Children.LastOrDefault();
                        var startGrpSelectedItems = GetRangeofItemsFromList(startHostItem, startGrpLastItem);
                        returnList.AddRange(startGrpSelectedItems);

                        var startIndex = RemoteHostObsColData.IndexOf(startHostGroup) + 1;
                        // This variable holds the number of groups in between. Example: groups at
                        // indices 1 and 4 give startIndex 2 and a count of 2, covering groups 2
                        // and 3; adjacent groups give 0 and add nothing.
                        var endIndex = RemoteHostObsColData.IndexOf(endHostGroup) - startIndex;

                        if (endIndex > 0)
                        {
                            RemoteHostObsColData.Skip(startIndex).Take(endIndex).ToList().ForEach(x =>
                            {
                                returnList.AddRange(x.Children);
                            });
                        }

                        var endGrpFirstItem = endHostGroup.Children.FirstOrDefault();
                        var endGrpSelectedItems = GetRangeofItemsFromList(endGrpFirstItem, endHostItem);
                        returnList.AddRange(endGrpSelectedItems);
                    }
                }
            }
            else if (startHostItem != null)
            {
                // When only one end is known, that single item is the range; when neither is
                // known, the list stays empty.
                returnList.Add(startHostItem);
            }
            else if (endHostItem != null)
            {
                returnList.Add(endHostItem);
            }

            return returnList;
        }

        /// <summary>
        /// Add Multiple Items to SelectedItemsList
        /// </summary>
        /// <param name="selectionList"></param>
        private void AddMultipleItemsToSelectedList(List<RemoteHostModel> selectionList)
        {
            // Each item is flagged and added in list order. AddToSelectedList skips items already
            // in the list, so they keep their earlier position.
            if (selectionList.Count > 0)
            {
                selectionList.ForEach(treeViewItem =>
                {
                    AssignToSelectedList(treeViewItem);
                });
            }
        }
        #endregion

        #region Deselect all host item
        /// <summary>
        /// Loops over the copy from GetSelectedItems, because GridDeselect removes entries from the
        /// underlying list during the loop.
        /// </summary>
        public void DeselectAllHostItems()
        {
            foreach (var selectedItem in GetSelectedItems())
            {
                GridDeselect(selectedItem);
            }
        }
        #endregion

        #region Deselect the hostconfig on which mapping is executed
        /// <summary>
        /// Drops entries from the selection list without clearing their IsSelected flags. When
        /// isScheduler is true only scheduler items are dropped; otherwise all other items are
        /// dropped.
        /// </summary>
        public void RemoveAllselectedHostItemsDuringMapping(bool isScheduler = false)
        {
            foreach (var selectedItem in GetSelectedItems())
            {
                if (selectedItem.IsSchedulerItem)
                {
                    if (isScheduler)
                    {
                        RemoveFromSelectedList(selectedItem, false);
                    }
                }
                else
                {
                    if (!isScheduler)
                    {
                        RemoveFromSelectedList(selectedItem, false);
                    }
                }
            }
        }
        #endregion

        #region Video chat related codes
        /// <summary>
        /// Reads three values from the configuration INI, where the proxy_topic value is read using
        /// the first value as its first argument. It then posts a form-encoded body with token and
        /// proxy_topic to the video chat URL. A successful, non-empty response is parsed and
        /// recorded in analytics, and an "AUTHENTICATION FAILED" web exception message logs the
        /// user out and records the failure. The two checks are independent of each other.
        /// </summary>
        private void CallVideoChatAPI(RemoteHostModel selectedItem)
        {
            //call API and parse the result
            string username = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
            string hostATValue = ConfigurationIniFile.GetInstance.Read(username, "AT");
            string viewerAt = ConfigurationIniFile.GetInstance.Read("ViewerAT", "AT");

            try
            {
                // Each name and value is URL-encoded and joined with = and &, as the
                // application/x-www-form-urlencoded format expects; Trim runs after encoding.
                var postApiBody = HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(viewerAt).Trim() + "&" + HttpUtility.UrlEncode("proxy_topic") + "=" + HttpUtility.UrlEncode(hostATValue).Trim();
                string serviceUrl = SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.VideoChat);

                bool isApiSucceed = false;
                string exceptionMsg = string.Empty;
                var chatResponse = string.Empty;
                using (WEBAPI request = new WEBAPI(30000))
                {
                    var Response = request.ExecutePostURL(serviceUrl, postApiBody, false, SubscribeBy.VideoChat);
                    isApiSucceed = Response.IsSuccess;
                    chatResponse = Response.response;
                    exceptionMsg = Response.WebExceptionResponse;

                }
                // The full response text goes to the log whether the call succeeded or not.
                Log.WriteLogFile(String.Format("Chat API URL {0} ,Response - isAPISucess = {1} , Result [", serviceUrl, isApiSucceed) + chatResponse + "]");

                if (isApiSucceed && !string.IsNullOrEmpty(chatResponse))
                {
                    ParseVideoChatAPIResponse(selectedItem, chatResponse);
                    AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.video_chat_click, null, "0", "1", "Success", "", "", "");
                }
                 
                if (!String.IsNullOrEmpty(exceptionMsg))
                {
                    if (exceptionMsg == "AUTHENTICATION FAILED")
                    {
                        LogoutApplicationIncaseOfInvalidTokenValidation(false,"");
                        AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.video_chat_click, null, "0", "0", "AUTHENTICATION FAILED", "", "", "");
                    }
                 }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ CallVideoChatAPI " + ex.Message);
            }
        }

        /// <summary>
        /// Acts only when status is "OK" and code is 200; anything else is logged. URL extraction
        /// has its own try, so a missing meetingInfo leaves both URLs empty instead of skipping the
        /// broadcast. A failure to open the host URL is also contained, so the broadcast to the
        /// host still runs.
        /// </summary>
        private void ParseVideoChatAPIResponse(RemoteHostModel selectedItem, string response)
        {
            try
            {
                VideoChatAPIResponse result = JsonConvert.DeserializeObject<VideoChatAPIResponse>(response);
                if (result.status == "OK" && result.code == 200)
                {
                    string hostURl = string.Empty;
                    string guestUrl = string.Empty;
                    try
                    {
                        hostURl = result.message.meetingInfo.host_url;
                        guestUrl = result.message.meetingInfo.guest_url;
                    }
                    catch (Exception ex) { Log.WriteLogFile("Exception @ CallVideoChatAPI [" + ex.ToString() + "]"); }
                     
                    try
                    {
                        // Only absolute http or https URLs are passed to Process.Start, which
                        // hands them to the system's default handler; other strings are logged and
                        // not opened.
                        if (IsWebUrl(hostURl))
                        {
                            Process.Start(new ProcessStartInfo(hostURl));//Open Video chat host URL in WEB
                        }
                        else
                        {
                            Log.WriteLogFile("Video chat host URL is not a web address, not opened");
                        }
                    }
                    catch (Exception ex) { Log.WriteLogFile("Ex @ opening video chat url in web [" + ex.ToString() + "]"); }
                    BroadCastVideoChatMessageToHost(selectedItem, guestUrl);
                }
                else
                {
                    Log.WriteLogFile("APIResponse Status = " + result.status + " , APIResponse Code [" + result.code.ToString() + "]");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ ParseVideoChatAPIResponse " + ex.Message);
            }
        }

        private void BroadCastVideoChatMessageToHost(RemoteHostModel selectedItem, string guestUrl)
        {
            try
            {
                // The message JSON is built by concatenation. The user name and guest URL go
                // through JavaScriptStringEncode, so quotes or backslashes in them cannot end a
                // JSON string early. The local machine name is sent as viewername.
                string msgBroadCast = "{\"message_type\":\"MESSAGE_TO\",\"to_machine_id\":\"" + selectedItem.MachineID + "\",\"to_username\":\"" + HttpUtility.JavaScriptStringEncode(selectedItem.UserName) + "\",\"message_details\":{\"type\":\"VideoMeeting\",\"guest_url\":\"" + HttpUtility.JavaScriptStringEncode(guestUrl) + "\",\"viewername\":\"" + Environment.MachineName + "\"}}";

                // When the suite websocket is off and IsMachineConfigured returns true, the
                // message goes to EventsToService; otherwise it is sent directly with
                // SendBroadCastMessage.
                if (!IsEnableSuiteWebsocket && IsMachineConfigured())
                {
                    EventsToService.GetInstance.NotifyVideoChatBroadCastToHostToService(msgBroadCast);
                }
                else
                {
                    SendBroadCastMessage(msgBroadCast, false);
                    Log.WriteLogFile("Video Chat Brodcast Message Sent from Suite : " + msgBroadCast);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ BroadCastVideoChatMessageToHost " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Null or empty input makes TryCreate fail, so the result is false. Relative paths and
        /// schemes such as file or mailto also give false.
        /// </summary>
        private static bool IsWebUrl(string url)
        {
            Uri uri;
            return Uri.TryCreate(url, UriKind.Absolute, out uri) &&
                (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>
        /// Blocks on a named system event, so it must run off the UI thread. Each signal reads a
        /// JSON value from the configuration and opens its guest_url when that is an http or https
        /// address. A failure while handling a signal drops back to the outer loop, which opens the
        /// event again and keeps waiting. Failures when creating the event are retried after one
        /// second, and the method gives up after five of them.
        /// </summary>
        private void WaitForVideoChatFromHostEvent()
        {
            int loopCount = 0;
            Log.WriteLogFile("WaitForVideoChatFromHostEvent Start");

            do
            {
                try
                {
                    EventWaitHandle hostEvent = null;

                    if (hostEvent == null)
                    {
                        // The named constructor opens the existing system-wide event with that
                        // name, or creates it unsignalled, so another process can signal it.
                        hostEvent = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_LAUNCH_VIDEO_CHAT_FROM_SERVICE);
                    }
                    do
                    {
                        try
                        {
                            Log.WriteLogFile("VideoChatFromHost: Waiting : " + PredefinedGlobalEvents.GetInstance.EVENT_LAUNCH_VIDEO_CHAT_FROM_SERVICE);
                            hostEvent.WaitOne();
                            Log.WriteLogFile("VideoChatFromHost Received : " + PredefinedGlobalEvents.GetInstance.EVENT_LAUNCH_VIDEO_CHAT_FROM_SERVICE);
                            // A manual-reset event stays signalled until it is reset; without this
                            // call, WaitOne would return at once on every pass.
                            hostEvent.Reset();

                            string username = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");

                            // The Unicode-aware reader is tried first, and the plain reader is
                            // used when it returns nothing.
                            string videoChatUrl = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData(username, "HostChatUrl");
                            if (string.IsNullOrEmpty(videoChatUrl))
                            {
                                videoChatUrl = ConfigurationIniFile.GetInstance.Read(username, "HostChatUrl");
                            }

                            // The stored text must be JSON with a guest_url field. A missing or
                            // malformed value throws, which is logged and sends control to the
                            // outer loop.
                            VideoChatHostJson vcObject = JsonConvert.DeserializeObject<VideoChatHostJson>(videoChatUrl);

                            if (IsWebUrl(vcObject.guest_url))
                            {
                                var startProcessInfo = new ProcessStartInfo(vcObject.guest_url);
                                Process.Start(startProcessInfo);
                                Log.WriteLogFile("VideoChatFromHost - VideoChatGuestUrl ProcessStart Successful...vcObject.host_url = " + vcObject.guest_url);
                            }
                            else
                            {
                                Log.WriteLogFile("VideoChatFromHost - VideoChatGuestUrl is not a web address, not opened : " + vcObject.guest_url);
                            }
                        }

                        catch (ThreadAbortException)
                        {
                            // An abort while waiting or handling closes the handle and leaves the
                            // method.
                            hostEvent.Close();
                            return;
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("Exception @ WaitForVideoChatFromHostEvent: " + ex.ToString());
                            // Leaves only the inner loop; the outer loop then creates a fresh
                            // handle without changing loopCount.
                            break;
                        }
                    }
                    while (true);
                }

                catch (ThreadAbortException exTab)
                {
                    // An abort raised outside the inner loop is logged and ends the method.
                    Log.WriteLogFile("Exception @ WaitForVideoChatFromHostEvent Outer catch block[" + exTab.ToString() + "]");
                    break;
                }
                catch (Exception ex)
                {
                    // loopCount counts only failures in this block. After five of them, about one
                    // second apart, the method returns and stops waiting.
                    System.Threading.Thread.Sleep(1000);
                    loopCount += 1;
                    Log.WriteLogFile("Exception while creating VideoChatFromHost event (" + loopCount.ToString() + ") at VideoChatFromHost: " + ex.Message);
                    if (loopCount >= 5)
                    {
                        break;
                    }
                }
            }
            while (true);
        }
        #endregion
    }
}
