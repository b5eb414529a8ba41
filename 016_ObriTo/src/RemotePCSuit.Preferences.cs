/*
 * Handles the preferences side of the main window: a modal rename-computer dialog, signalling of a
 * global named event, hover and click handling for the back button, a digits-only input filter,
 * and saving option check boxes to the ini file. Each Update method reads one control and writes
 * "1" or "0" under a fixed key and section. PreferenceSaveClick runs four of them and then forces
 * CheckUDP to "0". Shared state is the ini object, the RenameComputer dialog field and the _Handle
 * event handle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Net.NetworkInformation;
using WebSocketSharp;
using WebSocketSharp.Net;
using System.ServiceProcess;

namespace ObriTo
{
    public partial class RemotePCSuit : Window , System.ComponentModel.INotifyPropertyChanged
    {

        /// <summary>
        /// Shows the dialog modally and dims the parent to 0.3 opacity until it closes. The result
        /// parameter receives the dialog's message. The return value is the new computer name on
        /// "success", "failed" on "failed", and an empty string for any other message.
        /// </summary>
        public string ChangeComputerName(Window parent, string lastComputerName,string error,ref string result)
        {
            string Result = string.Empty;
            RenameComputer = new HostDescForAutoEnable(lastComputerName, error);

            RenameComputer.ShowInTaskbar = false;
            // With no parent, the dialog centres on the screen and gets its own taskbar entry.
            if (parent == null)
            {
                RenameComputer.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                RenameComputer.ShowInTaskbar = true;
            }
            else
            {

                // A minimized owner cannot provide a centring position, so the dialog is centred
                // on the screen but is still owned by the parent.
                if (parent.WindowState == WindowState.Minimized)
                {
                    RenameComputer.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    RenameComputer.Owner = parent;
                    parent.Opacity = 0.3;
                }
                else
                {
                    RenameComputer.Owner = parent;
                    RenameComputer.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    parent.Opacity = 0.3;
                }
            }
           

            RenameComputer.ShowDialog();
            result = RenameComputer.message;
            if (result == "success")
            {
                Result = RenameComputer.computerName;
            }
            else if (result == "failed")
            {
                Result = "failed";
            }
                        // Restores the opacity lowered above. This runs only after ShowDialog
                        // returns.
                        if (parent != null)
                parent.Opacity = 1;

            return Result;
        }
        public void SetEventForDisable()
        { 
         
            // Creates, or opens if it already exists, a manual-reset event in the Global namespace
            // that starts nonsignaled, then sets it. The zero-timeout wait returns at once without
            // blocking before the handle is closed.
            _Handle = CreateEvent(_Attributes, true, false, "Global\\RemotePCStartEvent1");
            if (_Handle != IntPtr.Zero)
            {
                SetEvent(_Handle);
            }

            WaitForSingleObject(_Handle, 0);

            CloseHandle(_Handle);
        }

        public void StartRemotePCService()
        {
            // Records ServiceStarted in the ini file before signalling the shared start event.
            ini.Write("ServiceStarted", "1", "General Settings");

            _Handle = CreateEvent(_Attributes, true, false, "Global\\RemotePCStartEvent1");
            if (_Handle != IntPtr.Zero)
            {
                SetEvent(_Handle);

            }

            WaitForSingleObject(_Handle, 0);

            CloseHandle(_Handle);
        }




        private void Image_MouseEnter_1(object sender, MouseEventArgs e)
        {
            // Leaves the cursor alone while the window shows the wait cursor, so a busy state is
            // not hidden.
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
            BackFromConfigure.Source = new BitmapImage(new Uri("/Resources/back_btn_hover.png", UriKind.Relative));

            // The tooltip names the list the user came from, taken from the List value 0 to 3. Any
            // other value keeps the previous tooltip.
            if (ini.Read("List", "General Settings") == "0")
            {
                ConfigureBackButton.ToolTip = "Back to Always-ON Remote Access";
                BackFromConfigure.ToolTip = "Back to Always-ON Remote Access";
            }
            else if (ini.Read("List", "General Settings") == "1")
            {
                ConfigureBackButton.ToolTip = "Back to Online Computers";
                BackFromConfigure.ToolTip = "Back to Online Computers";
            }
            else if (ini.Read("List", "General Settings") == "2")
            {
                ConfigureBackButton.ToolTip = "Back to In Session Computers";
                BackFromConfigure.ToolTip = "Back to In Session Computers";
            }
            else if (ini.Read("List", "General Settings") =="3")
            {
                ConfigureBackButton.ToolTip = "Back to Offline Computers";
                BackFromConfigure.ToolTip = "Back to Offline Computers";
            }
            
        }

        private void Image_MouseLeave_1(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
            BackFromConfigure.Source = new BitmapImage(new Uri("/Resources/back_btn.png", UriKind.Relative));
        }

        private void BackFromConfigure_MouseDown(object sender, MouseButtonEventArgs e)
        {
            GeneralRefreshForXaml();
            ComputerListRefresh();
        }
        private void NumericOnly(object sender, TextCompositionEventArgs e)
        {
            // IsTextNumeric returns true when the text contains a non-digit. Handled is then set
            // to true, marking that input as consumed. For example, "7" gives false and "a" gives
            // true.
            e.Handled = IsTextNumeric(e.Text);
        }

        private static bool IsTextNumeric(string str)
        {
            Regex reg = new Regex("[^0-9]");
            return reg.IsMatch(str);
        }
        private void UpdateInactivityTimeout(string inactivityTime)
        {
            try
            {
                // A blank entry or a value below 1 falls back to 30, so "0" is saved as "30".
                // Non-numeric text such as "abc" makes int.Parse throw FormatException, and then
                // nothing is written.
                if (inactivityTime == "" || (int.Parse(inactivityTime) < 1)) inactivityTime = "30";
                ini.Write("Inactivity", inactivityTime, "General Settings");
            }
            catch (FormatException)
            {
            }


        }
        private void UpdateWallpaperRemoval()
        {
            if (removeWPCheck.IsChecked == true)
            {
                ini.Write("RemoveWallpaper", "1", "General Settings");
            }
            else
            {
                ini.Write("RemoveWallpaper", "0", "General Settings");
            }
        }
        private void UpdateDisableAero()
        {
            if (aeroCheck.IsChecked == true)
            {
                ini.Write("DisableAero", "1", "General Settings");
            }
            else
            {
                ini.Write("DisableAero", "0", "General Settings");
            }

        }
        private void UpdateFontSmoothing()
        {
            if (checkBoxFont.IsChecked == true)
            {
                ini.Write("FontSmothing", "1", "General Settings");
            }
            else
            {
                ini.Write("FontSmothing", "0", "General Settings");
            }

        }

        private void UpdateLANEnable()
        {
            // Only true or false are acted on. An indeterminate (null) check box writes nothing
            // and logs nothing.
            if (enableLanCombo.IsChecked == true)
            {
                ini.Write("EnableLan", "1", "Network Settings");
                RPCSuiteLog.WriteLogFile("^^^Enable Lan checked");
            }
            else if (enableLanCombo.IsChecked == false)
            {
                ini.Write("EnableLan", "0", "Network Settings");
                RPCSuiteLog.WriteLogFile("^^^Enable Lan Unchecked");
            }
        }


        private void UpdateRememberKey()
        {
            if (RemberHostKey.IsChecked == true)
            {
                ini.Write("RememberKey", "1", "Advanced Settings");
            }
            else if (RemberHostKey.IsChecked == false)
            {
                ini.Write("RememberKey", "0", "Advanced Settings");
                // Unchecking also clears the stored HostKey on every child of every group in the
                // host list, so no host keys stay in memory.
                Ent_ObsColGrpHostListData.ToList().ForEach(x =>
                    {
                        x.Children.ToList().Where(y => y.HostKey != string.Empty).ToList().ForEach(z =>
                            {
                                if (z.HostKey != string.Empty)
                                    z.HostKey = string.Empty;
                            });
                    });
            }
        }


        private void UpdateSetCursor()
        {
            if (SetCursor.IsChecked == true)
            {
                ini.Write("CursorIcon", "1", "Advanced Settings");
            }
            else if (SetCursor.IsChecked == false)
            {
                ini.Write("CursorIcon", "0", "Advanced Settings");
            }
        }

        private void UpdateHWAcclr()
        {
            // Before Windows 7 neither key is written. Otherwise viewer and host hardware
            // acceleration are always saved with the same value.
            if (App.IsWindows7orAbove)
            {
                if (HWAcclr.IsChecked == true)
                {
                    ini.Write("ViewerHW", "1", "Advanced Settings");
                    ini.Write("HostHW", "1", "Advanced Settings");
                }
                else
                {
                    ini.Write("ViewerHW", "0", "Advanced Settings");
                    ini.Write("HostHW", "0", "Advanced Settings");
                }
            }
        }
        private void UpdateToolBar()
        {
        }

        private void UpdateRDPFlag()
        {
            if (ConnectViaRDP.IsChecked == true)
            {
                ini.Write("ConnectViaRDP", "1", "General Settings");
            }
            else
            {
                ini.Write("ConnectViaRDP", "0", "General Settings");
            }
        }

        private void UpdateAutoUpdate()
        {

            // Always writes "1", whatever the state of any control.
            ini.Write("AutoUpdate", "1", "Advanced Settings");
        }

        private void UpdateLockOnSessionEnd()
        {
          
        }


        private void PreferenceSaveClick()
        {
            // Only these four settings are saved here. CheckUDP is reset to "0" every time
            // preferences are saved.
            UpdateWallpaperRemoval();
            UpdateDisableAero();
            UpdateFontSmoothing();
            UpdateLANEnable();
            ini.Write("CheckUDP", "0", "Advanced Settings");
        }

    }
}
