using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GalviRio
{
    /// <summary>
    /// Interaction logic for ConfigureNow.xaml
    /// </summary>
    public partial class ConfigureNow : UserControl, IDisposable
    {
        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        ~ConfigureNow()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(false);
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
        public ConfigureNow()
        {
            // Sets rendering for the whole process, not just this control, forcing software
            // drawing for every window.
            System.Windows.Media.RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
            InitializeComponent();
        }


        /// <summary>
        /// Does nothing when the connectivity window reports no network.
        /// </summary>
        private void btnConfigureNow_Click(object sender, RoutedEventArgs e)
        {
            if (!InternetConnectivityMonitor.GetInstance.ShowNetWorkErrorWindow())
                return;

            // The INI value is updated before the setup screen opens.
            RemotePCMainUI.GetInstance.UpdateEnableNotNowValueInINI();
            RemotePCMainUI.GetInstance.DisplayUserControl(UserControlTypes.ConfigureAlwaysON, null, true);
        }
    }
}
