/*
 * Downloads the account's group list and turns it into the GroupModel list that the main UI shows.
 * GetGroupListFromBroker builds the request from tokens in the settings ini, calls the web API and
 * passes the reply text to ParseGroups. It stores the result on RemotePCMainUI only on success.
 * The WEBAPI object is owned here and released in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace GalviRio
{
    /// <summary>
    /// Fetches the account's groups (WebUrlEnum.Groups, reply {"groups":[{"team_id","team_name"}]})
    /// into RemotePCMainUI.GroupsList, the default group ("-1") first and the rest by name.
    /// </summary>
    public class GroupsAPICall : IDisposable
    {
        private readonly WEBAPI webAPI = new WEBAPI(12000);

        public class GroupItem
        {
            public string team_id { get; set; }
            public string team_name { get; set; }
        }

        public class GroupsResponse
        {
            public List<GroupItem> groups { get; set; }
        }

        /// <summary>
        /// Up to three attempts while logged in. On failure the list is left as it was and the flag
        /// is cleared, so the caller does not redraw the tree.
        /// </summary>
        public void GetGroupListFromBroker(ref bool isFromInternetFluctuation)
        {
            for (int attempt = 0; attempt < 3; attempt++)
            {
                // The login state is checked before each attempt, so signing out during the
                // retries stops the loop at once.
                if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") != "true")
                    break;
                string strUsername = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                string strPostData = "token=" + ConfigurationIniFile.GetInstance.Read("ViewerAT", "AT") + "&proxy_topic=" + ConfigurationIniFile.GetInstance.Read(strUsername, "AT")
                    + SetupProductTypeMapping.GetInstance.AppendProductCode();
                APIResponse response = webAPI.ExecuteGetUrl(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.Groups), strPostData, RemotePCMainUI.SubscribeBy.GroupAPI);
                if (response.IsSuccess)
                {
                    try
                    {
                        RemotePCMainUI.GetInstance.GroupsList = ParseGroups(response.response);
                        Log.WriteLogFile("GetGroupListFromBroker : " + RemotePCMainUI.GetInstance.GroupsList.Count + " groups");
                        return;
                    }
                    catch (JsonException ex)
                    {
                        Log.WriteLogFile("E @ GetGroupListFromBroker parse : " + ex.Message);
                        // A reply that cannot be parsed ends the loop without a retry and without
                        // the failure log below.
                        break;
                    }
                }
                Log.WriteLogFile("GetGroupListFromBroker Failed : " + response.WebExceptionResponse);
            }
            // Reached on every path that stores no list: logged out, three failed calls, or a
            // reply that cannot be parsed.
            isFromInternetFluctuation = false;
        }

        public static List<GroupModel> ParseGroups(string json)
        {
            // A reply that deserializes to null or has no groups array yields only the default
            // group.
            List<GroupItem> groups = JsonConvert.DeserializeObject<GroupsResponse>(json)?.groups ?? new List<GroupItem>();
            List<GroupModel> result = new List<GroupModel> { new GroupModel { Index = -1, TeamId = "-1", TeamName = Properties.strings.DEFAULT } };
            int index = 0;
            // Entries whose id is empty or "-1" are dropped, so the default group appears once.
            // The rest are sorted by name, ignoring case, and indexed from 0. For
            // [{"2","beta"},{"1","Alpha"},{"-1","x"}] the result is Default (-1), Alpha (0), beta
            // (1).
            foreach (GroupItem item in groups.Where(g => g.team_id != "-1" && !string.IsNullOrEmpty(g.team_id)).OrderBy(g => g.team_name, StringComparer.OrdinalIgnoreCase))
                result.Add(new GroupModel { Index = index++, TeamId = item.team_id, TeamName = item.team_name });
            return result;
        }

        public void Dispose()
        {
            webAPI.Dispose();
        }
    }
}
