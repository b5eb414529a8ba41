/*
 * Handles the suite window's controls, window chrome and group data. Driver install and uninstall
 * clicks swap a button for a progress label and signal named global events. The wallpaper method
 * is a waiter of the same kind: it loops on its own event and applies a path read from the INI
 * file. Window handlers share the `ini` object, the static App fields and the application-wide
 * `Mouse.OverrideCursor`, and they persist sizes and the compact-view flag.
 * `FetchGroupsWithHostList` pulls groups from a web API with retries, and `GetCompleteObs` merges
 * the two group lists held in `CommonFunctions.ListHelper` on the UI dispatcher.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for CalvaBex suit.xaml
    /// </summary>
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Starts installing or uninstalling the blank-host-screen display driver. The choice
        /// depends on whether the button currently reads the localized Install text, and any other
        /// caption is treated as uninstall. Either way the button is hidden and disabled, a
        /// progress label takes its place, and a named global event is signalled. The handler
        /// itself does no driver work.
        /// </summary>
        internal void InstallDisplayDriver_click(object sender, RoutedEventArgs e)
        {
            InstallDisplayDriver.Background = new SolidColorBrush(Colors.Gray);
            // The comparison is against the resource string, so the caption and the resource must
            // come from the same culture for the install branch to be taken.
            if (InstallDisplayDriver.Content.ToString() == ObriTo.Properties.strings.String_Install)
            {
                InstallDisplayDriver.Visibility = Visibility.Hidden;
                BlankHostScreenLabel.Visibility = Visibility.Visible;
                // A fixed margin positions the label. The uninstall branch uses a left offset of
                // 305 instead of 320.
                BlankHostScreenLabel.Margin = new Thickness(320, -60, 0, 0);

                // Long messages are shortened for the label. Any text over 25 characters shows its
                // first 20 plus "...", so a 30-character message becomes 23 characters. The full
                // text stays in the tooltip set below.
                if (ObriTo.Properties.strings.String_InstallMonitorDriverInprogress.Length > 25)
                    BlankHostScreenLabel.Content = ObriTo.Properties.strings.String_InstallMonitorDriverInprogress.Substring(0, 20) + "...";
                else
                    BlankHostScreenLabel.Content = ObriTo.Properties.strings.String_InstallMonitorDriverInprogress;
                BlankHostScreenLabel.ToolTip = ObriTo.Properties.strings.String_InstallMonitorDriverInprogress;

                InstallDisplayDriver.IsEnabled = false;
                Refresh(InstallDisplayDriver);
                // Opens the named event, or creates it if absent, as a manual-reset event in the
                // global kernel namespace, which is shared across sessions. Being manual-reset, it
                // stays signalled once set until some waiter resets it, so a waiter that starts
                // waiting later still sees the request.
                EventWaitHandle ewh_InstallBlankHostMonitorDriver = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\RPCBlankHostScreenInstall");

                ewh_InstallBlankHostMonitorDriver.Set();
                ewh_InstallBlankHostMonitorDriver.Set();
            }
            else
            {
                // The uninstall path mirrors the install path, with its own message, margin,
                // length cutoff and event name.
                InstallDisplayDriver.Visibility = Visibility.Hidden;
                BlankHostScreenLabel.Visibility = Visibility.Visible;
                BlankHostScreenLabel.Margin = new Thickness(305, -60, 0, 0);
                // Here the cutoff is 29 characters but the kept prefix is still 20. A 28-character
                // message is shown in full, while a 30-character one becomes 20 characters plus
                // "...".
                if (ObriTo.Properties.strings.String_UninstallMonitorDriverInProgress.Length > 29)
                    BlankHostScreenLabel.Content = ObriTo.Properties.strings.String_UninstallMonitorDriverInProgress.Substring(0, 20) + "...";
                else
                    BlankHostScreenLabel.Content = ObriTo.Properties.strings.String_UninstallMonitorDriverInProgress;
                BlankHostScreenLabel.ToolTip = ObriTo.Properties.strings.String_UninstallMonitorDriverInProgress;

                InstallDisplayDriver.IsEnabled = false;
                Refresh(InstallDisplayDriver);
                // Uses its own event name, distinct from the install event, so install and
                // uninstall requests are signalled independently.
                EventWaitHandle ewh_UninstallBlankHostMonitorDriver = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\RPCBlankHostScreenUninstall");
                ewh_UninstallBlankHostMonitorDriver.Set();
                ewh_UninstallBlankHostMonitorDriver.Set();
            }
        }

        /// <summary>
        /// Same flow as the display driver handler, but for the printer driver. The caption decides
        /// install versus uninstall, the button is replaced by `PrintScreenLabel`, and a
        /// printer-specific named global event is signalled.
        /// </summary>
        internal void InstallPrinterDriver_click(object sender, RoutedEventArgs e)
        {
            InstallPrinterDriver.Background = new SolidColorBrush(Colors.Gray);
            if (InstallPrinterDriver.Content.ToString() == ObriTo.Properties.strings.String_Install)
            {
                InstallPrinterDriver.Visibility = Visibility.Hidden;
                PrintScreenLabel.Visibility = Visibility.Visible;
                PrintScreenLabel.Margin = new Thickness(327, -60, 0, 0);

                // Install text is cut when longer than 29 characters and the uninstall text below
                // when longer than 26. Both keep 20 characters plus "...".
                if (ObriTo.Properties.strings.String_InstallPrinterDriverInProgress.Length > 29)
                    PrintScreenLabel.Content = ObriTo.Properties.strings.String_InstallPrinterDriverInProgress.Substring(0, 20) + "...";
                else
                    PrintScreenLabel.Content = ObriTo.Properties.strings.String_InstallPrinterDriverInProgress;
                PrintScreenLabel.ToolTip = ObriTo.Properties.strings.String_InstallPrinterDriverInProgress;

                InstallPrinterDriver.IsEnabled = false;
                Refresh(InstallPrinterDriver);
                EventWaitHandle ewh_PrintScreenInstall = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\RPCPrinterInstall");
                ewh_PrintScreenInstall.Set();
                ewh_PrintScreenInstall.Set();
            }
            else
            {
                InstallPrinterDriver.Visibility = Visibility.Hidden;
                PrintScreenLabel.Visibility = Visibility.Visible;
                // The uninstall label sits at a left offset of 312, against 327 for install.
                PrintScreenLabel.Margin = new Thickness(312, -60, 0, 0);
                if (ObriTo.Properties.strings.String_UninstallPrinterDriver.Length > 26)
                    PrintScreenLabel.Content = ObriTo.Properties.strings.String_UninstallPrinterDriver.Substring(0, 20) + "...";
                else
                    PrintScreenLabel.Content = ObriTo.Properties.strings.String_UninstallPrinterDriver;
                PrintScreenLabel.ToolTip = ObriTo.Properties.strings.String_UninstallPrinterDriver;

                InstallPrinterDriver.IsEnabled = false;
                Refresh(InstallPrinterDriver);
                EventWaitHandle ewh_PrintScreenUninstall = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\RPCPrinterUnInstall");
                ewh_PrintScreenUninstall.Set();
                ewh_PrintScreenUninstall.Set();
            }
        }

        /// <summary>
        /// Toggles the application's main window between normal and maximized. Before maximizing,
        /// it records the current size and position so a restore can use them. The restore branch
        /// reads the saved values back from the INI file.
        /// </summary>
        private void maximizeToolStripMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (this.WindowState == WindowState.Normal)
            {
                // `leftprev` and `topprev` keep the position in memory. The sizes go to App fields
                // and to the "General Settings" section of the INI file.
                App.bRestore = true; leftprev = Left; topprev = Top;
                App.restoreWidth = Convert.ToString(this.Width);
                App.restoreHeight = Convert.ToString(this.Height);
                // The stored maximum width is the primary screen's maximized width minus 8, so
                // 1936 becomes 1928.
                App.maxWidth = Convert.ToString((System.Windows.SystemParameters.MaximizedPrimaryScreenWidth) - 8);
                ini.Write("SuiteRestoreWidth", App.restoreWidth, "General Settings");
                ini.Write("SuiteRestoreHeight", App.restoreHeight, "General Settings");
                ini.Write("SuiteMaxWidth", App.maxWidth, "General Settings");
                // Acts on `Application.Current.MainWindow` rather than `this`. The two must be the
                // same window for the icon swap below to match the real state.
                System.Windows.Application.Current.MainWindow.WindowState = WindowState.Maximized;
                MaximizeIcon.Source = new BitmapImage(new Uri("/Resources/restore-down-icon.png", UriKind.Relative));
                MaximizeIcon.ToolTip = ObriTo.Properties.strings.String_RestoreDown;
            }
            else
            {
                string sRestoreWidth = ini.Read("SuiteRestoreWidth", "General Settings");
                string sRestoreHeight = ini.Read("SuiteRestoreHeight", "General Settings");
                string sMaximizeWidth = ini.Read("SuiteMaxWidth", "General Settings");

                if (App.bRestore == true)
                {
                    if (!String.IsNullOrEmpty(sRestoreWidth) && !String.IsNullOrEmpty(sRestoreHeight))
                    {
                    }
                }
                else
                {
                    this.WindowState = WindowState.Normal;
                    this.Left = Convert.ToDouble(ini.Read("sLeftWindowPoint", "General Settings"));
                    this.Top = Convert.ToDouble(ini.Read("sTopWindowPoint", "General Settings"));
                    if (this.WindowStartupLocation != System.Windows.WindowStartupLocation.CenterScreen)
                        this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                }
                // Both branches end in the normal state with the maximize icon and its tooltip.
                System.Windows.Application.Current.MainWindow.WindowState = WindowState.Normal;
                MaximizeIcon.Source = new BitmapImage(new Uri("/Resources/maximize-icon.png", UriKind.Relative));
                MaximizeIcon.ToolTip = ObriTo.Properties.strings.String_Maximize;
            }
        }

        private void toolStripMenuItem4_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (MaximizeIcon.Source == new BitmapImage(new Uri("/Resources/maximize-icon-hover.png", UriKind.Relative)))
            {
                MaximizeIcon.Source = new BitmapImage(new Uri("/Resources/maximize-icon.png", UriKind.Relative));
            }
            else if (MaximizeIcon.Source == new BitmapImage(new Uri("/Resources/restore-down-icon-hover.png", UriKind.Relative)))
            {
                MaximizeIcon.Source = new BitmapImage(new Uri("/Resources/restore-down-icon.png", UriKind.Relative));
            }
        }

        private void toolStripMenuItem4_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (MaximizeIcon.Source == new BitmapImage(new Uri("/Resources/maximize-icon.png", UriKind.Relative)))
            {
                MaximizeIcon.Source = new BitmapImage(new Uri("/Resources/maximize-icon-hover.png", UriKind.Relative));
            }
            else if (MaximizeIcon.Source == new BitmapImage(new Uri("/Resources/restore-down-icon.png", UriKind.Relative)))
            {
                MaximizeIcon.Source = new BitmapImage(new Uri("/Resources/restore-down-icon-hover.png", UriKind.Relative));
            }
        }

        /// <summary>
        /// Shows a hand cursor over the IP list link unless the window shows the wait cursor.
        /// `Mouse.OverrideCursor` applies to the whole application, so the leave handler has to set
        /// it back.
        /// </summary>
        private void ConfigureForBlockAndAllowIP_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Hand;
        }

        /// <summary>
        /// Sets the override to Arrow rather than clearing it, under the same busy check as on
        /// enter.
        /// </summary>
        private void ConfigureForBlockAndAllowIP_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void ConfigureForBlockAndAllowIP_Click(object sender, RoutedEventArgs e)
        {
            // `ShowDialog` makes the block/allow list window modal, so this handler waits until it
            // closes. `Owner` ties the dialog to this window.
            new BlockAndAllowIPListWindow { Owner = this }.ShowDialog();
        }

        /// <summary>
        /// Pairs the cursor override with the hover image for the close icon. The leave handler
        /// restores both the cursor and the normal image.
        /// </summary>
        private void CloseIcon_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Hand;
            CloseIcon.Source = new BitmapImage(new Uri("/Resources/windows_close-btn-hvr.png", UriKind.Relative));
        }
        private void CloseIcon_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Arrow;
            CloseIcon.Source = new BitmapImage(new Uri("/Resources/windows_close-btn.png", UriKind.Relative));
        }

        /// <summary>
        /// A double-click, or any click with `ClickCount` of 2 or more, toggles between maximized
        /// and normal. The state is read from this window but applied to the application's main
        /// window.
        /// </summary>
        private void DockPanelGrid_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ClickCount >= 2)
            {
                System.Windows.Application.Current.MainWindow.WindowState = this.WindowState == WindowState.Normal ? WindowState.Maximized : WindowState.Normal;
            }
        }

        /// <summary>
        /// Switches the layout between compact and wide at an `ActualWidth` of 530: 500 takes the
        /// compact branch, and 530 or more takes the wide one. Every call writes the mode to the
        /// CompactView section of the INI file, so the flag follows the last size seen.
        /// </summary>
        private void MainScreen_SizeChanged(object sender, SizeChangedEventArgs e)
        {

            RPCSuiteLog.WriteLogFile("Width: "+ this.MainScreen.Width);
            RPCSuiteLog.WriteLogFile("Width: "+ this.MainScreen.ActualWidth);

            // In compact mode the tabs and the Advanced panels change only while `PreferenceGrid`
            // is visible, whereas the wide branch always resets them. A preference grid hidden
            // during a compact resize keeps its wide layout until it is visible at the next
            // resize.
            if (MainWindow.ActualWidth < 530)
            {
                ini.Write("IsEnabled", "1", "CompactView");
                if (PreferenceGrid.Visibility == Visibility.Visible)
                {
                    AdvancedTab.Width = 155;
                    PreferenceTab.Width = 155;

                    // Equal positive left and negative right margins shift the tabs sideways
                    // without shrinking them: 60 in compact mode, 210 in wide mode.
                    PreferenceTab.Margin = new System.Windows.Thickness(60, 0, -60, 0);
                    AdvancedTab.Margin = new System.Windows.Thickness(60, 0, -60, 0);

                    //Preferences 
                    PreferenceContent.Orientation = System.Windows.Controls.Orientation.Vertical;
                    WLBorder.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    WLBorder.Margin = new System.Windows.Thickness(-90, 0, 0, 0);

                    WOLStackPanel.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;

                    //Advanced
                    BlankHostScreenBorder.Margin = new System.Windows.Thickness(0, 5, 150, 0);
                    BlankHostScreenBorder.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    BlankHostScreenStackPanel.Width = 400;

                    PrintScreenBorder.Margin = new System.Windows.Thickness(0, 5, 150, 0);
                    PrintScreenBorder.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    PrintScreenStackPanel.Width = 400;

                    SaveRecordingFiles.Margin = new System.Windows.Thickness(0, 5, 150, 0);
                    SaveRecordingFiles.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    SaveRecordingStackPanel.Width = 400;

                }
                if (FeedbackGrid.Visibility == Visibility.Visible)
                {
                    fbUsername.Width = 350;
                    fbContactNo.Width = 350;
                    fbMsg.Width = 350;
                    // The negative left margin on the feedback panel is offset by a 25 left margin
                    // on each field's container, narrowing the fields to 350 without moving their
                    // left edge.
                    FeebackSpanel.Margin = new System.Windows.Thickness(-25, 70, 0, 0);
                    fbUsername1.Margin = new System.Windows.Thickness(25, 0, 0, 0);
                    fbContactNo1.Margin = new System.Windows.Thickness(25, 0, 0, 0);
                    fbMsg1.Margin = new System.Windows.Thickness(25, 0, 0, 0);
                }
                // Whichever upper grid is showing, compact mode requests the compact one through
                // the `ShowUpperGrid` properties. When neither grid is visible, the properties are
                // left as they are.
                if (UpperGrid.Visibility == Visibility.Visible)
                {
                    ShowUpperGrid = Visibility.Collapsed;
                    ShowUpperGridCompact = Visibility.Visible;
                }
                if (UpperGridCompact.Visibility == Visibility.Visible)
                {
                    ShowUpperGrid = Visibility.Collapsed;
                    ShowUpperGridCompact = Visibility.Visible;
                }
            }
            else
            {
                // The wide branch mirrors the compact one with larger sizes (tabs 195, panels 600,
                // feedback fields 427), stretched alignment and zeroed feedback offsets.
                ini.Write("IsEnabled", "0", "CompactView");
                AdvancedTab.Width = 195;
                PreferenceTab.Width = 195;

                PreferenceTab.Margin = new System.Windows.Thickness(210, 0, -210, 0);
                AdvancedTab.Margin = new System.Windows.Thickness(210, 0, -210, 0);
                //Preferences
                PreferenceContent.Orientation = System.Windows.Controls.Orientation.Horizontal;
                WLBorder.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                WLBorder.Margin = new System.Windows.Thickness(-20, 0, 0, 0);
                WOLStackPanel.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;

                //Advanced
                BlankHostScreenBorder.Margin = new System.Windows.Thickness(150, 5, 150, 0);
                BlankHostScreenBorder.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                BlankHostScreenStackPanel.Width = 600;
                PrintScreenBorder.Margin = new System.Windows.Thickness(150, 5, 150, 0);
                PrintScreenBorder.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                PrintScreenStackPanel.Width = 600;

                SaveRecordingFiles.Margin = new System.Windows.Thickness(150, 5, 150, 0);
                SaveRecordingFiles.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                SaveRecordingStackPanel.Width = 600;
                if (FeedbackGrid.Visibility == Visibility.Visible)
                {
                    fbUsername.Width = 427;
                    fbContactNo.Width = 427;
                    fbMsg.Width = 427;
                    FeebackSpanel.Margin = new System.Windows.Thickness(0, 70, 0, 0);
                    fbUsername1.Margin = new System.Windows.Thickness(0, 0, 0, 0);
                    fbContactNo1.Margin = new System.Windows.Thickness(0, 0, 0, 0);
                    fbMsg1.Margin = new System.Windows.Thickness(0, 0, 0, 0);
                }
                if (UpperGrid.Visibility == Visibility.Visible)
                {
                    ShowUpperGrid = Visibility.Visible;
                    ShowUpperGridCompact = Visibility.Collapsed;
                }
                if (UpperGridCompact.Visibility == Visibility.Visible)
                {
                    ShowUpperGrid = Visibility.Visible;
                    ShowUpperGridCompact = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Loops forever, applying the saved wallpaper each time the named restore-wallpaper event
        /// is signalled. A caller on the UI thread would be blocked, so it belongs on its own
        /// thread. It returns only if the setup before the loop throws.
        /// </summary>
        public void MyRPCRestoreWallPaperWaitMethod()
        {
            try
            {
                EventWaitHandle ewh_RestoreWallpaper = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\RPCRestoreWallpaper");

                // Derives the name of the folder holding the assembly: for `...\Apps\Foo\app.exe`
                // the parent is `...\Apps\Foo` and `lastfld` is Foo. `configfiledir` gets that
                // name appended to the common application data folder only when it matches one of
                // the three listed folder names.
                string i_AssemblyLocation = Assembly.GetExecutingAssembly().Location.ToString().TrimEnd(Path.DirectorySeparatorChar);
                string parentfolderofassembly = i_AssemblyLocation.Substring(0, i_AssemblyLocation.LastIndexOf('\\') + 1).TrimEnd(Path.DirectorySeparatorChar);
                string lastfld = parentfolderofassembly.Substring(parentfolderofassembly.LastIndexOf('\\') + 1);
                String configfiledir = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                switch (lastfld)
                {
                    case "CalvaBex":
                        configfiledir = configfiledir + "\\" + lastfld + "";
                        break;
                    case "CalvaBex Host":
                        configfiledir = configfiledir + "\\" + lastfld + "";
                        break;
                    case "CalvaBex Viewer":
                        configfiledir = configfiledir + "\\" + lastfld + "";
                        break;
                }

                while (true)
                {
                    try
                    {
                        RPCSuiteLog.WriteLogFile("DEBUG_LOG : Wallpaper : Wait event");
                        // Blocks until the event is set, then resets it at once because it is
                        // manual-reset. Without the reset, the next `WaitOne` would return
                        // immediately and the loop would spin. Several Set calls made before the
                        // reset collapse into one pass.
                        ewh_RestoreWallpaper.WaitOne();
                        ewh_RestoreWallpaper.Reset();
                        // The path is reread from the INI file on every signal, so whoever signals
                        // can change it first. An empty value skips the system call.
                        string wallpaperpath = ini.Read("WallPaperPath", "General Settings");

                        if (wallpaperpath.Length != 0)
                        {
                            // A return of 1 or more counts as success. Either outcome is only
                            // logged, and the loop goes back to waiting.
                            if (SystemParametersInfo(SPI_SETDESKWALLPAPER, 0, wallpaperpath, 2) >= 1)
                            {
                                RPCSuiteLog.WriteLogFile("Wallpaper : SystemParametersInfo success!" + wallpaperpath);
                            }
                            else
                            {
                                RPCSuiteLog.WriteLogFile("Wallpaper : SystemParametersInfo failed !!" + wallpaperpath);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // This per-iteration catch keeps the loop alive after any failure inside a
                        // pass, such as an unreadable path value. The outer catch only covers the
                        // setup before the loop.
                        RPCSuiteLog.WriteLogFile("Wallpaper : Exception \n+" + e.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Wallpaper : Exception \n+" + ex.Message);
            }
        }

        /// <summary>
        /// Opens the upgrade page in the default browser. When "Login" in the DesktopIconClick
        /// section is exactly "true", it builds an automatic query from values in RPCSettings.ini.
        /// Any other value, or any exception while building the query, opens the login page
        /// instead.
        /// </summary>
        internal void Upgrade_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string encryptedUser = ini.Read("Login", "DesktopIconClick");
                if (encryptedUser == "true")
                {
                    IniFile ini1;
                    ini1 = new IniFile(@"RPCSettings.ini");
                    // The token comes from the ViewerAT key, and the topic from the key named
                    // after the trimmed username. Both are in the AT section of the second INI
                    // file.
                    string at_value = ini1.Read("ViewerAT", "AT");
                    string uname_value = ini.Read("Username", "DesktopIconClick");
                    string computerid_value = ini1.Read(uname_value.Trim(), "AT");
                    string parameters = "";

                    // Each name and value is URL-encoded separately and joined as
                    // token=…&topic=…&op=upgrade, so special characters in the values cannot break
                    // the query string.
                    parameters = parameters + System.Web.HttpUtility.UrlEncode("token") + "=" + System.Web.HttpUtility.UrlEncode(at_value) + "&" + System.Web.HttpUtility.UrlEncode("topic") + "=" + System.Web.HttpUtility.UrlEncode(computerid_value) + "&" + System.Web.HttpUtility.UrlEncode("op") + "=" + System.Web.HttpUtility.UrlEncode("upgrade");
                    System.Diagnostics.Process.Start("https://www.vendor.example/rpcnew/auto?" + parameters);
                }
                else
                {
                    System.Diagnostics.Process.Start("https://www.vendor.example/rpcnew/login");
                }
            }
            catch(Exception)
            {
                // Any failure, such as a missing username making `Trim` throw, still sends the
                // user to the login page.
                System.Diagnostics.Process.Start("https://www.vendor.example/rpcnew/login");
            }
        }

        /// <summary>
        /// On hover the text turns dark red on a light red background. The leave handler restores a
        /// brighter red on white, and the cursor follows the same busy check as the other handlers.
        /// </summary>
        internal void Upgrade_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Upgrade.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 186, 44, 44));
            Upgrade.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 196, 196));
            if (this.Cursor != Cursors.Wait)
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
        }

        internal void Upgrade_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Upgrade.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 70, 82));
            Upgrade.Background = System.Windows.Media.Brushes.White;
            if (this.Cursor != Cursors.Wait)
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// Tints the label text light blue while hovered; the leave handler sets it back to opaque
        /// white.
        /// </summary>
        private void LoggedInLabel_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            LoggedInLabel.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 170, 220, 255));
        }

        private void LoggedInLabel_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            LoggedInLabel.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 255, 255));
        }

        /// <summary>
        /// Acts only when the sender is an Image. For any other sender the handler does nothing.
        /// </summary>
        private void PersonalKeyButton_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (sender is System.Windows.Controls.Image)
                (sender as System.Windows.Controls.Image).Source = new BitmapImage(new Uri("/Resources/key-icon-hover.png", UriKind.Relative));
        }

        private void PersonalKeyButton_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (sender is System.Windows.Controls.Image)
                (sender as System.Windows.Controls.Image).Source = new BitmapImage(new Uri("/Resources/key-icon.png", UriKind.Relative));
        }

        /// <summary>
        /// Same image swap as the personal key button, for the self key button.
        /// </summary>
        private void SelfPersonalKeyButton_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (sender is System.Windows.Controls.Image)
                (sender as System.Windows.Controls.Image).Source = new BitmapImage(new Uri("/Resources/key-icon-hover.png", UriKind.Relative));
        }

        private void SelfPersonalKeyButton_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (sender is System.Windows.Controls.Image)
                (sender as System.Windows.Controls.Image).Source = new BitmapImage(new Uri("/Resources/key-icon.png", UriKind.Relative));
        }
       
        /// <summary>
        /// Sets `DisableContextMenu` while the pointer is over the file transfer element, and the
        /// leave handler clears it. This happens alongside the icon swap and the cursor override.
        /// </summary>
        private void FTBorder_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            DisableContextMenu = true;
            if (sender is System.Windows.Controls.Image)
                (sender as System.Windows.Controls.Image).Source = new BitmapImage(new Uri("/Resources/filetransfer_hover.png", UriKind.Relative));
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Hand;
        }

        private void FTBorder_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            DisableContextMenu = false;
            if (sender is System.Windows.Controls.Image)
                (sender as System.Windows.Controls.Image).Source = new BitmapImage(new Uri("/Resources/filetransfer.png", UriKind.Relative));
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Arrow;
        }

        /// <summary>
        /// Shows the hand cursor only while the instant access grid or the remote computer grid is
        /// visible. The leave handler resets to Arrow without that check.
        /// </summary>
        private void LoggedInListViewSelect_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (ProvideInstantAccessGrid.Visibility == Visibility.Visible || AccessRemoteComputerGrid.Visibility == Visibility.Visible)
            {
                if (this.Cursor != Cursors.Wait)
                    Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void LoggedInListViewSelect_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Arrow;
        }

        /// <summary>
        /// Fetches the user's groups from the web API and maps each entry to a `GroupNameID`. Any
        /// exception counts as a failed attempt and is retried after 5 seconds, up to 5 attempts,
        /// before being logged. A "NO INTERNET" response or a status other than OK ends at once
        /// with the list built so far.
        /// </summary>
        public static List<GroupNameID> FetchGroupsWithHostList(string sUserName)
        {
            ServerCommunicator sc = new ServerCommunicator();
            List<GroupNameID> returnList = new List<GroupNameID>();
            string response = string.Empty;
            int retryLimit = 0;
            while (true)
            {
                try
                {
                    // `ServerCommunicator` builds the request payload from the username and the
                    // "GroupDetails" operation; the other arguments are empty.
                    string info = sc.GetAESGCMEncryption("", sUserName, "", "", "GroupDetails", "");
                    /***************** Web API Call ************************/
                    string url = "https://web1.vendor.example/rpcnew/api/v1/computer/groups"; // rpc group
                    // `HTTPHelper` fills `response` by reference. The literal "NO INTERNET" skips
                    // parsing without a retry.
                    HTTPHelper(url, "GET", info, ref response);
                    if (response != "NO INTERNET")
                    {
                        JavaScriptSerializer jsSerializer = new JavaScriptSerializer();
                        // Raising `MaxJsonLength` to `Int32.MaxValue` stops the serializer's
                        // length limit from rejecting large group lists.
                        jsSerializer.MaxJsonLength = System.Int32.MaxValue;
                        // A JSON object deserializes to a string-keyed dictionary, so enumerating
                        // it yields key/value pairs. A response whose top level is not an object
                        // fails in the loop below and counts as a failed attempt.
                        ICollection resultObjects = jsSerializer.DeserializeObject(response) as ICollection;
                        // Declare Main key variables 
                        string sstatus = string.Empty;
                        object oMessage = new object();
                        int messageCount = 0;
                        string messageText = string.Empty;

                        foreach (KeyValuePair<string, object> entry in resultObjects)
                        {
                            // Keys are matched case-insensitively through `ToLower`. "message"
                            // must be a JSON array, or the cast throws.
                            if (entry.Key.ToLower() == "status")
                            {
                                sstatus = entry.Value.ToString();
                            }
                            else if (entry.Key.ToLower() == "message")
                            {
                                oMessage = entry.Value;
                                messageCount = ((object[])entry.Value).Length;
                                messageText = oMessage.ToString();
                            }
                        }

                        // Only an exact "OK" status produces entries; an empty message array
                        // returns an empty list.
                        if (sstatus == "OK")
                        {
                            if (messageCount > 0)
                            {
                                for (int i = 0; i < messageCount; i++)
                                {
                                    GroupNameID oGroupListDataModel = new GroupNameID();
                                    object group = ((object[])oMessage)[i];
                                    object team_id = new object();
                                    object team_computer = new object();
                                    object team_user = new object();
                                    object team_name = new object();

                                    // Each field is copied only when its key exists, so missing
                                    // keys keep the model's default. Values go through `ToString`,
                                    // so a numeric `team_id` of 7 becomes "7". A key present with
                                    // a null value makes `ToString` throw, which counts as a
                                    // failed attempt.
                                    if (((Dictionary<string, object>)group).TryGetValue("team_id", out team_id))
                                    {
                                        oGroupListDataModel.team_id = team_id.ToString();
                                    }
                                    if (((Dictionary<string, object>)group).TryGetValue("team_computer", out team_computer))
                                    {
                                        oGroupListDataModel.team_computer = team_computer.ToString();
                                    }
                                    if (((Dictionary<string, object>)group).TryGetValue("team_user", out team_user))
                                    {
                                        oGroupListDataModel.team_user = team_user.ToString();
                                    }
                                    if (((Dictionary<string, object>)group).TryGetValue("team_name", out team_name))
                                    {
                                        oGroupListDataModel.team_name = team_name.ToString();
                                    }
                                    returnList.Add(oGroupListDataModel);

                                }
                                
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Attempts one to four that fail sleep and continue. The fifth failure brings
                    // `retryLimit` to 5, which is logged before falling through to the break, so
                    // at most 20 seconds are spent sleeping.
                    retryLimit++;
                    if (retryLimit < 5)
                    {
                        System.Threading.Thread.Sleep(5000);
                        continue;
                    }
                    RPCSuiteLog.WriteLogFile("Exception @ FetchGroupsWithHostList [" + ex.ToString() + "]");
                }
                // Every outcome that isn't retried reaches this break, so the loop runs once on
                // success.
                break;
            }
            return returnList;
        }
        /// <summary>
        /// Builds the combined group tree from the two group lists in `CommonFunctions.ListHelper`.
        /// The merge runs synchronously on the UI dispatcher. After it, group names are stamped on
        /// groups and children, default names are mapped for non-enterprise plans, and saved
        /// selections are applied. With no current Application or dispatcher, the merge is skipped
        /// and the later steps run on an empty list.
        /// </summary>
        public List<GroupListDataModel> GetCompleteObs()
        {
            List<GroupListDataModel> SortedGroups = new List<GroupListDataModel>();
            try
            {
                // `Invoke` waits until the delegate finishes on the UI thread, so `SortedGroups`
                // is complete before the code after this try runs. An exception inside the
                // delegate surfaces here and is logged by the catch below.
                System.Windows.Application.Current?.Dispatcher?.Invoke(new Action(() =>
                {
                    GroupListDataModel[] GLOrderedMyGroupsET = null;
                    GroupListDataModel[] GLOrderedMyGroupsHET = null;

                    // move all my groups to one list for easy processing
                    try
                    {
                        // Groups are sorted by `group_name` with `AlphanumericComparator`. An
                        // exception here is swallowed and leaves the array null.
                        GLOrderedMyGroupsET = CommonFunctions.ListHelper.MyGroupList.OrderBy(x => x.group_name, new TaskScheduler.AlphanumericComparator()).ToArray();
                    }
                    catch { }
                    // Tags every entry of the activity client list with the ACTLIVITY category.
                    CommonFunctions.gActivitylocalcientlist.ToList().ForEach(x => x.eGroupsCatagory = ((int)(SourceType.ACTLIVITY)));

                    try
                    {
                        GLOrderedMyGroupsHET = CommonFunctions.ListHelper.MyGroupHostList.OrderBy(x => x.group_name, new TaskScheduler.AlphanumericComparator()).ToArray();
                    }
                    catch { }

                    // A host group is copied into the result when the group of the same name in
                    // `MyGroupList` has a child matching a child of any host group by
                    // `team_Key_ID` and `group_name`. For example, group A in both lists, whose
                    // child "x" with key 3 also appears under some host group, yields a copy of
                    // host group A.
                    foreach (var group1 in GLOrderedMyGroupsET)
                    {
                        foreach (var group in group1.Children)
                        {
                            foreach (var Allgroup in GLOrderedMyGroupsHET)
                            {
                                foreach (var AllChildgroup in Allgroup.Children)
                                {
                                    if ((group.team_Key_ID == AllChildgroup.team_Key_ID) && (group.group_name == AllChildgroup.group_name))
                                    {
                                        foreach (var subgroup in GLOrderedMyGroupsHET)
                                        {
                                            if ((subgroup.group_name == group1.group_name))
                                            {
                                                // The copy keeps the host group's name, id, key and
                                                // selection. Its children are ordered by
                                                // `computer_name` with the alphanumeric comparator.
                                                var Allsgroup = new GroupListDataModel()
                                                {
                                                    group_name = subgroup.group_name,
                                                    computer_id = subgroup.computer_id,
                                                    team_Key_ID = subgroup.team_Key_ID,
                                                    IsSelected = subgroup.IsSelected,
                                                    Children = new System.Collections.ObjectModel.ObservableCollection<GroupListDataModel>(subgroup.Children.OrderBy(x => x.computer_name, new TaskScheduler.AlphanumericComparator()))
                                                };
                                                foreach (var allchild in Allsgroup.Children)
                                                {
                                                    allchild.eGroupsCatagory = ((int)(SourceType.ACTLIVITY));
                                                }
                                                // Each extra matching child rebuilds the copy.
                                                // `Contains` decides what counts as already present,
                                                // using `GroupListDataModel` equality.
                                                if (!SortedGroups.Contains(Allsgroup)) SortedGroups.Add(Allsgroup);


                                            }

                                        }

                                    }
                                }
                            }
                        }
                    }

                    // When the merge produced anything, the host groups with `computer_id` "G0"
                    // and "New group" are folded in. If a result group already has that id, it
                    // gains the host group's children that have an empty `computer_id` and a
                    // `computer_name` not yet present. Otherwise the whole host group is added.
                    if (SortedGroups.Count > 0 && SortedGroups != null)
                        foreach (var group11 in CommonFunctions.ListHelper.MyGroupHostList)
                        {
                            //G0
                            if (group11.computer_id == "G0")
                            {
                                // Example: result G0 has children a and b, and host G0 has a and c
                                // with empty ids plus d with an id set. Only c is appended.
                                GroupListDataModel child = SortedGroups.Where((sm => sm.computer_id == "G0")).Select(z => z).FirstOrDefault();
                                if (child != null)
                                    group11.Children.Where(x => !child.Children.Select(y => y.computer_name).Contains(x.computer_name) && (x.computer_id == "")).ToList().ForEach(z => child.Children.Add(z));
                                else
                                    SortedGroups.Add(group11);
                            }
                            //New
                            if (group11.computer_id == "New group")
                            {
                                GroupListDataModel child = SortedGroups.Where((sm => sm.computer_id == "New group")).Select(z => z).FirstOrDefault();
                                if (child != null)
                                    group11.Children.Where(x => !child.Children.Select(y => y.computer_name).Contains(x.computer_name) && (x.computer_id == "")).ToList().ForEach(z => child.Children.Add(z));
                                else
                                    SortedGroups.Add(group11);

                            }
                        }
                }));
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Error in getGroups2 ,Error :" + ex.ToString());
            }

            // The plan type is compared with "enterprise" exactly. Any other value applies
            // `MapDefaultGroupName` to the merged list.
            if (GetUserPlanTye() != "enterprise")
            {
                MapDefaultGroupName(SortedGroups);
            }

            try
            {
                // Each group and each child gets the owning group's name in `CurrentGroupName`,
                // and then selections are mapped. Errors in either step are logged, and the list
                // is still returned.
                SortedGroups.ToList().ForEach(x =>
                                {
                                    x.Children.ToList().ForEach(y => y.CurrentGroupName = x.group_name);
                                    x.CurrentGroupName = x.group_name;
                                });

                MapSelectedGroups(SortedGroups);
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Mapping Selection Error at GetGroup " + ex.Message);
            }

            return SortedGroups;
        }
    }
}
