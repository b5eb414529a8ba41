using System;
using System.Windows;
using ObriTo.Common;

namespace ObriTo
{
    /// <summary>
    /// The suite's message box. displayType 1: OK; 3: Yes / No; 4 and 5: print-screen notices
    /// for a host, whose serial number is shown under the message. Kind 1: the account has as
    /// many computers as its plan allows (Upgrade / Cancel); kind 2: about.
    /// </summary>
    public partial class RPCMessageBox : Window
    {
        public RPCMessageBox(string displayString, int displayType, string header, string note)
        {
            InitializeComponent();
            Title = string.IsNullOrEmpty(header) ? App.ProductName : header;
            MessageText.Text = displayString;
            if (!string.IsNullOrEmpty(note))
            {
                NoteText.Text = note;
                NoteText.Visibility = Visibility.Visible;
            }
            if (displayType == 3)
            {
                OKButton.Content = "Yes";
                CancelButton.Content = "No";
                CancelButton.Visibility = Visibility.Visible;
            }
        }

        public RPCMessageBox(string displayString, string note, int displayType, string header) : this(displayString, displayType, header, note)
        {
        }

        public RPCMessageBox(string displayString, int displayType, string header) : this(displayString, displayType, header, string.Empty)
        {
        }

        public RPCMessageBox(int kind) : this(kind == 2 ? App.ProductName + " " + App.Version
            : "You have reached the maximum number of computers for your account. Upgrade to add more computers.", 1, App.ProductName, string.Empty)
        {
            if (kind == 1)
            {
                OKButton.Content = "Upgrade";
                CancelButton.Visibility = Visibility.Visible;
            }
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.Finish(true);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Finish(false);
        }
    }
}
