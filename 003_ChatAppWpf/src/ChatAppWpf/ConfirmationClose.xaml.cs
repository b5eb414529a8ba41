/*
 * A dialog that asks how to finish closing a chat and reports the choice through IsClosed. Save
 * and close needs SaveChat to succeed. Close without saving always sets IsClosed true, and
 * dismissing the popup sets it false.
 */
using Chat.Model;
using Chat.UserControls;
using System.Windows;

namespace ChatAppWpf
{
    /// <summary>
    /// Interaction logic for ConfirmationClose.xaml
    /// </summary>
    public partial class ConfirmationClose : Window
    {
        private ChatViewModel chatViewModel;
        private ChatSession chatSession;
        /// <summary>
        /// Callers read this after the dialog closes: true means go ahead, false means cancel.
        /// </summary>
        public bool IsClosed { get; set; }
        public ConfirmationClose()
        {
            InitializeComponent();
        }
        public ConfirmationClose(ChatViewModel chatViewModel, ChatSession chatSession)
        {
            InitializeComponent();
            this.chatViewModel = chatViewModel;
            this.chatSession = chatSession;
            // Save stays disabled when HasMessage reports nothing to save.
            btnSaveClose.IsEnabled = this.chatViewModel.HasMessage();
        }

        private void SaveAndClose_Click(object sender, RoutedEventArgs e)
        {
            bool isSaved;
            try
            {
                    isSaved = chatViewModel.SaveChat();
            }
            catch
            {
                    // Any exception from SaveChat keeps the dialog open and leaves IsClosed
                    // unchanged.
                    return;
            }
            // A false result also keeps the dialog open.
            if(isSaved)
            {
                Close();
                this.IsClosed = true;
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
            this.IsClosed = true;
        }

        private void PopUpClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
            this.IsClosed = false;
        }
    }
}
