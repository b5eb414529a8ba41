/*
 * Fetches schedule-access data from a broker web API and turns it into ResourceSchedulerGroup
 * entries stored on the RemotePCMainUI singleton. One path, for the signed-in desktop user, gets
 * lists of resources and schedulers and converts each scheduler's start and end times to local
 * time. It then pairs each resource with every listed scheduler that exists. A second path, for a
 * web-launcher session, asks for one resource and schedule and replaces the group list with that
 * single entry. Both paths retry failed calls and log errors instead of throwing, and they write
 * results into shared state rather than returning them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalviRio
{
    public class SchedulerGroupsAPICall
    {
        /// <summary>
        /// Makes at most five attempts, one right after another with no pause. The loop ends early
        /// when the user is no longer marked as logged in, or on the first successful call, whether
        /// or not that call returned a body.
        /// </summary>
        public void GetScheduleAccessGroupListFromBroker(bool isFromInternetFluctuation)
        {
            Log.WriteLogFile("GetScheduleAccessGroupListFromBroker Start");
            int AttemtCount = 0;
            try
            {
                for (; AttemtCount < 5; AttemtCount++)
                {
                    // The login flag is read again on every attempt, so a logout during the
                    // retries stops the loop; any value other than "true" counts as logged out.
                    if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") != "true")
                    {
                        Log.WriteLogFile("GetScheduleAccessGroupListFromBroker User is Logged Out");
                        break;
                    }

                    string strUsername = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                    string strATKey = ConfigurationIniFile.GetInstance.Read("ViewerAT", "AT");
                    // The proxy_topic value is read from the AT section under a key equal to the
                    // username just read, so an empty username yields whatever that key holds.
                    string strOwner = ConfigurationIniFile.GetInstance.Read(strUsername, "AT");
                    // The body has the form
                    // token=<ViewerAT>&proxy_topic=<owner>&include_settings=1, followed by the
                    // text AppendProductCode returns.
                    string strPostData = "token=" + strATKey + "&proxy_topic=" + strOwner + "&include_settings=1" + SetupProductTypeMapping.GetInstance.AppendProductCode();
                    string strResponse = string.Empty;
                    string strWebExceptionResponse = string.Empty;
                    bool isScheduleAccessAPISuccess = false;

                    // A new client is created and disposed on each attempt, and only the success
                    // flag, body and error text are kept after the block.
                    using (WEBAPI objWEBAPI = new WEBAPI(12000))
                    {
                        var objAPIResponse = objWEBAPI.ExecuteGetUrl(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.ScheduleAccess),
                            strPostData, RemotePCMainUI.SubscribeBy.GroupAPI);

                        isScheduleAccessAPISuccess = objAPIResponse.IsSuccess;
                        strResponse = objAPIResponse.response;
                        strWebExceptionResponse = objAPIResponse.WebExceptionResponse;
                    }

                    if (isScheduleAccessAPISuccess)
                    {
                        Log.WriteLogFile("Schedule Access Groups Success");
                        // A success with an empty body ends the loop without touching the stored
                        // lists, so the earlier data stays in place.
                        if (string.IsNullOrEmpty(strResponse))
                            break;

                        // If deserialization or processing throws, the catch below is outside the
                        // loop, so no further attempts are made.
                        SchedulerResourceResponse objSchedulerResourceResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<SchedulerResourceResponse>(strResponse);
                        ProcessScheduleAccessGroupsDetailsJson(objSchedulerResourceResponse);
                        break;
                    }
                    else
                        Log.WriteLogFile("GetScheduleAccessGroupListFromBroker Failed : " + strWebExceptionResponse);

                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ GetScheduleAccessGroupListFromBroker [" + ex.ToString() + "]");
            }
            Log.WriteLogFile("GetScheduleAccessGroupListFromBroker End");
        }

        /// <summary>
        /// Builds its request from the WebLauncher singleton's token and topic instead of the
        /// config file, and adds the given resource and schedule ids. On success it replaces the
        /// shared group list with one entry; on failure it logs and leaves that list unchanged.
        /// </summary>
        public void FetchSchedularDetailsForWebLauncher(string resId,string schID)
        {
            try
            {
                string strPostData = "token=" + WebLauncher.GetInstance.accessToken + "&proxy_topic=" + WebLauncher.GetInstance.proxyTopic + "&resource_unique_id=" + resId + "&schedule_unique_id=" + schID;
                strPostData += SetupProductTypeMapping.GetInstance.AppendProductCode();

                Log.WriteLogFile("get schedule access details for resource : " + resId + ", schedule : " + schID);

                bool isScheduleAccessAPISuccess = false;
                string strResponse = string.Empty;
                string strWebExceptionResponse = string.Empty;
                int ApiRetryCount = 0;

                // The counter rises only on failure, and the loop stops once it reaches 3. For
                // example: fail → 1, sleep; fail → 2, sleep; fail → 3, break. That makes three
                // calls and two pauses of five seconds.
                while (true)
                {
                    using (WEBAPI objWEBAPI = new WEBAPI(12000))
                    {
                        var objAPIResponse = objWEBAPI.ExecuteGetUrl(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.ScheduleAccessWebLauncher),
                            strPostData, RemotePCMainUI.SubscribeBy.GroupAPI);

                        isScheduleAccessAPISuccess = objAPIResponse.IsSuccess;
                        strResponse = objAPIResponse.response;
                        strWebExceptionResponse = objAPIResponse.WebExceptionResponse;
                    }
                    
                    if (isScheduleAccessAPISuccess)
                    {
                        Log.WriteLogFile(string.Format("schedule access details : {0}", isScheduleAccessAPISuccess));

                        SchedulerResourceWebLauncherResponse objSchedulerResourceResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<SchedulerResourceWebLauncherResponse>(strResponse);
                        // A null result, a status other than "OK", or a missing or empty message
                        // array ends the loop with the shared list unchanged. The ?. and the
                        // short-circuit || keep Message from being read on a null object.
                        if (objSchedulerResourceResponse?.Status != "OK" || objSchedulerResourceResponse.Message == null || objSchedulerResourceResponse.Message.Length == 0)
                            break;

                        // Only the first element of the message array is used; any further
                        // elements are ignored.
                        SchedulerResourceWebLauncherMessage objSchedulerResourceWebLauncher = objSchedulerResourceResponse.Message[0];
                        if (objSchedulerResourceWebLauncher == null || objSchedulerResourceWebLauncher.scheduleInfo == null)
                            break;

                        ResourceSchedulerGroup objResourceSchedulerGroup = GetSchedulerResourceWebLauncherGroupItem(objSchedulerResourceWebLauncher, resId, schID);
                        // Replaces the whole shared list, dropping any groups the desktop-user
                        // path built earlier.
                        RemotePCMainUI.GetInstance.ResourceSchedulerGroupList = new List<ResourceSchedulerGroup>
                        {
                            objResourceSchedulerGroup
                        };
                        break;
                    }
                    else
                        Log.WriteLogFile(string.Format("{0} - Error getting schedule access details : {1}", ++ApiRetryCount, strWebExceptionResponse));

                    if (ApiRetryCount >= 3)
                        break;

                    // Blocks the calling thread for five seconds before the next attempt.
                    System.Threading.Thread.Sleep(5000);
                }

                // This logs only when every call failed; a successful call whose payload was
                // rejected above is not reported here.
                if (!isScheduleAccessAPISuccess)
                    Log.WriteLogFile("Failed to get schedule access details after retries : " + strWebExceptionResponse);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ FetchSchedularDetails [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Acts only when the status is "OK" and the message is present; otherwise all shared lists
        /// keep their earlier values. Null arrays become empty lists, so the loops below and later
        /// code can enumerate them without null checks.
        /// </summary>
        private void ProcessScheduleAccessGroupsDetailsJson(SchedulerResourceResponse scheduleAccessGroupsDetailsJsonObject)
        {
            if (scheduleAccessGroupsDetailsJsonObject?.Status == "OK")
            {
                if (scheduleAccessGroupsDetailsJsonObject.Message != null)
                {
                    RemotePCMainUI.GetInstance.ResourcesDetailsList = scheduleAccessGroupsDetailsJsonObject.Message.ResourceList?.ToList() ?? new List<ResourceDetails>();
                    RemotePCMainUI.GetInstance.SchedulerDetailsList = scheduleAccessGroupsDetailsJsonObject.Message.SchedulerList?.ToList() ?? new List<SchedulerDetails>();

                    var userTimeZoneObject = scheduleAccessGroupsDetailsJsonObject.Message.UserTimeZone;
                    string userTimeZoneOffSet = string.Empty;
                    if (userTimeZoneObject != null && userTimeZoneObject.offset != null)
                    {
                        userTimeZoneOffSet = userTimeZoneObject.offset;
                    }
                    // The offset, or an empty string when none is sent, is stored on the main UI.
                    // The same offset and the current zone are then used for every scheduler.
                    RemotePCMainUI.GetInstance.UpdateSchedulerUserTimeZoneOffSet(userTimeZoneOffSet);
                    var currentTimeZone = SchedulerMappingElements.GetInstance.GetCurrentTimeZone();

                    // This writes the local times onto the SchedulerDetails objects in the shared
                    // list. GetSchedulerResourceGroupList copies them from there, so this step
                    // must run first.
                    foreach (var schedulerItem in RemotePCMainUI.GetInstance.SchedulerDetailsList)
                    {
                        schedulerItem.scheduled_start_time_local = SchedulerMappingElements.GetInstance.GetLocalSchedulerTime(schedulerItem.scheduled_start_time, userTimeZoneOffSet, currentTimeZone);
                        schedulerItem.scheduled_end_time_local = SchedulerMappingElements.GetInstance.GetLocalSchedulerTime(schedulerItem.scheduled_end_time, userTimeZoneOffSet, currentTimeZone);
                    }

                    RemotePCMainUI.GetInstance.ResourceSchedulerGroupList = GetSchedulerResourceGroupList();
                }
            }
        }

        /// <summary>
        /// Emits one group for each resource and scheduler id pair whose id matches a known
        /// scheduler. Example: resource A lists s1 and s2, resource B lists s2 and s9, and
        /// schedulers s1 and s2 exist. The result is A/s1 with index 1, A/s2 with index 2 and B/s2
        /// with index 3; s9 is skipped. The index is 1-based and keeps counting across resources.
        /// </summary>
        private List<ResourceSchedulerGroup> GetSchedulerResourceGroupList()
        {
            List<ResourceSchedulerGroup> resourceSchedulerGroupsList = new List<ResourceSchedulerGroup>();
            try
            {
                // ToDictionary throws on a duplicate or null scheduler id, and the catch then
                // returns an empty list. A throw later in the loop, such as from a null id in
                // TryGetValue, returns the groups built so far.
                var scheduleItems = RemotePCMainUI.GetInstance.SchedulerDetailsList?.ToDictionary(item => item.scheduler_unique_id, item => item) ?? new Dictionary<string, SchedulerDetails>();
                int index = 0;

                if (RemotePCMainUI.GetInstance.ResourcesDetailsList != null)
                {
                    foreach (var resourceItem in RemotePCMainUI.GetInstance.ResourcesDetailsList)
                    {
                        var schedulerUIDs = resourceItem.schedule_unique_ids;
                        if (schedulerUIDs != null)
                        {
                            foreach (var schedulerUID in schedulerUIDs)
                            {
                                if (scheduleItems.TryGetValue(schedulerUID, out var schedulerItem))
                                {
                                    index++;
                                    var objResourceSchedulerGroup = GetSchedulerResourceGroupItem(index, resourceItem, schedulerItem);
                                    resourceSchedulerGroupsList.Add(objResourceSchedulerGroup);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ GetSchedulerResourceGroupList [" + ex.ToString() + "]");
            }

            return resourceSchedulerGroupsList;
        }

        /// <summary>
        /// Copies the resource and scheduler fields, including only the local forms of the times.
        /// groupname and schedulertime are computed last because they read the filled-in object.
        /// </summary>
        private ResourceSchedulerGroup GetSchedulerResourceGroupItem(int groupIndex, ResourceDetails resourceItem, SchedulerDetails schedulerItem)
        {
            ResourceSchedulerGroup objResourceSchedulerGroup = new ResourceSchedulerGroup
            {
                resource_unique_id = resourceItem.resource_unique_id,
                resource_name = resourceItem.resource_name,
                resource_settings = resourceItem.resource_settings,
                scheduler_name = schedulerItem.scheduler_name,
                scheduler_unique_id = schedulerItem.scheduler_unique_id,
                start_date = schedulerItem.start_date,
                end_date = schedulerItem.end_date,
                scheduled_start_time_local = schedulerItem.scheduled_start_time_local,
                scheduled_end_time_local = schedulerItem.scheduled_end_time_local,
                scheduler_settings = schedulerItem.scheduler_settings,
                index = groupIndex,
            };

            objResourceSchedulerGroup.groupname = SchedulerMappingElements.GetInstance.GetSchedulerGroupName(objResourceSchedulerGroup);
            objResourceSchedulerGroup.schedulertime = SchedulerMappingElements.GetInstance.GetSchedulerTime(objResourceSchedulerGroup);
            return objResourceSchedulerGroup;
        }

        /// <summary>
        /// Builds the single web-launcher group. The ids come from the arguments rather than the
        /// response, resource_name is not set, and index keeps its default of 0. As a side effect,
        /// it stores the user time-zone offset on the main UI before converting times.
        /// </summary>
        private ResourceSchedulerGroup GetSchedulerResourceWebLauncherGroupItem(SchedulerResourceWebLauncherMessage SRMSGObj, string resId, string schID)
        {
            ResourceSchedulerGroup objResourceSchedulerGroup = new ResourceSchedulerGroup();
            objResourceSchedulerGroup.resource_unique_id = resId;
            objResourceSchedulerGroup.resource_settings = SRMSGObj.resourceSetting;
            objResourceSchedulerGroup.scheduler_name = SRMSGObj.scheduleInfo.scheduler_name;
            objResourceSchedulerGroup.scheduler_unique_id = schID;
            objResourceSchedulerGroup.start_date = SRMSGObj.scheduleInfo.start_date;
            objResourceSchedulerGroup.end_date = SRMSGObj.scheduleInfo.end_date;

            var userTimeZoneObject = SRMSGObj.userTimeZone;
            string userTimeZoneOffSet = string.Empty;
            if (userTimeZoneObject != null && userTimeZoneObject.offset != null)
            {
                userTimeZoneOffSet = userTimeZoneObject.offset;
            }
            Log.WriteLogFile("UserTimeZoneOffSet : " + userTimeZoneOffSet);
            RemotePCMainUI.GetInstance.UpdateSchedulerUserTimeZoneOffSet(userTimeZoneOffSet);

            var currentTimeZone = SchedulerMappingElements.GetInstance.GetCurrentTimeZone();
            var scheduled_start_time_local = SchedulerMappingElements.GetInstance.GetLocalSchedulerTime(SRMSGObj.scheduleInfo.scheduled_start_time, userTimeZoneOffSet, currentTimeZone);
            var scheduled_end_time_local = SchedulerMappingElements.GetInstance.GetLocalSchedulerTime(SRMSGObj.scheduleInfo.scheduled_end_time, userTimeZoneOffSet, currentTimeZone);

            objResourceSchedulerGroup.scheduled_start_time_local = scheduled_start_time_local;
            objResourceSchedulerGroup.scheduled_end_time_local = scheduled_end_time_local;
            objResourceSchedulerGroup.scheduler_settings = SRMSGObj.scheduleSetting;

            objResourceSchedulerGroup.groupname = SchedulerMappingElements.GetInstance.GetSchedulerGroupName(objResourceSchedulerGroup);
            objResourceSchedulerGroup.schedulertime = SchedulerMappingElements.GetInstance.GetSchedulerTime(objResourceSchedulerGroup);
            return objResourceSchedulerGroup;
        }
    }
}
