/*
 * One dialog serves all three group operations: the operation given to the constructor picks the
 * web call, while UpdateRenameGroupDetails or UpdateDeleteGroupDetails, called after construction,
 * set the group acted on and the wording. OK validates locally, then hands PostGroupOperation to
 * DialogRequest.Run, which runs it off the UI thread and closes the dialog on success or shows the
 * error.
 */
using System;
using System.Linq;
using System.Web;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace GalviRio
{
    /// <summary>
    /// Creates, renames or deletes a group of the account through the AddGroup, RenameGroup and
    /// DeleteGroup web APIs. The list follows through the group update the broker sends.
    /// </summary>
    public partial class GroupOperations : Window
    {
        /// <summary>
        /// Fixed at construction, this alone decides which API is called; the titles set by the
        /// Update methods do not.
        /// </summary>
        private readonly ContextMenuGroupOperation operation;

        /// <summary>
        /// The existing group for a rename or delete; it stays empty for a create.
        /// </summary>
        private string selectedGroupName = string.Empty;

        public GroupOperations(ContextMenuGroupOperation groupOperation)
        {
            RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
            InitializeComponent();
            operation = groupOperation;
            txtTitle.Text = "Create Group";
            txtMessage.Text = "Group name";
        }

        /// <summary>
        /// Meant for a RenameGroup operation; the old name is prefilled as the editable new name.
        /// </summary>
        public void UpdateRenameGroupDetails(string groupName)
        {
            selectedGroupName = groupName ?? string.Empty;
            txtTitle.Text = "Rename Group";
            txtGroupName.Text = selectedGroupName;
        }

        public void UpdateDeleteGroupDetails(string groupName)
        {
            selectedGroupName = groupName ?? string.Empty;
            txtTitle.Text = "Delete Group";
            txtMessage.Text = Properties.strings.String_AreYouSure + " " + selectedGroupName;
            // With the box collapsed, Window_Loaded skips the focus and the delete needs no name
            // checks.
            txtGroupName.Visibility = Visibility.Collapsed;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (txtGroupName.IsVisible)
            {
                txtGroupName.Focus();
                txtGroupName.SelectAll();
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Trimmed, so a name made only of spaces counts as blank.
            string newGroupName = txtGroupName.Text.Trim();
            string errorMsg = ValidateGroupName(newGroupName);
            if (!string.IsNullOrEmpty(errorMsg))
            {
                ShowError(errorMsg);
                return;
            }
            // The name is captured here, so the worker thread never reads the text box.
            DialogRequest.Run(this, new[] { btnOK, btnCancel }, txtError, () => PostGroupOperation(newGroupName));
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ShowError(string errorMsg)
        {
            txtError.Text = errorMsg;
            txtError.Visibility = Visibility.Visible;
        }

        /// <summary>Empty when the name may be used; a delete needs a selected group only.</summary>
        private string ValidateGroupName(string newGroupName)
        {
            // Delete returns before the name checks, since its text box is hidden and ignored.
            if (operation == ContextMenuGroupOperation.DeleteGroup)
                return string.IsNullOrEmpty(selectedGroupName) ? Properties.strings.String_UnableToError : string.Empty;
            if (string.IsNullOrEmpty(newGroupName))
                return "Group name cannot be blank.";
            if (operation == ContextMenuGroupOperation.RenameGroup && string.IsNullOrEmpty(selectedGroupName))
                return Properties.strings.String_UnableToError;
            // The duplicate check ignores case, so renaming 'Sales' to 'sales' is refused; with no
            // group list loaded, nothing counts as a duplicate.
            bool exists = RemotePCMainUI.GetInstance.GroupsList?.Any(x => string.Equals(x.TeamName, newGroupName, StringComparison.OrdinalIgnoreCase)) ?? false;
            return exists ? "Group name already exists." : string.Empty;
        }

        private bool PostGroupOperation(string newGroupName)
        {
            try
            {
                string extraData;
                WebUrlEnum url;
                switch (operation)
                {
                    case ContextMenuGroupOperation.RenameGroup:
                        url = WebUrlEnum.RenameGroup;
                        // Both names are URL-encoded because they are joined into a form body; mch
                        // is sent empty.
                        extraData = "&oldgroup_name=" + HttpUtility.UrlEncode(selectedGroupName) + "&newgroup_name=" + HttpUtility.UrlEncode(newGroupName) + "&mch=";
                        break;
                    case ContextMenuGroupOperation.DeleteGroup:
                        url = WebUrlEnum.DeleteGroup;
                        extraData = "&group_name=" + HttpUtility.UrlEncode(selectedGroupName);
                        break;
                    default:
                        url = WebUrlEnum.AddGroup;
                        extraData = "&group_name=" + HttpUtility.UrlEncode(newGroupName) + "&mch=";
                        break;
                }
                return DialogRequest.PostAccountRequest(url, extraData, "GroupOperations : " + operation, out _, out _);
            }
            catch (Exception ex)
            {
                // Any exception, such as a reply that does not parse, ends here and returns false,
                // so Run shows the error and enables the buttons again.
                Log.WriteLogFile("GroupOperations : E @ PostGroupOperation : " + ex.ToString());
            }
            return false;
        }
    }
}
