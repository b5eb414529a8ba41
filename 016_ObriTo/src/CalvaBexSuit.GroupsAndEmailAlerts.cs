using Newtonsoft.Json;
using ObriTo;
using ObriTo.Common;


using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Threading;
using System.Timers;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace ObriTo
{
	public partial class RemotePCSuit : System.Windows.Window, INotifyPropertyChanged
	{
		private void AddGroupButton_Click(object sender, MouseButtonEventArgs e)
		{
			TobeRenamedList.Clear();
			string accountStatus = string.Empty;
			accountStatus = ini.Read("AccountStatus", "General Settings");
			string freeTrialDays = string.Empty;
			// The trial-day key lives in a section whose name is itself read from the "Username"
			// entry of "DesktopIconClick", so this depends on the username being stored first. A
			// value of "0" sends the user to the upgrade prompt instead of the create dialog.
			freeTrialDays = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));

			// The create dialog opens only when the account status is not "S" and the trial days
			// are not "0". Every other case falls through to the upgrade prompt below.
			if (accountStatus != "S" || string.IsNullOrEmpty(accountStatus))
			{
				if (freeTrialDays != "0")
				{
					string oldGroupName = string.Empty;
					// Snapshot of the current team names, handed to the create dialog together
					// with an empty second argument.
					var groupNames = lstGroupNameID.ToList().Select(x => x.team_name).ToList();
					CreateGroup createGroup = new CreateGroup(groupNames, oldGroupName);
					if (this == null)
					{
						createGroup.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
					}
					else if (WindowState == System.Windows.WindowState.Minimized)
					{
						createGroup.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
						createGroup.Owner = this;
						// Dims the owner while the modal dialog is up. The opacity is put back
						// once ShowDialog returns.
						this.Opacity = 0.3;
					}
					else
					{
						createGroup.Owner = this;
						createGroup.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
						this.Opacity = 0.3;
					}

					createGroup.ShowDialog();
					this.Opacity = 1.0;
					// Setting Topmost on and straight off raises this window to the front after
					// the dialog closes, without leaving it pinned above other windows.
					base.Topmost = true;
					base.Topmost = false;
					// Returning here keeps the upgrade prompt from also appearing after a normal
					// create.
					return;
				}
			}
			// bPopupOpned keeps a second upgrade box from stacking over one that is already shown.
			if (!bPopupOpned)
			{
				UpgradeBox upgradeBox = new UpgradeBox(this);
				upgradeBox.Owner = (System.Windows.Window)this;
				upgradeBox.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
				(this as Window).Opacity = 0.3;
				upgradeBox.ShowDialog();
				// The owner is dimmed while the upgrade box is modal and restored after it closes.
				upgradeBox.Opacity = 1.0;
				(this as Window).Opacity = 1.0;
			}
		}

		private void GroupHeader_MouseEnter(object sender, MouseEventArgs e)
		{
		}

		private void GroupHostListView_Selected(object sender, RoutedEventArgs e)
		{
		}

		private void GroupHostListView_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// Clicking a group header toggles only that group. The clicked group is also kept in
			// ContextMenuClickedGroup for later use.
			ContextMenuClickedGroup = (e.OriginalSource as FrameworkElement).DataContext as GroupListDataModel;
			if (ContextMenuClickedGroup != null)
			{
				if (ContextMenuClickedGroup.IsExpanded)
				{
					ContextMenuClickedGroup.IsExpanded = false;
				}
				else
				{
					ContextMenuClickedGroup.IsExpanded = true;
				}
			}
		}

		internal void GroupCombobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				GroupNameID groupNameID = GroupCombobox.SelectedItem as GroupNameID;
				// A null selection, for example while the list is being rebuilt, makes the combo
				// repopulate instead of clearing SelectedGrop. Any exception here is swallowed.
				if (groupNameID == null)
				{
					UpdateGroupComboBox();
				}
				else
				{
					SelectedGrop = groupNameID;
				}
			}
			catch (Exception)
			{
			}
		}

		private void HostListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
		}

		/// <summary>
		/// Runs the alert on its own STA thread so the UI is not blocked by the request. An empty
		/// or null name sends nothing and logs nothing. The catch only covers starting the thread.
		/// Failures inside the request are logged by the request method itself.
		/// </summary>
		public void SendAddEmailAlert(string machineName)
		{
			if (!string.IsNullOrEmpty(machineName))
			{
				try
				{
					(new Thread(delegate ()
					{
						SendAddEmailAlertRequest(machineName);
					})
					{
						ApartmentState = ApartmentState.STA
					}).Start();
				}
				catch (Exception ex)
				{
					RPCSuiteLog.WriteLogFile("Error While Sending add computer email alert. Exception : " + ex);
				}
			}
		}

		private void SendAddEmailAlertRequest(string machineName)
		{
			if (!string.IsNullOrEmpty(machineName))
			{
				string result = string.Empty;
				try
				{
					EmailAlerts emailAlerts = new EmailAlerts();
					// A send counts as successful only when the call returns true and also fills
					// in a non-empty result. Anything else is logged as failed, with whatever
					// result came back.
					if (emailAlerts.AddComputer(machineName, ref result) && !string.IsNullOrEmpty(result))
					{
						RPCSuiteLog.WriteLogFile("Email Alert status for add computer alert  ,Result : " + result);
					}
					else
					{
						RPCSuiteLog.WriteLogFile("Email Alert status failed for add computer alert ,Result : " + result);
					}
				}
				catch (Exception ex)
				{
					RPCSuiteLog.WriteLogFile("Error while sending email alert for add computer alert, Error : " + ex.ToString());
				}
			}
		}

		private void SendRemoveEmailAlert(string machinename)
		{
			if (!string.IsNullOrEmpty(machinename))
			{
				try
				{
					(new Thread(delegate ()
					{
						SendRemoveEmailAlertRequest(machinename);
					})
					{
						ApartmentState = ApartmentState.STA
					}).Start();
				}
				catch (Exception ex)
				{
					RPCSuiteLog.WriteLogFile("Error While Sending remove computer email alert. Exception : " + ex?.Message);
				}
			}
		}

		private void SendRemoveEmailAlertRequest(string computerName)
		{
			if (!string.IsNullOrEmpty(computerName))
			{
				string result = string.Empty;
				try
				{
					EmailAlerts emailAlerts = new EmailAlerts();
					if (emailAlerts.RemoveComputer(computerName, ref result) && !string.IsNullOrEmpty(result))
					{
						RPCSuiteLog.WriteLogFile("Email Alert status for remove computer ,Result : " + result);
					}
					else
					{
						RPCSuiteLog.WriteLogFile("Email Alert status failed for remove computer ,Result : " + result);
					}
				}
				catch (Exception ex)
				{
					RPCSuiteLog.WriteLogFile("Error while sending email alert for  remove computer ,Error : " + ex?.Message);
				}
			}
		}

		/// <summary>
		/// No name check happens before the thread starts. The request method skips the send unless
		/// both the old and the new name are non-empty.
		/// </summary>
		private void SendRenameEmailAlert(string computerName, string newComputerName)
		{
			try
			{
				(new Thread(delegate ()
				{
					SendRenameEmailAlertRequest(computerName, newComputerName);
				})
				{
					ApartmentState = ApartmentState.STA
				}).Start();
			}
			catch (Exception ex)
			{
				RPCSuiteLog.WriteLogFile("Error While Sending Rename computer email alert. Exception : " + ex?.Message);
			}
		}

		private void SendRenameEmailAlertRequest(string computerName, string newComputerName)
		{
			// Both names are required, so renaming to or from an empty name sends no alert.
			if (!string.IsNullOrEmpty(computerName) && !string.IsNullOrEmpty(newComputerName))
			{
				string result = string.Empty;
				try
				{
					EmailAlerts emailAlerts = new EmailAlerts();
					EmailAlerts emailAlerts2 = emailAlerts;
					if (emailAlerts2.RenameComputer(computerName, newComputerName, ref result) && !string.IsNullOrEmpty(result))
					{
						RPCSuiteLog.WriteLogFile("Email Alert status for rename computer ,Result : " + result);
					}
					else
					{
						RPCSuiteLog.WriteLogFile("Email Alert status failed for rename computer ,Result : " + result);
					}
				}
				catch (Exception ex)
				{
					RPCSuiteLog.WriteLogFile("Error while sending email alert for  rename computer ,Error : " + ex?.Message);
				}
			}
		}

		private void SendDisabledEmailAlert(string machineName)
		{
			if (!string.IsNullOrEmpty(machineName))
			{
				try
				{
					(new Thread(delegate ()
					{
						SendDisabledEmailAlertRequest(machineName);
					})
					{
						ApartmentState = ApartmentState.STA
					}).Start();
				}
				catch (Exception ex)
				{
					RPCSuiteLog.WriteLogFile("Error While Sending disable computer email alert. Exception : " + ex?.Message);
				}
			}
		}

		private void SendDisabledEmailAlertRequest(string machineName)
		{
			if (!string.IsNullOrEmpty(machineName))
			{
				string result = string.Empty;
				try
				{
					EmailAlerts emailAlerts = new EmailAlerts();
					EmailAlerts emailAlerts2 = emailAlerts;
					if (emailAlerts2.DisableComputer(machineName, ref result) && !string.IsNullOrEmpty(result))
					{
						RPCSuiteLog.WriteLogFile("Email Alert status for disbale computer ,Result : " + result);
					}
					else
					{
						RPCSuiteLog.WriteLogFile("Email Alert status failed for disbale computer ,Result : " + result);
					}
				}
				catch (Exception ex)
				{
					RPCSuiteLog.WriteLogFile("Error while sending email alert for  disbale computer ,Error : " + ex?.Message);
				}
			}
		}

		private void SendRestartEmailAlert(string machineName)
		{
			if (!string.IsNullOrEmpty(machineName))
			{
				try
				{
					(new Thread(delegate ()
					{
						SendRestartEmailAlertRequest(machineName);
					})
					{
						ApartmentState = ApartmentState.STA
					}).Start();
				}
				catch (Exception ex)
				{
					RPCSuiteLog.WriteLogFile("Error While Sending restart computer email alert. Exception : " + ex?.Message);
				}
			}
		}

		private void SendRestartEmailAlertRequest(string machineName)
		{
			if (!string.IsNullOrEmpty(machineName))
			{
				string result = string.Empty;
				try
				{
					EmailAlerts emailAlerts = new EmailAlerts();
					EmailAlerts emailAlerts2 = emailAlerts;
					if (emailAlerts2.RestartComputer(machineName, ref result) && !string.IsNullOrEmpty(result))
					{
						RPCSuiteLog.WriteLogFile("Email Alert status for restart computer ,Result : " + result);
					}
					else
					{
						RPCSuiteLog.WriteLogFile("Email Alert status failed for restart computer ,Result : " + result);
					}
				}
				catch (Exception ex)
				{
					RPCSuiteLog.WriteLogFile("Error while sending email alert for  restart computer ,Error : " + ex?.Message);
				}
			}
		}

		private void SendUnistallEmailAlert(string machineName)
		{
			if (!string.IsNullOrEmpty(machineName))
			{
				try
				{
					(new Thread(delegate ()
					{
						SendUnistallEmailAlertRequest(machineName);
					})
					{
						ApartmentState = ApartmentState.STA
					}).Start();
				}
				catch (Exception ex)
				{
					RPCSuiteLog.WriteLogFile("Error While Sending unistall computer email alert. Exception : " + ex?.Message);
				}
			}
		}

		private void SendUnistallEmailAlertRequest(string machineName)
		{
			if (!string.IsNullOrEmpty(machineName))
			{
				string result = string.Empty;
				try
				{
					EmailAlerts emailAlerts = new EmailAlerts();
					EmailAlerts emailAlerts2 = emailAlerts;
					if (emailAlerts2.UnistallComputer(machineName, ref result) && !string.IsNullOrEmpty(result))
					{
						RPCSuiteLog.WriteLogFile("Email Alert status for unistall computer ,Result : " + result);
					}
					else
					{
						RPCSuiteLog.WriteLogFile("Email Alert status failed for unistall computer ,Result : " + result);
					}
				}
				catch (Exception ex)
				{
					RPCSuiteLog.WriteLogFile("Error while sending email alert for  unistall computer ,Error : " + ex?.Message);
				}
			}
		}

		private void ExpandCollapseIcon_MouseEnter(object sender, MouseEventArgs e)
		{
			// OverrideCursor applies to the whole application. It is left alone while the wait
			// cursor is showing, so hovering cannot hide a busy state.
			if (Cursor != System.Windows.Input.Cursors.Wait)
			{
				System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
			}
			// The icon shows the action a click would take: collapse while the groups are
			// expanded, expand while they are collapsed.
			if (App.IfGroupIsExpanded)
			{
				if (sender is System.Windows.Controls.Image)
				{
					(sender as System.Windows.Controls.Image).Source = new BitmapImage(new Uri("/Resources/collapse-icon-hover.png", UriKind.Relative));
					ExpandCollapseIcon.ToolTip = "Collapse all groups";
				}
			}
			else if (sender is System.Windows.Controls.Image)
			{
				(sender as System.Windows.Controls.Image).Source = new BitmapImage(new Uri("/Resources/expand-icon-hover.png", UriKind.Relative));
				ExpandCollapseIcon.ToolTip = "Expand all groups";
			}
		}

		private void ExpandCollapseIcon_MouseLeave(object sender, MouseEventArgs e)
		{
			if (Cursor != System.Windows.Input.Cursors.Wait)
			{
				System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
			}
			if (App.IfGroupIsExpanded)
			{
				if (sender is System.Windows.Controls.Image)
				{
					(sender as System.Windows.Controls.Image).Source = new BitmapImage(new Uri("/Resources/collapse-icon.png", UriKind.Relative));
					ExpandCollapseIcon.ToolTip = "Collapse all groups";
				}
			}
			else if (sender is System.Windows.Controls.Image)
			{
				(sender as System.Windows.Controls.Image).Source = new BitmapImage(new Uri("/Resources/expand-icon.png", UriKind.Relative));
				ExpandCollapseIcon.ToolTip = "Expand all groups";
			}
		}

		private void ExpandCollapseIcon_Click(object sender, MouseButtonEventArgs e)
		{
			TobeRenamedList.Clear();
			// A null sender marks a call made from code. In that case only the flags and each
			// item's IsExpanded change, and IsShowRecentlyAlways, virtualization and the per-group
			// expand or collapse calls are skipped.
			if (sender != null)
			{
				App.IsShowRecentlyAlways = 1;
			}
			if (!App.IfGroupIsExpanded)
			{
				App.IfGroupIsExpanded = true;
				App.IfExpandCollapseClick = true;
				// Setting IsExpanded before ExpandGroups keeps the model and the view in step for
				// each group, in list order.
				foreach (GroupListDataModel item in Ent_ObsColGrpHostListData)
				{
					item.IsExpanded = true;
					if (sender != null)
					{
						EnableVirtualization();
						ExpandGroups(item.group_name);
					}
				}
				ExpandCollapseIcon.Source = new BitmapImage(new Uri("/Resources/collapse-icon.png", UriKind.Relative));
				ExpandCollapseIcon.ToolTip = "Collapse all groups";
			}
			else
			{
				App.IfGroupIsExpanded = false;
				App.IfExpandCollapseClick = true;
				foreach (GroupListDataModel item2 in Ent_ObsColGrpHostListData)
				{
					item2.IsExpanded = false;
					if (sender != null)
					{
						CollaspeGroups(item2.group_name);
					}
				}
				ExpandCollapseIcon.Source = new BitmapImage(new Uri("/Resources/expand-icon.png", UriKind.Relative));
				ExpandCollapseIcon.ToolTip = "Expand all groups";
			}
			// Reassigning the ItemsSource makes the list view pick up the changed expansion state.
			GroupHostListView.ItemsSource = Ent_ObsColGrpHostListData;
		}

		internal void NewToRPC_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			TobeRenamedList.Clear();
			try
			{
				Process.Start("https://www.service-portal.example/portal/signup");
			}
			catch (Exception ex)
			{
				RPCSuiteLog.WriteLogFile("Exception for Signup for old users: " + ex.Message);
			}
		}

		internal void NewToRPC_MouseEnter(object sender, MouseEventArgs e)
		{
			System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
		}

		internal void NewToRPC_MouseLeave(object sender, MouseEventArgs e)
		{
			System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
		}

		private void FTBorder_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
		}

		private void ComputerListRefresh()
		{
			// The saved list filter maps "0" to all, "1" to online, "2" to in-session and "3" to
			// offline. A missing or unknown value falls back to all. The handlers are called with
			// null sender and args, so they must accept that.
			string listFilter = "0";
			listFilter = ini.Read("List", "General Settings");
			switch (listFilter)
			{
				case "0":
					AllComputerList_Click(null, null);
					break;
				case "1":
					OnlineComputerList_Click(null, null);
					break;
				case "2":
					InsessionComputerList_Click(null, null);
					break;
				case "3":
					OfflineComputerList_Click(null, null);
					break;
				default:
					AllComputerList_Click(null, null);
					break;
			}
		}

		private void RenameGrid_MouseDown(object sender, MouseButtonEventArgs e)
		{
			TobeRenamedList.Clear();
			// ToList iterates over a copy. Every row leaves rename mode and goes back to the
			// standard height of 32.
			CompleteHostList.ToList().ForEach((x) =>
			{
				x.RenameGrid = Visibility.Collapsed;
				x.GridHeight = 32;
			});
		}

		private void RenameStPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			TobeRenamedList.Clear();
			CompleteHostList.ToList().ForEach((x) =>
			{
				x.RenameGrid = Visibility.Collapsed;
				x.GridHeight = 32;
			});
		}

		private void LoginLabelContent_MouseEnter(object sender, MouseEventArgs e)
		{
			if (Cursor != System.Windows.Input.Cursors.Wait)
			{
				System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
			}
		}

		private void LoginLabelContent_MouseLeave(object sender, MouseEventArgs e)
		{
			if (Cursor != System.Windows.Input.Cursors.Wait)
			{
				System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
			}
		}

		private void ConnectionButton_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
		}

		private void GroupListView_ContextMenuOpening(object sender, System.Windows.Controls.ContextMenuEventArgs e)
		{
			// The state is reset first, so that a menu opened over empty space never acts on the
			// group picked last time.
			HandleRequestToBringIntoView = true;
			ContextMenuClickedGroup = null;
			GroupName = string.Empty;
			try
			{
				try
				{
					ContextMenuClickedGroup = (e.OriginalSource as FrameworkElement).DataContext as GroupListDataModel;
				}
				catch (Exception)
				{
					// Text-level elements such as a Run are FrameworkContentElement, not
					// FrameworkElement, so the data context is read through that type when the
					// first cast fails.
					ContextMenuClickedGroup = ((FrameworkContentElement)e.OriginalSource).DataContext as GroupListDataModel;
				}
				if (ContextMenuClickedGroup != null)
				{
					GroupName = ContextMenuClickedGroup.group_name;
					if (GroupName != null)
					{
						// Only the right-clicked group stays selected, so the later rename or
						// delete commands apply to it.
						Ent_ObsColGrpHostListData.ToList().ForEach((x) => { x.IsSelected = false; });
						ContextMenuClickedGroup.IsSelected = true;
						if (App.IsSuperAdmin || App.IsSubAdmin)
						{
							// "Recently Accessed" and "Default" are built-in groups. They can only
							// offer Create, never Rename or Delete.
							if (GroupName == "Recently Accessed" || GroupName == "Default")
							{
								ContextMenuRenameGroup.Visibility = Visibility.Collapsed;
								ContextMenuDeleteGroup.Visibility = Visibility.Collapsed;
								ContextMenuCreateGroup.Visibility = Visibility.Visible;
								ContextMenuSeparatorGroup.Visibility = Visibility.Collapsed;
							}
							else
							{
								ContextMenuSeparatorGroup.Visibility = Visibility.Visible;
								ContextMenuRenameGroup.Visibility = Visibility.Visible;
								ContextMenuDeleteGroup.Visibility = Visibility.Visible;
								ContextMenuCreateGroup.Visibility = Visibility.Visible;
							}
						}
						else
						{
							// Marking the event handled stops the menu from opening for users who
							// are not admins.
							e.Handled = true;
						}
					}
					else
					{
						// A group without a name opens the alternative context menu path instead.
						OpenContextmenu(ContextMenuClickedGroup, e);
					}
				}
				else
				{
					// Over empty space, every item is hidden and the menu is suppressed.
					e.Handled = true;
					ContextMenuSeparatorGroup.Visibility = Visibility.Collapsed;
					ContextMenuRenameGroup.Visibility = Visibility.Collapsed;
					ContextMenuDeleteGroup.Visibility = Visibility.Collapsed;
					ContextMenuCreateGroup.Visibility = Visibility.Collapsed;
				}
			}
			catch (Exception)
			{
				e.Handled = true;
			}
		}

		private void ContextMenuCreateGroup_Click(object sender, RoutedEventArgs e)
		{
			string accountStatus = string.Empty;
			accountStatus = ini.Read("AccountStatus", "General Settings");
			string freeTrialDays = string.Empty;
			freeTrialDays = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));

			if (accountStatus != "S" || string.IsNullOrEmpty(accountStatus))
			{
				if (freeTrialDays != "0")
				{
					string oldGroupName = string.Empty;
					var groupNames = lstGroupNameID.ToList().Select(x => x.team_name).ToList();
					CreateGroup createGroup = new CreateGroup(groupNames, oldGroupName);
					if (this == null)
					{
						createGroup.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
					}
					else if (WindowState == System.Windows.WindowState.Minimized)
					{
						createGroup.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
						createGroup.Owner = this;
						this.Opacity = 0.3;
					}
					else
					{
						createGroup.Owner = this;
						createGroup.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
						this.Opacity = 0.3;
					}

					createGroup.ShowDialog();
					this.Opacity = 1.0;
					base.Topmost = true;
					base.Topmost = false;
					return;
				}
			}
			if (!bPopupOpned)
			{
				UpgradeBox upgradeBox = new UpgradeBox(this);
				upgradeBox.Owner = (System.Windows.Window)this;
				upgradeBox.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
				(this as Window).Opacity = 0.3;
				upgradeBox.ShowDialog();
				upgradeBox.Opacity = 1.0;
				(this as Window).Opacity = 1.0;
			}
		}

		private void ContextMenuDeleteGroup_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Deleting checks only the account status. The trial-day value is not read on this
				// path.
				if (ini.Read("AccountStatus", "General Settings") != "S")
				{
					DeleteGroupConfirmation deleteGroupConfirmation = new DeleteGroupConfirmation(GroupName);
					deleteGroupConfirmation.ShowInTaskbar = false;
					deleteGroupConfirmation.Owner = this;
					deleteGroupConfirmation.WindowStartupLocation = WindowStartupLocation.CenterOwner;
					base.Opacity = 0.3;
					// ShowDialog returns a nullable bool. Only true deletes the group. A false
					// result, such as a closed dialog, is logged as a cancel.
					if ((bool)deleteGroupConfirmation.ShowDialog())
					{
						Deletegroup(GroupName);
					}
					else
					{
						RPCSuiteLog.WriteLogFile("Group deleted cancel");
					}
					base.Opacity = 1.0;
				}
				else
				{
					// The cursor is reset first so that a hand or other override is not left
					// showing over the modal box.
					System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
					if (!bPopupOpned)
					{
						UpgradeBox upgradeBox = new UpgradeBox(this);
						upgradeBox.Owner = this;
						upgradeBox.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
						base.Opacity = 0.3;
						upgradeBox.ShowDialog();
						upgradeBox.Opacity = 1.0;
						base.Opacity = 1.0;
					}
				}
			}
			catch (Exception ex)
			{
				RPCSuiteLog.WriteLogFile("Exception while Deleting group [" + ex.ToString() + "]");
			}
		}

		private void Deletegroup(string Groupname)
		{
			string postUrl = "https://www.service-portal.example/portal/api/v1/computer/deleteGroup";
			// The proxy topic is read from the "AT" section under the stored username as the key,
			// and the token comes from the "ViewerAT" entry.
			string username = ini.Read("Username", "DesktopIconClick");
			string machineName = ini.Read(username, "AT");
			string accessToken = ini.Read("ViewerAT", "AT");
			string text2 = string.Empty;
			// This is a form-urlencoded body with each key and value encoded, so group names with
			// spaces or "&" survive. For example, "My Team" is sent as group_name=My+Team.
			string postData = HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(accessToken) + "&" + HttpUtility.UrlEncode("proxy_topic") + "=" + HttpUtility.UrlEncode(machineName) + "&" + HttpUtility.UrlEncode("group_name") + "=" + HttpUtility.UrlEncode(Groupname);
			DeletePostRequest(postUrl, postData, Groupname);
		}

	}
}
