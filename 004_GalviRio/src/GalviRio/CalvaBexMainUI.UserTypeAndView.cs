/*
 * Saves the login API response into the INI store and reads it back as user-role flags, a role
 * string and a new-user check, and records the current user name in a JSON session file. Global
 * values go to fixed sections, while per-account values go to a section named after the username.
 * Other methods post to web endpoints for free-trial days and host descriptions, and store the
 * parsed answers back into the INI store. The rest drives the window: size and centring,
 * connect-button styles swapped by width, showing and parking the host toast popup, tray icon
 * visibility, menu handlers and expand/collapse hotkeys for groups.
 */
using Newtonsoft.Json;
using GalviRio;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Net.Http;
using System.Text;
using System.Windows.Threading;
using System.Windows.Interop;
using Dictionary_UUID_Machine = System.Collections.Generic.Dictionary<string, GalviRio.RemoteHostModel>;
using System.Windows.Media.Animation;
using System.IO.Compression;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Markup;
using System.Dynamic;
using Microsoft.Win32;
using System.Windows.Shapes;
using System.Xml.Linq;
using System.ServiceProcess;
using Path = System.IO.Path;
using Application = System.Windows.Application;
using System.Drawing;
using Image = System.Drawing.Image;


//specify a namespace for QRcodecontrol
using System.Xaml;

