using System;
using System.Windows;
using System.Windows.Controls;
using GalviRio.Properties;

namespace GalviRio
{
    /// <summary>
    /// The error-report view: the user's email, contact number and message go to
    /// SendErrorReportHelper.SendReport, which mails the report, uploads the logs and shows its
    /// result here. Back returns to the view that was showing before (sign-in or verification).
    /// </summary>
    public partial class SendErrorReport : UserControl, IDisposable
    {
        /// <summary>Holds nothing to release; the main window calls it when it takes the control down.</summary>
        public void Dispose()
        {
        }

        private object previousUserControl;

        public SendErrorReport()
        {
            InitializeComponent();
            txtTitle.Text = strings.String_SendErrorReport;
            txtEmail.Text = RemotePCMainUI.GetInstance.GetLoggedInUserName();
        }

        /// <summary>The view to go back to (shown before the report while signed out).</summary>
        public void UpdatePreviousUserControl(object previousUC)
        {
            previousUserControl = previousUC;
        }

        /// <summary>The report has been handled: the view is ready for another one.</summary>
        public void ReturnFromSendErrorReport()
        {
            btnSend.IsEnabled = true;
            RemotePCMainUI.GetInstance.ClearCursor();
        }

        private void btnSend_Click(object sender, RoutedEventArgs e)
        {
            string message = txtFBMessage.Text.Trim();
            if (string.IsNullOrEmpty(message))
            {
                txtError.Text = "Describe the problem.";
                txtFBMessage.Focus();
                return;
            }
            if (!InternetConnectivityMonitor.GetInstance.ShowNetWorkErrorWindow())
                return;
            txtError.Text = string.Empty;
            btnSend.IsEnabled = false;
            RemotePCMainUI.GetInstance.WaitCursor();
            try
            {
                SendErrorReportHelper helper = new SendErrorReportHelper();
                helper.SendReport(txtEmail.Text.Trim(), txtContactNumber.Text.Trim(), string.Empty, message, true, string.Empty);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("SendErrorReport : E @ btnSend_Click : " + ex.ToString());
                txtError.Text = strings.String_UnableSendErrorReportTry;
                ReturnFromSendErrorReport();
            }
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            if (previousUserControl != null)
            {
                RemotePCMainUI.GetInstance.LoadDynamicUserControl.Content = previousUserControl;
                RemotePCMainUI.GetInstance.UpdateDisplayUserControl(previousUserControl);
            }
            else
            {
                RemotePCMainUI.GetInstance.DisplayUserControl(UserControlTypes.NoUserControl, null, true);
            }
        }
    }
}
