using System.Windows.Controls;

namespace ObbeZa
{
    /// <summary>
    /// The file listing grid of both panes: a DataGrid with extended (drag and Ctrl/Shift) row selection.
    /// </summary>
    public class DragSelectDataGrid : DataGrid
    {
        public DragSelectDataGrid()
        {
            SelectionMode = DataGridSelectionMode.Extended;
            SelectionUnit = DataGridSelectionUnit.FullRow;
        }
    }
}
