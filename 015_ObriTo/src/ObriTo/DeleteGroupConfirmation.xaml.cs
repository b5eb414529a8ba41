using System.Windows;

namespace ObriTo
{
    /// <summary>
    /// Asks before a group is deleted; Delete ends the dialog with true, Cancel with false.
    /// </summary>
    public partial class DeleteGroupConfirmation : Window
    {
        public DeleteGroupConfirmation(string groupName)
        {
            InitializeComponent();
            MessageText.Text = "Delete the group \"" + groupName + "\"? Its computers move to the default group.";
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
