using System.Windows;

namespace ObbeZa
{
    /// <summary>Asks again for the host's personal key after a wrong one.</summary>
    public partial class PromptForHostKey : ViewerDialog
    {
        public string NewHostKey = string.Empty;

        public PromptForHostKey(string hostDesc, string errorMessage, Window owner)
        {
            InitializeComponent();
            HostName.Text = hostDesc;
            error.Text = errorMessage ?? string.Empty;
        }

        protected override bool Accept()
        {
            NewHostKey = key.Password;
            return true;
        }
    }
}
