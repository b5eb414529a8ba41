/*
 * Manages per-host launch settings and session bookkeeping for remote connections in the main
 * window. Before a viewer launch, host keys and proxy lists are saved to INI sections keyed by
 * machine ID and host description. The host key is encoded for the command line in one of two
 * ways, chosen by host OS code and host version. Automatic session recording first resolves a
 * recording folder, then a worker thread trims old .mp4 recordings to a size limit read from the
 * user's INI section. Two in-memory lists, active connections and attended sessions, each have
 * their own lock object, and the private removal helpers for the connection list take no lock and
 * rely on callers that hold it.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Linq;
using System.Windows;
using System.Net.NetworkInformation;
using System.Windows.Controls;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using WebSocketSharp;
using Microsoft.Win32;
using System.ServiceProcess;
using System.IO;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using SysProcess = System.Diagnostics.Process;
using System.Security.Principal;
using System.Web.UI;
using System.Text;
using System.Windows.Forms;

namespace GalviRio
{
    public partial class RemotePCMainUI : Window, INotifyPropertyChanged
    {
        #region Read Primary and secondry  proxy..

        /// <summary>
        /// Weblauncher does not have defaults keys.
        /// In prevoius version we make cc default key through .ini for weblauncher
        /// Now we added AND conditation
        /// </summary>
        /// <param name="hostItem"></param>
        private void DefaultKeyCheck(RemoteHostModel hostItem)
        {
            // Writes "ispkdefault" in the host's MachineID section as "true" when the key is
            // replaced with a fixed default, otherwise as "false". The default applies in three
            // cases: an enterprise user (ObjUt.User) whom IsNewUser reports as new, with Flag1
            // "0"; any host with an empty HostKey; or a non-enterprise user with Flag1 "0". The
            // host item is changed in place, so later launch steps see the replaced key. Failures
            // are only logged.
            try
            {
                //CBA for default key feature..
                if ((ObjUt.User && IsNewUser() && hostItem.Flag1=="0") || // default Configuraiton Based accesss ... 
                    string.IsNullOrEmpty(hostItem.HostKey) || ( !ObjUt.User && hostItem.Flag1 == "0"))
                {
                    hostItem.HostKey = "0000";  //new user as default configured...... no host key OR non enterprise user
                    ConfigurationIniFile.GetInstance.Write("ispkdefault", "true", hostItem.MachineID);
                    Log.WriteLogFile("CoreViewer Launch : Setting default key");
                }
                else
                {
                    ConfigurationIniFile.GetInstance.Write("ispkdefault", "false", hostItem.MachineID);
                }
            }
            catch (Exception er)
            {
                Log.WriteLogFile("CoreViewer Launch : E @ DefaultKeyCheck : " + er.ToString());
            }
        }

        /// <summary>
        /// modified according to new update which includes multiple proxies...old code also added
        /// </summary>
        /// <param name="hostProxyAddress"></param>
        /// <param name="machineName"></param>
        /// <param name="machineID"></param>
        /// <param name="base64hostDesc"></param>
        private void WriteBestProxies(string hostProxyAddress, string machineName, string machineID, string base64hostDesc)
        {
            // Stores the comma-separated proxy list twice, under the base64 host description
            // section and under the machine ID section, as numbered keys HostBestProxy1..N plus
            // HostBestProxyCount. For "alpha:443,beta:80" both sections get HostBestProxy1 =
            // "alpha:443", HostBestProxy2 = "beta:80" and HostBestProxyCount = "2". Entries are
            // written exactly as split, with no trimming.
            try
            {
                // A null hostProxyAddress throws here and is logged by the outer catch, so nothing
                // is written.
                var proxies = hostProxyAddress.Split(',');
                if (proxies.Length > 0)
                {
                    try
                    {
                        //new code..

                        for (int i = 1; i <= proxies.Length; i++)
                        {
                            ConfigurationIniFile.GetInstance.Write("HostBestProxy" + i.ToString(), proxies[i-1], base64hostDesc);
                            ConfigurationIniFile.GetInstance.Write("HostBestProxy" + i.ToString(), proxies[i-1], machineID);
                        }

                        ConfigurationIniFile.GetInstance.Write("HostBestProxyCount", proxies.Length.ToString(), base64hostDesc);
                        ConfigurationIniFile.GetInstance.Write("HostBestProxyCount", proxies.Length.ToString(), machineID);
                    }
                    catch (Exception ex)
                    {
                        // If a numbered write fails, the fallback fills the two fixed keys
                        // HostBestProxy and HostSecondBestProxy from the first two trimmed
                        // entries. The second key stays empty when only one proxy is given.
                        Log.WriteLogFile("CoreViewer Launch : Exception while writing best proxies in ini file, so we are going to old method. [" + ex.ToString() + "]");

                        //old code for backword compatibility..

                        string bestPRoxy = "";       //resource controller depppending...
                        string secondBestProxy = ""; // fallback in case of resc unavailability....
                        bestPRoxy = proxies[0].Trim();
                        if (proxies.Length > 1)
                        {
                            secondBestProxy = proxies[1].Trim();
                        }

                        ConfigurationIniFile.GetInstance.Write("HostBestProxy", bestPRoxy, base64hostDesc);
                        ConfigurationIniFile.GetInstance.Write("HostSecondBestProxy", secondBestProxy, base64hostDesc);

                        ConfigurationIniFile.GetInstance.Write("HostBestProxy", bestPRoxy, machineID);
                        ConfigurationIniFile.GetInstance.Write("HostSecondBestProxy", secondBestProxy, machineID);
                    }

                    // save best proxies to be used by web-launcher for the case of auto-redirection of connections when initial proxy is un-available
                    if (WebLauncher.IsLinkProcess)
                    {
                        // For a link process, up to five proxies are also written to the
                        // RPCAppLauncher section as host names only, with the port removed by
                        // ParseProxy. Slots past the end of the list are written as empty strings,
                        // so values left over from an earlier, longer list are overwritten. With
                        // "alpha:443,beta:80", First = "alpha", Second = "beta" and Third to Fifth
                        // = "". Entries after the fifth are not written here.
                        string webLauncherFirstBestProxy = proxies.Length > 0 ? ParseProxy(proxies[0]) : string.Empty;
                        ConfigurationIniFile.GetInstance.Write("WebLauncherFirstBestProxy", webLauncherFirstBestProxy, "RPCAppLauncher");

                        string webLauncherSecondBestProxy = proxies.Length  > 1 ? ParseProxy(proxies[1]) : string.Empty;
                        ConfigurationIniFile.GetInstance.Write("WebLauncherSecondBestProxy", webLauncherSecondBestProxy, "RPCAppLauncher");

                        string webLauncherThirdBestProxy = proxies.Length  > 2 ? ParseProxy(proxies[2]) : string.Empty;
                        ConfigurationIniFile.GetInstance.Write("WebLauncherThirdBestProxy", webLauncherThirdBestProxy, "RPCAppLauncher");

                        string webLauncherFourthBestProxy = proxies.Length  > 3 ? ParseProxy(proxies[3]) : string.Empty;
                        ConfigurationIniFile.GetInstance.Write("WebLauncherFourthBestProxy", webLauncherFourthBestProxy, "RPCAppLauncher");

                        string webLauncherFifthBestProxy = proxies.Length  > 4 ? ParseProxy(proxies[4]) : string.Empty;
                        ConfigurationIniFile.GetInstance.Write("WebLauncherFifthBestProxy", webLauncherFifthBestProxy, "RPCAppLauncher");
                    }
                }
            }
            catch (Exception er)
            {
                Log.WriteLogFile("CoreViewer Launch : E @ WriteBestProxies : " + er.ToString());
            }
        }

        /// <summary>
        /// Returns the text before the first colon: "alpha:443" gives "alpha", and "alpha" with no
        /// port comes back unchanged. String.Split always yields at least one element, so any
        /// non-empty input returns temp[0]. Surrounding whitespace is kept. Null or empty input
        /// gives an empty string.
        /// </summary>
        private string ParseProxy(string inputProxy)
        {
            if (string.IsNullOrEmpty(inputProxy))
            {
                return string.Empty;
            }
            else
            {
                string[] temp = inputProxy.Split(':');
                if (temp.Length > 0)
                {
                    return temp[0];
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        #endregion

        #region Host Key Encryption

        /// <summary>
        /// Chooses the host-key encoding from the host OS code and host version. OS "1" from
        /// version 7649, OS "2" from 7634 and OS "6" from 440 go to
        /// UnicodeConversionUtility.EncryptHostKey, which fills the result through its ref
        /// argument. Every other combination, including unknown OS codes, gets the Base64 form from
        /// EncryptCommandLinePara. For example, OS "2" at version 7633 takes the Base64 path.
        /// </summary>
        private string GetEncrHostKey(string machineOS, int hostVersion, string hostKey)
        {
            string encryptedText = string.Empty;

            if (string.IsNullOrEmpty(hostKey))
            {
                // For an empty key the result starts as "0" before the encoding step below.
                Log.WriteLogFile("GetEncrHostKey : host key is empty");
                encryptedText = "0";//default as "0"  
            }

            if ((machineOS == "1" && hostVersion >= 7649) || (machineOS == "2" && hostVersion >= 7634) || (machineOS == "6" && hostVersion >= 440))
            {
                UnicodeConversionUtility.GetInstance.EncryptHostKey(hostKey, ref encryptedText);
            }
            else
            {
                encryptedText = EncryptCommandLinePara(hostKey);
            }

            return encryptedText;
        }

        /// <summary>
        /// Produces Base64 of the UTF-8 bytes, which DecryptCommandLinePara reverses exactly: "ab"
        /// becomes "YWI=". A null input throws from GetBytes.
        /// </summary>
        private string EncryptCommandLinePara(string plainPwd)
        {
            //encrypting login pwd before sending to core viewer
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainPwd);
            return Convert.ToBase64String(plainTextBytes);
        }

        /// <summary>
        /// In zip Application launcher, if there is any change in CW decrypt password method..
        /// We need to change this method accordingly
        /// </summary>
        /// <param name="encPwd"></param>
        /// <returns></returns>
        public string DecryptCommandLinePara(string encPwd)
        {
            // Inverse of EncryptCommandLinePara: it Base64-decodes the text and reads the bytes as
            // UTF-8, so "YWI=" gives "ab". Input that is not valid Base64 throws FormatException,
            // and this method does not catch it.
            var base64EncodedBytes = Convert.FromBase64String(encPwd);
            return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
        }

        #endregion

        #region AutoRecording

        /// <summary>
        /// In case of Rsupport Hosts, We have to check whether the option of AutoRecord is checked ..
        /// If checked we have to pass this to the Viewer via command line parameter
        /// This will take care of "RecordingAutomatically" & "autostart_session_recording" flag randomly updation by customers
        /// </summary>
        public void AutoSessionRecording()
        {
            // Decides whether to start recording-space housekeeping before a launch. It returns at
            // once for the zip launcher, and for a link process whose INI "Username" under
            // DesktopIconClick differs from the web login email. Settings come from the INI
            // section named by that username: a non-empty "autostart_session_recording" overrides
            // "RecordingAutomatically", and an empty "RecordingLimit" counts as "0". Only when the
            // flag is "1" and the limit is not "0" does a separate STA thread run
            // CheckRecordingSpaceLimit, so the caller does not wait on scanning and deleting
            // files.
            try
            {
                if (ProductInfo.IsZipLauncher)
                {
                    return;
                }

                string uname = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                // check whether weblogin expires (or) Same user have trying to use application launcher

                if (WebLauncher.IsLinkProcess && uname != WebLauncher.GetInstance.webLoginEmailID)
                {
                    return;
                }

                string recordingAutomaticallyVal =  ConfigurationIniFile.GetInstance.Read("RecordingAutomatically", uname);
                string recordingSizeLimit = ConfigurationIniFile.GetInstance.Read("RecordingLimit", uname);

                if (string.IsNullOrEmpty(recordingSizeLimit))
                {
                    recordingSizeLimit = "0";
                }

                string recordingAutomaticallyValFromNewIniVar = ConfigurationIniFile.GetInstance.Read("autostart_session_recording", uname);
                if (!string.IsNullOrEmpty(recordingAutomaticallyValFromNewIniVar))
                {
                    recordingAutomaticallyVal = recordingAutomaticallyValFromNewIniVar;
                }

                Log.WriteLogFile("RecordingAutomatically [" + recordingAutomaticallyVal.ToString() + "][ RecordingLmt [" + recordingSizeLimit.ToString() + "]");


                if (recordingAutomaticallyVal == "1" && (recordingSizeLimit != "0"))
                {
                    Thread oThread = new Thread(() =>
                    {
                        CheckRecordingSpaceLimit(recordingSizeLimit);
                    });

                    oThread.SetApartmentState(ApartmentState.STA);
                    oThread.Start();
                }
            }
            catch (Exception er)
            {
                Log.WriteLogFile("CoreViewer Launch : E @ AutoSessionRecording : " + er.ToString());
            }
        }

        /// <summary>
        /// Calls GetAndSetAutoRecordingPath first, so the RecFilePath read next reflects the
        /// profile-wise or default folder. It then totals the .mp4 files in that folder whose names
        /// contain "Recording" or "SessionRecord". The oldest files by last write time are deleted
        /// until the total fits the limit. An empty RecFilePath skips all file work.
        /// </summary>
        private void CheckRecordingSpaceLimit(string recordingSizeLimit)
        {
            try
            {
                Log.WriteLogFile("Get & Set AutoRecording folder path for Classic & Performance");
                GetAndSetAutoRecordingPath();

                string uname = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                string recFilePath = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("RecFilePath", uname);

                double recordingSizeLimitNum = 0;
                double recordingSizeLimitInBytes = 0;

                try
                {
                    // Convert "recordinglimit" value to double and change it from mb to bytes...
                    if (!string.IsNullOrEmpty(recordingSizeLimit))
                    {
                        // The limit is in megabytes: "500" gives 500 × 1024 × 1024 = 524,288,000
                        // bytes. Text that does not parse leaves 0, and a zero limit turns off
                        // deletion below.
                        double.TryParse(recordingSizeLimit, out recordingSizeLimitNum);
                        recordingSizeLimitInBytes = recordingSizeLimitNum * 1024 * 1024;// 1048576 -> mb to bytes...
                    }
                }
                catch(Exception er)
                {
                    Log.WriteLogFile("CoreViewer Launch : E @ CheckRecordingSpaceLimit - converting to bytes [" + er.ToString() + "]");
                }

                if (!string.IsNullOrEmpty(recFilePath))
                {
                    List<RecordingFilelist> filecollection = new List<RecordingFilelist>();
                    long usedSpace = 0;

                    string classicRecFileName = "Recording";//name for classic AutoRecordingPath
                    string performanceRecFileName = "SessionRecord";//name for performance AutoRecordingPath
                    var directory = new DirectoryInfo(recFilePath);

				    // Both patterns search only the top level of the folder. A folder that does
				    // not exist makes these calls throw, and the outer catch logs it.
				    var myclassicfiles = directory?.GetFileSystemInfos("*" + classicRecFileName + "*");
					var myperformancefiles = directory?.GetFileSystemInfos("*" + performanceRecFileName + "*");

					//to filter classic recording file's
					try
					{
						foreach (var file in myclassicfiles)
						{
							// The type test drops directories whose names match the pattern. The
							// extension test is an exact string comparison, so ".MP4" files are
							// not counted. location is plain concatenation, which assumes
							// RecFilePath ends with a separator, as the default folder path does.
							if (file.GetType() == typeof(FileInfo) && file.Extension == ".mp4")
							{
								FileInfo tempfile = (FileInfo)file;
								filecollection.Add(new RecordingFilelist { name = tempfile.Name, LastWrittenTime = tempfile.LastWriteTime, location = recFilePath + tempfile.Name, size = tempfile.Length });
								usedSpace += tempfile.Length;
							}
						}
					}
					catch (Exception er)
					{
						Log.WriteLogFile("E @ CheckRecordingSpaceLimit - classic for loop [" + er.ToString() + "]");
					}

					//to filter performance recording file's
					try
					{
						// Same filter for the performance viewer's file names; each matching file
						// adds its Length to usedSpace.
						foreach (var file in myperformancefiles)
						{
							if (file.GetType() == typeof(FileInfo) && file.Extension == ".mp4")
							{
								FileInfo tempfile = (FileInfo)file;
								filecollection.Add(new RecordingFilelist { name = tempfile.Name, LastWrittenTime = tempfile.LastWriteTime, location = recFilePath + tempfile.Name, size = tempfile.Length });
								usedSpace += tempfile.Length;
							}
						}
					}
					catch (Exception er)
					{
						Log.WriteLogFile("E @ CheckRecordingSpaceLimit - performance for loop [" + er.ToString() + "]");
					}


					//check for total recorded file and limit
					try
					{
                        // Sorting oldest first by LastWriteTime decides which files the deletion
                        // loop removes first.
                        List<RecordingFilelist> sortedcollection = filecollection.OrderBy(o => o.LastWrittenTime).ToList();
                        // Deletion needs a positive limit, usage above that limit and at least one
                        // file; otherwise only the totals are logged.
                        if (recordingSizeLimitInBytes > 0 && usedSpace > recordingSizeLimitInBytes && sortedcollection.Any())
						{
                            // Deletes oldest first but always keeps the newest recording: the loop
                            // stops at Count - 1. It deletes only enough older files to get back
                            // under the limit. With 3 files of 400 MB each and a 1000 MB limit,
                            // 1200 MB is used, so the oldest goes and two 400 MB files stay.
                            for (int i = 0; i < sortedcollection.Count() - 1 && usedSpace > recordingSizeLimitInBytes; i++)
							{
								try
								{
									if (File.Exists(sortedcollection[i].location))
									{
										File.Delete(sortedcollection[i].location);
									}
									// The size is subtracted after a successful delete, or when
									// the file is already gone. If File.Delete throws, the catch
									// skips the subtraction and the loop moves on to the next
									// older file.
									usedSpace -= sortedcollection[i].size;
								}
								catch (Exception er)
								{
									Log.WriteLogFile("E @ Deleting file - CheckRecordingSpaceLimit [" + sortedcollection[i].location + "][" + er.ToString() + "]");
								}
							}
						}
						else
						{
							Log.WriteLogFile(" CheckRecordingSpaceLimit UsedSpace [" + usedSpace.ToString() + "][ MaxLimit [" + recordingSizeLimitInBytes.ToString() + "]");
						}
					}
					catch (Exception er)
					{
						Log.WriteLogFile("E @ CheckRecordingSpaceLimit - Inner [" + er.ToString() + "]");
					}
                }
            }
            catch (Exception er)
            {
                Log.WriteLogFile("CoreViewer Launch : E @ CheckRecordingSpaceLimit : [" + er.ToString() + "]");
            }
        }

        /// <summary>
        /// Resolves the session recording folder and keeps two INI values in step, in the section
        /// named by GetLoggedInUserName. One is the shared "RecFilePath"; the other is a
        /// profile-wise key built from the Windows user name and the app user name, such as
        /// "winuser_appuser_RecFilePath". A non-empty profile-wise value wins and is copied into
        /// RecFilePath; otherwise a non-empty RecFilePath is copied into the profile-wise key. The
        /// chosen path is also passed to PerformanceViewerJson for the performance viewer.
        /// </summary>
        public void GetAndSetAutoRecordingPath()
        {
            try
            {
                string uname = GetLoggedInUserName();

                //ProfilewiseRecordingPath (legacy recordingPath saved profilewise...so that other profiles will get recordingpath)
                string ProfilewiseRecordingPath = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData(Environment.UserName + "_" + uname + "_RecFilePath", uname);
                Log.WriteLogFile("ProfileRecFilePath - [" + ProfilewiseRecordingPath + "]");

                string sessionRecordingPath = string.Empty;
                //If profilewise recordingPath found override default recordingpath
                if (!string.IsNullOrEmpty(ProfilewiseRecordingPath))
                {
                    sessionRecordingPath = ProfilewiseRecordingPath;
                    ConfigurationIniFileForUnicode.GetInstance.WriteUnicode("RecFilePath", sessionRecordingPath, uname);
                }
                else // else set default recordingpath to profilewise
                {
                    sessionRecordingPath = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("RecFilePath", uname);
                    if (!string.IsNullOrEmpty(sessionRecordingPath))
                    {
                        ConfigurationIniFileForUnicode.GetInstance.WriteUnicode(Environment.UserName + "_" + uname + "_RecFilePath", sessionRecordingPath, uname);

                    }
                }

                //If still sessionRecordingPath is empty : exit path, Create the default path at user profile
                if (!string.IsNullOrEmpty(sessionRecordingPath))
                {
                    //build or update setting.json with sessionRecordingPath(used to send to performance viewer by query parameter)
                    PerformanceViewerJson.GetInstance.UpdateJsonSettingRecordingFilePath(sessionRecordingPath);
                }
                else // if sessionRecordingPath empty , create new default path 
                {
                    // With neither value set, the default is the Documents folder plus the product
                    // name and a trailing backslash. The directory is created before both INI keys
                    // and the JSON settings are written.
                    try
                    {
                        sessionRecordingPath = Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) +
                            @"\" + ProductInfo.Name + @"\";
                        Directory.CreateDirectory(sessionRecordingPath);
                        ConfigurationIniFileForUnicode.GetInstance.WriteUnicode("RecFilePath", sessionRecordingPath, uname);
                        ConfigurationIniFileForUnicode.GetInstance.WriteUnicode(Environment.UserName + "_" + uname + "_RecFilePath", sessionRecordingPath, uname);
                        //build or update setting.json with sessionRecordingPath(used to send to performance viewer by query parameter)
                        PerformanceViewerJson.GetInstance.UpdateJsonSettingRecordingFilePath(sessionRecordingPath);
                    }
                    catch (Exception er)
                    {
                        //we are using IBM Lotus Notes So, creating session recording folder at profile is forbidden
                        //This catch block is intended to be executed when  customer's  machine have  IBM Lotus Notes
                        Log.WriteLogFile("E @ GetAndSetAutoRecordingPath - Inner : [" + er.ToString() + "]");
                        // If creating the directory fails, the same default path is still stored
                        // in both keys and in the JSON settings, without creating the folder.
                        sessionRecordingPath = Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + @"\" + ProductInfo.Name + @"\";
                        ConfigurationIniFileForUnicode.GetInstance.WriteUnicode("RecFilePath", sessionRecordingPath, uname);
                        ConfigurationIniFileForUnicode.GetInstance.WriteUnicode(Environment.UserName + "_" + uname + "_RecFilePath", sessionRecordingPath, uname);
                        //build or update setting.json with sessionRecordingPath(used to send to performance viewer by query parameter)
                        PerformanceViewerJson.GetInstance.UpdateJsonSettingRecordingFilePath(sessionRecordingPath);
                    }
                }

                Log.WriteLogFile("SessionRecordingPath - [" + sessionRecordingPath + "]");
            }
            catch (Exception er)
            {
                Log.WriteLogFile("E @ GetAndSetAutoRecordingPath - Outer : [" + er.ToString() + "]");
            }
        }

        #endregion

        #region - Proxy Related

        /// <summary>
        /// Runs CommonMethods.FetchConfiguredProxyDetails on a new thread so the caller returns at
        /// once. The catch covers only creating and starting the thread, not exceptions thrown
        /// inside the fetch.
        /// </summary>
        private void StartBackgroundThreadForLocalProxyCheck()
        {
            try
            {
                Thread oThread = new Thread(() =>
                {
                    CommonMethods.GetInstance.FetchConfiguredProxyDetails();
                });

                oThread.Start();
            }
            catch (Exception er)
            {
                Log.WriteLogFile("E @  StartBackgroundThreadForLocalProxyCheck [" + er.ToString() + "]");
            }
        }

        #endregion

        #region Instance Management, Thread Instance and Session Enhancement

        /// <summary>
        /// Populate the connection details with basic parameters..
        /// </summary>
        /// <param name="hostItem"></param>
        /// <returns></returns>
        private ActiveConnectionDetails PopulateSessionDetailsForHost(RemoteHostModel hostItem, bool isPerfConnection, bool isConnectionPool, Process viewerProcess = null)
        {
            // Builds a new session record from the host item and the launch mode flags. The
            // deep-integration flag is computed once here from the host item. viewerProcess may be
            // null when no viewer process is attached yet. HostKey and the OS credentials are not
            // set here; UpdateTempCredentials is the shown method that sets them.
            ActiveConnectionDetails sessionDetails = new ActiveConnectionDetails()
            {
                HostMachineName = hostItem.HostName,
                HostMachineId = hostItem.MachineID,
                UserTopic = hostItem.UserName,
                iHostVersion = hostItem.iHostVersion,
                HostOS = hostItem.HostOS,
                Resource_Scheduler_Id = hostItem.ResourceSchedulerUid,
                IsPerformanceConnection = isPerfConnection,
                IsHostServiceDeepIntegarted = VersionCheckForPerformanceHostDeepIntegration(hostItem),
                IsConnectionPool = isConnectionPool,
                CoreViewerProcess = viewerProcess
            };

            return sessionDetails;
        }

        /// <summary>
        /// Under the list lock, every existing entry with the same HostMachineId is removed before
        /// the new one is appended. Repeated launches of one machine through this method therefore
        /// leave one entry, and that entry becomes the one
        /// GetLatestDeatilsFrommActiveConnectionList returns. Viewer processes of removed entries
        /// are not disposed here; RemoveCoreViewerDetails does that. The list is created on first
        /// add.
        /// </summary>
        public void AddDeatilsToActiveConnectionList(ActiveConnectionDetails sessionDetails)
        {
            try
            {
                lock (_lockActiveSessionDetailsObject)
                {
                    //remove and then add for restarting time....
                    RemoveSessionDetailsItemsWithMachineID(sessionDetails.HostMachineId);

                    if (ActiveConnectionDetailsList == null)
                        ActiveConnectionDetailsList = new List<ActiveConnectionDetails>();

                    ActiveConnectionDetailsList.Add(sessionDetails);
                }
            }
            catch (Exception Exc)
            {
                Log.WriteLogFile("Exception @ AddDeatilsToActiveConnectionList : " + Exc.ToString());
            }
        }

        /// <summary>
        /// Locking wrapper around the unlocked removal helper; every entry with a matching host
        /// name is removed.
        /// </summary>
        private void RemoveDeatilsFromActiveConnectionListWithMachineName(string hostMachineName)
        {
            try
            {
                lock (_lockActiveSessionDetailsObject)
                {
                    RemoveSessionDetailsItemsWithMachineName(hostMachineName);
                }

            }
            catch (Exception Exc)
            {
                Log.WriteLogFile("Exception @ RemoveDeatilsFromActiveConnectionListWithMachineName : " + Exc.ToString());
            }

        }

        /// <summary>
        /// Locking wrapper that removes every entry with a matching machine ID.
        /// </summary>
        private void RemoveDeatilsFromActiveConnectionListWithMachineID(string hostMachineID)
        {
            try
            {
                lock (_lockActiveSessionDetailsObject)
                {
                    RemoveSessionDetailsItemsWithMachineID(hostMachineID);
                }

            }
            catch (Exception Exc)
            {
                Log.WriteLogFile("Exception @ RemoveDeatilsFromActiveConnectionListWithMachineID : " + Exc.ToString());
            }

        }

        /// <summary>
        /// used for replacing old key with new key....
        /// </summary>
        /// <param name="hostMachineID"></param>
        /// <param name="hostKey"></param>
        /// <param name="hostOSUser"></param>
        /// <param name="hostOSPass"></param>

        public void UpdateTempCredentials(string hostMachineID, string hostKey, string hostOSUser, string hostOSPass)
        {
            // Under the list lock, sets HostKey, HostOSUser and HostOSPass on every entry for the
            // machine ID. The entries are shared objects, so lists returned earlier by
            // GetAllDeatilsFrommActiveConnectionList also see the new values. Nothing is created
            // when no entry matches.
            try
            {
                lock (_lockActiveSessionDetailsObject)
                {
                    var SessionDetailsForSameID = ActiveConnectionDetailsList?.Where(x => x.HostMachineId == hostMachineID).ToList();

                    if (SessionDetailsForSameID != null)
                    {
                        foreach (ActiveConnectionDetails CD in SessionDetailsForSameID)
                        {
                            CD.HostKey = hostKey;
                            CD.HostOSUser = hostOSUser;
                            CD.HostOSPass = hostOSPass;
                        }
                    }
                }

            }
            catch (Exception Exc)
            {
                Log.WriteLogFile("Exception @ UpdateTempCredentials : [" + Exc.ToString() + "]");
            }

        }

        /// <summary>
        /// Takes no lock, so callers must hold _lockActiveSessionDetailsObject, as
        /// AddDeatilsToActiveConnectionList and RemoveDeatilsFromActiveConnectionListWithMachineID
        /// do. Matches are first copied with ToList, so removing from the live list does not
        /// disturb the loop. A null list leaves nothing to remove.
        /// </summary>
        private void RemoveSessionDetailsItemsWithMachineID(string hostMachineID)
        {
            try
            {
                var SessionDetailsForSameID = ActiveConnectionDetailsList?.Where(x => x.HostMachineId == hostMachineID).ToList();

                if (SessionDetailsForSameID != null)
                {
                    foreach (ActiveConnectionDetails CD in SessionDetailsForSameID)
                    {
                        //order changed to fix memory leak issue
                        if (ActiveConnectionDetailsList.Contains(CD))
                        {
                            ActiveConnectionDetailsList.Remove(CD);
                        }
                    }
                }

            }
            catch (Exception Exc)
            {
                Log.WriteLogFile("Exception @ RemoveSessionDetailsItemsWithMachineID : " + Exc.ToString());
            }

        }

        /// <summary>
        /// Same as the machine ID helper but matches on HostMachineName. It is also unlocked and
        /// relies on RemoveDeatilsFromActiveConnectionListWithMachineName for the lock.
        /// </summary>
        private void RemoveSessionDetailsItemsWithMachineName(string hostMachineName)
        {
            try
            {
                var SessionDetailsForSameID = ActiveConnectionDetailsList?.Where(x => x.HostMachineName == hostMachineName).ToList();

                if (SessionDetailsForSameID != null)
                {
                    foreach (ActiveConnectionDetails CD in SessionDetailsForSameID)
                    {
                        //order changed to fix memory leak issue
                        if (ActiveConnectionDetailsList.Contains(CD))
                        {
                            ActiveConnectionDetailsList.Remove(CD);
                        }
                    }
                }

            }
            catch (Exception Exc)
            {
                Log.WriteLogFile("Exception @ RemoveSessionDetailsItemsWithMachineName : " + Exc.ToString());
            }

        }

        /// <summary>
        /// Detaches CoreViewerProcess_Exited, disposes the Process object and clears the reference.
        /// Each step has its own try, so a failure in one still lets the next run. Dispose releases
        /// the handle only and does not end the viewer process. Clearing the field stops a second
        /// call from touching the disposed object.
        /// </summary>
        private void DisposeCoreViewerProcess(ActiveConnectionDetails item)
        {
            try
            {
                if (item.CoreViewerProcess != null)
                {
                    try
                    {
                        item.CoreViewerProcess.Exited -= CoreViewerProcess_Exited;
                    }
                    catch (Exception Exc)
                    {
                        Log.WriteLogFile("Exception @ DisposeCoreViewerProcess 1 : " + Exc.ToString());
                    }

                    try
                    {
                        item.CoreViewerProcess.Dispose();
                    }
                    catch (Exception Exc)
                    {
                        Log.WriteLogFile("Exception @ DisposeCoreViewerProcess 2 : " + Exc.ToString());
                    }

                    item.CoreViewerProcess = null;
                }
            }
            catch (Exception Exc)
            {
                Log.WriteLogFile("Exception @ DisposeCoreViewerProcess 3 : " + Exc.ToString());
            }
        }

        /// <summary>
        /// Under the list lock, releases the viewer process handles for every entry of the machine
        /// ID but leaves the entries in the list. Their details stay retrievable, with
        /// CoreViewerProcess set to null.
        /// </summary>
        public void RemoveCoreViewerDetails(string hostMachineID)
        {
            try
            {
                lock (_lockActiveSessionDetailsObject)
                {
                    var SessionDetailsForSameID = ActiveConnectionDetailsList?.Where(x => x.HostMachineId == hostMachineID).ToList();

                    if (SessionDetailsForSameID != null)
                    {
                        foreach (ActiveConnectionDetails CD in SessionDetailsForSameID)
                        {
                            DisposeCoreViewerProcess(CD);
                        }
                    }

                }

            }
            catch (Exception Exc)
            {
                Log.WriteLogFile("Exception @ RemoveCoreViewerDetails : " + Exc.ToString());
            }
        }

        /// <summary>
        /// Returns a new list holding the same entry objects, taken under the lock, so callers can
        /// loop over it without the lock while other threads add or remove entries. It never
        /// returns null, since a missing list is created first.
        /// </summary>
        public List<ActiveConnectionDetails> GetAllDeatilsFrommActiveConnectionList()
        {
            lock (_lockActiveSessionDetailsObject)
            {
                if (ActiveConnectionDetailsList == null)
                    ActiveConnectionDetailsList = new List<ActiveConnectionDetails>();

                return ActiveConnectionDetailsList?.Select(x => x).ToList();
            }
        }

        /// <summary>
        /// Returns the first entry for the machine ID, or null when none matches or the list was
        /// never created. AddDeatilsToActiveConnectionList keeps at most one entry per ID for the
        /// entries it adds.
        /// </summary>
        public ActiveConnectionDetails GetDeatilsFromActiveConnectionListWithMachineID(string HostMacID)
        {
            lock (_lockActiveSessionDetailsObject)
            {
                //Error with null check operator is modified here forwhen this function return null 
                return ActiveConnectionDetailsList?.FirstOrDefault(x => x.HostMachineId == HostMacID);
            }
        }

        /// <summary>
        /// Returns the first match by host name, or null when there is none or no list exists.
        /// </summary>
        private ActiveConnectionDetails GetDeatilsFrommActiveConnectionListWithMachineName(string HostMachineName)
        {
            lock (_lockActiveSessionDetailsObject)
            {
                return ActiveConnectionDetailsList?.FirstOrDefault(x => x.HostMachineName == HostMachineName);
            }
        }

        /// <summary>
        /// Matches by Process reference, mapping a viewer process back to its session. Entries
        /// whose process was disposed hold null, so they match a null argument.
        /// </summary>
        private ActiveConnectionDetails GetDeatilsFrommActiveConnectionListWithProcess(Process viewerProcess)
        {
            lock (_lockActiveSessionDetailsObject)
            {
                return ActiveConnectionDetailsList?.FirstOrDefault(x => x.CoreViewerProcess == viewerProcess);
            }
        }

        /// <summary>
        /// Returns the most recently appended entry, since adds always go to the end of the list;
        /// null when the list is empty or was never created.
        /// </summary>
        private ActiveConnectionDetails GetLatestDeatilsFrommActiveConnectionList()
        {
            lock (_lockActiveSessionDetailsObject)
            {
                return ActiveConnectionDetailsList?.LastOrDefault();
            }
        }

        /// <summary>
        /// Returns false when the list does not exist.
        /// </summary>
        private bool GetIfHostIsInActiveConnectionList(string HostMachineName)
        {
            lock (_lockActiveSessionDetailsObject)
            {
                return ActiveConnectionDetailsList?.Any(x => x.HostMachineName == HostMachineName) ?? false;
            }
        }

        /// <summary>
        /// functions created for attended startup functionality
        /// </summary>
        public void AddToActiveAttendedConnectionList(AttendedSessionIDDetails ATsessionDetails)
        {
            // Attended sessions use their own lock, separate from the connection list. The new
            // entry replaces any entry with the same requested_user. The removal helper takes the
            // same lock again, which Monitor allows on the same thread. The list is created on
            // first add.
            try
            {
                lock (_lockActiveAttendedSessionDetailsObject)
                {
                    // remove and then add for restarting time....
                    RemoveFromActiveAttendedConnectionListWithSessionID(ATsessionDetails.requested_user);

                    if (ActiveAttendedConnectionDetailsList == null)
                        ActiveAttendedConnectionDetailsList = new List<AttendedSessionIDDetails>();

                    ActiveAttendedConnectionDetailsList.Add(ATsessionDetails);
                }
            }
            catch (Exception Exc)
            {
                Log.WriteLogFile("Exception @ AddToActiveAttendedConnectionList : " + Exc.ToString());
            }
        }

        /// <summary>
        /// Removes every attended entry whose requested_user matches. It closes the WebSocket
        /// client tracked under that entry's first host_name and then drops it from
        /// AttendedWebsocketTracker. Matches are copied with ToList before removal. An entry with
        /// an empty host name leaves the tracker as it is.
        /// </summary>
        private void RemoveFromActiveAttendedConnectionListWithSessionID(string ATsessionID)
        {
            try
            {
                lock (_lockActiveAttendedSessionDetailsObject)
                {
                    var SessionDetailsForSameID = ActiveAttendedConnectionDetailsList?.Where(x => x.requested_user == ATsessionID).ToList();

                    if (SessionDetailsForSameID != null)
                    {
                        foreach (AttendedSessionIDDetails CD in SessionDetailsForSameID)
                        {
                            if (ActiveAttendedConnectionDetailsList.Contains(CD))
                            {
                                ActiveAttendedConnectionDetailsList.Remove(CD);

                                // Only host_details[0] is checked; other hosts in the entry are
                                // not looked up in the tracker.
                                string hostName = CD.host_details[0]?.host_name;

                                if (!string.IsNullOrEmpty(hostName) && AttendedWebsocketTracker.TryGetValue(hostName, out WebSocketClient client))
                                {
                                    client?.CloseConnection();
                                    AttendedWebsocketTracker.Remove(hostName);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception Exc)
            {
                Log.WriteLogFile("Exception @ RemoveFromActiveAttendedConnectionListWithSessionID : " + Exc.ToString());
            }

        }

        /// <summary>
        /// Returns the first attended entry with this requested_user, or null.
        /// </summary>
        public AttendedSessionIDDetails GetItemFromAttendedActiveConnectionListSessionID(string ATsessionID)
        {
            lock (_lockActiveAttendedSessionDetailsObject)
            {
                return ActiveAttendedConnectionDetailsList?.FirstOrDefault(x => x.requested_user == ATsessionID);
            }
        }

        /// <summary>
        /// Matches on the first host_details item's machine_id only.
        /// </summary>
        public AttendedSessionIDDetails GetItemFromAttendedActiveConnectionListMachineID(string MachineID)
        {
            lock (_lockActiveAttendedSessionDetailsObject)
            {
                return ActiveAttendedConnectionDetailsList?.FirstOrDefault(x =>x.host_details[0].machine_id == MachineID);
            }
        }
        /// <summary>
        /// Returns false when no list exists.
        /// </summary>
        private bool GetIfHostIsInAttendedActiveConnectionList(string ATsessionID)
        {
            lock (_lockActiveAttendedSessionDetailsObject)
            {
                return ActiveAttendedConnectionDetailsList?.Any(x => x.requested_user == ATsessionID) ?? false;
            }
        }

        /// <summary>
        /// Returns the host_name of the first host in the first entry whose first machine_id
        /// matches. It returns an empty string when nothing matches or the list is null.
        /// </summary>
        public string GetSessionIDAttendedActiveConnectionListMachineID(string MachineID)
        {
            lock (_lockActiveAttendedSessionDetailsObject)
            {
                AttendedSessionIDDetails attSesDet = ActiveAttendedConnectionDetailsList?.FirstOrDefault(x => x.host_details[0].machine_id == MachineID);
                if(attSesDet != null)
                {
                    return attSesDet.host_details[0].host_name;
                }
            }
            return string.Empty;
        }
        #endregion
    }
}
