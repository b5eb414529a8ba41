/*
 * Runs the viewer's side of Performance sessions: it messages remote hosts, launches and signals
 * the helper executables, cleans up recordings and logs, and switches themes. Host messages are
 * built as MESSAGE_TO objects, serialized with Json.NET and handed to SendBroadCastMessage. Helper
 * processes under the RPC app folder are found through GetPerformanceRpcAppDir, and running ones
 * are told to close through named events whose names end in a machine id. Machine ids sent to a
 * host carry a "PH_" prefix unless the host service is deep-integrated, and that prefix is
 * stripped from incoming ids. Log cleanup reschedules itself, while the system-theme hook depends
 * on the SystemThemeEventIsSet flag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Newtonsoft.Json;
using WebSocketSharp;
using System.Threading;
using System.Security.Policy;

using System.Security.Principal;
using System.Windows;
using System.Windows.Markup;
using System.Text.RegularExpressions;
using System.Linq;
using System.Management;
using Microsoft.Win32;
using System.Threading.Tasks;
using CalvaBex.Common;


namespace GalviRio
{
	public partial class RemotePCMainUI : Window, INotifyPropertyChanged
    {
		/// <summary>
		/// Stops the connection timer for one host's Performance connection by passing
		/// StopConnectionTimer a descriptor that holds the PerformanceConnection operation and the
		/// host machine id.
		/// </summary>
		private void StopPerformanceHostConnectionTimer(string key)
		{
			HostConnectionTimer codecConnectionTimerValue = new HostConnectionTimer()
			{
				Operation = ResponseFromHostMessageTo.PerformanceConnection,
				HostMachineID = key
			};
			StopConnectionTimer(codecConnectionTimerValue);
		}

		/// <summary>
		/// Asks a connected host to start a whiteboard session with a MESSAGE_TO addressed by
		/// machine id and user topic. The host-state type depends on the host's OS and version, and
		/// connection_type is fixed at "2". Failures are only logged, so the caller gets no sign
		/// that sending failed.
		/// </summary>
		public void SendWhiteBoardStartMessageToRPCHost(CodeEngineConnectionDetails codecItemDetails)
		{
			try
			{
				HostLoggInStateMessageTo hostStateMessage = new HostLoggInStateMessageTo();
				hostStateMessage.message_type = "MESSAGE_TO";
				hostStateMessage.to_machine_id = codecItemDetails.MachineID;
				hostStateMessage.to_username = codecItemDetails.UserTopic;

				var messageDetailsObj = new HostLoggInStateMessageToDetails
				{
					type = this.GetHostStateTypeToSendHost(codecItemDetails.HostOS, codecItemDetails.HostVersion),
					operation = "whiteboard",
					connection_type = "2"
				};

				hostStateMessage.message_details = messageDetailsObj;

				string data = JsonConvert.SerializeObject(hostStateMessage);
				SendBroadCastMessage(data, true);
				Log.WriteLogFile("Performance Viewer Launch Whiteboard MsgTo Sent " + data);
			}
			catch (Exception ex)
			{
				Log.WriteLogFile("E @ SendWhiteBoardStartMessageToRPCHost : " + ex.ToString());
			}
		}

		/// <summary>
		/// Forwards whiteboard data to a host known by machine id, with the payload Base64-encoded
		/// before serialization. If no host model matches the id, nothing is sent and nothing is
		/// logged. This message is addressed to the host's UserName, while the start message uses
		/// the connection's UserTopic.
		/// </summary>
		public void SendWhiteBoardDataMessageToPerformanceHost(string performanceWhiteBoardViewerMsg, string hostMachineID)
		{
			try
			{
				RemoteHostModel remoteHostModel = this.GetHosItemWithMachineID(hostMachineID);
				if (remoteHostModel != null)
				{
					PerformanceWhiteBoardDataMessageTO hostStateMessage = new PerformanceWhiteBoardDataMessageTO();
					hostStateMessage.message_type = "MESSAGE_TO";
					hostStateMessage.to_machine_id = remoteHostModel.MachineID;
					
					hostStateMessage.to_username = remoteHostModel.UserName;

					var messageDetailsObj = new PerformanceWhiteBoardDataMessageToDetails
					{
						type = "Whiteboard"
						,
						whiteboard_data = UnicodeConversionUtility.GetInstance.ConvertToBase64(performanceWhiteBoardViewerMsg)
					};

					hostStateMessage.message_details = messageDetailsObj;

					string data = JsonConvert.SerializeObject(hostStateMessage);
					SendBroadCastMessage(data, true);
					Log.WriteLogFile("Performance Viewer Launch Whiteboard MsgTo Sent " + data);
				}
			}
			catch (Exception ex)
			{
				Log.WriteLogFile("E @ SendWhiteBoardDataMessageToPerformanceHost : " + ex.ToString());
			}
		}

        /// <summary>
        /// Returns true only when the codec engine executable exists in the RPC app folder and a
        /// trial run of it exits with the code text "50". Any other exit code, a missing folder or
        /// file, or an exception gives false, and each case is logged separately.
        /// </summary>
        private bool IsCodecFileExists()
        {
            try
            {
                var codecDir = GetPerformanceRpcAppDir();
                if (!string.IsNullOrEmpty(codecDir))
                {
                    var codecFilePath = Path.Combine(codecDir, SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.CodecEngine) + ".exe");

                    if (File.Exists(codecFilePath))
                    {
                        var resultFromCheckCodecEngine = CheckCodecSupportFilesExists(codecFilePath);
                        
                        // The comparison is on the exit code converted to a string. An empty
                        // result from CheckCodecSupportFilesExists, which comes from a failed or
                        // timed-out launch, also fails here.
                        if (!string.Equals(resultFromCheckCodecEngine, "50"))
                        {
							Log.WriteLogFile("On checking supporting file the codec exit code obtained is not equal to 50");
                            return false;
                        }
                        return true;
                    }
                    else
                    {
                        Log.WriteLogFile("RPCCodecEngine doesn't exist - IsCodecFilesExist [" + codecFilePath + "]");
                    }
                }
                else
                {
                    Log.WriteLogFile("RPCCodecEngine directory doesn't exist - IsCodecFilesExist [" + codecDir + "]");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception occurred at IsCodecFileExists" + ex.ToString());
            }

            return false;
        }

        /// <summary>
        /// Runs the given executable once and returns its exit code as text, or an empty string if
        /// the launch or the exit-code read throws.
        /// </summary>
        private string CheckCodecSupportFilesExists(string codecFilePath)
        {
            Log.WriteLogFile("CheckCodecSupportFilesExists");
            string result = string.Empty;
            using(Process codecProcess = new Process())
            {
                try
                {
                    
                    codecProcess.StartInfo.FileName = codecFilePath;
                    codecProcess.StartInfo.RedirectStandardError = true;
                    codecProcess.StartInfo.UseShellExecute = false;

                    //Exit file doesn't locate when we launch localhost 
                    NativeMethods.SetErrorMode(NativeMethods.SetErrorMode(ErrorModes.SYSTEM_DEFAULT) | ErrorModes.SEM_NOGPFAULTERRORBOX | ErrorModes.SEM_FAILCRITICALERRORS | ErrorModes.SEM_NOOPENFILEERRORBOX);

                    codecProcess.Start();
                    
                    // Waits at most five seconds. If the engine is still running, reading ExitCode
                    // throws InvalidOperationException, and the catch leaves result empty.
                    codecProcess.WaitForExit(5000);
                    result = codecProcess.ExitCode.ToString();
                    Log.WriteLogFile("CCSF result: [" + result +"]");
                }
                catch (Exception ex)
                {

                    Log.WriteLogFile("Exception occurred on RPCCodecEngine launching: " + ex.ToString());
                }
            }

            return result;
        }

        //Identifer path
		private string GetPerformanceRpcAppDir()
		{
			// For the zip launcher the path is a plain concatenation of the zip path and the RPC
			// app folder name, so any separator has to come from those returned pieces.
			if (ProductInfo.IsZipLauncher)
            {
                return WebLauncher.GetInstance.GetPerformanceZipPath() + SetupProductTypeMapping.GetInstance.GetFolderFileName(FolderFileNameEnum.PerformanceRpcAppFolder);
			}
            else
            {
				var appPath = string.Empty;

                // Store installs use the application-data path as the base; other installs use the
                // application path. The Performance folder and the RPC app folder are then
                // appended, joined by a backslash.
                if (IsWindowsStoreApp.GetInstance.IsWindowsStoreAppUI())
                {
                    appPath = IsWindowsStoreApp.GetInstance.GetApplicationDataPath();
				}
                else
                {
				    appPath = this.GetApplicationPath();
				}

				string path = appPath + SetupProductTypeMapping.GetInstance.GetFolderFileName(FolderFileNameEnum.PerformanceFolder) + "\\" + SetupProductTypeMapping.GetInstance.GetFolderFileName(FolderFileNameEnum.PerformanceRpcAppFolder);
				return path;
			}
		}

		//check file version
		public string GetCodecEngineAssemblyVersion()
		{
			// Reads the file version of the codec engine executable. If the file has no version
			// resource, or reading it throws (for example because the file is missing), the same
			// fixed fallback string is returned.
			try
			{
                FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(Path.Combine(GetPerformanceRpcAppDir(), SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.CodecEngine) + ".exe"));
                return versionInfo.FileVersion ?? "1.0.282.0";
			}
			catch (Exception ex)
			{
				Log.WriteLogFile("E @ GetCodecEngineAssemblyVersion : " + ex.ToString());
			}
			return "1.0.282.0";
		}

		/// <summary>
		/// Runs the hardware monitor utility from the RPC app folder with a fixed argument and
		/// stores its exit code in PerformanceHardWareStatus. WaitForExit has no timeout, so the
		/// calling thread is blocked until the utility ends. If the executable is absent, the
		/// status is left unchanged.
		/// </summary>
		public void LaunchHardWareMonitorUtility()
        {
            try
            {
				var ctrlFilePath = Path.Combine(GetPerformanceRpcAppDir(), "HardwareMonitorUtility.exe");
				if (File.Exists(ctrlFilePath))
				{
					var arguments = "c79a4e0d-9f16-4a8a-9ef3-97d1168bda8c";
					
					using(Process process = new Process())
					{
						ProcessStartInfo start = new ProcessStartInfo()
						{
							FileName = ctrlFilePath,
							Arguments = arguments,
							UseShellExecute = false,
							RedirectStandardOutput = true,
							CreateNoWindow = true,
						};
						process.StartInfo = start;

						try
						{
							if (process.Start())
							{
								process.WaitForExit();
								// The cast reinterprets the int exit code as unsigned, so a
								// negative code wraps around: -1 is stored as 4294967295.
								this.PerformanceHardWareStatus = (uint)process.ExitCode;
							}
						}
						catch (Exception ex)
						{
							Log.WriteLogFile("Exception occurred on launching HardWareMonitorUtility: " + ex.Message);
						}
					}
				}
				else
				{
					Log.WriteLogFile("Launch HardWare Monitor Utility exe doesn't exists at : " + ctrlFilePath);
				}
			}
            catch (Exception ex)
            {
				Log.WriteLogFile("E @ LaunchHardWareMonitorUtility : " + ex.ToString());
			}
		}


		/// <summary>
		/// Converts a local machine id into the id a Performance host expects. Deep-integrated
		/// hosts take the raw id, and all others get "PH_" in front, so "abc" becomes "PH_abc".
		/// </summary>
		private string MachineIDToPerformanceHost(string machineID, bool isHostServiceDeepIntegrated)
		{
			if (isHostServiceDeepIntegrated)
			{
				return machineID;
			}

			return "PH_" + machineID;
		}

		/// <summary>
		/// Reverses MachineIDToPerformanceHost by removing a leading "PH_". For example, "PH_abc"
		/// becomes "abc". Null, blank, and ids of three characters or fewer (including "PH_" alone)
		/// are returned unchanged.
		/// </summary>
		private string MachineIDFromPerformanceHost(string machineID)
		{
			if (!string.IsNullOrWhiteSpace(machineID) && machineID.Length > 3 && machineID.Substring(0, 3) == "PH_")
			{
				machineID = machineID.Substring(3);
			}
			return machineID;
		}

		/// <summary>
		/// Signals all three helper kinds for one connection: the viewer's exit-abort event, the
		/// chat's close event (only if its mutex exists), and the file-transfer abort event. Each
		/// call swallows its own exceptions, so one failure does not stop the rest.
		/// </summary>
		private void TriggerCodecProcessExitEvents(string hostMachineID, string closeMachineID)
		{
			//Performance Viewer exit event set
			this.SetCodeEngineExitAbortEvent(closeMachineID);

			//Performance Chat exit event set
			this.CloseChatApp(closeMachineID + "_Chat");

			//File transfer abort event set
			this.SetFTAbortEvent(closeMachineID);
		}

		/// <summary>
		/// The EventWaitHandle constructor opens the named event if it already exists, or creates
		/// it, so Set reaches whichever viewer process waits on the same name. Because the event is
		/// manual-reset, it stays signaled after Set.
		/// </summary>
		private void SetCodeEngineExitAbortEvent(string machineId)
		{
			try
			{
				string events = PredefinedGlobalEvents.GetInstance.EVENT_EXIT_ABORT_TO_CODEC_ENGINE_VIEWER + machineId;
				EventWaitHandle eventToCodeEngine = new EventWaitHandle(false, EventResetMode.ManualReset, events);

				eventToCodeEngine.Set();

				Log.WriteLogFile("Performance Viewer Exit Connection Event set : " + events);
			}
			catch (Exception)
			{ }
		}
		/// <summary>
		/// Works like SetCodeEngineExitAbortEvent but uses the abnormal-exit event name, so the
		/// viewer can tell a normal abort from an abnormal one.
		/// </summary>
		private void SetCodeEngineExitAbnormalEvent(string machineId)
		{
			try
			{
				string events = PredefinedGlobalEvents.GetInstance.EVENT_EXIT_ABNORMAL_TO_CODEC_ENGINE_VIEWER + machineId;
				EventWaitHandle eventToCodeEngine = new EventWaitHandle(false, EventResetMode.ManualReset, events);

				eventToCodeEngine.Set();

				Log.WriteLogFile("Performance Viewer Abnormal Exit Connection Event set : " + events);
			}
			catch (Exception)
			{ }
		}

		/// <summary>
		/// Signals the chat to close only when a mutex named by the global-event prefix plus the
		/// given id exists. Callers pass the id with its "_Chat" suffix already added.
		/// </summary>
		private void CloseChatApp(string machineId)
		{
			if (this.IsPerformanceAppsRunning(PredefinedGlobalEvents.PrefixForGlobalEvents + machineId))
			{
				this.SetChatExitEvent(machineId);
			}
		}

		/// <summary>
		/// Sets the manual-reset close event for the chat client whose id is appended to the
		/// predefined name. Exceptions are swallowed and not logged.
		/// </summary>
		private void SetChatExitEvent(string machineId)
		{
			try
			{
				string eventClose = PredefinedGlobalEvents.GetInstance.EVENT_CLOSE_TO_CODE_CHAT + machineId;
				EventWaitHandle eventHandleClose = new EventWaitHandle(false, EventResetMode.ManualReset, eventClose);

				eventHandleClose.Set();

				Log.WriteLogFile("Chat Exit Event is Set - " + eventClose);
			}
			catch (Exception) { }
		}

		/// <summary>
		/// Uses the same named-event pattern to ask an existing chat window to come to the front;
		/// nothing here checks that a chat is running.
		/// </summary>
		private void SetBringToFrontChatEvent(string machineId)
		{
			try
			{
				string eventClose = PredefinedGlobalEvents.GetInstance.EVENT_BRING_TO_FRONT_CHAT + machineId;
				EventWaitHandle eventHandleClose = new EventWaitHandle(false, EventResetMode.ManualReset, eventClose);

				eventHandleClose.Set();

				Log.WriteLogFile("Chat Bring To front Event is Set - " + eventClose);
			}
			catch (Exception) { }
		}

		/// <summary>
		/// Builds the file-transfer abort event name from a fixed literal plus the machine id,
		/// unlike the other events, which take their names from PredefinedGlobalEvents.
		/// </summary>
		private void SetFTAbortEvent(string machineId)
		{
			try
			{
				var eventName = "RPC-FTU-Abort-" + machineId;
				EventWaitHandle eventHandleClose = new EventWaitHandle(false, EventResetMode.ManualReset, eventName);
				eventHandleClose.Set();
			}
			catch (Exception) {

			}
		}

		/// <summary>
		/// Despite the parameter name, the argument is a full mutex name. The method returns true
		/// when a mutex of that name exists in the system, and false when it does not or when
		/// opening it throws (for example, access is denied).
		/// </summary>
		public bool IsPerformanceAppsRunning(string machineId)
		{
			bool isRunning = false;
			try
			{
				Mutex mutex;
				
				isRunning = System.Threading.Mutex.TryOpenExisting(machineId, out mutex);
			}
			catch
			{
			}
			return isRunning;
		}

		/// <summary>
		/// Only the status number is logged; the message text is not used.
		/// </summary>
		public void OnErrorReportLogNotified(int status, string message)
		{
			Log.WriteLogFile("OnErrorReportLogNotified : " + status.ToString());
		}

		/// <summary>
		/// Reads the logged-in user's settings and pushes them to every known codec engine
		/// connection. It uses two channels: a pipe command for each connected engine, and a
		/// MESSAGE_TO for each listed host. The MESSAGE_TO goes to every host in the list,
		/// connected or not, and all of them are sent in one broadcast call.
		/// </summary>
		private void HandleUserComputerSettingChangeForPerformance()
		{
			string userName = GetLoggedInUserName();
			// Print, reboot and recording default to enabled: any value other than "0", including
			// a missing one, gives "1".
			string remotePrintEnable = (ConfigurationIniFile.GetInstance.Read("remote_print", userName) == "0") ? "0" : "1";
			string remoteReboot = (ConfigurationIniFile.GetInstance.Read("RemoteReboot", userName) == "0") ? "0" : "1";
			string sessionRecording = (ConfigurationIniFile.GetInstance.Read("session_recording", userName) == "0") ? "0" : "1";

            // Hide-tray and session-authenticator are opt-in: only "1" enables them. The
            // authenticator value is read with the user name as the first argument.
            string hideTrayEnabledSettings = (ConfigurationIniFile.GetInstance.Read("hideTray", userName) == "1") ? "1" : "0";
			string sessionAuthenticatorEnabled = (ConfigurationIniFile.GetInstance.Read(userName, "AWL") == "1") ? "1" : "0";

            bool enableFt = ConfigurationIniFile.GetInstance.Read("FTAllowed", userName) != "0";

            var codeEngineList = GetAllCodeEngineConnectionDetailsFromList();
			if (codeEngineList != null)
			{
				List<string> listdata = new List<string>();
				foreach (CodeEngineConnectionDetails codecConnectionDetails in codeEngineList)
				{
					if (codecConnectionDetails.IsConnected)
					{
						var isEnabledFileTransferModeValue = GetEnableFileTransferModeValue(codecConnectionDetails.PolicyUniqueId, codecConnectionDetails.EnableFT, enableFt);

						// Gives, for example,
						// "fTransfer:1,hTray:0,rPrint:1,rReboot:1,sAuth:0,sRecording:1". The
						// engine receives this key:value list, separated by commas, together with
						// the connection's machine id and user topic.
						var userWebSettingValues = $"fTransfer:{isEnabledFileTransferModeValue},hTray:{hideTrayEnabledSettings},rPrint:{remotePrintEnable},rReboot:{remoteReboot},sAuth:{sessionAuthenticatorEnabled},sRecording:{sessionRecording}";

						SendPipeDataToCodecEngine(RemotePCPerformanceGeneralCommands.UserWebSettingChange, userWebSettingValues, codecConnectionDetails.MachineID, codecConnectionDetails.UserTopic);
					}
					// The host message carries only the remote-print flag, in query-string form,
					// plus whatever login data AppendLoginUserData adds.
					PerformanceViewerMsgToMessageDetailsClass performanceViewerMsgToMessageDetailsClass = new PerformanceViewerMsgToMessageDetailsClass
					{
						msg = "userWebSettingChange?enableRemotePrint=" + remotePrintEnable
					};
					this.AppendLoginUserData(ref performanceViewerMsgToMessageDetailsClass, codecConnectionDetails.UserTopic);

					string jsonData = JsonConvert.SerializeObject(new PerformanceViewerMsgToClass
					{
						message_type = "MESSAGE_TO",
						message_details = performanceViewerMsgToMessageDetailsClass,
						to_machine_id = this.MachineIDToPerformanceHost(codecConnectionDetails.MachineID, codecConnectionDetails.isHostServiceDeepIntegrated),
						to_username = codecConnectionDetails.UserTopic
					});
					listdata.Add(jsonData);
				}
				// If the list is empty, nothing is sent; when the engine list is not null, the
				// list holds one entry per listed host.
				if (listdata.Count > 0)
				{
					SendBroadCastMessage(listdata);
					Log.WriteLogFile("Performance Viewer User Computer Setting MsgTo Sent");
				}
			}
		}

		/// <summary>
		/// Deserializes the chat-start details from the host's JSON and launches the chat client.
		/// LaunchPerformanceChatExe ignores an empty argument string, which is what an unknown or
		/// disconnected host, or rejected input, produces.
		/// </summary>
		private void ParsePerformanceHostStartChatDetails(PerformanceHostWebsocketJson phDetailsJsonObj, string json)
		{
			PerformanceStartChatClientMsgDetails startChatMsgDetailsObj = JsonConvert.DeserializeObject<PerformanceStartChatClientMsgDetails>(json);
			if (startChatMsgDetailsObj != null)
			{
				string args = GetPerformanceChatClientCommandLineArgs(phDetailsJsonObj, startChatMsgDetailsObj);
				this.LaunchPerformanceChatExe(args);
			}
		}

        /// <summary>
        /// Builds the chat client's command line for a host only if that host's engine connection
        /// exists and is connected; otherwise it returns an empty string. The chat id has the form
        /// "PH_&lt;host&gt;_PV_&lt;local ID&gt;_Chat", with the local ID read from General
        /// Settings.
        /// </summary>
        public string GetPerformanceChatClientCommandLineArgs(PerformanceHostWebsocketJson phDetailsJsonObj, PerformanceStartChatClientMsgDetails perfChatMsgDetailsObj)
        {
			string machineId = MachineIDFromPerformanceHost(phDetailsJsonObj.from_machine_id);
            CodeEngineConnectionDetails codeEngineConnectionDetails = GetCodeEngineConnectionDetailsFromList(machineId);
			if (codeEngineConnectionDetails != null && codeEngineConnectionDetails.IsConnected)
			{
				string currentId = ConfigurationIniFile.GetInstance.Read("ID", "General Settings");
				string chatMachineId = "PH_" + machineId + "_PV_" + currentId + "_Chat";
				string performancePortalServer = perfChatMsgDetailsObj.serverUrl;
				string connectionId = perfChatMsgDetailsObj.connectionId;
				string remoteOS = string.Empty; //It is available if the viewer have topic subscribed for that host machine...
				string hostName = string.Empty;
				string hostUserName = phDetailsJsonObj.from_username;
				string hostVersion = perfChatMsgDetailsObj.hostVersion;

				// The server URL, connection id, host user name and host version are put into an
				// ampersand-separated, double-quoted argument. If any of them contains '"' or '&',
				// no command line is built.
				if (!IsChatCommandValue(performancePortalServer) || !IsChatCommandValue(connectionId) || !IsChatCommandValue(hostUserName) || !IsChatCommandValue(hostVersion))
				{
					Log.WriteLogFile("Performance Chat start details contain unsupported characters for host : " + machineId);
					return string.Empty;
				}

				// Host name and OS are optional and stay empty when no host model matches the
				// incoming message.
				RemoteHostModel remoteHostModel = this.GetCodecHostItemFromData(phDetailsJsonObj);
				if (remoteHostModel != null)
				{
					hostName = remoteHostModel.HostName;
					remoteOS = this.ConvertHostOSToRemoteOS(remoteHostModel.HostOS);
				}
				return this.GetPerformanceChatCmd(chatMachineId, performancePortalServer, connectionId, remoteOS, hostName, hostUserName, hostVersion);
			}
            return string.Empty;
        }

        /// <summary>
        /// Accepts null, because GetPerformanceChatCmd concatenates null as an empty string and
        /// skips an empty version.
        /// </summary>
        private static bool IsChatCommandValue(string value)
        {
            return value == null || value.IndexOfAny(new[] { '"', '&' }) < 0;
        }

        /// <summary>
        /// Builds one quoted argument of key=value pairs separated by '&amp;'. The pairs are: the
        /// wss proxy endpoint built from bestProxy, the user name, the machine id, aesKey (set to
        /// the host user name), the token, the connection id and a socket count of 1. The token
        /// comes from the INI "Access_token" entry for attended connections, and from the logged-in
        /// token otherwise.
        /// </summary>
        private string GetPerformanceChatCmd(string machineId, string bestProxy, string connectionId, string remoteOS, string hostName, string hostUserName, string hostVersion, bool isAttended = false)
		{
			string currentUserName = GetLoggedInUserName();
			string currentUserToken = isAttended ? ConfigurationIniFile.GetInstance.Read("Access_token", hostUserName) : GetLoggedInToken();
			string tokenOwner = ConfigurationIniFile.GetInstance.Read(currentUserName, "AT");
			string hostTokenOwener = hostUserName; // This is to differentiate connection are initated by admin/token owner
			// If the INI records a token owner for the current user (section "AT") and it differs
			// from the host user name, that owner is sent instead of the host user.
			if (!string.IsNullOrWhiteSpace(tokenOwner) && hostTokenOwener != tokenOwner)
			{
				hostTokenOwener = tokenOwner;
			}
			string applicationCmd = "action=connect_to_host_machine&serverEndpoint=wss://" + bestProxy + "/proxy/connect&username=" + hostUserName + "&machine_id=" + machineId + "&aesKey=" + hostUserName + "&token=" + currentUserToken + "&connection_id=" + connectionId + "&socketCount=1";

			if (!isAttended)
			{
				applicationCmd = applicationCmd + "&token_owner=" + hostTokenOwener;
			}

			if (!string.IsNullOrEmpty(hostName))
			{
				// The host name is wrapped in backslash-escaped quotes so that a name with spaces
				// stays one value inside the outer quoted argument.
				applicationCmd = applicationCmd + "&remote_machine_name=\\\"" + hostName + "\\\"";
			}

			if (!string.IsNullOrEmpty(remoteOS))
			{
				applicationCmd = applicationCmd + "&remote_os=" + remoteOS;
			}

			if (!string.IsNullOrEmpty(PredefinedGlobalEvents.PrefixForGlobalEvents))
			{
				applicationCmd = applicationCmd + "&eventPrefix=" + PredefinedGlobalEvents.PrefixForGlobalEvents;
			}

			if (!string.IsNullOrEmpty(hostVersion))
            {
				applicationCmd = AppendRemoteVersion(applicationCmd, hostVersion);
            }

			// The outer quotes make the whole string a single process argument.
			applicationCmd = "\"" + applicationCmd + "\"";
			return applicationCmd;
		}

        /// <summary>
        /// Starts the chat executable from the Tools subfolder of the RPC app folder, with the path
        /// quoted to allow spaces. Nothing is launched when cmdLine is empty or the file is
        /// missing.
        /// </summary>
        private void LaunchPerformanceChatExe(string cmdLine)
		{
			if (!string.IsNullOrEmpty(cmdLine))
			{
				var chatExeFilePath = Path.Combine(GetPerformanceRpcAppDir(), "Tools", SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.CodecChat) + ".exe");

				if (File.Exists(chatExeFilePath))
				{
					chatExeFilePath = "\"" + chatExeFilePath + "\"";
					
					using(Process process = Process.Start(new ProcessStartInfo(chatExeFilePath, cmdLine)))
					{
						Log.WriteLogFile("RPC : Codec Chat Launched with pid : " + process.Id);
						// The regex replaces the token value, up to the next '&' or quote, with
						// asterisks before logging.
						Log.WriteLogFile("RPC : Codec Chat Launched with cmd : " + Regex.Replace(cmdLine, "&token=[^&\"]*", "&token=***"));
					}
				}
				else
				{
					Log.WriteLogFile("Performance Viewer Chat exe doesn't exists : " + chatExeFilePath);
				}
			}
		}

		//Remote host version 
		private string AppendRemoteVersion(string args, string remoteVersion)
		{
			// The remote_version pair is appended only when the version compares neither greater
			// nor less than 1.0.183; any other version leaves the arguments unchanged.
			VersionInfo remoteVersionInfo = new VersionInfo(remoteVersion);
			VersionInfo currentVersion = new VersionInfo(1, 0, 183);
			if (!string.IsNullOrEmpty(remoteVersion) && !(remoteVersionInfo > currentVersion) && !(remoteVersionInfo < currentVersion))
			{
				args = args + "&remote_version=" + remoteVersion;
			}
			return args;
		}

		/// <summary>
		/// Enforces a size quota on session recordings when auto-recording is on, by deleting the
		/// oldest unlocked .mp4 files. It does nothing for the zip launcher, when the quota is
		/// empty, zero or not a number, or when auto-recording is off.
		/// </summary>
		private void CheckForStorageCleanupForPerformanceAutoRecording()
		{
			try
			{
                if (ProductInfo.IsZipLauncher)
                    return;

				string userName = GetLoggedInUserName();
                bool isEnableAutoRecording = false;
				string recordingQuota = string.Empty;

                this.GetAutoRecordingInfo(userName, ref isEnableAutoRecording, ref recordingQuota);

                if(string.IsNullOrEmpty(recordingQuota))
                {
                    recordingQuota = "0";
                }

				// Take cleanup each time when we using specific user
				string autoRecordingViaWindow = ConfigurationIniFile.GetInstance.Read("autostart_session_recording", userName);
                // A non-empty autostart_session_recording value overrides the flag from
                // GetAutoRecordingInfo: "1" enables it and any other value disables it.
                if (!string.IsNullOrEmpty(autoRecordingViaWindow))
                {
					isEnableAutoRecording = autoRecordingViaWindow == "1" ? true : false;
				}

				if (isEnableAutoRecording)
				{
                    int recordingSizeInMB = 0;
					Int32.TryParse(recordingQuota, out recordingSizeInMB);

					// The quota is in megabytes. For example, with "500" and a folder totalling
					// 620 MB, cleanup runs until the total drops below 500 or only one unlocked
					// recording is left.
					if (recordingSizeInMB > 0)
					{
						string path = GetViewerRecordingPath(userName);

                        if (this.CanProceedPerformanceFilesCleanup(new DirectoryInfo(path), recordingSizeInMB))
                        {
							DeletePerformanceFiles(path, recordingSizeInMB);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.WriteLogFile("Exception @ CheckforStorageCleanupForPerformanceAutoRecording : " + ex.ToString());
			}
		}

		/// <summary>
		/// Fills the auto-record flag and quota from the user's INI entries. For a link (web)
		/// process this happens only when the application launcher was started from the desktop
		/// icon and the stored user name equals the web access token; otherwise both values are
		/// left as passed in.
		/// </summary>
		private void GetAutoRecordingInfo(string userName, ref bool isEnableAutoSessionRecording, ref string recordingQuota)
        {
            if (WebLauncher.IsLinkProcess)
            {
                //In case of web launcher session recording option may configured in desktop icon(old RPC code first configue this so we still using it ...)
                if (ProductInfo.IsApplicationLauncher && ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true" && ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick") == WebLauncher.GetInstance.accessToken)
                {
                    isEnableAutoSessionRecording = ConfigurationIniFile.GetInstance.Read("RecordingAutomatically", userName) == "1" ? true : false;
                    recordingQuota = ConfigurationIniFile.GetInstance.Read("RecordingLimit", userName);
                }
            }
            else
            {
                isEnableAutoSessionRecording = ConfigurationIniFile.GetInstance.Read("RecordingAutomatically", userName) == "1";
                recordingQuota = ConfigurationIniFile.GetInstance.Read("RecordingLimit", userName);
            }
        }

        /// <summary>
        /// Cleanup stops when exactly one unlocked recording is left or when the folder total is
        /// below the limit. With zero unlocked files the size test alone decides, but there is then
        /// nothing to delete.
        /// </summary>
        private bool CanProceedPerformanceFilesCleanup(DirectoryInfo dInfo, int maxSize)
        {
            if (this.GetPerformanceFilesNotinUse(dInfo).Length == 1)
            {
                return false;
            }

            if (this.GetTotalPerformanceFileSize(dInfo) < maxSize)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns only top-level .mp4 files that can be opened with FileShare.None. A file another
        /// process still holds open (for example a recording in progress) throws IOException and is
        /// left out.
        /// </summary>
        private FileInfo[] GetPerformanceFilesNotinUse(DirectoryInfo dInfo)
        {
            return dInfo.GetFiles("*.mp4", SearchOption.TopDirectoryOnly).Where(file =>
            {
                try
                {
                    using (file.Open(FileMode.Open, FileAccess.Read, FileShare.None))
                    {
                        return true;
                    }
                }
                catch (IOException)
                {
                    return false;
                }
            }).ToArray();
        }

        /// <summary>
        /// Sums every file, not only recordings, across all subdirectories recursively, and
        /// converts to decimal megabytes. For example, 620,000,000 bytes gives 620.
        /// </summary>
        private double GetTotalPerformanceFileSize(DirectoryInfo dInfo)
        {
            double size = 0;
            foreach (FileInfo fileInfo in dInfo.GetFiles())
            {
                size += fileInfo.Length;
            }

            // Add subdirectory sizes.
            foreach (DirectoryInfo subDInfo in dInfo.GetDirectories())
            {
                size += GetTotalPerformanceFileSize(subDInfo);
            }

            return size / (double)(1000 * 1000);
        }
        /// <summary>
        /// Deletes unlocked recordings oldest first by creation time, re-checking the quota after
        /// each delete. A delete that throws is logged, and the loop moves on to the next file.
        /// </summary>
        private void DeletePerformanceFiles(string path, int maxSize)
        {
            var dInfo = new DirectoryInfo(path);
            
            var fileInfos = this.GetPerformanceFilesNotinUse(dInfo).OrderBy(f => f.CreationTime).ToList();
            foreach (var fileInfo in fileInfos)
            {
                try
                {
                    fileInfo.Delete();
                    if (!this.CanProceedPerformanceFilesCleanup(dInfo, maxSize))
                    {
                        break;
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("Exception @ DeletePerformanceFiles : " + ex.ToString());
                }
            }
        }

        /// <summary>
        /// Cleans logs now on a background thread, or schedules the cleanup one day ahead with a
        /// Task.Delay continuation. Since each cleanup run schedules the next, every call with
        /// canDeleteNow true starts its own daily chain.
        /// </summary>
        public void CleanupCodecLogs(bool canDeleteNow = true)
        {
            try
            {
                if (canDeleteNow)
                {
                    this.CleanupCodecLogThread();
                }
                else
                {
					Task.Delay(DateTime.Now.AddDays(1) - DateTime.Now).ContinueWith(x =>
					{
						this.CleanupCodecLogThread();
					});
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ CleanupCodecLogs [" + ex.ToString() + "]");
            }
        }

        private void CleanupCodecLogThread()
        {
			try
			{
				// A background thread does not keep the process alive at exit, so cleanup can be
				// cut off part-way.
				Thread thread = new Thread(new ThreadStart(this.CleanupPerformanceViewerLogs))
				{
					IsBackground = true
				};
				thread.Start();
			}
			catch (Exception ex)
			{
				Log.WriteLogFile("E @ cleanupCodecLogThread [" + ex.ToString() + "]");
			}
		}

		/// <summary>
		/// The CalvaBex product cleans two log roots under strApplicationDataFolderPath:
		/// "&lt;display&gt; Viewer\Logs" and "&lt;display&gt;\Logs". Other products clean
		/// "&lt;display&gt;\Viewer\Logs" under strAppdataFolder.
		/// </summary>
		private void CleanupPerformanceViewerLogs()
		{
			try
			{
				string performanceDisplayFolder = SetupProductTypeMapping.GetInstance.GetFolderFileName(FolderFileNameEnum.PerformanceDisplayFolder);
				if (ProductInfo.ProductType == ProductTypeEnum.CalvaBex)
				{
					string CodecLogPath = Path.Combine(strApplicationDataFolderPath, performanceDisplayFolder + " Viewer", "Logs");
					string ViewerCodecLogPath = Path.Combine(strApplicationDataFolderPath, performanceDisplayFolder, "Logs");
					this.CleanupCodecLogDirectory(CodecLogPath);
					this.CleanupCodecLogDirectory(ViewerCodecLogPath);
				}
				else
				{
					string performanceLoggedInUsernameFolder = Path.Combine(strAppdataFolder, performanceDisplayFolder, "Viewer", "Logs");
					this.CleanupCodecLogDirectory(performanceLoggedInUsernameFolder);
				}
				// Schedules the next run 24 hours later. If anything above throws, the catch skips
				// this line and the daily chain ends.
				CleanupCodecLogs(false); //Trigger log cleanup for every 24Hr
			}
			catch (Exception ex)
			{
				Log.WriteLogFile("E @ cleanupPerformanceViewerLogs [" + ex.ToString() + "]");
			}
		}

		/// <summary>
		/// Treats each subfolder name as a date parsed with the current culture and deletes folders
		/// dated more than five days before now. For example, a folder named for six days ago is
		/// removed, one for four days ago is kept. Names that don't parse throw and are skipped.
		/// </summary>
		private void CleanupCodecLogDirectory(string logPath)
		{
			try
			{
				if (Directory.Exists(logPath))
				{
					try
					{
						DirectoryInfo DInfo = new DirectoryInfo(logPath);
						foreach (DirectoryInfo IFile in DInfo.GetDirectories())
						{
							try
							{
								//Checking file is less than expired date  
								if (Convert.ToDateTime(IFile.Name) < DateTime.Now.AddDays(-5))
								{
									this.ForceDeleteDirectory(IFile.FullName);
								}
							}
							catch
							{
							}
						}
					}
					catch { }
				}
			}
			catch (Exception ex)
			{
				Log.WriteLogFile("E @ cleanupCodecLogDirectory [" + ex.ToString() + "]");
			}
		}

		/// <summary>
		/// Walks the tree with a stack, clearing the read-only, hidden and archive attributes and
		/// deleting files, because a read-only file makes a delete throw. It then removes the
		/// emptied directory tree recursively. Exceptions go to the caller.
		/// </summary>
		private void ForceDeleteDirectory(string path)
		{
			DirectoryInfo root;
			Stack<DirectoryInfo> dirs = new Stack<DirectoryInfo>();

			root = new DirectoryInfo(path);

			dirs.Push(root);

			while (dirs.Count > 0)
			{
				DirectoryInfo currentDir = dirs.Pop();
				currentDir.Attributes &= ~(FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.Archive);

				foreach (DirectoryInfo dir in currentDir.GetDirectories())
				{
					dirs.Push(dir);
				}
				foreach (FileInfo file in currentDir.GetFiles())
				{
					file.Attributes &= ~(FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.Archive);
					file.Delete();
				}
			}

			root.Delete(true);
		}

        /// <summary>
        /// Kills codec engine processes that run in viewer or clipboard-viewer mode for this host.
        /// A process matches when its parsed machine id equals "PH_&lt;host&gt;_PV_&lt;local
        /// ID&gt;". Each process is checked in its own try, so one unreadable process does not stop
        /// the scan.
        /// </summary>
        private void KillCodecEngineIfRunning(string hostMachineID)
        {
			try
			{
				var ceExeName = SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.CodecEngine);
				foreach (var process in Process.GetProcessesByName(ceExeName))
				{
                    try
					{
                        //Since code engine can be kept process using identify the application mode
                        var args = this.GetCodecEngineCommandLineArgs(process, ceExeName);

                        if (!string.IsNullOrEmpty(args))
                        {
							var commandLineConfiguration = this.ParseCommandLineString(args);
							string currentId = ConfigurationIniFile.GetInstance.Read("ID", "General Settings");
                            string currentMachineId = "PH_" + hostMachineID + "_PV_" + currentId;
                            if (commandLineConfiguration?.appMode == "viewer" || commandLineConfiguration?.appMode == "clipboard-viewer")
                            {
								if (commandLineConfiguration?.machineId == currentMachineId)
								{
									Log.WriteLogFile("Before going to kill " + ceExeName +" processID "+ process.Id + " ]");
									
                                    if (process != null && !process.HasExited)
                                    {
										process.Kill();
										Log.WriteLogFile("Already running " + ceExeName + " force killed for host connection [ " + hostMachineID + " ]");
									}
									else
                                    {
										Log.WriteLogFile("Already running " + ceExeName + " killed for host connection [ " + hostMachineID + " ]");
									}
								}
							}
						}
					}
					catch (Exception ex)
					{
						Log.WriteLogFile("E @ KillCodecEngineIfRunning inner : " + ex.ToString());
					}
				}
			}
			catch (Exception ex)
			{
				Log.WriteLogFile("E @ KillCodecEngineIfRunning : " + ex.ToString());
			}
		}
		/// <summary>
		/// Returns the process command line with the expected engine path and every double quote
		/// removed, then trimmed, or an empty string if it can't be read. Any path that differs
		/// from the expected one stays in the result. The token is masked before logging.
		/// </summary>
		private string GetCodecEngineCommandLineArgs(Process process, string moduleName)
		{
			try
			{
				string codecEngineAppPath = Path.Combine(GetPerformanceRpcAppDir(), SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.CodecEngine) + ".exe");

				string cmdLine = ExtractCommandLineFromWin32(process);
				Log.WriteLogFile("existing codecEngine cmdLineArgs " + (cmdLine == null ? null : Regex.Replace(cmdLine, "&token=[^&\"]*", "&token=***")));
				if (!string.IsNullOrEmpty(cmdLine))
				{
					cmdLine = cmdLine.Replace(codecEngineAppPath, "");
					cmdLine = cmdLine.Replace("\"", "").Trim();
					return cmdLine;
				}
			}
			catch (Exception ex)
			{
				Log.WriteLogFile("E @ GetCodecEngineCommandLineArgs : " + ex.ToString());
			}
			return string.Empty;
		}

		/// <summary>
		/// Saves the theme to General Settings and swaps the merged resource dictionaries. Any
		/// value other than "Dark" is treated as Light.
		/// </summary>
		public void SwitchTheme(string theme, bool isApplicationLaunch = false)
		{
			try
			{
				ConfigurationIniFile.GetInstance.Write("CurrentTheme", theme, "General Settings");
				string themeToRemove = theme == "Dark" ? "LightTheme.xaml" : "DarkTheme.xaml";
				string themeToAdd = theme == "Dark" ? "Styles/DarkTheme.xaml" : "Styles/LightTheme.xaml";
				var mergedDictionaries = System.Windows.Application.Current.Resources.MergedDictionaries;
				
				//Dispatch the upper layer title bar color based on theme
				this.Dispatcher.Invoke(() =>
				{
					this.SetThemeToTitleBar(System.Windows.Application.Current.MainWindow, theme);
				});

				var themeDictionaryToRemove = mergedDictionaries.FirstOrDefault(d => d.Source != null && d.Source.OriginalString.Contains(themeToRemove));
				// If the opposite theme's dictionary isn't merged, the requested theme is taken to
				// be active already. Nothing is swapped and no event is raised, though the title
				// bar and the INI are still updated.
				if (themeDictionaryToRemove != null)
				{
					mergedDictionaries.Remove(themeDictionaryToRemove);

					var themeDictionaryToAdd = new ResourceDictionary() { Source = new Uri(themeToAdd, UriKind.Relative) };
					mergedDictionaries.Add(themeDictionaryToAdd);

					// Other modules are signalled through a shared manual-reset event, except
					// during application launch.
					if (!isApplicationLaunch)
					{
						EventWaitHandle eventToIdentfyChangeTheme = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_CHANGE_DRAK_LIGHT_THEME);
						eventToIdentfyChangeTheme.Set();
						Log.WriteLogFile($"## DarkAndLightTheme : For All Modules Theme Change Event Set {PredefinedGlobalEvents.GetInstance.EVENT_CHANGE_DRAK_LIGHT_THEME}");
					}
				}
			}
			catch (Exception ex)
			{
				Log.WriteLogFile("DarkAndLightTheme : Theme -> { " + theme + " }: E @ SwitchTheme : " + ex.ToString());
			}
		}

        /// <summary>
        /// Only subscribes to system preference changes when EnableSystemTheme is "1"; it does not
        /// apply the current system theme itself.
        /// </summary>
        public void IsSystemThemeEnabled()
        {
            try
            {
                if (ConfigurationIniFile.GetInstance.Read("EnableSystemTheme", "General Settings") == "1")
                {
                    this.SetSystemThemeTrigger();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ IsSystemThemeEnabled [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// The flag keeps the handler from being subscribed twice, which would call SwitchTheme
        /// twice per change. SystemEvents is static, so the subscription keeps this window
        /// referenced until RemoveSystemThemeTrigger runs.
        /// </summary>
        public void SetSystemThemeTrigger()
        {
            if (!this.SystemThemeEventIsSet)
            {
                SystemEvents.UserPreferenceChanged += OnUserPreferenceChanged;
                this.SystemThemeEventIsSet = true;
            }
        }

        public void RemoveSystemThemeTrigger()
        {
            if (this.SystemThemeEventIsSet)
            {
                SystemEvents.UserPreferenceChanged -= OnUserPreferenceChanged;
                this.SystemThemeEventIsSet = false;
            }
        }

        /// <summary>
        /// Only General-category changes are handled. Each one re-reads the Windows dark-mode state
        /// and calls SwitchTheme, which leaves the dictionaries alone when the theme already
        /// matches.
        /// </summary>
        private void OnUserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
        {
            if (e.Category == UserPreferenceCategory.General)
            {
                this.EnableSystemTheme();
            }
        }

        public void EnableSystemTheme()
        {
            if (CommonMethods.GetInstance.IsWindowsInDarkMode())
            {
                this.SwitchTheme("Dark");
            }
            else
            {
                this.SwitchTheme("Light");
            }
        }

        /// <summary>
        /// Returns the build number only when the reported major version is 10, and 0 for other
        /// majors or on error.
        /// </summary>
        private int GetWindowsBuild()
        {
            try
            {
                Version osVersion = Environment.OSVersion.Version;
                if (osVersion.Major == 10)
                {
                    return osVersion.Build;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("SetThemeToTitleBar : Error getting Windows build: " + ex.ToString());
            }

            return 0;
        }

        /// <summary>
        /// Returns true for major version 10 at build 17763 or later and for any major above 10,
        /// and false otherwise or if reading the version throws.
        /// </summary>
        private bool SupportsDarkTitleBar()
        {
            try
            {
                // Dark title bars were introduced in Windows 10 version 1809 (build 17763)
                var osVersion = Environment.OSVersion.Version;
                if (osVersion.Major == 10 && osVersion.Build >= 17763)
                {
                    return true;
                }
                else if (osVersion.Major > 10)
                {
                    return true; // Future versions support it
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("SetThemeToTitleBar : Error checking dark title bar support: " + ex.ToString());
            }

            return false;
        }


    }
}
