using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GalviRio
{
    /// <summary>
    /// The OK flow of the host and group dialogs (GroupOperations, ShareComputer, MoveHost,
    /// HostOperations): the web request runs on an STA thread while the buttons are disabled and
    /// the wait cursor shows.
    /// </summary>
    internal static class DialogRequest
    {
        /// <summary>
        /// Runs request; when it succeeded (or closeOnFailure is set), onClose gets its result and
        /// the dialog closes with it as DialogResult. Else txtError shows the error and the buttons
        /// are enabled again.
        /// </summary>
        internal static void Run(Window dialog, UIElement[] buttons, TextBlock txtError, Func<bool> request, Action<bool> onClose = null, bool closeOnFailure = false)
        {
            foreach (UIElement button in buttons)
                button.IsEnabled = false;
            Mouse.OverrideCursor = Cursors.Wait;
            Thread requestThread = new Thread(() =>
            {
                bool isDone = request();
                dialog.Dispatcher.Invoke(() =>
                {
                    Mouse.OverrideCursor = null;
                    if (isDone || closeOnFailure)
                    {
                        onClose?.Invoke(isDone);
                        dialog.DialogResult = isDone;
                        dialog.Close();
                    }
                    else
                    {
                        txtError.Text = Properties.strings.String_UnableToError;
                        txtError.Visibility = Visibility.Visible;
                        foreach (UIElement button in buttons)
                            button.IsEnabled = true;
                    }
                });
            });
            requestThread.SetApartmentState(ApartmentState.STA);
            requestThread.Start();
        }
    }
}
