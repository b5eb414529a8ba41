/*
 * A modal prompt titled with the product name. Its OK and Cancel buttons set DialogResult, so
 * ShowDialog returns true or false.
 */
using System.Windows;
using RPCWebOpener;

namespace CalvaBexAppLauncher
{
    /// <summary>
    /// The launcher's message box: the text goes in txtMessage; isOkOnly hides Cancel.
    /// </summary>
    public partial class RPCMessageBox : Window
    {
        public RPCMessageBox(Window owner, bool isOkOnly, MessageBoxOperationType operationType)
        {
            InitializeComponent();
            Title = ProductInfo.Name;
            // The owner is used only while it is visible, so the box is never tied to a hidden
            // window.
            if (owner != null && owner.IsVisible)
                Owner = owner;
            if (isOkOnly)
                btnCancel.Visibility = Visibility.Collapsed;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
