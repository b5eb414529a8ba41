/*
 * Dialog that sets, changes or removes this machine's personal key; the edit wording and the
 * Remove button appear only for the two edit operations. Set validates the new key and its
 * confirmation through the main window, stores the key with UpdatePersonalKey, sets the host
 * item's Flag1 to "1" and shows a success notification. Remove asks for confirmation, stores an
 * empty key and sets Flag1 to "0". Both close with DialogResult true, and Cancel closes without
 * setting it.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace GalviRio.PopUpWindows
{
    /// <summary>
    /// Sets, changes or removes the personal key of this machine as a host. The key is stored
    /// through RemotePCMainUI.UpdatePersonalKey, which writes the ini files and tells the
    /// service; removing it goes back to the default key.
    /// </summary>
    public partial class PersonalKey : Window
    {
        private readonly ContextMenuMachineOperation operation;

        private readonly RemoteHostModel hostItem;

        public PersonalKey(ContextMenuMachineOperation personalKeyOperation, RemoteHostModel host)
        {
            RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
            InitializeComponent();
            operation = personalKeyOperation;
            hostItem = host;
            // Only EditPersonalKey and EditUserPersonalKey count as edits; any other operation
            // gets the set-key title, an OK button and no Remove button.
            bool isEdit = operation == ContextMenuMachineOperation.EditPersonalKey || operation == ContextMenuMachineOperation.EditUserPersonalKey;
            PersonalKeyTitle.Text = isEdit ? Properties.strings.String_ChangePK : Properties.strings.String_SetPersonalKey;
            SetButton.Content = isEdit ? Properties.strings.String_Edit : Properties.strings.String_OK;
            RemoveButton.Visibility = isEdit ? Visibility.Visible : Visibility.Collapsed;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            NewHKey.Focus();
        }

        private void SetButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string errorMsg = string.Empty;
                PreConfiguration errorType = PreConfiguration.None;
                // On failure, errorMsg fills the error text. Focus goes to the confirmation box
                // when errorType is ConfirmHostKey and to the new key box for any other type.
                if (!RemotePCMainUI.GetInstance.ValidatePersonalKey(NewHKey.Password, ConfirmNewHKey.Password, ref errorMsg, ref errorType, true))
                {
                    Error.Text = errorMsg;
                    if (errorType == PreConfiguration.ConfirmHostKey)
                        ConfirmNewHKey.Focus();
                    else
                        NewHKey.Focus();
                    return;
                }
                // The key is stored only after validation passes, and Flag1 records on the host
                // item that a key is now set.
                RemotePCMainUI.GetInstance.UpdatePersonalKey(NewHKey.Password);
                hostItem.Flag1 = "1";
                Log.WriteLogFile("PersonalKey : " + operation + " done for " + hostItem.HostName);
                CommonMethods.GetInstance.DisplayNotification(Properties.strings.String_SUCCESS, true);
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                // After an exception the window stays open and Flag1 keeps its previous value.
                Log.WriteLogFile("PersonalKey : E @ SetButton_Click : " + ex.ToString());
            }
        }

        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Declining the confirmation leaves the key, Flag1 and the window as they were.
                if (!CommonMethods.GetInstance.ShowMessageBoxDialogWindow(string.Format(Properties.strings.String_Confirmation, ProductInfo.Name), Properties.strings.String_AreYouSure, RPCMessageBoxOperation.RemovePersonalKey))
                {
                    return;
                }
                // An empty string is the value handed to UpdatePersonalKey for a removal.
                RemotePCMainUI.GetInstance.UpdatePersonalKey(string.Empty);
                hostItem.Flag1 = "0";
                Log.WriteLogFile("PersonalKey : personal key removed for " + hostItem.HostName);
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("PersonalKey : E @ RemoveButton_Click : " + ex.ToString());
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