namespace GalviRio
{
    /// <summary>
    /// Interaction logic for RemotePCMainUI.xaml
    /// </summary>
    public partial class RemotePCMainUI : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Writes the login response in a fixed order: global flags, per-account values, the
        /// creation date, the broker, the role flags and last the session JSON file. Any exception
        /// stops the remaining writes and is only logged, so the store can be left partly updated.
        /// </summary>
        public void UpdateLoginResultToINI(LoginAPIMessageClass loginMsg)
        {
            try
            {
                // Login=true in section DesktopIconClick is the flag that the resize, tray and
                // hotkey methods below read to decide whether a user is logged in.
                ConfigurationIniFile.GetInstance.Write("Login", "true", "DesktopIconClick");
                ConfigurationIniFile.GetInstance.Write("Username", loginMsg.username, "DesktopIconClick");
                ConfigurationIniFile.GetInstance.Write("PlanType", loginMsg.plan_type, "General Settings");
                ConfigurationIniFile.GetInstance.Write("AccountStatus", loginMsg.account_status, "General Settings");
                // The section argument here is the username, so each account keeps its own plan
                // description, host limit, trust token, e-commerce flag and creation date side by
                // side in the same file.
                ConfigurationIniFile.GetInstance.Write("plan_desc", loginMsg.plan_desc, loginMsg.username);
                // This is the viewer access token that GetAccoutFreeTrailDays sends as its token
                // field and that GetSantizeHostDescription falls back to when no host token is
                // stored.
                ConfigurationIniFile.GetInstance.Write("ViewerAT", loginMsg.access_token, "AT");
                ConfigurationIniFile.GetInstance.Write("MaxHostCount", loginMsg.hosts_allowed.ToString(), loginMsg.username);
                ConfigurationIniFile.GetInstance.Write("TrustedToken", loginMsg.trust_token, loginMsg.username);
                ConfigurationIniFile.GetInstance.Write("FirstName", loginMsg.first_name, "General Settings");
                // The key is the username itself inside section AT, and its value is the proxy
                // topic; UpdateHostInfoScript and GetAccoutFreeTrailDays read it back by looking
                // up the user's name in AT.
                ConfigurationIniFile.GetInstance.Write(loginMsg.username, loginMsg.proxy_topic, "AT");
                ConfigurationIniFile.GetInstance.Write("ecomflag", loginMsg.ecomFlag, loginMsg.username);
                ConfigurationIniFile.GetInstance.Write("Username", loginMsg.username, "RegSettings");

                #region Account created date
                // The nested try means a bad creation date only loses that one value, and the
                // broker, role and session writes below still run.
                try
                {
                    string accountCreatedDate = loginMsg.parent_user_creation_date;
                    if (!string.IsNullOrEmpty(accountCreatedDate))
                    {
                        // Keeps only the text before the first space, so a date followed by a time
                        // stores just the date part; a value with no space is kept whole, and one
                        // that starts with a space gives an empty part that is skipped.
                        var dateSplit = accountCreatedDate.Split(' ')[0];
                        if (!string.IsNullOrEmpty(dateSplit))
                        {
                            ConfigurationIniFile.GetInstance.Write("AccountCreatedDate", dateSplit, loginMsg.username);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("E @ date parsing [" + ex.ToString() + "]");
                }

                #endregion

                // A null or empty broker falls back to a fixed default, and the default is also
                // assigned back into loginMsg, so the object carries the value that was stored.
                if (String.IsNullOrEmpty(loginMsg.broker_server))
                {
                    loginMsg.broker_server = "broker1.example";
                }
                ConfigurationIniFile.GetInstance.Write("WB", loginMsg.broker_server, "Broker");

                // Role flags are derived only after the per-user section is written, and the
                // session JSON file is updated last, so a failure in the role step also skips the
                // session file.
                UpdateUserType(loginMsg.userType, loginMsg.username, loginMsg.comp_pref);
                SaveLoginCredentialsInJsonFile(loginMsg.username);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ UpdateLoginResultToINI : " + ex.ToString());
            }
        }

        /// <summary>
        /// Returns true only when a logged-in user has a stored creation date on or after a fixed
        /// cutoff. No user, no stored date, an unparsable date or any exception all give false.
        /// </summary>
        public bool IsNewUser()
        {
            try
            {
                var username = GetLoggedInUserName();
                if (!string.IsNullOrEmpty(username))
                {
                    var accountCreatedDate= ConfigurationIniFile.GetInstance.Read("AccountCreatedDate", username);                   
                    if(!string.IsNullOrEmpty(accountCreatedDate))
                    {
                        // The stored value is the date part saved by UpdateLoginResultToINI; an
                        // account created on the cutoff day itself counts as new.
                        return IsGivenDateLatest("2025-12-20", accountCreatedDate);
                    }

                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ isNewUser : " + ex.ToString());
            }
           
            return false;
        }

        /// <summary>
        /// Both strings are parsed with the invariant culture, so the result does not depend on the
        /// machine's regional settings. If either one fails to parse, the method logs and returns
        /// false instead of throwing.
        /// </summary>
        private bool IsGivenDateLatest(string fixedDateStr, string givenDateStr)
        {
            // Try parsing the date strings
            if (DateTime.TryParse(fixedDateStr, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime fixedDate) && DateTime.TryParse(givenDateStr, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime givenDate))
            {
                // Compare the dates
                return givenDate >= fixedDate;               
            }
            else
            {
                Log.WriteLogFile("Invalid date string format");
                return false;
            }
        }

        /// <summary>
        /// Converts the server's role text into four "1"/"0" flags under the user's section, and at
        /// most one of them can be "1". The match ignores case through ToLower but must cover the
        /// whole text, so "Sub User" matches and an unknown role writes all four as "0". A null
        /// userType throws here, and the caller's catch logs it.
        /// </summary>
        public void UpdateUserType(string userType, string userName, string compPref)
        {
            var userNode = userType.ToLower() == "user" ? "1" : "0";

            var subUserNode = userType.ToLower() == "sub user" ? "1" : "0";

            var subAdminNode = userType.ToLower() == "admin sub user" ? "1" : "0";

            var superAdminNode = userType.ToLower() == "super admin" ? "1" : "0";

            ConfigurationIniFile.GetInstance.Write("SubUser", subUserNode, userName);
            ConfigurationIniFile.GetInstance.Write("User", userNode, userName);
            ConfigurationIniFile.GetInstance.Write("SubAdmin", subAdminNode, userName);
            ConfigurationIniFile.GetInstance.Write("SuperAdmin", superAdminNode, userName);

            // GroupSubAdmin becomes "1" only when compPref is exactly "Groups" (case-sensitive)
            // and the role is sub user or admin sub user; a super admin with "Groups" still gets
            // "0". Every branch writes the key, so a value left from an earlier login is
            // overwritten.
            if (compPref == "Groups")
            {
                if ((subUserNode == "1") || (subAdminNode == "1"))
                {
                    ConfigurationIniFile.GetInstance.Write("GroupSubAdmin", "1", userName);
                }
                else
                {
                    ConfigurationIniFile.GetInstance.Write("GroupSubAdmin", "0", userName);
                }
            }
            else
            {
                ConfigurationIniFile.GetInstance.Write("GroupSubAdmin", "0", userName);
            }
        }

        /// <summary>
        /// Rebuilds ObjUt from the flags in the user's section and creates the object on first use.
        /// When no user is logged in, nothing is changed and ObjUt keeps its earlier values. Only
        /// the exact text "1" gives true, so a missing key reads as false.
        /// </summary>
        public void PopulateUserTypeFromInI()
        {
            try
            {
                if (IsUserLoggedIn())
                {
                    if (ObjUt == null)
                        ObjUt = new UserType();
                    string userName = GetLoggedInUserName();
                    ObjUt.SuperAdmin = ConfigurationIniFile.GetInstance.Read("SuperAdmin", userName) == "1" ? true : false;
                    ObjUt.SubUser = ConfigurationIniFile.GetInstance.Read("SubUser", userName) == "1" ? true : false;
                    ObjUt.SubAdmin = ConfigurationIniFile.GetInstance.Read("SubAdmin", userName) == "1" ? true : false;
                    ObjUt.User = ConfigurationIniFile.GetInstance.Read("User", userName) == "1" ? true : false;
                    ObjUt.GroupUser = ConfigurationIniFile.GetInstance.Read("GroupSubAdmin", userName) == "1" ? true : false;
                    ObjUt.FreeSubUser = ConfigurationIniFile.GetInstance.Read("FreeSubUser", userName) == "1" ? true : false;
                }
                else
                {
                    Log.WriteLogFile("PopulateUserTypeFromInI -  user is in not loggedin state");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ GetUserType [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Maps the stored flags back to the server's role text in a fixed order: super admin,
        /// admin sub user, sub user, user; the first flag equal to "1" wins. No flag set, or an
        /// exception, returns an empty string. The returned texts are the same ones UpdateUserType
        /// compares against.
        /// </summary>
        public string GetCurrentuserType()
        {
            string curUserType = string.Empty;
            try
            {
                var userName = GetLoggedInUserName();
                if (ConfigurationIniFile.GetInstance.Read("SuperAdmin", userName) == "1")
                {
                    curUserType = "super admin";
                }
                else if (ConfigurationIniFile.GetInstance.Read("SubAdmin", userName) == "1")
                {
                    curUserType = "admin sub user";
                }
                else if (ConfigurationIniFile.GetInstance.Read("SubUser", userName) == "1")
                {
                    curUserType = "sub user";
                }
                else if (ConfigurationIniFile.GetInstance.Read("User", userName) == "1")
                {
                    curUserType = "user";
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ GCT [" + ex.ToString() + "]");
            }

            return curUserType;
        }

        /// <summary>
        /// Read-modify-write of LoginSessionDetails.Json in the configuration folder: other
        /// contents of an existing file are kept and only CurrentUserName changes.
        /// </summary>
        private void SaveLoginCredentialsInJsonFile(string username)
        {
            try
            {
                string userLoggedFileName = GetApplicationConfigurationFilesPath() + "LoginSessionDetails.Json";

                // When DeSerialize returns null, a new object is written instead. The next line
                // expects Usernames to be non-null; if it is null, the exception is caught and
                // logged and nothing is saved.
                UserLoggedDetailsJson jsonFileObj = ExtensionClass.DeSerialize<UserLoggedDetailsJson>(userLoggedFileName) ?? new UserLoggedDetailsJson();

                jsonFileObj.Usernames.CurrentUserName = username;

                ExtensionClass.Serialize(userLoggedFileName, jsonFileObj);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ SaveLoginCredentialsInJsonFile [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Posts to the free-trial endpoint through a WEBAPI created with 30000, and waits for the
        /// reply before going on. Success parses the body. The inactive-user error clears the
        /// stored days and runs the account-status handling. Other failures are only logged. The
        /// grid refresh at the end runs in every case except an exception.
        /// </summary>
        private void GetAccoutFreeTrailDays()
        {
            try
            {
                // Despite its name, this variable holds the viewer access token, which is sent as
                // the token field. The actual proxy topic comes from the username key in section
                // AT on the next line.
                string proxy_topic = ConfigurationIniFile.GetInstance.Read("ViewerAT", "AT");
                // The body is token=<viewer token>&proxy_topic=<topic>, followed by whatever
                // AppendProductCode returns.
                string sURL = "token=" + proxy_topic + "&proxy_topic=" + ConfigurationIniFile.GetInstance.Read(GetUsername(), "AT") + SetupProductTypeMapping.GetInstance.AppendProductCode();
                String sResult = string.Empty;
                string responseResult = string.Empty;

                bool isSuccess = false;

                using (WEBAPI WebApi = new WEBAPI(30000))
                {
                    var result = WebApi.ExecutePostURL(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.FreeTrialDays), sURL);
                    isSuccess = result.IsSuccess;
                    sResult = result.response;
                    responseResult = result.WebExceptionResponse;
                }

                if (isSuccess)
                {
                    Log.WriteLogFile("Get Accout FreeTrail Days - Result [" + sResult + "]");
                    if (!string.IsNullOrEmpty(sResult))
                    {
                        ParseGetFreeTrailDaysURLResponse(sResult);
                    }
                }
                else
                {
                    Log.WriteLogFile("Error getting FreeTrailDays: " + sResult);
                    Log.WriteLogFile("Error getting FreeTrailDays: " + responseResult);
                    // Only this exact error text clears FreeTrailDays; any other failure leaves
                    // the earlier stored value for ShowFreeTrialGrid to use.
                    if (!String.IsNullOrEmpty(responseResult) && responseResult.Contains("Error: not an active user"))
                    {
                        ConfigurationIniFile.GetInstance.Write("FreeTrailDays", string.Empty, GetUsername());
                        HandleAccountUpdateStatus();
                    }
                }

                // using a delegate to run in the main UI thread
                this.Dispatcher.Invoke(delegate ()
                {
                    // Invoke runs the grid update on the UI thread and blocks until it finishes.
                    // It runs after the INI writes above, so the grid sees the value just stored
                    // or the unchanged earlier one.
                    ShowFreeTrialGrid();
                });

            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ Get Accout FreeTrail Days [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Acts only on status "OK" with code 200; any other reply leaves the stored value alone. A
        /// null message or malformed JSON throws into the catch and is logged.
        /// </summary>
        private void ParseGetFreeTrailDaysURLResponse(string response)
        {
            try
            {
                var freeTrialResponse = JsonConvert.DeserializeObject<FreeTraiAPIlResponse>(response);
                if (freeTrialResponse.status == "OK" && freeTrialResponse.code == 200)
                {
                    // A FREE_TRIAL subscription stores trialDaysLeft as given. A non-trial reply
                    // that still carries days left changes nothing.
                    if (freeTrialResponse.message.subscription_type == "FREE_TRIAL")
                    {
                        ConfigurationIniFile.GetInstance.Write("FreeTrailDays", freeTrialResponse.message.trialDaysLeft, GetUsername());
                    }

                    // An empty days-left value clears the key whatever the subscription type, so a
                    // user who has moved off a trial has no stale count.
                    if (string.IsNullOrEmpty(freeTrialResponse.message.trialDaysLeft))
                    {
                        ConfigurationIniFile.GetInstance.Write("FreeTrailDays", string.Empty, GetUsername());
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ PGTDResponse [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Reloads the host list from the server, after two guards that both record an analytics
        /// event with the reason and return without reloading.
        /// </summary>
        public void RefreshList()
        {
            try
            {
                // A false return from ShowNetWorkErrorWindow means no network, so nothing else in
                // the method runs.
                if (!InternetConnectivityMonitor.GetInstance.ShowNetWorkErrorWindow())
                {
                    AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.ui_refresh_click, null, "0", "0", "UI refresh failed due to network");
                    return;
                }

                if (IsAccountNeedsToUpgrade(true))
                {
                    AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.ui_refresh_click, null, "0", "0", "account subscription pending");
                    return;
                }

                MainWindowBackgroundControl = UserControlTypes.ComputerLoading;
                DisplayUserControl(UserControlTypes.ComputerLoading, null, true);

                // Group details always reload, while scheduler details reload only for users with
                // schedule access.
                StartGetGroupDetailsTask();

                if (IsScheduleAccessUser())
                {
                    StartGetSchedulerDetailsTask();
                }

                // The field is set before the socket thread starts and is also passed in as its
                // argument; this method never clears it.
                bRefreshButtonClick = true;
                LaunchWebSocketThread("RefreshList", bRefreshButtonClick);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ MainUI.RefreshContent : " + ex.ToString());
            }

        }

        /// <summary>
        /// Puts the upper grid back to its defaults: reloads both menus, clears the filter and
        /// access dropdown, hides the scheduler, sets the filter to Default, empties the search
        /// text, and then checks again whether the attended option can be shown.
        /// </summary>
        private void UpdateUpperGrid()
        {
            try
            {
                ucUpperGrid.LoadRemoteAccessMenu(null, null);
                ucUpperGrid.LoadMoreMenu(null, null);

                ucUpperGrid.ClearFilter();
                ucUpperGrid.ResetAccessDropDown();
                IsSchedulerUIVisible = false;
                FilteredType = ComputerFilter.Default;
                SearchText = string.Empty;
                CanDisplayAttendedOption();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ UpdateUpperGrid : " + ex.ToString());
            }
        }

        /// <summary>
        /// Does nothing unless the group was created by this machine. Focus and selection are
        /// queued at Background priority after a forced UpdateLayout, so they run once the tree has
        /// taken in the new group.
        /// </summary>
        public void ScrollToAndSelectGroup(RemoteHostModel groupToSelect, bool isCreatedByCurrentMachine)
        {
            if (isCreatedByCurrentMachine)
            {
                var treeView = GetInstance.RemoteHostListTreeView;

                // Virtualization is turned off before the null check, so it stays off even when
                // there is no group to select.
                IsVirtualizingEnabled = false;
                if (groupToSelect == null)
                {
                    return;
                }

                // InvokeAsync returns at once; the focus and selection happen later on the tree's
                // dispatcher.
                treeView.Dispatcher.InvokeAsync(() =>
                {
                    treeView.UpdateLayout();

                    FocusHostTreeViewItem(groupToSelect);
                    GridSelectTreeViewHostItem(groupToSelect, true);

                }, DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// The RemoteDesktop product gets 840x600 and a MinHeight of 590. Other products get
        /// 840x580, and their MinHeight is left as it is.
        /// </summary>
        public void SetSuiteView()
        {
            if (ProductInfo.ProductType == ProductTypeEnum.RemoteDesktop)
            {
                SetSize(840, 600);
                MinHeight = 590;
            }
            else
            {
                SetSize(840, 580);
            }
        }
        public void SetCompactView()
        {
            SetSize(432, 682);
        }
        /// <summary>
        /// Sets the requested size and centres the window in the working area of the monitor that
        /// holds its handle. The working area leaves out taskbars.
        /// </summary>
        private void SetSize(int newWidth, int newHeight)
        {                        
            Width = (int)newWidth;
            Height = newHeight;

            var window = System.Windows.Forms.Screen.FromHandle(new System.Windows.Interop.WindowInteropHelper(this).Handle);            
            // The requested size is used rather than ActualWidth, which has not updated yet.
            // Example: a working area at Left 0 and 1920 wide, with a width of 840, gives Left = 0
            // + (1920 - 840) / 2 = 540.
            Left = window.WorkingArea.Left + (window.WorkingArea.Width - newWidth) / 2;
            Top = window.WorkingArea.Top + (window.WorkingArea.Height - newHeight) / 2;
        }

        /// <summary>
        /// Turns on dual connect buttons when DeepIntegration is "3" and loads the matching style.
        /// Other values never reset IsDualConnectButton, so a true set earlier stays true.
        /// </summary>
        private void CheckForDualConnectButton()
        {
            try
            {
                // Only the exact text "3" switches the dual buttons on.
                if (ConfigurationIniFile.GetInstance.Read("DeepIntegration", "General Settings") == "3")
                {
                    IsDualConnectButton = true;
                }

                if (IsDualConnectButton)
                {
                    string dualButtonThemePath = string.Empty;
                    // Uses the last width recorded by UpdateStyleForTreeViewCenterGrid, and 780
                    // itself counts as compact. Before the first measurement the stored width is
                    // whatever the field starts with.
                    if (CurrentMainUITreeViewBroderWidth <= 780)
                    {
                        dualButtonThemePath = "Styles/ConnectButton/CompactDualButtonStyle.xaml";
                    }
                    else
                    {
                        dualButtonThemePath = "Styles/ConnectButton/NormalDualButtonStyle.xaml";
                    }
                    SwitchStyleForTreeViewCenterGrid(dualButtonThemePath);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ CheckForDualConnectButton : " + ex.ToString());
            }
        }

        /// <summary>
        /// Swaps the connect-button style only when brdMainUI's width crosses the 780 boundary.
        /// Examples: 700 to 900 loads the normal style and 900 to 700 loads the compact one, while
        /// 700 to 750 or 900 to 1000 leaves switchTheme empty, so no style is loaded.
        /// </summary>
        private void UpdateStyleForTreeViewCenterGrid()
        {
            try
            {
                double prevBrdMainUIWidth = CurrentMainUITreeViewBroderWidth;
                bool isCompactUIprev = isCompactUI;
                CurrentMainUITreeViewBroderWidth = brdMainUI.ActualWidth;

                // The new width is stored before this check, so a zero ActualWidth from a border
                // not yet laid out skips everything but records 0. The next call then treats the
                // earlier state as compact.
                if (CurrentMainUITreeViewBroderWidth > 0)
                {
                    string switchTheme = string.Empty;
                    // Crossing upward sets isCompactUI to false, and crossing downward sets it to
                    // true. Without a crossing the flag is unchanged, which the later comparison
                    // with isCompactUIprev depends on.
                    if (prevBrdMainUIWidth <= 780)
                    {
                        if (CurrentMainUITreeViewBroderWidth > 780)
                        {
                            if (IsDualConnectButton)
                            {
                                switchTheme = "Styles/ConnectButton/NormalDualButtonStyle.xaml";
                            }
                            else
                            {
                                switchTheme = "Styles/ConnectButton/NormalButtonStyle.xaml";
                            }
                            isCompactUI = false;
                        }
                    }
                    else if (CurrentMainUITreeViewBroderWidth <= 780)
                    {
                        if (IsDualConnectButton)
                        {
                            switchTheme = "Styles/ConnectButton/CompactDualButtonStyle.xaml";
                        }
                        else
                        {
                            switchTheme = "Styles/ConnectButton/CompactButtonStyle.xaml";
                        }
                        isCompactUI = true;
                    }

                    SwitchStyleForTreeViewCenterGrid(switchTheme);
                    // On the first call after login this only clears IsInitialLogin. Later calls
                    // rebuild the tree when the compact state flipped.
                    if (IsInitialLogin)
                    {
                        IsInitialLogin = false;
                    }
                    else
                    {
                        // Host-only setups return here after the style switch, so their tree is
                        // never rebuilt on resize.
                        if (IsAnyHost())
                            return;


                        // PopulateTreeView runs only when compact mode really changed, the Login
                        // flag is "true" and the internet is reachable.
                        if (isCompactUIprev != isCompactUI)
                        {
                            if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true")
                            {
                                // don't request.. if we don't have internet
                                if (!InternetConnectivityMonitor.GetInstance.IsInternetAvailable())
                                    return;

                                PopulateTreeView(false, false);
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ UpdateStyleForTreeViewCenterGrid : " + ex.ToString());
            }


        }

        /// <summary>
        /// An empty theme path does nothing and keeps the current styles. Otherwise every merged
        /// dictionary whose Source mentions one of the four connect-button styles is removed before
        /// the new one is added, so repeated switches don't pile up dictionaries.
        /// </summary>
        private void SwitchStyleForTreeViewCenterGrid(string switchTheme)
        {
            if (!string.IsNullOrEmpty(switchTheme))
            {
                var mergedDictionaries = Application.Current.Resources.MergedDictionaries;
                // ToList takes a copy, because removing items from MergedDictionaries while
                // looping over it directly would throw.
                foreach (var resource in mergedDictionaries.ToList())
                {
                    if (resource.Source != null)
                    {
                        string strSource = resource.Source.OriginalString;
                        if (strSource.Contains("Styles/ConnectButton/CompactButtonStyle.xaml")
                           || strSource.Contains("Styles/ConnectButton/NormalButtonStyle.xaml")
                           || strSource.Contains("Styles/ConnectButton/CompactDualButtonStyle.xaml")
                           || strSource.Contains("Styles/ConnectButton/NormalDualButtonStyle.xaml"))
                        {
                            mergedDictionaries.Remove(resource);
                        }
                    }
                }
                // The path is relative and resolved against the application, so it must match one
                // of the four names above for the next switch to remove it.
                ResourceDictionary res = new ResourceDictionary();
                res.Source = new Uri(switchTheme, UriKind.Relative);
                mergedDictionaries.Add(res);
            }
        }

        /// <summary>
        /// Returns true when free physical memory, read from the "Available MBytes" counter, is
        /// strictly below the threshold in MB. With the default 200, 150 gives true and 200 gives
        /// false. Any failure writes to the console and returns false, so callers treat an error as
        /// enough memory.
        /// </summary>
        public static bool MemoryIsLow(long thresholdInMB = 200)
        {
            try
            {
                using (PerformanceCounter ramCounter = new PerformanceCounter("Memory", "Available MBytes"))
                {
                    // The counter is created fresh on each call, and this single reading is what
                    // gets compared.
                    float freeMemory = ramCounter.NextValue();
                    return freeMemory < thresholdInMB;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error checking memory: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// First, on the UI thread, the window is shown or restored, raised, activated and its HWND
        /// captured. After a 100 ms pause, native calls raise it again at the OS level:
        /// SetForegroundWindow, then two SetWindowPos calls that switch topmost on and off with
        /// zero coordinates.
        /// </summary>
        public async Task BringWindowToFrontAsync()
        {
            try
            {
                IntPtr hwnd = IntPtr.Zero;

                await this.Dispatcher.InvokeAsync(() => {
                    if (!this.IsVisible)
                        Show();

                    if (WindowState == WindowState.Minimized)
                        WindowState = WindowState.Normal;

                    // Turning Topmost on and straight off brings the window above others without
                    // leaving it pinned on top.
                    Topmost = true;   // Bring to front
                    Topmost = false;  // Reset topmost

                    Activate();
                    this.Focus();

                    this.InvalidateVisual();
                    this.UpdateLayout();

                    // The handle is read inside the dispatcher callback so the Window is used on
                    // its own thread. If the handle is zero, the native calls below are skipped.
                    hwnd = new WindowInteropHelper(this).Handle;

                }, DispatcherPriority.Normal);

                // The native steps start only after the dispatcher work has finished and this
                // delay has passed.
                await Task.Delay(100);

                // A Win32 failure has its own try and log message, and the WPF steps already done
                // are not undone.
                try
                {
                    if (hwnd != IntPtr.Zero)
                    {
                        SetForegroundWindow(hwnd);
                        SetWindowPos(hwnd, HWND_TOPMOST, 0, 0, 0, 0, 0x0001 | 0x0002 | 0x0040);
                        SetWindowPos(hwnd, HWND_NOTOPMOST, 0, 0, 0, 0, 0x0001 | 0x0002 | 0x0040);
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("Ex @ BringWindowToFrontAsync Win32: " + ex.ToString());
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ BringWindowToFrontAsync: " + ex.ToString());
            }
        }

        #region Events        
        /// <summary>
        /// The control is opened only when it is not already shown, so repeated clicks don't reload
        /// it.
        /// </summary>
        private void menuSendErrorReport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!(this.LoadDynamicUserControl.Content is SendErrorReport))
                {
                    DisplayUserControl(UserControlTypes.SendErrorReport,null,true);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ menuSendErrorReport_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// Exceptions from the About dialog are logged and not passed on to the menu.
        /// </summary>
        private void menuAboutCalvaBex_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CommonMethods.GetInstance.ShowAboutCalvaBexDialogWindow();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ menuAboutCalvaBex_Click : " + ex.ToString());
            }
        }

        private void menuLogOut_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                LogoutApplication(false, false, "");
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ menuLogOut_Click : " + ex.ToString());
            }
        }
        #endregion
        /// <summary>
        /// Sends the host description to the update-host endpoint and returns true only for code
        /// 200 with the message "success: update succeeded". On success it stores the description
        /// the server returns. On failure it maps known error texts into errorStatus, and any other
        /// outcome leaves errorStatus as the caller passed it.
        /// </summary>
        public bool UpdateHostInfoScript(bool isOnline, string token, string hostDesc, ref UpdateHostScriptInfoError errorStatus)
        {
            try
            {
                string strPostURL = string.Empty;
                // The proxy topic is normally read from section AT under the name stored in
                // DesktopIconClick.
                String sProxyTopic = ConfigurationIniFile.GetInstance.Read(ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"), "AT");
                if (this.IsEntHost())
                {
                    // Enterprise hosts instead take it from section HostPT, keyed by the name
                    // stored in RPCEnterprise.
                    sProxyTopic = ConfigurationIniFile.GetInstance.Read(ConfigurationIniFile.GetInstance.Read("Username", "RPCEnterprise"), "HostPT");
                }
                String sMachindeId = ConfigurationIniFile.GetInstance.Read("ID", "General Settings");

                // The two bodies differ only in host_status: "0" when isOnline is true and "1"
                // otherwise. Every key and value is URL-encoded.
                if (isOnline)
                {
                    strPostURL = HttpUtility.UrlEncode("proxy_topic") + "=" + HttpUtility.UrlEncode(sProxyTopic) + "&" + HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(token)
                                + "&" + HttpUtility.UrlEncode("host_description") + "=" + HttpUtility.UrlEncode(hostDesc, Encoding.UTF8) + "&" + HttpUtility.UrlEncode("host_status")
                                + "=" + HttpUtility.UrlEncode("0") + "&" + HttpUtility.UrlEncode("machine_id") + "=" + HttpUtility.UrlEncode(sMachindeId);
                }
                else
                {
                    strPostURL = HttpUtility.UrlEncode("proxy_topic") + "=" + HttpUtility.UrlEncode(sProxyTopic) + "&" + HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(token)
                               + "&" + HttpUtility.UrlEncode("host_description") + "=" + HttpUtility.UrlEncode(hostDesc, Encoding.UTF8) + "&" + HttpUtility.UrlEncode("host_status")
                               + "=" + HttpUtility.UrlEncode("1") + "&" + HttpUtility.UrlEncode("machine_id") + "=" + HttpUtility.UrlEncode(sMachindeId);
                }

                // The product-code suffix is appended as returned and is not encoded here.
                strPostURL += SetupProductTypeMapping.GetInstance.AppendProductCode();

                Log.WriteLogFile("UpdateHostInfoScript [machine_id=" + sMachindeId + "]");

                bool isSuccess = false;
                string sResult = string.Empty;
                string responseResult = string.Empty;

                using (WEBAPI WebApi = new WEBAPI(30000))
                {
                    var result = WebApi.ExecutePostURL(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.UpdateHostInfo), strPostURL, true);
                    isSuccess = result.IsSuccess;
                    sResult = result.response;
                    responseResult = result.WebExceptionResponse;
                }

                // A success with an empty body, or one with a different code or message, falls
                // through to return false without setting errorStatus.
                if (isSuccess)
                {
                    Log.WriteLogFile("UHS : [" + sResult + "]");
                    if (!String.IsNullOrEmpty(sResult))
                    {
                        var cusResult = JsonConvert.DeserializeObject<AntiXSSHostDesc>(sResult);
                        // Only the server's message is lower-cased, so the literal here must stay
                        // in lower case.
                        if (cusResult.code == 200 && cusResult.message.message.ToLower() == "success: update succeeded")
                        {
                            Log.WriteLogFile("Using Previous Token Success");
                            if (!string.IsNullOrEmpty(cusResult.message.host_description))
                            {
                                // The server's version of the description is stored twice under
                                // section RegSettings: as Unicode text through the Unicode writer,
                                // and Base64-encoded through the ordinary writer, under the same
                                // key names.
                                ConfigurationIniFileForUnicode.GetInstance.WriteUnicode("ScriptHostDesc", cusResult.message.host_description, "RegSettings");
                                ConfigurationIniFileForUnicode.GetInstance.WriteUnicode("Host Description", cusResult.message.host_description, "RegSettings");

                                ConfigurationIniFile.GetInstance.Write("ScriptHostDesc", UnicodeConversionUtility.GetInstance.ConvertToBase64(cusResult.message.host_description), "RegSettings");
                                ConfigurationIniFile.GetInstance.Write("Host Description", UnicodeConversionUtility.GetInstance.ConvertToBase64(cusResult.message.host_description), "RegSettings");
                            }
                            // An empty returned description still counts as success but leaves the
                            // stored values as they were, so GetSantizeHostDescription then
                            // returns the earlier stored text.
                            return true;
                        }
                    }
                }
                else if (!String.IsNullOrEmpty(responseResult) || String.IsNullOrEmpty(sResult))
                {
                    if (responseResult.Contains("Host Description not available"))
                    {
                        errorStatus = UpdateHostScriptInfoError.HostDescriptionnotavailable;
                    }
                    else if (responseResult.Contains("Error: No such Active Token Found") || responseResult.Contains(GalviRio.Properties.strings.Strings_NoTokenFound))
                    {
                        errorStatus = UpdateHostScriptInfoError.NosuchActiveTokenFound;
                    }
                    else if (responseResult.Contains("invalidtoken"))
                    {
                        errorStatus = UpdateHostScriptInfoError.invalidtoken;
                    }
                    else if (responseResult.Contains("host_description can't be blank"))
                    {
                        errorStatus = UpdateHostScriptInfoError.host_descriptioncanotbeblank;
                    }
                    Log.WriteLogFile("UpdateHostInfoScript : [" + responseResult + "]");
                }
                else
                {
                    Log.WriteLogFile("UpdateHostInfoScript : UpdateHostInfoScript Failed : " + responseResult);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("UpdateHostInfoScript : E @ UpdateHostInfoScript : " + ex.ToString());
            }
            return false;
        }
        /// <summary>
        /// Sends the description as an online host and returns the server's version, read back from
        /// the Unicode store. Failure or an exception returns an empty string, and the errorStatus
        /// from the call is dropped.
        /// </summary>
        public string GetSantizeHostDescription(string HostDesc)
        {
            string sResult = string.Empty;
            try
            {
                // The host token is looked up under the section named after the logged-in user.
                string sToken = ConfigurationIniFile.GetInstance.Read("HostAT", ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"));//host token
                if (string.IsNullOrEmpty(sToken)) // if there is no host token then use the viewer token
                {
                    sToken = ConfigurationIniFile.GetInstance.Read("ViewerAT", "AT");
                }

                UpdateHostScriptInfoError errorStatus = UpdateHostScriptInfoError.None;

                // GetSantizeHostDescription returns the saved text only after UpdateHostInfoScript
                // has written it on success.
                if (UpdateHostInfoScript(true, sToken, HostDesc, ref errorStatus))
                {
                    sResult = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("Host Description", "RegSettings");
                }
                
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ GSHD [" + ex.ToString() + "]");
            }
            return sResult;
        }

        /// <summary>
        /// Runs only for full-suite or host installs. A session means the machine is configured and
        /// at least one viewer is connected, and then the notification setting decides whether the
        /// toast shows. An existing toast is then shown and filled, closed and released when there
        /// is no session, or hidden and kept as HideToastPopUpObj when notifications are off.
        /// </summary>
        public void ShowOrHideHostToastPopup(string showRPCNotifcatons = "", List<ConnectedViewerInfoClass> allConnectedViewerDetails = null)
        {
            try
            {
                if (IsFullSuite() || IsAnyHost())
                {
                    bool isShowToastPopup = false, isHideToastPopUp = false;
                    bool isHostInSession = false;
                    // The reconnection flag is read and cleared at once, so the whiteboard drawing
                    // is kept only on the first call after a reconnection.
                    bool isReconnectionSuccess = ReconnectionSuccess;
                    if (isReconnectionSuccess)
                    {
                        ReconnectionSuccess = false;
                    }

                    if (allConnectedViewerDetails == null)
                    {
                        // A null list means the current viewers are fetched here; callers that
                        // already have the list can pass it to skip that.
                        allConnectedViewerDetails = GetAllConnctedViewersInfo();
                    }

                    // The toast object is created only inside a session, so with no viewers and no
                    // toast, none of the toast branches below run.
                    if (IsMachineConfigured() && allConnectedViewerDetails.Count > 0)
                    {
                        if (HostToastPopUPObj == null)
                            HostToastPopUPObj = new ToastPopUP();

                        if (String.IsNullOrEmpty(showRPCNotifcatons))
                        {
                            showRPCNotifcatons = ConfigurationIniFile.GetInstance.Read("ShowRPCNotifications", "General Settings"); // by local user
                        }

                        // The argument wins when it is not empty; otherwise the INI setting is
                        // used. Only the exact text "1" turns notifications on.
                        isShowToastPopup = showRPCNotifcatons == "1" ? true : false;

                        // True only when notifications are on, a parked toast exists and its
                        // IsHide is false.
                        isHideToastPopUp = isShowToastPopup && HideToastPopUpObj != null && !HideToastPopUpObj.IsHide;
                        isHostInSession = true;
                    }
                    Log.WriteLogFile(String.Format("ShowOrHideHostToastPopup - isReconnectionSuccess : {0} || isShowToastPopup : {1}  ||  isHideToastPopUp : {2}  ||  isHostInSession : {3}",
                       isReconnectionSuccess, isShowToastPopup, isHideToastPopUp, isHostInSession));

                    // Closing and setting the field to null happens only when there is no session,
                    // so the next session creates a new toast.
                    if (HostToastPopUPObj != null)
                    {
                        if (isReconnectionSuccess)
                        {
                            HostToastPopUPObj.RetainWhiteBoardDrawing();
                        }

                        Log.WriteLogFile("Toast popup object is not null");
                        if (isShowToastPopup)
                        {
                            Log.WriteLogFile("isShowToastPopup [" + isShowToastPopup.ToString() + "]");
                            HostToastPopUPObj.PopulateToastPopup(allConnectedViewerDetails);
                            HostToastPopUPObj.Show();
                        }
                        else if (!isHostInSession)
                        {
                            Log.WriteLogFile("HostToastPopUPObj Closing");
                            HostToastPopUPObj.Close();
                            HostToastPopUPObj = null;
                        }
                        else
                        {
                            // A toast that is already invisible is not parked; its show/hide
                            // toggle is just unchecked.
                            if (HostToastPopUPObj.IsVisible)
                            {
                                // Notifications were turned off in session: the toast is kept
                                // hidden, and shown again once they are turned back on.
                                HideToastPopUpObj = HostToastPopUPObj;
                                HostToastPopUPObj.Hide();
                                Log.WriteLogFile("HostToastPopUPObj hide");
                            }
                            else
                            {
                                HostToastPopUPObj.tgbtnShowHide.IsChecked = false;
                            }
                        }
                    }

                    // The parked toast is shown again after HostToastPopUPObj is hidden. Once
                    // notifications are on, the parked reference is cleared, so a toast stays
                    // parked only until they are turned back on.
                    if (HideToastPopUpObj != null)
                    {
                        Log.WriteLogFile("Hide Toast PopUp object is not null");
                        if (isHideToastPopUp)
                        {
                            HostToastPopUPObj.PopulateToastPopup(allConnectedViewerDetails);
                            HostToastPopUPObj.Hide();
                            HideToastPopUpObj.Show();
                            Log.WriteLogFile("Hide Toast PopUp showing");
                        }
                        else
                        {
                            HideToastPopUpObj.Hide();
                            Log.WriteLogFile("Hide Toast PopUp hide");
                        }
                        // With notifications still off, HideToastPopUpObj is kept, so the next
                        // call can bring the same window back.
                        if (isShowToastPopup)
                        {
                            HideToastPopUpObj = null;
                        }
                    }
                    // The tray menu is refreshed after each toast change, so its status matches
                    // the session.
                    UpdateSystemTrayOptionsAndStatus();

                    // On a regular host, a connected viewer always hides the configuration status
                    // window.
                    if (IsRegularHost())
                    {
                        if (isHostInSession)
                        {
                            HostConfigurationStatusWindow.GetInstance.Hide();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ShowOrHideHostToastPopup : " + ex.ToString());
            }

        }

        /// <summary>
        /// An existing tray icon only gets its context menu refreshed. Without one,
        /// ToggleNotifyIconVisibility creates it and sets whether it shows.
        /// </summary>
        public void UpdateSystemTrayOptionsAndStatus()
        {
            try
            {
                if (TrayNotifyIconObj != null)
                {
                    TrayNotifyIconObj.UpdateContextMenuItems();
                }
                else
                {
                    ToggleNotifyIconVisibility();
                }

            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ USTOS [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// The Windows Store app UI never gets a tray icon. Otherwise the icon is created once and
        /// reused. When logged in, it shows unless MinimizeTray holds a value other than empty or
        /// "0", so "1" hides it. When logged out, it always shows.
        /// </summary>
        public void ToggleNotifyIconVisibility()
        {
            try
            {
                if (IsWindowsStoreApp.GetInstance.IsWindowsStoreAppUI())
                {
                    return;
                }
                if (TrayNotifyIconObj == null)
                {
                    TrayNotifyIconObj = new TrayNotifyIcon();
                }

                // Login is checked against the exact text "true" written by
                // UpdateLoginResultToINI.
                if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true")
                {
                    var minimizetray = ConfigurationIniFile.GetInstance.Read("MinimizeTray", "General Settings");
                    if (String.IsNullOrEmpty(minimizetray) || minimizetray == "0")
                    {
                        {
                            TrayNotifyIconObj.Show();
                        }
                        Log.WriteLogFile("Application is logged in case so showing tray");
                    }
                    else
                    {
                        {
                            TrayNotifyIconObj.Hide();
                        }
                        Log.WriteLogFile("Application is logged in case so hiding tray");
                    }
                }
                else
                {
                    {
                        TrayNotifyIconObj.Show();
                        Log.WriteLogFile("Application is not logged in case so showing tray");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ToggleNotifyIconVisibility : " + ex.ToString());
            }
        }

        /// <summary>
        /// Expands every group in the upper grid. The call is ignored when the grid isn't built
        /// yet, on a regular host, or when no one is logged in. These guards run outside the try.
        /// </summary>
        public void OnWinAltRight()
        {
            if (ucUpperGrid == null)
            {
                return;
            }

            if (IsRegularHost())
            {
                return;
            }

            if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") != "true")
            {
                return;
            }

            try
            {
                ucUpperGrid.ExpandGroups();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ OnWinAltRight : " + ex.ToString());
            }
        }

        /// <summary>
        /// The same as OnWinAltRight, with the same guards, but collapses the groups instead.
        /// </summary>
        public void OnWinAltLeft()
        {
            if (ucUpperGrid == null)
            {
                return;
            }

            if (IsRegularHost())
            {
                return;
            }

            if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") != "true")
            {
                return;
            }

            try
            {
                ucUpperGrid.CollapseGroups();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ OnWinAltLeft : " + ex.ToString());
            }
        }
    }//eof class
}//eon namespace
