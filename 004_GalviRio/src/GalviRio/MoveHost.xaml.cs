using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;

namespace GalviRio
{
    /// <summary>
    /// Moves the selected computers to another group of the account through the MoveComputer web
    /// API. The drag-and-drop move uses MoveOperationPostRequest alone, without the view.
    /// </summary>
    public partial class MoveHost : Window
    {
        private readonly List<RemoteHostModel> hostsToMove = new List<RemoteHostModel>();

        /// <summary>For the API call alone (drag and drop); the view is not loaded.</summary>
        public MoveHost()
        {
        }

        public MoveHost(List<RemoteHostModel> selectedHosts)
        {
            RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
            InitializeComponent();
            hostsToMove = selectedHosts ?? new List<RemoteHostModel>();
            txtComputers.Text = string.Join(", ", hostsToMove.Select(x => x.HostName));
            // The group the computers are in already is no target.
            var currentGroups = hostsToMove.Select(x => x.CurrentGroupName).Distinct().ToList();
            cmbGroups.ItemsSource = RemotePCMainUI.GetInstance.GroupsList?
                .Where(x => !(currentGroups.Count == 1 && currentGroups[0] == x.TeamName)).ToList() ?? new List<GroupModel>();
        }

        private void cmbGroups_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            btnMove.IsEnabled = cmbGroups.SelectedItem != null;
        }

        private void btnMove_Click(object sender, RoutedEventArgs e)
        {
            string targetGroup = (cmbGroups.SelectedItem as GroupModel)?.TeamName;
            if (string.IsNullOrEmpty(targetGroup))
                return;
            List<string> machineIDs = hostsToMove.Select(x => x.MachineID).ToList();
            DialogRequest.Run(this, new[] { btnMove, btnCancel }, txtError, () =>
            {
                string response = string.Empty;
                return MoveOperationPostRequest(targetGroup, machineIDs, ref response);
            }, isMoved => CommonMethods.GetInstance.DisplayNotification(Properties.strings.String_ComputerMoved + ' ' + targetGroup, true));
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Posts the move of the machines to the group; true when the web accepted it. The list
        /// refreshes through the group update that the broker sends afterwards.
        /// </summary>
        public bool MoveOperationPostRequest(string targetGroupName, List<string> machineIDList, ref string response)
        {
            try
            {
                string extraData = "&group_name=" + HttpUtility.UrlEncode(targetGroupName)
                    + "&mch=" + HttpUtility.UrlEncode(string.Join(",", machineIDList.Distinct()));
                if (DialogRequest.PostAccountRequest(WebUrlEnum.MoveComputer, extraData, "MoveHost : move to " + targetGroupName, out response, out _))
                {
                    var movedNames = RemotePCMainUI.GetInstance.CompleteHostList.ToArray().Where(x => machineIDList.Contains(x.MachineID)).Select(x => x.HostName).Distinct();
                    CommonMethods.GetInstance.MoveComputerEmailAlert(string.Join(", ", movedNames), targetGroupName);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("MoveHost : E @ MoveOperationPostRequest : " + ex.ToString());
            }
            return false;
        }
    }
}
