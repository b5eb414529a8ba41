using System.Windows;

namespace ObbeZa
{
    /// <summary>
    /// Asks whether to save the command-line session before closing; bAlways keeps the answer,
    /// bClosed tells that the dialog was closed without one.
    /// </summary>
    public partial class CloseConfirmation : ViewerDialog
    {
        public bool bAlways => always.IsChecked == true;
        public bool bClosed { get; private set; } = true;

        public CloseConfirmation()
        {
            InitializeComponent();
        }

        void No_Click(object sender, RoutedEventArgs e)
        {
            bClosed = false;
            DialogResult = false;
        }

        protected override bool Accept()
        {
            bClosed = false;
            return true;
        }
    }
}
