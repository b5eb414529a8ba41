/*
 * A WPF popup that shows a title and a message, then reshapes its buttons according to the
 * operation kind passed in. Acknowledgement-only kinds hide OK and turn Cancel into a default OK
 * button, while confirmation kinds only relabel the OK button. When the window is modal, the
 * button handlers and the Closing handler set DialogResult, so the caller gets true for
 * acknowledge or confirm and false otherwise; when it is modeless, they only close the window. The
 * DisableNow kind runs the host disable on a separate STA thread, and that thread closes the
 * window through the dispatcher when the work is done.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

namespace GalviRio
{
    public partial class RPCMsgBox : Window
    {
        /// <summary>
        /// Set once in the constructor and read later by btnOK_Click and the drag handler to pick
        /// kind-specific behaviour.
        /// </summary>
        public RPCMessageBoxOperation MessageBoxType;

        /// <summary>
        /// True when the caller opened the window with ShowDialog; WPF only allows DialogResult on
        /// a modal window, so every assignment to it below is guarded by this flag.
        /// </summary>
        private bool IsShowDialog;

        /// <summary>
        /// initialize the component and its values.
        /// </summary>
        public RPCMsgBox(string titleMsg, string displayMsg, bool isShowDialog, RPCMessageBoxOperation operationType)
        {
            try
            {
                // This switches rendering to software for the whole process, not only for this
                // window, and it runs before the visual tree is built.
                RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;

                // Must run before any named element such as tbMsgBoxTitle is touched, because
                // those fields are still null until then.
                InitializeComponent();

                IsShowDialog = isShowDialog;
                MessageBoxType = operationType;
                tbMsgBoxTitle.Text = titleMsg;
                tbMessage.Text = displayMsg; 

                // Kinds not listed in any case keep the button labels and styles defined in XAML.
                switch (MessageBoxType)
                {
                    // For acknowledgement-only kinds, Cancel is relabelled String_OK and made the
                    // default button so Enter triggers it; since btnCancel_Click compares its
                    // label with String_OK, this makes it return true in modal mode.
                    case RPCMessageBoxOperation.WhiteboardError:                 
                    case RPCMessageBoxOperation.EndsessionConfirmationPopup:                    
                    case RPCMessageBoxOperation.Filevault:
                    case RPCMessageBoxOperation.CancelledAccount:                    
                    case RPCMessageBoxOperation.RemoveHostFailed:
                    case RPCMessageBoxOperation.WOLSelectMediator:
                    case RPCMessageBoxOperation.Shortcut:
                    case RPCMessageBoxOperation.LogOutInvalidToken:
                    case RPCMessageBoxOperation.FileTransferError:
                    case RPCMessageBoxOperation.FileTransferPolicyError:
                    case RPCMessageBoxOperation.ChatError:
                    case RPCMessageBoxOperation.CannotConnectNotAvailable :
                    case RPCMessageBoxOperation.CannotConnectIdleTimeOut:
                    case RPCMessageBoxOperation.CannotConnectOldSchHost:
                    case RPCMessageBoxOperation.VirtualDisplay2Monitors:
                    case RPCMessageBoxOperation.SendToMsgBox:
                    case RPCMessageBoxOperation.PolicyError:
                         btnOK.Visibility = Visibility.Collapsed;
                        btnCancel.Content = GalviRio.Properties.strings.String_OK;
                        btnCancel.IsDefault = true; 
                        btnCancel.Style = (Style)Application.Current.Resources["PopupWindowOKButtonStyle"];
                        break;

                    // Same single-button layout as above, but the title-bar close button and the
                    // taskbar entry are also hidden, leaving the relabelled Cancel button as the
                    // visible way out.
                    case RPCMessageBoxOperation.PasswordChanged:
                        btnOK.Visibility = Visibility.Collapsed;
                        btnCancel.Content = GalviRio.Properties.strings.String_OK;
                        btnClose.Visibility = Visibility.Collapsed;
                        btnCancel.IsDefault = true; 
                        btnCancel.Style = (Style)Application.Current.Resources["PopupWindowOKButtonStyle"];
                        this.ShowInTaskbar = false;
                        break;

                    // For confirmation kinds only OK's text changes; Cancel keeps its XAML label
                    // and still yields false.
                    case RPCMessageBoxOperation.ClearCredentialsOfHost:
                    case RPCMessageBoxOperation.ClearCredentialsOfAllHosts:                        
                        btnOK.Content = GalviRio.Properties.strings.Strings_ClearCred;
                        break;

                    case RPCMessageBoxOperation.DisableNow:                        
                        btnOK.Content = GalviRio.Properties.strings.Disable;
                        break;

                    case RPCMessageBoxOperation.TrayExit:
                        btnOK.Content = GalviRio.Properties.strings.String_Exit;
                        break;

                    case RPCMessageBoxOperation.RemovePersonalKey:
                        btnOK.Content = GalviRio.Properties.strings.String_Remove;
                        break;

                    case RPCMessageBoxOperation.DesktopShortcutReplace:
                        btnOK.Content = GalviRio.Properties.strings.String_Replace;
                        break;
                }
            }
            catch (Exception ex)
            {
                // Exceptions here are logged and swallowed, so the window can still be shown with
                // only part of this setup applied.
                Log.WriteLogFile("E @ RPCMsgBox : " + ex.ToString());
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Closing through the title-bar button always means "no" for a modal caller.
                if (IsShowDialog)
                {
                    this.DialogResult = false;
                }
                this.Close();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ RPCMsgBox - btnClose_Click : " + ex.ToString());
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (IsShowDialog)
                {
                    // The result is decided by the button's current label: String_OK gives true
                    // and String_Cancel gives false. Any other label leaves DialogResult null,
                    // which the Closing handler then turns into false.
                    if (btnCancel.Content.ToString() == GalviRio.Properties.strings.String_OK)
                    {
                        this.DialogResult = true;
                    }
                    else if (btnCancel.Content.ToString() == GalviRio.Properties.strings.String_Cancel)
                    {
                        this.DialogResult = false;
                    }
                }
                this.Close();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ RPCMsgBox - btnCancel_Click : " + ex.ToString());
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (IsShowDialog)
                {
                    this.DialogResult = true;
                }

                // For DisableNow there is no Close call here; the window is closed by
                // DisableNowOperation only after the disable work has run.
                if (MessageBoxType == RPCMessageBoxOperation.DisableNow)
                {
                    Mouse.OverrideCursor = Cursors.Wait;

                    Thread ptDisable = new Thread(() =>
                    {
                        DisableNowOperation();
                    });
                    // Gives the worker thread an STA apartment, which WPF objects used on that
                    // thread require.
                    ptDisable.SetApartmentState(ApartmentState.STA);
                    ptDisable.Start();                 
                }
                else
                {
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ RPCMsgBox - btnOK_Click : " + ex.ToString());
            }
        }

        private void RPCMsgBoxWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                if (IsShowDialog)
                {
                    // Guarantees that a modal caller never receives null: any close path that set
                    // no result, such as the system menu, yields false.
                    if (this.DialogResult == null)
                    {
                        this.DialogResult = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ RPCMsgBoxWindow_Closing : " + ex.ToString());
            }
        }

        private void RPCMsgBoxWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Dragging is allowed for four specific kinds, or for any kind when IsRegularHost
                // returns true. DragMove throws if the left button is no longer pressed, and that
                // exception is caught below.
                if (MessageBoxType == RPCMessageBoxOperation.WhiteboardError || MessageBoxType == RPCMessageBoxOperation.FileTransferError || MessageBoxType == RPCMessageBoxOperation.ChatError || MessageBoxType == RPCMessageBoxOperation.SendToMsgBox || RemotePCMainUI.GetInstance.IsRegularHost())
                {
                    this.DragMove();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ RPCMsgBoxWindow_MouseLeftButtonDown : " + ex.ToString());
            }
        }

        private void DisableNowOperation()
        {
            try
            {
                Log.WriteLogFile("DisableNow Ok Start");
                RemotePCMainUI.GetInstance.DisableHost(DeactivateHostSystem.DisableNow);
                RemotePCMainUI.GetInstance.ClearCursor();
                Log.WriteLogFile("DisableNow Ok End");
                // Runs on the worker thread, so Close is marshalled to the UI thread with Invoke;
                // the null-conditionals skip it when there is no current application or
                // dispatcher.
                Application.Current?.Dispatcher?.Invoke(new Action(() => { this.Close(); }));
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ DisableNowOperation : " + ex.ToString());
            }
        }
    }
}
