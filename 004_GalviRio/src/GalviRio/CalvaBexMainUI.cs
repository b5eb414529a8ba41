/*
 * Hosts the main window's screen switching: DisplayUserControl is the central router that picks
 * which user control fills the content area and sets the upper banner, lower banner, tree views
 * and header icons to match. Each call first releases the previous control, then branches on the
 * requested screen type, and often calls DisplayUpperBanner and DisplayLowerBanner, which each
 * release their own previous banner before placing a new one. The visibility and layout properties
 * raise PropertyChanged on every set, so XAML bindings follow whatever the router assigns.
 * DisplayLowerBanner runs its work on the UI dispatcher, and a trusted banner starts a timer whose
 * tick swaps it for the sign-up banner. Around this sit title-bar commands, a logo that can open
 * the web login page, a help button driven by its Tag, a settings button that toggles the
 * preference screen, and a process-wide language switch.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using GalviRio.Properties;
using WebSocketSharp;

namespace GalviRio
{
    public partial class RemotePCMainUI : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Acts as a toggle: while the Preference screen is current it asks that control to go
        /// back; otherwise it opens Preference, but only after the connectivity check and the
        /// account-upgrade check both let it through. Any exception is logged and the click is
        /// otherwise ignored.
        /// </summary>
        private void btnSettings_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (GetCurrentVisibleUserControl() == UserControlTypes.Preference)
                {
                    if (LoadDynamicUserControl.Content != null)
                    {
                        object? content = LoadDynamicUserControl.Content;
                        if (content is Preference)
                        {
                            (content as Preference).BackFromPrefernce();
                        }
                        // This only clears the local variable; LoadDynamicUserControl.Content
                        // itself is left as it was.
                        content = null;
                    }
                }
                else
                {
                    // A false result ends the handler here, so neither the upgrade check nor the
                    // screen change runs.
                    if (!InternetConnectivityMonitor.GetInstance.ShowNetWorkErrorWindow())
                    {
                        return;
                    }
                    // Passing true and getting true back stops the switch, so the Preference
                    // screen is not shown for such an account.
                    if (IsAccountNeedsToUpgrade(true))
                    {
                        return;
                    }

                    // The Preference case of DisplayUserControl also turns the settings icon
                    // forward by 135 degrees.
                    DisplayUserControl(UserControlTypes.Preference);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ btnSettings_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// Animates the settings icon from its current angle by 135 times direction over 0.4
        /// seconds. Example: at angle 0, direction 1 ends at 135 and direction -1 then returns it
        /// to 0; two calls with 1 end at 270. Because the start is read from the transform, a call
        /// made while an animation runs starts from the in-progress angle.
        /// </summary>
        public void RotateSettingIcon(double direction)
        {
            double _angle = rotateTransform.Angle;

            DoubleAnimation rotateAnimation = new DoubleAnimation
            {
                From = _angle,
                To = _angle + (135 * direction),
                Duration = TimeSpan.FromSeconds(0.4)
            };

            rotateTransform.BeginAnimation(RotateTransform.AngleProperty, rotateAnimation);
        }
        /// <summary>
        /// Opens the link stored in the clicked button's Tag. The default help link that
        /// SetHelpIconContent assigns is swapped for the product-specific help page; any other Tag,
        /// such as the two-step help link, is opened as is. If the sender is not a Button or the
        /// Tag is not a string, url is null and Process.Start throws, which the catch logs.
        /// </summary>
        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string? url = (sender as System.Windows.Controls.Button)?.Tag as string;
                // This literal must stay identical to the fallback link in SetHelpIconContent, or
                // the default tag would no longer be recognised and swapped.
                if (url == "https://www.helpdesk.example/help/windows/default.htm")
                {
                    url = SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.HelpSupportPage);
                }
                Process.Start(url);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ btnHelp_Click : " + ex.ToString());
            }
        }
        /// <summary>
        /// Runs the connectivity check first and stops on a false result; only after it passes is
        /// the INI value updated and the ConfigureAlwaysON screen shown, in that order.
        /// </summary>
        private void btnConfigureNow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!InternetConnectivityMonitor.GetInstance.ShowNetWorkErrorWindow())
                {
                    return;
                }
                UpdateEnableNotNowValueInINI();
                DisplayUserControl(UserControlTypes.ConfigureAlwaysON);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ btnConfigureNow_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// Opens the web login page on a logo click unless the Login value under DesktopIconClick
        /// reads exactly "true"; the comparison is case-sensitive, so "True" or a missing value
        /// still opens the page.
        /// </summary>
        private void svgRPCLogo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true")
                    return;

                Process.Start(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.WebLoginPage));
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ svgRPCLogo_MouseLeftButtonDown : " + ex.ToString());
            }
        }

        /// <summary>
        /// OverrideMetadata on FrameworkElement.LanguageProperty can be registered only once per
        /// type in a process. On later calls the language is set on the open windows instead.
        /// </summary>
        public static void ChangeLanguage(string cultureCode)
        {
            // An unknown culture code makes this constructor throw, and nothing here catches it,
            // so the caller sees the exception before any culture is changed. Example:
            // ChangeLanguage("fr-FR") on first use sets both thread cultures, registers fr-FR as
            // the default element language and shows the message; a later ChangeLanguage("de-DE")
            // lands in the catch and sets de-DE on the windows then open.
            CultureInfo culture = new CultureInfo(cultureCode);

            // Set the culture for the application
            Thread.CurrentThread.CurrentCulture = culture;
            // Only the calling thread's cultures change; other threads keep theirs.
            Thread.CurrentThread.CurrentUICulture = culture;

            try
            {
                FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement),
                    new FrameworkPropertyMetadata(System.Windows.Markup.XmlLanguage.GetLanguage(culture.IetfLanguageTag)));
            }
            catch (ArgumentException)
            {
                if (System.Windows.Application.Current != null)
                {
                    // Windows created after this point still take their default language from the
                    // first successful override.
                    foreach (Window window in System.Windows.Application.Current.Windows)
                    {
                        window.Language = System.Windows.Markup.XmlLanguage.GetLanguage(culture.IetfLanguageTag);
                    }
                }
            }

            // Every successful call ends with this confirmation box, including the first one made
            // through the override path.
            System.Windows.MessageBox.Show("Language changed to: " + culture.DisplayName);
        }

        /// <summary>
        /// Shows a hand cursor only when a click would open the login page, using the same INI test
        /// as the click handler. It checks the window's own Cursor, not Mouse.OverrideCursor, so a
        /// Wait cursor set on the window is never replaced.
        /// </summary>
        private void svgRPCLogo_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true")
            {
                if (Cursor != System.Windows.Input.Cursors.Wait)
                {
                    System.Windows.Input.Mouse.OverrideCursor = null;
                }
                return;
            }
            if (Cursor != System.Windows.Input.Cursors.Wait)
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
            }
        }

        /// <summary>
        /// Drops the override on leave unless the window cursor is Wait, so the hand set on enter
        /// does not linger over the rest of the window.
        /// </summary>
        private void svgRPCLogo_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (Cursor != System.Windows.Input.Cursors.Wait)
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Lets the logo panel drag the window. DragMove throws when the left button is no longer
        /// pressed, and that exception is dropped without logging.
        /// </summary>
        private void spRPCLogo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Every command bound to this handler is always enabled; the try/catch only logs if
        /// setting the flag fails.
        /// </summary>
        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            try
            {
                e.CanExecute = true;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ CommandBinding_CanExecute : " + ex.ToString());
            }
        }

        /// <summary>
        /// The four title-bar command handlers each forward to the matching SystemCommands call for
        /// this window and log any exception instead of letting it escape the command.
        /// </summary>
        private void CommandBinding_Executed_Minimize(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                System.Windows.SystemCommands.MinimizeWindow(this);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ CommandBinding_Executed_Minimize : " + ex.ToString());
            }
        }

        private void CommandBinding_Executed_Maximize(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                System.Windows.SystemCommands.MaximizeWindow(this);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ CommandBinding_Executed_Maximize : " + ex.ToString());
            }
        }

        private void CommandBinding_Executed_Restore(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                System.Windows.SystemCommands.RestoreWindow(this);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ CommandBinding_Executed_Restore : " + ex.ToString());
            }
        }

        private void CommandBinding_Executed_Close(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // Closes this window through the normal close path, so its Closing handlers still
                // run.
                System.Windows.SystemCommands.CloseWindow(this);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ CommandBinding_Executed_Close : " + ex.ToString());
            }
        }

        private void MainWindowStateChangeRaised(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Holds the login control currently shown so later screens can dispose it; the
        /// ConfigureAlwaysON, ComputerLoading and ShowTreeView cases dispose it and set this back
        /// to null.
        /// </summary>
        UserLogin _userLoginControl;
        public UserLogin UserLoginControl { get { return _userLoginControl; } set { _userLoginControl = value; } }

        /// <summary>
        /// Holds the single sign-on control in the same way and is disposed and cleared by the same
        /// three screens.
        /// </summary>
        SingleSignON _userSSOLoginControl;
        public SingleSignON UserSSOLoginControl { get { return _userSSOLoginControl; } set { _userSSOLoginControl = value; } }

        /// <summary>
        /// Set whenever the account-verification screen is built with fresh content; nothing here
        /// disposes it.
        /// </summary>
        VerifyYourAccount _verifyYourAccountControl;
        public VerifyYourAccount VerifyYourAccountControl { get { return _verifyYourAccountControl; } set { _verifyYourAccountControl = value; } }

        /// <summary>
        /// For the RemoteDesktop product only, finds the menu item's template popup named
        /// PART_Popup and fixes its width at 215 and its horizontal offset at -57, shifting it
        /// left. Other products keep the template defaults, and nothing changes if the popup is not
        /// found.
        /// </summary>
        private void AccountMenuItem_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ProductInfo.ProductType == ProductTypeEnum.RemoteDesktop)
                {
                    System.Windows.Controls.Primitives.Popup popupControl = FindChild<System.Windows.Controls.Primitives.Popup>(sender as System.Windows.Controls.MenuItem, "PART_Popup");
                    if (popupControl != null)
                    {
                        popupControl.Width = 215;
                        popupControl.HorizontalOffset = -57;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ AccountMenuItem_Loaded : " + ex.ToString());
            }
        }

        /// <summary>
        /// Depth-first search of the visual tree for the first element whose Name equals childName;
        /// each child is tested before its own subtree is searched, and a whole subtree is searched
        /// before the next sibling. The match is by name only and the element is then cast to T. A
        /// null parent, or no match anywhere, returns null. Only the visual tree is walked, so a
        /// template part is found only after the template has been applied, as on Loaded.
        /// </summary>
        public static T FindChild<T>(DependencyObject parent, string childName) where T : DependencyObject
        {
            if (parent == null) return null;

            int childCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);

                if (child is FrameworkElement srcElement && srcElement.Name == childName)
                {
                    return (T)child;
                }

                // The recursion goes as deep as the visual tree under parent.
                var result = FindChild<T>(child, childName);
                if (result != null) return result;
            }
            return null;
        }
        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// Copying the delegate to a local first means a handler removed on another thread between
        /// the null check and the call cannot leave it null at invocation. The name passed must
        /// equal the public property name exactly, or bindings to that property will not refresh.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler? handler = PropertyChanged;
            if (handler != null)
            {
                handler.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Like every bound property below, the setter stores the value and raises PropertyChanged
        /// on each assignment, even when the value is unchanged.
        /// </summary>
        public System.Windows.Visibility ToShowBannersContainer
        {
            get { return toshowBannersContainer; }
            set
            {
                toshowBannersContainer = value;
                OnPropertyChanged("ToShowBannersContainer");
            }
        }
        /// <summary>
        /// DisplayLowerBanner sets this to 3 whenever the wrap container holds an added banner.
        /// </summary>
        public int LowerWrapItemCount
        {
            get { return lowerWrapItemCount; }
            set
            {
                lowerWrapItemCount = value;
                OnPropertyChanged("LowerWrapItemCount");
            }
        }

        /// <summary>
        /// The backing field name differs only in casing; the string raised must remain the public
        /// name, MainGridBackgroundColor.
        /// </summary>
        public Brush MainGridBackgroundColor
        {
            get { return MainGridBackgroundcolor; }
            set
            {
                MainGridBackgroundcolor = value;
                OnPropertyChanged("MainGridBackgroundColor");
            }
        }

        public System.Windows.Visibility ShowUserIcon
        {
            get { return showUserIcon; }
            set
            {
                showUserIcon = value;
                OnPropertyChanged("ShowUserIcon");
            }
        }
        public System.Windows.Visibility ShowSettingsIcon
        {
            get { return showSettingsIcon; }
            set
            {
                showSettingsIcon = value;
                OnPropertyChanged("ShowSettingsIcon");
            }
        }
        public System.Windows.Visibility ToShowTreeView
        {
            get { return toShowTreeView; }
            set
            {
                toShowTreeView = value;
                OnPropertyChanged("ToShowTreeView");
            }
        }

        public System.Windows.Visibility ToShowSchedulerTreeView
        {
            get { return toShowSchedulerTreeView; }
            set
            {
                toShowSchedulerTreeView = value;
                OnPropertyChanged("ToShowSchedulerTreeView");
            }
        }

        public System.Windows.Visibility ToShowUpperGrid
        {
            get { return toShowUpperGrid; }
            set
            {
                toShowUpperGrid = value;
                OnPropertyChanged("ToShowUpperGrid");
            }
        }

        public System.Windows.Visibility ToShowMainUI
        {
            get { return ToshowmainUI; }
            set
            {
                ToshowmainUI = value;
                OnPropertyChanged("ToShowMainUI");
            }
        }
        /// <summary>
        /// Bound alignment for the lower banner content; it follows the same store-then-notify rule
        /// as the properties above.
        /// </summary>
        public System.Windows.HorizontalAlignment LowerBannersContentHorizontalAlignment
        {
            get
            {
                return lowerbannersCPHA;
            }
            set
            {
                lowerbannersCPHA = value;
                OnPropertyChanged("LowerBannersContentHorizontalAlignment");
            }
        }

        /// <summary>
        /// Replaces the current lower banner with the requested one and recomputes whether the
        /// banner area shows. The body runs through Dispatcher.Invoke, which blocks the caller
        /// until the UI thread finishes, so it can be called from background threads; if there is
        /// no current Application, nothing happens. Each call resets the list item style to Style1,
        /// and only the SignUpNow case switches it to Style2. Exceptions thrown inside the delegate
        /// come back out of Invoke and are logged by the outer catch.
        /// </summary>
        public void DisplayLowerBanner(BannerTypes bannerType, List<string> ParamsList = null)
        {
            try
            {
                System.Windows.Application.Current?.Dispatcher.Invoke(() =>
                {
                    System.Windows.Style? style = TryFindResource("LowerBannersListItemContainerStyle1") as System.Windows.Style;
                    if (style != null)
                    {
                        lstLowerBanners.ItemContainerStyle = style;
                    }

                    // Runs before any banner is added, so whatever it releases cannot include the
                    // banner this call adds.
                    ReleaseLowerBannerUserControlObject();
                    switch (bannerType)
                    {
                        case BannerTypes.ConfigureNow:
                            // The ConfigureNow banner is suppressed while the Enable/Not Now
                            // screen is current, so the two never show together.
                            if (GetCurrentVisibleUserControl() == UserControlTypes.EnableAndNotNow)
                            {
                                Log.WriteLogFile("##### Not Displaying ConfigureNow Banner in lower banner as Enable/Not Now is visible");
                            }
                            else
                            {
                                lstLowerBanners.Items.Add(new ConfigureNow());
                                spEmptyListConfigureNow.Visibility = System.Windows.Visibility.Collapsed;
                                Log.WriteLogFile("##### Displaying ConfigureNow Banner in lower banner");
                            }
                            break;
                        case BannerTypes.UpGrade:
                            // Showing an upgrade banner also clears the upper banner.
                            wrpBannersContainer.Children.Add(new Upgrade(ParamsList));
                            spEmptyListConfigureNow.Visibility = System.Windows.Visibility.Collapsed;
                            DisplayUpperBanner(BannerTypes.NoBanner);
                            Log.WriteLogFile("##### Displaying UpGrade Banner in lower banner");
                            break;
                        case BannerTypes.ReActivate:
                            wrpBannersContainer.Children.Add(new ReActivate(ParamsList));
                            spEmptyListConfigureNow.Visibility = System.Windows.Visibility.Collapsed;
                            Log.WriteLogFile("##### Displaying ReActivate Banner in lower banner");
                            break;
                        case BannerTypes.FreeTrial:
                            // The free-trial lower banner is built with an empty string and does
                            // not touch the empty-list configure panel.
                            wrpBannersContainer.Children.Add(new FreeTrial(""));
                            break;
                        case BannerTypes.SignUpNow:
                            // Added only when DesktopIconClick's Login value is exactly "false";
                            // any other or missing value adds nothing, and the area then collapses
                            // below if the list is empty.
                            if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "false")
                            {
                                System.Windows.Style? style1 = TryFindResource("LowerBannersListItemContainerStyle2") as System.Windows.Style;
                                if (style1 != null)
                                {
                                    lstLowerBanners.ItemContainerStyle = style1;
                                }
                                lstLowerBanners.Items.Add(new SignUpNowBanner());
                                Log.WriteLogFile("##### Displaying SignupNow Banner in lower banner");
                            }
                            break;
                        case BannerTypes.TrustedBanner:
                            wrpBannersContainer.Children.Add(new TrustedBanner());
                            // The trusted banner stays for 10 seconds; the timer tick runs
                            // CollapseTrustedBanner, which replaces it with the sign-up banner.
                            BannerCollapseTimer.Interval = TimeSpan.FromSeconds(10);
                            BannerCollapseTimer.Tick += CollapseTrustedBanner;
                            BannerCollapseTimer.Start();
                            Log.WriteLogFile("##### Displaying Trusted Banner in lower banner");
                            break;
                        case BannerTypes.NoBanner:
                        default:
                            // This is not final: the count check below still runs and decides the
                            // visibility that remains.
                            ToShowBannersContainer = System.Windows.Visibility.Collapsed;
                            Log.WriteLogFile("##### Hiding lower banner, since no banner is selected");
                            break;
                    }

                    // The wrap container always holds its two fixed children, so more than two
                    // means a banner was added: the container is shown with a count of 3.
                    // Otherwise visibility follows only the ListBox.
                    if (wrpBannersContainer.Children.Count > 2)
                    {
                        ToShowBannersContainer = System.Windows.Visibility.Visible;
                        LowerWrapItemCount = 3;
                    }
                    else
                    {
                        // In this branch LowerWrapItemCount is left at whatever it was last set
                        // to.
                        if (lstLowerBanners.Items.Count > 0)
                        {
                            ToShowBannersContainer = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            ToShowBannersContainer = System.Windows.Visibility.Collapsed;
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ DLB [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Timer tick for the trusted banner. Stopping first makes the swap happen once per Start;
        /// the sign-up banner then goes through DisplayLowerBanner on the window's shared instance,
        /// which redoes the style, release and visibility steps.
        /// </summary>
        private void CollapseTrustedBanner(object sender, EventArgs e)
        {
            try
            {
                if (BannerCollapseTimer != null)
                {
                    BannerCollapseTimer.Stop();
                }
                GetInstance.DisplayLowerBanner(BannerTypes.SignUpNow);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ CTB [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Swaps the upper banner and sets its grid's visibility. Unlike the lower banner this is
        /// not sent through the dispatcher, so it must be called on the UI thread. The final
        /// visibility is taken from whether the presenter has content after the switch, not from
        /// which case ran.
        /// </summary>
        public void DisplayUpperBanner(BannerTypes bannerType, bool ClearCurrentBanner = false, object dynamicDataIfAny = null)
        {
            ReleaseUpperBannerUserControlObject();
            switch (bannerType)
            {
                case BannerTypes.FreeTrial:
                    string IDay = string.Empty;
                    // The inner read's result becomes the second argument of the outer read, so
                    // the trial-days value is looked up under whatever the Username entry holds.
                    IDay = ConfigurationIniFile.GetInstance.Read("FreeTrailDays", ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"));
                    // If the free-trial banner is already current, a nested NoBanner call releases
                    // it and collapses the grid before a new one is built.
                    if (GetCurrentVisibleUpperBanner() == BannerTypes.FreeTrial)
                    {
                        DisplayUpperBanner(BannerTypes.NoBanner);
                    }
                    // A value of "0" assigns no free-trial content here; any other string,
                    // including an empty one, builds the banner with that text.
                    if (IDay != "0")
                    {
                        LoadDynamicUpperBannerUserControl.Content = new FreeTrial(IDay);
                    }
                    break;
                case BannerTypes.Free:
                    if (GetCurrentVisibleUpperBanner() == BannerTypes.Free)
                    {
                        DisplayUpperBanner(BannerTypes.NoBanner);
                    }
                    LoadDynamicUpperBannerUserControl.Content = new FreeUser();
                    break;
                case BannerTypes.NoInternet:
                    // The no-internet banner is placed without the already-current check the two
                    // cases above make.
                    LoadDynamicUpperBannerUserControl.Content = new NoInternet();
                    break;
                case BannerTypes.NoBanner:
                default:
                    grdUpperBannner.Visibility = System.Windows.Visibility.Collapsed;
                    break;
            }

            // This runs after every case, so a NoBanner request still ends Visible if the
            // presenter keeps content, and a FreeTrial request with "0" days ends Collapsed if it
            // holds none.
            if (LoadDynamicUpperBannerUserControl.Content != null)
            {
                grdUpperBannner.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                grdUpperBannner.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Shows one screen by type. The common steps always run first: release the old control,
        /// map NoUserControl to EnableAndNotNow when that flag is set, hide the upper grid and both
        /// tree views for types outside UpperGridVisibleUserControlList, hide the attended-user
        /// presenter and the empty-list grid, and refresh the network banner for list views. The
        /// switch then sets content, banners and icons per type; there is no default case, so an
        /// unlisted type gets only the common steps.
        /// </summary>
        public void DisplayUserControl(UserControlTypes userControlType, System.Collections.Generic.List<string> ParamsList = null, bool isUpdateContent = true)
        {
            ReleaseUserControlObject();

            // While Enable/Not Now is flagged, a request for no control shows that screen instead,
            // so the NoUserControl case is then never reached.
            if (IsEnableNotNowIsVisible && userControlType == UserControlTypes.NoUserControl)
            {
                userControlType = UserControlTypes.EnableAndNotNow;
            }

            // Types in the list keep the current upper grid and tree view values unless their own
            // case changes them.
            if (!UpperGridVisibleUserControlList.Contains(userControlType))
            {
                ToShowUpperGrid = System.Windows.Visibility.Collapsed;
                ToShowTreeView = System.Windows.Visibility.Collapsed;
                ToShowSchedulerTreeView = System.Windows.Visibility.Collapsed;
            }

            // Both are collapsed on every call; only ConnectAttendedUser and ComputerLoading make
            // one of them visible again.
            LoadConnectAttendeUserXaml.Visibility = System.Windows.Visibility.Collapsed;
            EmptyComputersListGrid.Visibility = System.Windows.Visibility.Collapsed;

            // Only the two list-view entries refresh the network banner before the switch runs.
            if (userControlType == UserControlTypes.NoUserControl || userControlType == UserControlTypes.ShowTreeView)
            {
                InternetConnectivityMonitor.GetInstance.UpdateNetworkBanner();
            }

            switch (userControlType)
            {
                case UserControlTypes.UserLogin:
                    // With isUpdateContent false the existing form and stored reference are kept,
                    // but banners, icons and main UI visibility are still updated, which lets a
                    // caller refresh the surroundings without rebuilding the login form.
                    if (isUpdateContent)
                    {
                        LoadDynamicUserControl.Content = new UserLogin(ParamsList);
                        UserLoginControl = (LoadDynamicUserControl.Content) as UserLogin;
                    }
                    // An AppStoreApp value of "1" under General Settings skips the upper banner;
                    // otherwise RemoteDesktop gets the free-trial banner and every other product
                    // the free-user banner.
                    if ((ConfigurationIniFile.GetInstance.Read("AppStoreApp", "General Settings")) != "1")
                    {
                        DisplayUpperBanner(ProductInfo.ProductType == ProductTypeEnum.RemoteDesktop ? BannerTypes.FreeTrial : BannerTypes.Free);
                    }
                    DisplayLowerBanner(BannerTypes.SignUpNow);

                    ShowUserIcon = ShowSettingsIcon = System.Windows.Visibility.Collapsed;
                    ToShowMainUI = System.Windows.Visibility.Collapsed;
                    Log.WriteLogFile("##### Displaying user login grid along with Signupnow banner");
                    break;

                case UserControlTypes.SingleSignON:
                    if (isUpdateContent)
                    {
                        LoadDynamicUserControl.Content = new SingleSignON(ParamsList);
                        UserSSOLoginControl = (LoadDynamicUserControl.Content) as SingleSignON;
                    }
                    if ((ConfigurationIniFile.GetInstance.Read("AppStoreApp", "General Settings")) != "1")
                    {
                        DisplayUpperBanner(ProductInfo.ProductType == ProductTypeEnum.RemoteDesktop ? BannerTypes.FreeTrial : BannerTypes.Free);
                    }
                    DisplayLowerBanner(BannerTypes.SignUpNow);

                    ToShowMainUI = System.Windows.Visibility.Collapsed;
                    ShowUserIcon = ShowSettingsIcon = System.Windows.Visibility.Collapsed;
                    Log.WriteLogFile("##### Displaying Single SignON grid along with Signupnow banner");
                    break;

                case UserControlTypes.AccountEmailVerification:
                    if (isUpdateContent)
                    {
                        LoadDynamicUserControl.Content = new VerifyYourAccount(ParamsList);
                        VerifyYourAccountControl = (LoadDynamicUserControl.Content) as VerifyYourAccount;
                    }

                    DisplayUpperBanner(BannerTypes.NoBanner);
                    DisplayLowerBanner(BannerTypes.NoBanner);
                    ShowUserIcon = System.Windows.Visibility.Collapsed;
                    ToShowMainUI = System.Windows.Visibility.Collapsed;
                    Log.WriteLogFile("##### Displaying Two Step Verification Via Google grid");
                    break;

                case UserControlTypes.ConnectAttendedUser:
                    DisplayUpperBanner(BannerTypes.NoBanner);
                    DisplayLowerBanner(BannerTypes.NoBanner);

                    // The attended-user control is built once, kept in its own presenter and
                    // reused; later calls only make it visible again.
                    if (LoadConnectAttendeUserXaml.Content == null)
                    {
                        LoadConnectAttendeUserXaml.Content = new ConnectAttendedUser();
                    }
                    LoadConnectAttendeUserXaml.Visibility = System.Windows.Visibility.Visible;
                    Log.WriteLogFile("##### Displaying Connect Attended User grid");
                    break;

                case UserControlTypes.ConfigureAlwaysON:
                    // A regular host gets both header icons and the configure-now lower banner;
                    // any other host gets both banners cleared.
                    if (IsRegularHost())
                    {
                        ShowSettingsIcon = System.Windows.Visibility.Visible;
                        ShowUserIcon = System.Windows.Visibility.Visible;
                        ShowConfigureNowLowerbanner();
                    }
                    else
                    {
                        DisplayUpperBanner(BannerTypes.NoBanner);
                        DisplayLowerBanner(BannerTypes.NoBanner);
                    }
                    LoadDynamicUserControl.Content = new ConfigureAlwaysON();
                    spEmptyListConfigureNow.Visibility = System.Windows.Visibility.Collapsed;
                    try
                    {
                        // The new content is assigned before the old login controls are disposed
                        // and their references cleared. A failure while disposing is logged so the
                        // screen change still completes. The ComputerLoading and ShowTreeView
                        // cases repeat this block.
                        if (UserSSOLoginControl != null)
                        {
                            UserSSOLoginControl.Dispose();
                            UserSSOLoginControl = null;
                        }
                        if (UserLoginControl != null)
                        {
                            UserLoginControl.Dispose();
                            UserLoginControl = null;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLogFile("##### Ex @ disposing few controls [" + ex.ToString() + "]");
                    }
                    Log.WriteLogFile("##### Displaying Configure AlwaysON grid, calling no lower banner");
                    break;

                case UserControlTypes.SendErrorReport:
                    DisplayUpperBanner(BannerTypes.NoBanner);
                    DisplayLowerBanner(BannerTypes.NoBanner);
                    LoadDynamicUserControl.Content = new SendErrorReport();
                    Log.WriteLogFile("##### Displaying Send Error Report grid");
                    break;

                case UserControlTypes.TwoStepVerification:
                    if (isUpdateContent)
                    {
                        LoadDynamicUserControl.Content = new TwoStepVerification(ParamsList);
                    }
                    DisplayUpperBanner(BannerTypes.NoBanner);
                    DisplayLowerBanner(BannerTypes.NoBanner);
                    // The help button keeps this two-step tooltip and link until
                    // SetHelpIconContent is called again; none of the other cases here reset it.
                    SetHelpIconContent(GalviRio.Properties.strings.String_TwoStepToolTip, SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.TwoFAAHelpPage));
                    Log.WriteLogFile("##### Displaying TwoStep Verification grid, calling no lower banner");
                    break;
                case UserControlTypes.TwoStepVerificationViaGoogle:
                    if (isUpdateContent)
                    {
                        LoadDynamicUserControl.Content = new TwoStepVerificationViaGoogle(ParamsList);
                    }
                    DisplayUpperBanner(BannerTypes.NoBanner);
                    DisplayLowerBanner(BannerTypes.NoBanner);
                    SetHelpIconContent(GalviRio.Properties.strings.String_TwoStepToolTip, SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.TwoFAAHelpPage));
                    Log.WriteLogFile("##### Displaying Two Step Verification Via Google grid");
                    break;

                // Shows the loading panel inside the empty-list grid with every empty-state label
                // and the configure panel hidden. If the connectivity check then fails, a nested
                // call switches to the no-internet screen; that call collapses the empty-list grid
                // again but does not touch the loading panel.
                case UserControlTypes.ComputerLoading:
                    DisplayUpperBanner(BannerTypes.NoBanner);
                    ComputerLoadingPanel.Visibility = System.Windows.Visibility.Visible;
                    ToShowMainUI = System.Windows.Visibility.Visible;

                    EmptyComputersListGrid.Visibility = Visibility.Visible;
                    NoComputersLabel.Visibility = Visibility.Collapsed;
                    spNoScheduleAssigned.Visibility = Visibility.Collapsed;
                    NoComputerAddedYetLabel.Visibility = Visibility.Collapsed;
                    NoSearchResultLabel.Visibility = Visibility.Collapsed;
                    spEmptyListConfigureNow.Visibility = Visibility.Collapsed;

                    ToShowUpperGrid = System.Windows.Visibility.Visible;
                    ToShowTreeView = System.Windows.Visibility.Collapsed;
                    ToShowSchedulerTreeView = System.Windows.Visibility.Collapsed;
                    Log.WriteLogFile("##### Displaying ComputerLoading grid");
                    try
                    {
                        if (UserSSOLoginControl != null)
                        {
                            UserSSOLoginControl.Dispose();
                            UserSSOLoginControl = null;
                        }
                        if (UserLoginControl != null)
                        {
                            UserLoginControl.Dispose();
                            UserLoginControl = null;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLogFile("##### Ex @ disposing few controls CL[" + ex.ToString() + "]");
                    }

                    if (!InternetConnectivityMonitor.GetInstance.IsInternetAvailable())
                    {
                        DisplayUserControl(UserControlTypes.NoInternetConnection);
                    }
                    break;

                case UserControlTypes.NoInternetConnection:
                    DisplayUpperBanner(BannerTypes.NoBanner);
                    DisplayLowerBanner(BannerTypes.NoBanner);
                    LoadDynamicUserControl.Content = new NoInternetConnection();
                    Log.WriteLogFile("##### Displaying No Internet Connection grid");
                    break;

                case UserControlTypes.Preference:
                    DisplayUpperBanner(BannerTypes.NoBanner);
                    DisplayLowerBanner(BannerTypes.NoBanner);
                    LoadDynamicUserControl.Content = new Preference();
                    // The icon turns forward by 135 degrees through the shared instance each time
                    // this screen opens.
                    GetInstance.RotateSettingIcon(1);
                    Log.WriteLogFile("##### Displaying Preference grid, calling no lower banner");
                    break;

                case UserControlTypes.ShowTreeView:
                    // For any host the case returns here, after the common steps above have
                    // already run, so the release and collapses still take effect but no tree view
                    // is shown.
                    if (IsAnyHost())
                    {
                        Log.WriteLogFile("##### Displayusercontrol - it's host application not ShowTreeView");
                        return;
                    }

                    // Exactly one of the two tree views is shown, chosen by whether the scheduler
                    // UI is active.
                    if (IsSchedulerUIVisible)
                    {
                        ToShowTreeView = System.Windows.Visibility.Collapsed;
                        ToShowSchedulerTreeView = System.Windows.Visibility.Visible;
                        Log.WriteLogFile("##### Displaying sch treeview");
                    }
                    else
                    {
                        ToShowTreeView = System.Windows.Visibility.Visible;
                        ToShowSchedulerTreeView = System.Windows.Visibility.Collapsed;
                        Log.WriteLogFile("##### Displaying treeview");
                    }

                    ToShowUpperGrid = System.Windows.Visibility.Visible;
                    ToShowMainUI = System.Windows.Visibility.Visible;

                    EmptyComputersListGrid.Visibility = Visibility.Collapsed;
                    ComputerLoadingPanel.Visibility = Visibility.Collapsed;

                    // The check means a Hidden value is left Hidden; only Visible is changed to
                    // Collapsed.
                    if (spEmptyListConfigureNow.Visibility == Visibility.Visible)
                    {
                        spEmptyListConfigureNow.Visibility = Visibility.Collapsed;
                    }

                    try
                    {
                        if (UserSSOLoginControl != null)
                        {
                            UserSSOLoginControl.Dispose();
                            UserSSOLoginControl = null;
                        }
                        if (UserLoginControl != null)
                        {
                            UserLoginControl.Dispose();
                            UserLoginControl = null;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLogFile("##### Ex @ disposing few controls STV [" + ex.ToString() + "]");
                    }
                    // After the tree view appears, the configure-now lower banner and the
                    // free-trial grid are re-evaluated, in that order.
                    ShowConfigureNowLowerbanner();
                    ShowFreeTrialGrid();
                    break;

                // Each empty-list variant first resets the empty grid, then shows its own label.
                case UserControlTypes.NoComputersAddedYet:
                    ResetEmptyComputerGrid();
                    NoComputerAddedYetLabel.Visibility = System.Windows.Visibility.Visible;
                    ShowConfigureNowLowerbanner();
                    ShowFreeTrialGrid();
                    Log.WriteLogFile("##### Displaying NoComputersAddedYet grid");
                    break;

                case UserControlTypes.NoComputersAddedYetConfigure:
                    ResetEmptyComputerGrid();
                    NoComputerAddedYetLabel.Visibility = System.Windows.Visibility.Visible;
                    spEmptyListConfigureNow.Visibility = System.Windows.Visibility.Visible;
                    string AccountStatus = ConfigurationIniFile.GetInstance.Read("AccountStatus", "General Settings");
                    string iDay = ConfigurationIniFile.GetInstance.Read("FreeTrailDays", ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"));
                    // The status is compared in lower case, so "Y" and "y" both clear the lower
                    // banner. "s" or "S" hides the configure panel shown above and calls
                    // HandleAccountUpdateStatus; any other value leaves the panel visible.
                    if (AccountStatus.ToLower() == "y")
                    {
                        DisplayLowerBanner(BannerTypes.NoBanner);
                    }
                    if (AccountStatus.ToLower() == "s")
                    {
                        spEmptyListConfigureNow.Visibility = System.Windows.Visibility.Collapsed;
                        HandleAccountUpdateStatus();
                    }
                    ShowFreeTrialGrid();
                    Log.WriteLogFile("##### Displaying NoComputersAddedYetConfigure grid,calling no lower banner");
                    break;

                case UserControlTypes.NoComputers:
                    ResetEmptyComputerGrid();
                    // With the scheduler UI active the no-schedule panel replaces the no-computers
                    // label.
                    if (IsSchedulerUIVisible)
                    {
                        spNoScheduleAssigned.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        NoComputersLabel.Visibility = System.Windows.Visibility.Visible;
                    }
                    ShowFreeTrialGrid();
                    ShowConfigureNowLowerbanner();
                    Log.WriteLogFile("##### Displaying NoComputers grid");
                    break;
                // Unlike NoComputers, this variant shows the no-computers label even when the
                // scheduler UI is active.
                case UserControlTypes.NoComputersFilter:
                    ResetEmptyComputerGrid();
                    NoComputersLabel.Visibility = System.Windows.Visibility.Visible;
                    ShowFreeTrialGrid();
                    ShowConfigureNowLowerbanner();
                    Log.WriteLogFile("##### Displaying NoComputersFilter grid");
                    break;
                // The only empty-list variant that does not re-evaluate the free-trial grid.
                case UserControlTypes.NoSearchResults:
                    ResetEmptyComputerGrid();
                    NoSearchResultLabel.Visibility = System.Windows.Visibility.Visible;
                    ShowConfigureNowLowerbanner();
                    Log.WriteLogFile("##### Displaying NoSearchResults grid");
                    break;

                case UserControlTypes.Comments:
                    DisplayUpperBanner(BannerTypes.NoBanner);
                    DisplayLowerBanner(BannerTypes.NoBanner);
                    LoadDynamicUserControl.Content = new Comments();
                    Log.WriteLogFile("##### Displaying Comments grid");
                    break;

                case UserControlTypes.EnableAndNotNow:
                    DisplayUpperBanner(BannerTypes.NoBanner);
                    DisplayLowerBanner(BannerTypes.NoBanner);
                    LoadDynamicUserControl.Content = new EnableAndNotNow();
                    Log.WriteLogFile("##### Displaying EnableAndNotNow grid");
                    break;
                // Keeps the user icon but hides the settings icon, and clears both banners.
                case UserControlTypes.EchoNodeControl:
                    ShowSettingsIcon = System.Windows.Visibility.Collapsed;
                    ShowUserIcon = System.Windows.Visibility.Visible;
                    DisplayUpperBanner(BannerTypes.NoBanner);
                    DisplayLowerBanner(BannerTypes.NoBanner);
                    LoadDynamicUserControl.Content = new EchoNodeControl();
                    Log.WriteLogFile("##### Displaying EchoNodeControl grid");
                    break;

                // Reached only when Enable/Not Now is not flagged; it shows the upper grid and
                // leaves the rest of the view to UpdateUIView.
                case UserControlTypes.NoUserControl:
                    ToShowUpperGrid = System.Windows.Visibility.Visible;

                    ShowFreeTrialGrid();
                    UpdateUIView();
                    Log.WriteLogFile("##### Displaying NoUserControl grid");
                    break;
            }
        }

        /// <summary>
        /// Sets the help button's tooltip and the link its click opens; each null argument falls
        /// back to the default help text or the default help link, so calling it with no arguments
        /// restores both. The fallback link must stay identical to the one btnHelp_Click compares
        /// against.
        /// </summary>
        public void SetHelpIconContent(string Tooltip = null, string Link = null)
        {
            btnHelp.ToolTip = Tooltip ?? GalviRio.Properties.strings.String_Help;
            btnHelp.Tag = Link ?? "https://www.helpdesk.example/help/windows/default.htm";
        }
    }
}
