/*
 * Picks which group in the grouped host list is expanded and keeps host records in a JSON file on
 * disk. ExpandRecentlyAccessdGroup tries the recently accessed group first. If that group is
 * absent, it tries the default group when it has children, then the first other group with
 * children. It records the chosen group name in AllComputerExpandGroupList and rebinds the list
 * view on the UI thread. ModifyData reads the file through GetJSonData while holding the shared
 * lock, updates or appends the host whose machine_id matches, and writes the whole object back.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using ObriTo.Common;
using ObriTo.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Security.Principal;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Threading;
using WebSocketSharp;

namespace ObriTo
{
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {
        #region Recently Accessed


        /// <summary>
        /// Method is to Expand Recently Accessed Group on UI, if Exp i got in File, else Expand DEfault Group on UI,
        /// </summary>
        private void ExpandRecentlyAccessdGroup()
        {
            // Any exception in the selection below, for example a null Ent_ObsColGrpHostListData
            // reaching the FirstOrDefault call, lands in the catch that clears isExpandFirstTime;
            // the rebinding in the second try still runs.
            try
            {
                // On the always-on list every earlier expansion is wiped first, so only the group
                // chosen below ends up expanded.
                if (SelectedListName.Text == strings.String_AlwaysOnRemote)
                {
                    AllComputerExpandGroupList.Clear();// Clearing all Expanded Group List

                    Ent_ObsColGrpHostListData?.ToList().ForEach(x => { if (x.IsGroup) { x.IsExpanded = false; } });
                }

                var ExpandGroupItem = Ent_ObsColGrpHostListData.FirstOrDefault(x => x.group_name == strings.RECENTLY_ACCESSED && x.IsGroup);
                if (ExpandGroupItem != null)
                {
                    ExpandGroupItem.IsExpanded = true;
                    // isExpandFirstTime is cleared only when the name is newly added; if the group
                    // was already in the list, the flag keeps its value.
                    if (!AllComputerExpandGroupList.Contains(ExpandGroupItem.group_name))
                    {
                        AllComputerExpandGroupList.Add(ExpandGroupItem.group_name);
                        isExpandFirstTime = false;
                    }
                }
                else if (ExpandGroupItem == null)
                {
                    var DefaultGroup = Ent_ObsColGrpHostListData?.FirstOrDefault(x => x.group_name == strings.DEFAULT && x.IsGroup);
                    // A null Children makes the lifted comparison false, so a default group with
                    // no child collection falls through to the next search just like an empty one.
                    if (DefaultGroup != null && DefaultGroup != null && (DefaultGroup.Children?.Count > 0))
                    {
                        DefaultGroup.IsExpanded = true;
                        if (!AllComputerExpandGroupList.Contains(DefaultGroup.group_name))
                        {
                            AllComputerExpandGroupList.Add(DefaultGroup.group_name);
                            isExpandFirstTime = false;
                        }
                    }
                    else
                    {
                        // Method to FIND THE FIRST GROUP WHERE CHILDEREN CONTAINS MORE THAN O ITEMS
                        var FirstGrp = Ent_ObsColGrpHostListData?.Where(x => ((x != null) && (x.IsGroup) && !(x?.group_name == strings.RECENTLY_ACCESSED) && !(x?.group_name == strings.DEFAULT) && (x?.Children?.Count > 0))).FirstOrDefault();
                        // The search follows the collection's own order and excludes both groups
                        // already tried; if nothing qualifies, no group is expanded and
                        // isExpandFirstTime is left unchanged.
                        if (FirstGrp != null)
                        {
                            FirstGrp.IsExpanded = true;
                            if (!AllComputerExpandGroupList.Contains(FirstGrp.group_name))
                            {
                                AllComputerExpandGroupList.Add(FirstGrp.group_name);
                                isExpandFirstTime = false;
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                isExpandFirstTime = false;
            }
            try
            {
                // ItemsSource belongs to a WPF control, so it is set through the dispatcher;
                // Invoke waits until the assignment is done, and the step is skipped when
                // Application.Current is null.
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    GroupHostListView.ItemsSource = Ent_ObsColGrpHostListData;
                });


            }
            catch (Exception ex) { RPCSuiteLog.WriteLogFile($"Exception while expanding recently accessed group [{ex.ToString()}]"); }
        }

        /// <summary>
        /// Upserts one host into the JSON file at RPCFilePath, matched by machine_id. If the file
        /// holds a host with the same machine_id, every listed field is overwritten from
        /// Hostdetails; otherwise a new HostDetail is built with the same fields and appended. An
        /// empty or null path does nothing, and exceptions are logged rather than thrown.
        /// </summary>
        private static void ModifyData(HostDetail Hostdetails, string RPCFilePath)
        {
            try
            {
                if (!string.IsNullOrEmpty(RPCFilePath))
                {
                    if (!System.IO.File.Exists(RPCFilePath))
                    {
                        // An empty file is created so the read in GetJSonData finds a file, and an
                        // empty file gives back a fresh DeatilsOfHosts.
                        System.IO.File.Create(RPCFilePath).Dispose();
                    }
                    // The read, the change and the write all happen under _lockObject, so other
                    // holders of that lock cannot interleave a read-modify-write on the file;
                    // GetJSonData separately takes _incrementalLock for the read itself.
                    lock (CommonUtilityFunctions._lockObject)
                    {
                    DeatilsOfHosts RootObject = GetJSonData(RPCFilePath);
                    // When several entries share a machine_id, only the first one found is
                    // updated.
                    HostDetail Host = RootObject?.host_details?.Where(x => x?.machine_id == Hostdetails.machine_id)?.FirstOrDefault();
                    if (Host != null)
                    {
                        Host.host_name = Hostdetails.host_name;
                        Host.username = Hostdetails.username;
                        Host.host_os_version = Hostdetails.host_os_version;
                        Host.version = Hostdetails.version;
                        Host.machine_id = Hostdetails.machine_id;
                        Host.host_os = Hostdetails.host_os;
                        Host.host_status = Hostdetails.host_status;
                        Host.wol = Hostdetails.wol;
                        Host.block = Hostdetails.block;
                        Host.host_ip = Hostdetails.host_ip;
                        Host.proxy = Hostdetails.proxy;
                        Host.flag1 = Hostdetails.flag1;
                        Host.viewer_last_session_time = Hostdetails.viewer_last_session_time;
                        Host.viewer_session_close_time = Hostdetails.viewer_session_close_time;
                        Host.group_info = Hostdetails.group_info;
                        Host.flag2 = Hostdetails.flag2;
                        Host.flag3 = Hostdetails.flag3;
                        Host.flag4 = Hostdetails.flag4;
                        Host.flag5 = Hostdetails.flag5;
                        Host.host_type = Hostdetails.host_type;
                        Host.reconnect_flag = Hostdetails.reconnect_flag;
                        Host.remotedata_status = Hostdetails.remotedata_status;
                        Host.comments = Hostdetails.comments;
                        Host.viewer_ip = Hostdetails.viewer_ip;
                        Host.viewer_username = Hostdetails.viewer_username;
                        Host.host_register_time = Hostdetails.host_register_time;
                    }
                    else
                    {
                        // A null Hostdetails appends nothing, but the miss is still logged below.
                        if (Hostdetails != null)
                        {

                            var newhostdetail = new HostDetail
                            {
                                host_name = Hostdetails.host_name,
                                username = Hostdetails.username,
                                host_os_version = Hostdetails.host_os_version,
                                version = Hostdetails.version,
                                machine_id = Hostdetails.machine_id,
                                host_os = Hostdetails.host_os,
                                host_status = Hostdetails.host_status,
                                wol = Hostdetails.wol,
                                block = Hostdetails.block,
                                host_ip = Hostdetails.host_ip,
                                proxy = Hostdetails.proxy,
                                flag1 = Hostdetails.flag1,
                                viewer_last_session_time = Hostdetails.viewer_last_session_time,
                                viewer_session_close_time = Hostdetails.viewer_session_close_time,
                                group_info = Hostdetails.group_info,
                                flag2 = Hostdetails.flag2,
                                flag3 = Hostdetails.flag3,
                                flag4 = Hostdetails.flag4,
                                flag5 = Hostdetails.flag5,
                                host_type = Hostdetails.host_type,
                                reconnect_flag = Hostdetails.reconnect_flag,
                                remotedata_status = Hostdetails.remotedata_status,
                                comments = Hostdetails.comments,
                                viewer_ip = Hostdetails.viewer_ip,
                                viewer_username = Hostdetails.viewer_username,
                                host_register_time = Hostdetails.host_register_time
                            };

                            RootObject?.host_details.Add(newhostdetail);
                        }

                        // This is logged on every miss, including the case where a new entry was
                        // just appended.
                        RPCSuiteLog.WriteLogFile($"Host Description not found @MOdifyData");
                    }

                    // C# locks are re-entrant for the same thread, so taking _lockObject again
                    // while already holding it does not block.
                    lock (CommonUtilityFunctions._lockObject)
                    {
                        // A null RootObject, which GetJSonData returns when the file's JSON is the
                        // literal null, leaves the file untouched.
                        if (RootObject != null)
                        {
                            // The entire document is reserialized and replaces the file contents,
                            // not just the changed host.
                            File.WriteAllText(RPCFilePath, JsonConvert.SerializeObject(RootObject));
                        }
                    }
                    }

                }

            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile($"Exception @ ModifyData [{ex.ToString()}]");
            }
        }

        private static void PrintData()
        {
        }

        #endregion Recently Accessed


        /// <summary>
        /// Loads the host document from RPCFilePath with Json.NET. It starts from a new
        /// DeatilsOfHosts, so an empty file, a read failure or a parse failure all return that
        /// empty object after logging any exception. Only a successful deserialization replaces it,
        /// and that result can be null.
        /// </summary>
        private static DeatilsOfHosts GetJSonData(string RPCFilePath)
        {
            DeatilsOfHosts RootObject = new DeatilsOfHosts();
            try
            {
                string jSonFileData;
                // Only the file read is done under _incrementalLock; deserialization happens after
                // the lock is released.
                lock (CommonUtilityFunctions._incrementalLock)
                {
                    jSonFileData = System.IO.File.ReadAllText(RPCFilePath);
                }

                // An empty file keeps the freshly constructed object, so callers get a non-null
                // root to add hosts to.
                if (!string.IsNullOrEmpty(jSonFileData))
                {

                    RootObject = JsonConvert.DeserializeObject<DeatilsOfHosts>(jSonFileData);

                    if (RootObject != null)
                    {
                        RootObject.host_details?.OrderBy(x => x.machine_id).ToList();
                    }


                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile($"Exception @ GetJSonData ["+ex.ToString());
            }

            return RootObject;
        }



    }



}
