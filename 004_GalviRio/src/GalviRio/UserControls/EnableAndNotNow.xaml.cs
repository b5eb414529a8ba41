using System;
using System.Windows;
using System.Windows.Controls;

namespace GalviRio
{
    /// <summary>
    /// Asked once after sign-in on an unconfigured full suite: Enable configures this computer for
    /// remote access (ConfigureAlwaysON), Not Now records the choice and shows the computer list.
    /// </summary>
    public partial class EnableAndNotNow : UserControl
    {
        public EnableAndNotNow()
        {
            InitializeComponent();
        }

        private void btnEnable_Click(object sender, RoutedEventArgs e)
        {
            if (!InternetConnectivityMonitor.GetInstance.ShowNetWorkErrorWindow())
                return;
            RemotePCMainUI.GetInstance.UpdateEnableNotNowValueInINI();
            RemotePCMainUI.GetInstance.DisplayUserControl(UserControlTypes.ConfigureAlwaysON, null, true);
        }

        private void btnNotNow_Click(object sender, RoutedEventArgs e)
        {
            RemotePCMainUI.GetInstance.UpdateEnableNotNowValueInINI();
            RemotePCMainUI.GetInstance.DisplayUserControl(UserControlTypes.NoUserControl, null, true);
        }
    }
}
