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
        #region IDisposable Support
        private bool disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        public NoInternet()
        {
            InitializeComponent();
        }
    }
}
