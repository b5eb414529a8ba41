/*
 * On a session lock, reads the stored Windows credentials for the machine named in the StartParams
 * file and launches the utility app with an auto-login message id and the encoded credentials.
 * GetWindowsCredentials returns empty strings unless the stored settings are authenticated and use
 * Windows authentication, and ShowAutoLogin stops when either value is empty.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using Common = CalvaBex.Common;

namespace CalvaBex.Host
{
    public class AutoLoginHandler
    {
        /// <summary>
        /// Resolves to the StartParams folder under the common application data folder and the
        /// product name.
        /// </summary>
        private string startParamPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Common.RpcAppDef.GetProductName(), "StartParams");

        /// <summary>
        /// Only SessionLock is handled; inside that branch the reason can't also be ConsoleConnect,
        /// so -1 is passed and ShowAutoLogin uses Launch.
        /// </summary>
        public void CheckAutoLogin(SessionChangeReason sessionChangeReason, int sessionId)
        {
            if (sessionChangeReason == SessionChangeReason.SessionLock)
            {
                Common.LogWriter.Debug("" + sessionChangeReason.ToString() + ". Trying auto login...");
                ShowAutoLogin(sessionChangeReason == SessionChangeReason.ConsoleConnect ? sessionId : -1);
            }
        }

        private void ShowAutoLogin(int sessionToUse = -1)
        {
            try
            {
                string username;
                string password;

                GetWindowsCredentials(out username, out password);
                if (string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(password))
                {
                    Common.LogWriter.Debug("Not proceeding with Auto login as Username and Password is empty");
                    return;
                }

                // Both values are encoded before being joined by spaces on the command line.
                username = Common.CredentialManager.Instance.encode(username) ;
                password = Common.CredentialManager.Instance.encode(password) ;

                string args = Common.Core.AppGuids.AutologinUtilMessageId + " " + username + " " + password;
                string runAppCmd = "\"" + Common.SystemUtils.GetRpcUtilityAppPath() + "\" " + args;

                int processId = 0;
                bool isSuccess = false;

                // A negative session selects Launch; any other value launches into that session.
                if (sessionToUse < 0)
                    isSuccess = Common.ProcessAsUser.Launch(runAppCmd, ref processId);
                else
                    isSuccess = Common.ProcessAsUser.LaunchInSession(runAppCmd, sessionToUse, out processId);

                if (isSuccess)
                {
                    Common.LogWriter.Debug("Auto-login utility started successfully.");
                }
                else
                {
                    Common.LogWriter.Debug("Error launching Auto-login utility.");
                }

            }
            catch (Exception e)
            {
                Common.LogWriter.Error("Exception while starting Auto-login utility: " + e.Message);
            }
        }

        private void GetWindowsCredentials(out string userName, out string password) 
        {
            userName = string.Empty;
            password = string.Empty;
            
            string machineName = Common.ReceiveMessageModel.GetMachineNamefromStartParams(startParamPath);
            Common.LogWriter.Debug("Auto login checking with machine Name : " + machineName);
            
            if (!string.IsNullOrWhiteSpace(machineName))
            {
                Common.ConnectionInfo connectionSettings = new Common.ConnectionInfo();
                bool result = Common.StorageFactory.DefaultStorage.GetConnectionSettings(machineName, out connectionSettings);

                // Credentials are copied only when the read succeeded and both Authenticated and
                // WinAuth are set; otherwise they stay empty.
                if (result && connectionSettings.Authenticated && connectionSettings.WinAuth)
                {
                    userName = connectionSettings.UserName;
                    password = connectionSettings.Password;
                }

                Common.LogWriter.Debug("Auto login checking ConnectionSettings reading success : " + result.ToString());
                
                if (connectionSettings != null)
                {
                    Common.LogWriter.Debug("Auto login checking ConnectionSettings Authenticated : " + connectionSettings.Authenticated.ToString());
                    Common.LogWriter.Debug("Auto login checking ConnectionSettings WinAuth : " + connectionSettings.WinAuth.ToString());
                }
            }
        }
    }
}
