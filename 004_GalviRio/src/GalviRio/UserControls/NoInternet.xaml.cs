using System;
using System.Windows;
using System.Windows.Controls;

namespace GalviRio
{
    /// <summary>
    /// Upper banner while the network monitor finds no internet; it goes when the connection is back.
    /// </summary>
    public partial class NoInternet : UserControl, IDisposable
    {
        /// <summary>Holds nothing to release; the main window calls it when it takes the control down.</summary>
        public void Dispose()
        {
        }

        public NoInternet()
        {
            InitializeComponent();
        }
    }
}
