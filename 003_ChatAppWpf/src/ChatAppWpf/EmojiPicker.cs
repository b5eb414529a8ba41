/*
 * Keyboard and mouse handling for an emoji grid shown as an outer list of rows, with each row
 * hosting an inner ListView of up to five emojis, under a search box. Arrow keys previewed by the
 * outer list go to HandleKeyNavigation, which works out a target row and column and passes them to
 * SelectOuterItem. SelectionChanged on the inner lists keeps the selection in one row at a time
 * through lastSelectedItem and copies the row index back from the row's Tag. A click or Enter on
 * an emoji runs SelectCommand on the view model found in the outer list's DataContext.
 */
using Emoji.Wpf;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ChatAppWpf
{
    /// <summary>
    /// Interaction logic for EmojiPicker.xaml
    /// </summary>
    public partial class EmojiPicker : UserControl
    {
        /// <summary>
        /// Inner ListView of the row that last took a selection. When another row gets a selection,
        /// SelectionChanged clears this row's selection. It stays null until the first selection.
        /// </summary>
        private ListView lastSelectedItem;
        public EmojiPicker()
        {
            InitializeComponent();
        }

        #region Event Handler

        private void emojiPicker_Loaded(object sender, RoutedEventArgs e)
        {
            // Select the first item in the first outer ListView when the control is loaded
            if (EmojiListBox.SelectedIndex == 0)
            {
                // If the row container is not generated yet, ContainerFromItem gives null,
                // FindVisualChild returns null, and control falls through to SelectOuterItem(0,
                // 0).
                ListView innerListView = FindVisualChild<ListView>(EmojiListBox.ItemContainerGenerator.ContainerFromItem(EmojiListBox.SelectedItem));
                if (innerListView?.SelectedIndex == 0)
                {
                    var item = innerListView.SelectedItem as NewEmojis;
                    if (item != null)
                    {
                        var listViewItem = innerListView.ItemContainerGenerator.ContainerFromItem(item) as ListViewItem;
                        if (listViewItem != null)
                        {
                            // Row 0, column 0 is already selected, so only keyboard focus is
                            // needed. Setting the same index again would not raise
                            // SelectionChanged, which is the handler that normally focuses the
                            // item.
                            listViewItem.Focus();
                            return;
                        }
                    }
                }
            }
            SelectOuterItem(0, 0);
        }

        private void btnSearchClear_Click(object sender, RoutedEventArgs e)
        {
            tbSearch.Text = "";
            tbSearch.Focus();
        }

        private void tbSearch_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Down)
            {
                // Select the first item in the first outer ListView when pressing Down from the search box
                SelectOuterItem(0, 0);
                // Marking the key handled stops the TextBox from also processing Down once the
                // selection has moved into the grid.
                e.Handled = true;
            }
        }

        private void tbSearch_GotFocus(object sender, RoutedEventArgs e)
        {
            int currentOuterIndex = EmojiListBox.SelectedIndex;
            // Index -1 keeps the current row selected but clears its emoji. SelectionChanged
            // returns early on -1, so lastSelectedItem and focus are left as they were.
            SelectOuterItem(currentOuterIndex, -1);
        }

        private void tbSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            bool state = string.IsNullOrEmpty(tbSearch.Text);
            btnSearchClear.Visibility = state ? Visibility.Collapsed : Visibility.Visible;
            imgSearch.Visibility = state ? Visibility.Visible : Visibility.Collapsed;
        }

        private void EmojiListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Raised by the inner row lists. Deselections, including the one this handler causes
            // on lastSelectedItem, exit here and so do not run the rest again.
            if (!(sender is ListView innerlistView) || innerlistView.SelectedIndex == -1)
            {
                return;
            }

            if (lastSelectedItem != null && lastSelectedItem != innerlistView)
            {
                lastSelectedItem.SelectedItem = null;
            }

            var selectedItem = innerlistView.SelectedItem as NewEmojis;
            if (selectedItem != null)
            {
                var listViewItem = innerlistView.ItemContainerGenerator.ContainerFromItem(selectedItem) as ListViewItem;

                if (listViewItem != null)
                {
                    listViewItem.Focus();
                }
            }

            lastSelectedItem = innerlistView;
            // Tag must hold the row index as a boxed int, or the cast throws. Syncing it makes
            // EmojiListBox.SelectedIndex the row that HandleKeyNavigation reads.
            EmojiListBox.SelectedIndex = (int)innerlistView.Tag;
        }

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is Emoji.Wpf.TextBlock tb)
            {
                // Each emoji's Tag carries its NewEmojis, so a click runs SelectCommand without
                // changing the selection.
                if (tb.Tag is NewEmojis selectedEmoji)
                {
                    (EmojiListBox.DataContext as EmojiPickerViewModel)?.SelectCommand.Execute(selectedEmoji);
                }
            }
        }

        private void ListView_PreviewKeyDownOld(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (sender is ListView listView)
                {
                    if (listView.SelectedItem is NewEmojis selectedEmoji)
                    {
                        (EmojiListBox.DataContext as EmojiPickerViewModel)?.SelectCommand.Execute(selectedEmoji);
                    }
                }
            }
        }

        private void ListView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter commits the selected emoji of the row that sent the key. Other keys pass
            // through.
            if (e.Key == Key.Return)
            {
                if (sender is ListView listView)
                {
                    if (listView.SelectedItem is NewEmojis selectedEmoji)
                    {
                        (EmojiListBox.DataContext as EmojiPickerViewModel)?.SelectCommand.Execute(selectedEmoji);
                    }
                }
            }
        }

        private void EmojiListBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (EmojiListBox.SelectedItem == null)
            {
                return;
            }

            var innerListView = FindVisualChild<ListView>(EmojiListBox.ItemContainerGenerator.ContainerFromItem(EmojiListBox.SelectedItem));
            if (innerListView == null)
            {
                return;
            }

            // e.Handled is left unset, so the key still reaches the focused inner ListView, which
            // moves the selection within a row on its own.
            HandleKeyNavigation(innerListView, e.Key);
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Column 4 is treated as the last column, matching the five-per-row chunking in
        /// EmojiPickerViewModel.
        /// </summary>
        private void HandleKeyNavigation(ListView innerListView, Key key)
        {
            int currentOuterIndex = EmojiListBox.SelectedIndex;
            int currentInnerIndex = innerListView.SelectedIndex;

            switch (key)
            {
                case Key.Right:
                    if (currentInnerIndex == 4)
                    {
                        // Right only acts at the last column. Example: row 2, column 4 goes to row
                        // 3, column 0. On the last row the out-of-range index is rejected and
                        // nothing changes.
                        SelectOuterItem(currentOuterIndex + 1, 0);
                    }
                    break;
                case Key.Left:
                    if (currentInnerIndex == 0)
                    {
                        // Left from row 3, column 0 goes to row 2, column 4. Row 0 yields -1,
                        // which is rejected.
                        SelectOuterItem(currentOuterIndex - 1, 4);
                    }
                    break;
                case Key.Down:
                    SelectOuterItem(currentOuterIndex + 1, currentInnerIndex);
                    break;
                case Key.Up:
                    if (currentOuterIndex == 0)
                    {
                        // Focus the search box when pressing Up on the first item
                        tbSearch.Focus();
                        Keyboard.Focus(tbSearch);
                        // Clears the emoji selection in row 0, so nothing stays highlighted while
                        // the search box has focus.
                        SelectOuterItem(0, -1);
                    }
                    else
                    {
                        SelectOuterItem(currentOuterIndex - 1, currentInnerIndex);
                    }
                    break;
            }
        }

        /// <summary>
        /// Out-of-range row indices are ignored, and this is what stops movement at the top and
        /// bottom edges. innerIndex is handed to the row unchanged, and -1 clears the row's
        /// selection.
        /// </summary>
        private void SelectOuterItem(int outerIndex, int innerIndex)
        {
            if (outerIndex < 0 || outerIndex >= EmojiListBox.Items.Count)
            {
                return;
            }

            EmojiListBox.SelectedIndex = outerIndex;

            // The row is scrolled into view before the lookup. If its container is still
            // unavailable, only the outer selection changes.
            EmojiListBox.ScrollIntoView(EmojiListBox.SelectedItem);

            ListView innerListView = FindVisualChild<ListView>(EmojiListBox.ItemContainerGenerator.ContainerFromItem(EmojiListBox.SelectedItem));

            if (innerListView != null)
            {
                innerListView.SelectedIndex = innerIndex;
            }
        }

        /// <summary>
        /// Depth-first search that tests each child before descending into it and returns the first
        /// match. For a row container it finds the outermost ListView. A null parent or no match
        /// gives null.
        /// </summary>
        private static T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            if (parent == null)
            {
                return null;
            }
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T)
                {
                    return (T)child;
                }

                var childOfChild = FindVisualChild<T>(VisualTreeHelper.GetChild(parent, i));
                if (childOfChild != null)
                {
                    return childOfChild;
                }
            }
            return null;
        }

        #endregion
    }
}
