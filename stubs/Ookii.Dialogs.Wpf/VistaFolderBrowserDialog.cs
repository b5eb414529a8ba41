// Stand-in for Ookii.Dialogs.Wpf.VistaFolderBrowserDialog: the members the viewer calls, shown
// through the Windows folder dialog.
using System.Windows.Forms;

namespace Ookii.Dialogs.Wpf
{
    public class VistaFolderBrowserDialog
    {
        public string Description { get; set; } = string.Empty;
        public bool ShowNewFolderButton { get; set; } = true;
        public bool UseDescriptionForTitle { get; set; }
        public string SelectedPath { get; set; } = string.Empty;

        /// <summary>True when a folder was chosen; SelectedPath then holds it.</summary>
        public bool? ShowDialog()
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog { Description = Description, ShowNewFolderButton = ShowNewFolderButton, SelectedPath = SelectedPath })
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                    return false;
                SelectedPath = dialog.SelectedPath;
                return true;
            }
        }
    }
}
