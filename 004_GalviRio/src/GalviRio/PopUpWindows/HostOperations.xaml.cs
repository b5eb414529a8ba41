/*
 * Shows a confirmation dialog for restarting a host, restarting it in safe mode, or removing it;
 * the constructor sets the title, message and button text from the operation. On OK,
 * DialogRequest.Run receives the buttons, the error text, the action (RemoveHost or RestartHost)
 * and a callback that stores the inverse of the action's result in IsDeleteFailed. RestartHost
 * serializes a MESSAGE_TO message carrying the restart type and passes it to the main window's
 * broadcast sender. RemoveHost posts the machine ID to the RemoveHost account request; on success
 * it either stops hosting on this machine or sends the removal alert, then records analytics. Both
 * log any exception and return false.
 */
using System;
using System.Web;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace GalviRio.PopUpWindows
{
    /// <summary>
    /// Confirms a restart, safe-mode restart or removal of a host from the context menu and
    /// carries it out: a restart is sent to the host as a MESSAGE_TO broadcast, a removal goes
    /// to the RemoveHost web API (and this machine, when removed, stops hosting).
    /// </summary>
    public partial class HostOperations : Window
    {
        /// <summary>Set when the removal failed; the caller shows the error after the dialog closes.</summary>
        public bool IsDeleteFailed { get; private set; }

        private readonly ContextMenuMachineOperation operation;

        private readonly RemoteHostModel hostItem;

        public HostOperations(ContextMenuMachineOperation commandType, RemoteHostModel host)
        {
            // This setting applies to the whole process, not only to this window.
            RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
            InitializeComponent();
            operation = commandType;
            hostItem = host;
            // Every operation other than Remove gets the restart wording, and only RestartSafe
            // adds the safe-mode note.
            if (operation == ContextMenuMachineOperation.Remove)
            {
                txtTitle.Text = Properties.strings.String_Remove;
                // hostItem is read directly here, so the constructor needs a non-null host.
                txtMessage.Text = Properties.strings.String_AreYouSure + " " + hostItem.HostName;
                btnOK.Content = Properties.strings.String_Remove;
            }
            else
            {
                txtTitle.Text = Properties.strings.String_Restart;
                txtMessage.Text = Properties.strings.String_AreYouSure + " " + hostItem.HostName
                    + (operation == ContextMenuMachineOperation.RestartSafe ? " (safe mode)" : string.Empty);
                btnOK.Content = Properties.strings.String_Restart;
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // A failed removal closes too; the caller shows its error after the dialog.
            bool isRemove = operation == ContextMenuMachineOperation.Remove;
            // The lambda chooses the action when Run invokes it, and isRemove is also passed to
            // Run as its last argument.
            DialogRequest.Run(this, new[] { btnOK, btnCancel }, txtError, () => isRemove ? RemoveHost() : RestartHost(),
                isDone => IsDeleteFailed = !isDone, isRemove);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private bool RestartHost()
        {
            try
            {
                // The user name read from DesktopIconClick is then used as the ini section that
                // holds the AT value sent as viewer_pt.
                string userName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                // RestartSafe sends saferestart; every other operation that reaches here sends
                // restart.
                string restartType = operation == ContextMenuMachineOperation.RestartSafe ? "saferestart" : "restart";
                string restartMsg = Newtonsoft.Json.JsonConvert.SerializeObject(new HostLoggInStateMessageTo
                {
                    message_type = "MESSAGE_TO",
                    to_machine_id = hostItem.MachineID,
                    to_username = hostItem.UserName,
                    message_details = new HostLoggInStateMessageToDetails
                    {
                        type = restartType,
                        hostdesc = hostItem.HostName,
                        viewer_pt = ConfigurationIniFile.GetInstance.Read(userName, "AT")
                    }
                });
                // Only a successful broadcast logs the restart, sends the restart email alert and
                // returns true; a failed send returns false without a log entry.
                if (RemotePCMainUI.GetInstance.SendBroadCastMessage(restartMsg, true))
                {
                    Log.WriteLogFile("HostOperations : " + restartType + " sent to " + hostItem.HostName);
                    CommonMethods.GetInstance.RestartComputerEmailAlert(hostItem.HostName);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("HostOperations : E @ RestartHost : " + ex.ToString());
            }
            return false;
        }

        private bool RemoveHost()
        {
            try
            {
                // The machine ID is URL-encoded as the mch parameter, and both out values are
                // discarded because only the success flag matters.
                if (DialogRequest.PostAccountRequest(WebUrlEnum.RemoveHost, "&mch=" + HttpUtility.UrlEncode(hostItem.MachineID), "HostOperations : Remove " + hostItem.HostName, out _, out _))
                {
                    // This machine also stops hosting here; DisableHost sends the removal alert.
                    if (hostItem.ShowSelfComputer == Visibility.Visible)
                        RemotePCMainUI.GetInstance.DisableHost(DeactivateHostSystem.Remove);
                    else
                        CommonMethods.GetInstance.RemoveComputerEmailAlert(hostItem.HostName);
                    // Analytics are recorded only after a successful removal, whichever alert path
                    // ran.
                    AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.remove_computer, hostItem, "0", "1", "Success");
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("HostOperations : E @ RemoveHost : " + ex.ToString());
            }
            return false;
        }
    }
}
