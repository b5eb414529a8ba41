using System;
using System.Windows;
using System.Windows.Controls;

namespace GalviRio
{
    /// <summary>
    /// Shown to a sub user or sub admin on a computer that is not configured as a host: such an
    /// account cannot configure it, so the view says to ask the account administrator.
    /// </summary>
    public partial class EchoNodeControl : UserControl
    {
        public EchoNodeControl()
        {
            InitializeComponent();
            txtMessage.Text = "Ask the administrator of your " + ProductInfo.Name + " account to set up this computer.";
        }
    }
}
