using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ObriTo
{
    /// <summary>
    /// A tree of groups and computers where Ctrl+click adds items to the selection; SelectedItems
    /// holds them in the order they were picked. The view may hand in its own list (the main
    /// window's SelectedNodes).
    /// </summary>
    public class NewMultiSelectTreeView : TreeView
    {
        public IList SelectedItems { get; set; } = new ObservableCollection<object>();

        public NewMultiSelectTreeView()
        {
            AddHandler(TreeViewItem.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(OnItemMouseDown), true);
        }

        private void OnItemMouseDown(object sender, MouseButtonEventArgs e)
        {
            TreeViewItem item = ItemFromElement(e.OriginalSource as DependencyObject);
            if (item == null)
            {
                return;
            }
            object data = item.DataContext;
            if ((Keyboard.Modifiers & ModifierKeys.Control) == 0)
            {
                SelectedItems.Clear();
                SelectedItems.Add(data);
            }
            else if (SelectedItems.Contains(data))
            {
                SelectedItems.Remove(data);
            }
            else
            {
                SelectedItems.Add(data);
            }
        }

        private static TreeViewItem ItemFromElement(DependencyObject element)
        {
            while (element != null && !(element is TreeViewItem))
            {
                element = element is System.Windows.Media.Visual ? System.Windows.Media.VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            }
            return element as TreeViewItem;
        }
    }
}
