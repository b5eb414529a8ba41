using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using Newtonsoft.Json;

namespace ObriTo
{
    /// <summary>
    /// The comments of a computer of the list: the one the broker sent with the computer (its
    /// host list, cached in the user's .rpc file), and a new one posted to the comment API.
    /// </summary>
    public partial class Comments : Window
    {
        private readonly GroupListDataModel computer;

        public Comments(GroupListDataModel computer, Window owner)
        {
            InitializeComponent();
            this.computer = computer;
            Title = App.ProductName;
            HostName.Text = computer.MachineName;
            CurrentComments.Text = ReadComment(computer.MachineID);
            NewComment.Focus();
        }

        /// <summary>The comment of the computer in the cached host list; empty when none.</summary>
        private static string ReadComment(string machineId)
        {
            try
            {
                IniFile ini = new IniFile("RPCSettings.ini");
                string rpcFile = App.dataPath + Convert.ToBase64String(Encoding.UTF8.GetBytes(ini.Read("Username", "DesktopIconClick"))) + ".rpc";
                DeatilsOfHosts hosts = File.Exists(rpcFile) ? JsonConvert.DeserializeObject<DeatilsOfHosts>(File.ReadAllText(rpcFile)) : null;
                return hosts?.host_details?.FirstOrDefault(h => h?.machine_id == machineId)?.comments ?? string.Empty;
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ Comments read [" + ex.Message + "]");
                return string.Empty;
            }
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            string comment = NewComment.Text.Trim();
            if (string.IsNullOrEmpty(comment))
            {
                return;
            }
            string result = string.Empty;
            if (EmailAlerts.Send(APIEndpoint.PostComments, new System.Collections.Generic.Dictionary<string, string> { { "machine_id", computer.MachineID }, { "comment", comment } }, ref result))
            {
                RPCSuiteLog.WriteLogFile("Comment posted: " + result);
                DialogResult = true;
            }
            else
            {
                ErrorText.Text = "Unable to save the comment, please try later";
                ErrorText.Visibility = Visibility.Visible;
            }
        }
    }
}
