/*
 * Builds the grouped host tree shown in the main window and handles the icon, expand and edit
 * interactions around it. getGroups2 works on the UI dispatcher. It copies one status list
 * (online, in-session, offline or all hosts) into SortedGroups and applies cached group colours
 * from App.g_CombinedServerData. It then picks the empty-list, loading or error visuals and binds
 * the result to GroupHostListView. After that it adjusts virtualization, renames the default group
 * for non-enterprise plans, stamps each host with its group name, restores earlier selections and
 * can flag the last connected host with a credentials error. The Get...GroupsInfo methods filter a
 * status list by machine-name substring and pass it to GetFinalDic, which buckets hosts by
 * group_info and puts ungrouped hosts under "Default".
 */
using Microsoft.Win32;
using ObriTo.Common;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Media;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using WebSocketSharp;
using Clipboard = System.Windows.Clipboard;
using MessageBox = System.Windows.MessageBox;
using TextBox = System.Windows.Controls.TextBox;
namespace ObriTo
{
	public partial class RemotePCSuit : Window, System.ComponentModel.INotifyPropertyChanged, IComponentConnector, IStyleConnector
	{
		/// <summary>
		/// Returns SortedGroups and also stores that same list in OriginalObsColGrpHostListData.
		/// HostStatus must be exactly "Online", "InSession" or "Offline" to select a status list;
		/// any other value, including empty, selects CompleteHostList. Of the other parameters,
		/// only SearchPattern is read, and only in the branch for groups without hosts.
		/// </summary>
		public List<GroupListDataModel> getGroups2(List<GroupNameID> lstGroupNameID, string SearchPattern = "", string HostStatus = "")
		{
			try
			{
				// Dispatcher.Invoke runs the whole tree rebuild synchronously, so a background
				// caller waits for it. If there is no Application or dispatcher, nothing inside
				// runs and SortedGroups keeps its previous value for the steps after this try
				// block.
				System.Windows.Application current = System.Windows.Application.Current;
				if (((current != null) ? current.Dispatcher : null) != null)
				{
					System.Windows.Application current2 = System.Windows.Application.Current;
					if (current2 != null)
					{
						Dispatcher dispatcher = current2.Dispatcher;
						if (dispatcher != null)
						{
							dispatcher.Invoke(delegate()
							{
								string hostStatus = HostStatus;
								if (hostStatus == "Online")
								{
									// ToList gives SortedGroups its own list, so later removals
									// such as dropping "Recently Accessed" do not shrink the
									// status list. The group objects are shared, so colour and
									// name changes made below do show up in the status lists.
									List<GroupListDataModel> onlineList = this.OnlineList;
									this.SortedGroups = ((onlineList != null) ? onlineList.ToList<GroupListDataModel>() : null);
								}
								else if (hostStatus == "InSession")
								{
									List<GroupListDataModel> insessionList = this.InsessionList;
									this.SortedGroups = ((insessionList != null) ? insessionList.ToList<GroupListDataModel>() : null);
								}
								else if (hostStatus == "Offline")
								{
									List<GroupListDataModel> offlineList = this.OfflineList;
									this.SortedGroups = ((offlineList != null) ? offlineList.ToList<GroupListDataModel>() : null);
								}
								else
								{
									List<GroupListDataModel> completeHostList = this.CompleteHostList;
									this.SortedGroups = ((completeHostList != null) ? completeHostList.ToList<GroupListDataModel>() : null);
								}
								// This lookup only feeds the log line, reporting the colour
								// recorded for the group named by App.CurrentUserGroupToConnect.
								GroupListDataModel groupListDataModel = App.g_CombinedServerData.Find((GroupListDataModel gLData) => gLData.group_name.Equals(App.CurrentUserGroupToConnect));
								if (groupListDataModel != null)
								{
									RPCSuiteLog.WriteLogFile(string.Concat(new string[]
									{
										"Color present for ",
										groupListDataModel.group_name,
										" is ",
										groupListDataModel.group_color,
										" and hex id is ",
										groupListDataModel.group_color_id
									}));
								}
								else
								{
									RPCSuiteLog.WriteLogFile("Null data for " + App.CurrentUserGroupToConnect + ". Going to default color.");
								}
								// Colour handling has three outcomes. If any group still has a
								// blank HostColorID, nothing is applied and only a log line is
								// written. If every group has one and App.isGroupColorsAdded is
								// false, colour code and id are copied from the
								// g_CombinedServerData entry with the same group_name and the flag
								// is set. Once the flag is set, later calls only log.
								List<GroupListDataModel> sortedGroupList = this.SortedGroups.ToList<GroupListDataModel>();
								List<GroupListDataModel> groupsWithoutColor = ((sortedGroupList != null) ? sortedGroupList.Where(delegate(GroupListDataModel gLData)
								{
									string hostColorID = gLData.HostColorID;
									return hostColorID == null || string.IsNullOrWhiteSpace(hostColorID);
								}).ToList<GroupListDataModel>() : null).ToList<GroupListDataModel>();
								if (groupsWithoutColor != null && groupsWithoutColor.Any<GroupListDataModel>())
								{
									RPCSuiteLog.WriteLogFile("Group list not yet updated with colors.");
								}
								else if (groupsWithoutColor != null && !groupsWithoutColor.Any<GroupListDataModel>() && !App.isGroupColorsAdded)
								{
									RPCSuiteLog.WriteLogFile("Cached color data available. Applying them.");
									List<GroupListDataModel> sortedGroups = this.SortedGroups;
									if (sortedGroups != null)
									{
										sortedGroups.ForEach(delegate(GroupListDataModel gLData)
										{
											GroupListDataModel combinedData = App.g_CombinedServerData.Find((GroupListDataModel combinedDataList) => combinedDataList.group_name.Equals(gLData.group_name));
											if (combinedData != null)
											{
												gLData.HostColorCode = combinedData.group_color;
												gLData.HostColorID = combinedData.group_color_id;
											}
										});
									}
									App.isGroupColorsAdded = true;
								}
								else if (groupsWithoutColor != null && !groupsWithoutColor.Any<GroupListDataModel>() && App.isGroupColorsAdded)
								{
									RPCSuiteLog.WriteLogFile("All groups have good data.");
								}
								// Chooses one of three display cases: no groups at all; groups
								// present but every one has zero children; or the normal case
								// where the list is bound to the tree.
								if (SortedGroups == null || SortedGroups.Count() <= 0)
								{
									System.Windows.Controls.TextBlock selectedListName = this.SelectedListName;
									if (selectedListName != null)
									{
										selectedListName.Text = "Online";
									}
									// All three status lists being empty means no hosts are known,
									// so the server-down tooltip and the no-internet banner are
									// checked here. The two checks are independent, so both can
									// apply in one call and each stops the loading animation.
									if (this.OnlineList.Count == 0 && this.OfflineList.Count == 0 && this.InsessionList.Count == 0)
									{
										if (App.ServerDown)
										{
											this.ShowToolTipOnGroup(true, LoginControl.SettingsServerControl.SettingsServerMessage(), "Refresh Groups");
											this.FullScreenLoadingImage.Visibility = Visibility.Collapsed;
											this.objLoadingModeonGroup.StartListLoading(false);
										}
										if (this.bNoInterNet)
										{
											try
											{
												// The popups may not be ready yet, so failures while
												// hiding them are ignored and the no-internet banner
												// is still shown.
												this.compactPopup.Visibility = Visibility.Collapsed;
												this.statuspopup.IsOpen = false;
												this.errViewmsg.Visibility = Visibility.Collapsed;
											}
											catch (Exception)
											{
											}
											this.imgAccount.Visibility = Visibility.Collapsed;
											this.NetWorkMessageDisplay.Visibility = Visibility.Visible;
											this.NetWorkMessageDisplay1.Visibility = Visibility.Visible;
											this.FullScreenLoadingImage.Visibility = Visibility.Collapsed;
											this.objLoadingModeonGroup.StartListLoading(false);
										}
										// With any status filter set, the empty-list arrow ends up
										// collapsed on every path. Only the unfiltered view with
										// bDataExists false shows the arrow and stops the loading
										// visuals.
										if (!string.IsNullOrEmpty(HostStatus))
										{
											try
											{
												if (string.Equals(HostStatus, "insession", StringComparison.OrdinalIgnoreCase))
												{
													if (string.IsNullOrEmpty(this.treeSearchBox.Text) && this.treeSearchBox.Text.Length == 0 && App.isFreshLogin)
													{
														this.ListEmptyGroup.Visibility = Visibility.Collapsed;
													}
													else
													{
														this.ListEmptyGroup.Visibility = Visibility.Collapsed;
													}
												}
												else
												{
													this.ListEmptyGroup.Visibility = Visibility.Collapsed;
												}
											}
											catch (Exception ex)
											{
												RPCSuiteLog.WriteLogFile("Exception while changing empty list arrow display" + ex.ToString());
											}
										}
										else if (!this.bDataExists)
										{
											this.ListEmptyGroup.Visibility = Visibility.Visible;
											this.FullScreenLoadingImage.Visibility = Visibility.Collapsed;
											this.objLoadingModeonGroup.StartListLoading(false);
										}
									}
									// Clearing ItemsSource empties the tree even when SortedGroups
									// is a non-null but empty list.
									this.GroupHostListView.ItemsSource = null;
								}
								else if (this.SortedGroups != null && this.SortedGroups.Count() > 0 && this.SortedGroups.TrueForAll((GroupListDataModel x) => x.Children.Count == 0))
								{
									// Groups exist but none has any hosts. The header still reads
									// "Online" and the tree is cleared.
									System.Windows.Controls.TextBlock selectedListName2 = this.SelectedListName;
									if (selectedListName2 != null)
									{
										selectedListName2.Text = "Online";
									}
									try
									{
										// For the in-session filter the arrow is hidden. When
										// SearchPattern is exactly "" on a fresh login, the
										// loading visuals are also stopped. Every other filter
										// shows the empty-list arrow.
										if (string.Equals(HostStatus, "insession", StringComparison.OrdinalIgnoreCase))
										{
											if (SearchPattern != null && App.isFreshLogin)
											{
												this.ListEmptyGroup.Visibility = Visibility.Collapsed;
												if (SearchPattern == "")
												{
													this.FullScreenLoadingImage.Visibility = Visibility.Collapsed;
													this.objLoadingModeonGroup.StartListLoading(false);
												}
											}
											else
											{
												this.ListEmptyGroup.Visibility = Visibility.Collapsed;
											}
										}
										else
										{
											this.ListEmptyGroup.Visibility = Visibility.Visible;
										}
									}
									catch (Exception ex2)
									{
										RPCSuiteLog.WriteLogFile("Exception while changing empty list arrow display" + ex2.ToString());
									}
									this.GroupHostListView.ItemsSource = null;
								}
								else
								{
									// Normal case: the header shows HostStatus as passed, so an
									// unfiltered call with an empty status leaves the header
									// blank.
									System.Windows.Controls.TextBlock selectedListName3 = this.SelectedListName;
									if (selectedListName3 != null)
									{
										selectedListName3.Text = HostStatus;
									}
									try
									{
										this.ListEmptyGroup.Visibility = Visibility.Collapsed;
									}
									catch (Exception)
									{
									}
									this.GroupHostListView.ItemsSource = this.SortedGroups;
									this.GroupHostListView.Visibility = Visibility.Visible;
									try
									{
										this.FullScreenLoadingImage.Visibility = Visibility.Collapsed;
										this.objLoadingModeonGroup.StartListLoading(false);
									}
									catch (Exception)
									{
									}
									this.FullScreenErrorImage.Visibility = Visibility.Collapsed;
									if (!string.IsNullOrEmpty(HostStatus))
									{
										// Saves the active filter under "List" in "General
										// Settings" as Online 1, Offline 2, InSession 3, anything
										// else 0. For example, HostStatus "Offline" writes "2".
										// GetFinalDic later reads this value and compares it with
										// "0".
										int listFilter = Convert.ToInt32(this.ini.Read("List", "General Settings"));
										string hostStatus2 = HostStatus;
										if (hostStatus2 == "Online")
										{
											listFilter = 1;
										}
										else if (hostStatus2 == "InSession")
										{
											listFilter = 3;
										}
										else if (hostStatus2 == "Offline")
										{
											listFilter = 2;
										}
										else
										{
											listFilter = 0;
										}
										this.ini.Write("List", listFilter.ToString(), "General Settings");
									}
								}
							});
						}
					}
				}
			}
			catch (Exception ex)
			{
				RPCSuiteLog.WriteLogFile("Error in getGroups2 ,Error :" + ((ex != null) ? ex.ToString() : null));
			}
			// Runs after the dispatcher block on the calling thread. DisableVirtualization
			// dispatches its own UI change. ToMoveComputer is emptied so any pending move
			// selection does not survive a rebuild.
			this.DisableVirtualization();
			this.ToMoveComputer.Clear();
			// Only non-enterprise plans get the default-group rename and, for free users, the
			// removal of "Recently Accessed". This must run before the stamping loop so
			// CurrentGroupName picks up the renamed group_name.
			if (this.GetUserPlanTye() != "enterprise")
			{
				this.MapDefaultGroupName(this.SortedGroups);
			}
			try
			{
				// Each group and each of its hosts gets CurrentGroupName set to the group's name.
				// MapSelectedGroups matches saved selections on this field, so this stamping has
				// to come first.
				this.SortedGroups.ToList<GroupListDataModel>().ForEach(delegate(GroupListDataModel x)
				{
					x.Children.ToList<GroupListDataModel>().ForEach(delegate(GroupListDataModel y)
					{
						y.CurrentGroupName = x.group_name;
					});
					x.CurrentGroupName = x.group_name;
				});
				this.MapSelectedGroups(this.SortedGroups);
				// When App.showErrorMessage is set, the host whose lowercased MachineName equals
				// the "connectedhost" value from section "AWL" gets an inline "Invalid username or
				// password" message. Its row grows to 48 and its name margin shifts.
				// GroupHostListView_Expanded resets rows to 32 and clears the message.
				if (App.showErrorMessage)
				{
					string ConnectedHost = this.ini.Read("connectedhost", "AWL");
					this.SortedGroups.ToList<GroupListDataModel>().ForEach(delegate(GroupListDataModel x)
					{
						(from a in (from a in x.Children.ToList<GroupListDataModel>()
						where !string.IsNullOrEmpty(a.MachineName)
						select a).ToList<GroupListDataModel>()
						where !string.IsNullOrEmpty(ConnectedHost) && a.MachineName.ToLower() == ConnectedHost
						select a).ToList<GroupListDataModel>().ForEach(delegate(GroupListDataModel z)
						{
							if (!string.IsNullOrEmpty(ConnectedHost) && z.MachineName.ToLower() == ConnectedHost)
							{
								z.ErrorHostKey = "Invalid username or password";
								z.ShowErrorHostKey = Visibility.Visible;
								z.GridHeight = 48.0;
								z.ConnectMachineNameMargiin = new Thickness(30.0, -38.0, 0.0, 10.0);
							}
						});
					});
				}
			}
			catch (Exception ex2)
			{
				RPCSuiteLog.WriteLogFile("Mapping Selection Error at GetGroup " + ((ex2 != null) ? ex2.Message : null));
			}
			RPCSuiteLog.WriteLogFile("GetGroups2 complete");
			// After this, both fields refer to the same list instance.
			this.OriginalObsColGrpHostListData = this.SortedGroups;
			return this.SortedGroups;
		}

		/// <summary>
		/// Applies only to the "enterprise" plan. It turns on IsVirtualizing for GroupHostListView
		/// through the dispatcher, and only if it is currently off. Errors are logged with the
		/// method name and otherwise ignored.
		/// </summary>
		private void EnableVirtualization()
		{
			try
			{
				if (this.GetUserPlanTye() != "enterprise")
				{
					return;
				}
				System.Windows.Application current = System.Windows.Application.Current;
				if (((current != null) ? current.Dispatcher : null) != null)
				{
					System.Windows.Application current2 = System.Windows.Application.Current;
					if (current2 != null)
					{
						Dispatcher dispatcher = current2.Dispatcher;
						if (dispatcher != null)
						{
							dispatcher.Invoke(delegate()
							{
								if (!(bool)this.GroupHostListView.GetValue(VirtualizingPanel.IsVirtualizingProperty))
								{
									this.GroupHostListView.SetValue(VirtualizingPanel.IsVirtualizingProperty, true);
								}
							});
						}
					}
				}
			}
			catch (Exception ex)
			{
				RPCSuiteLog.WriteLogFile(string.Format("Error in {0}, Error : ", MethodBase.GetCurrentMethod().Name) + ((ex != null) ? ex.Message : null));
			}
		}

		/// <summary>
		/// Applies only to the "enterprise" plan. With 1000 or more entries in CompleteHostList it
		/// enables virtualization instead of disabling it. For example, 999 hosts turns
		/// virtualization off, while 1000 hands over to EnableVirtualization.
		/// </summary>
		private void DisableVirtualization()
		{
			try
			{
				if (this.GetUserPlanTye() != "enterprise")
				{
					return;
				}
				if (this.CompleteHostList.Count >= 1000)
				{
					this.EnableVirtualization();
				}
				else
				{
					System.Windows.Application current = System.Windows.Application.Current;
					if (((current != null) ? current.Dispatcher : null) != null)
					{
						System.Windows.Application current2 = System.Windows.Application.Current;
						if (current2 != null)
						{
							Dispatcher dispatcher = current2.Dispatcher;
							if (dispatcher != null)
							{
								dispatcher.Invoke(delegate()
								{
									if ((bool)this.GroupHostListView.GetValue(VirtualizingPanel.IsVirtualizingProperty))
									{
										this.GroupHostListView.SetValue(VirtualizingPanel.IsVirtualizingProperty, false);
									}
								});
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				RPCSuiteLog.WriteLogFile(string.Format("Error in {0}, Error : ", MethodBase.GetCurrentMethod().Name) + ((ex != null) ? ex.Message : null));
			}
		}

		private void HostListView_Loaded(object sender, RoutedEventArgs e)
		{
		}

		/// <summary>
		/// Mouse.OverrideCursor applies to the whole application, so the leave handler has to set
		/// it back to Arrow. Neither handler touches it while the window's cursor is Wait.
		/// </summary>
		private void AddGroupIcon_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (this.Cursor != System.Windows.Input.Cursors.Wait)
			{
				System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
			}
			// Only an Image sender gets the hover picture; any other sender only gets the cursor
			// change.
			if (sender is System.Windows.Controls.Image)
			{
				(sender as System.Windows.Controls.Image).Source = new BitmapImage(new Uri("/Resources/Addcomputer-hover.png", UriKind.Relative));
			}
		}

		private void AddGroupIcon_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (this.Cursor != System.Windows.Input.Cursors.Wait)
			{
				System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
			}
			if (sender is System.Windows.Controls.Image)
			{
				(sender as System.Windows.Controls.Image).Source = new BitmapImage(new Uri("/Resources/Addcomputer.png", UriKind.Relative));
			}
		}

		/// <summary>
		/// Edit icons only swap between the hover and normal images, with no cursor override.
		/// </summary>
		private void EditGroupIcon_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (sender is System.Windows.Controls.Image)
			{
				(sender as System.Windows.Controls.Image).Source = new BitmapImage(new Uri("/Resources/editicon-hover.png", UriKind.Relative));
			}
		}

		private void EditGroupIcon_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (sender is System.Windows.Controls.Image)
			{
				(sender as System.Windows.Controls.Image).Source = new BitmapImage(new Uri("/Resources/editicon.png", UriKind.Relative));
			}
		}

		/// <summary>
		/// Opens AddEditGroup when AccountStatus is not "S" and FreeTrailDays is not "0".
		/// FreeTrailDays is read from the section named by the stored username. For example, status
		/// "S" or trial days "0" leads to the upgrade box instead, while an empty status with trial
		/// days "5" opens the editor.
		/// </summary>
		private void EditGroupIconButton_Click(object sender, RoutedEventArgs e)
		{
			string accountStatus = string.Empty;
			accountStatus = this.ini.Read("AccountStatus", "General Settings");
			string freeTrialDays = string.Empty;
			freeTrialDays = this.ini.Read("FreeTrailDays", this.ini.Read("Username", "DesktopIconClick"));
			if ((accountStatus != "S" || string.IsNullOrEmpty(accountStatus)) && freeTrialDays != "0")
			{
				string groupName = string.Empty;
				GroupListData groupListData = null;
				// The DataContext is cast to GroupListData, not GroupListDataModel. If it is
				// anything else, the dialog receives null and an empty group name.
				groupListData = ((e.OriginalSource as FrameworkElement).DataContext as GroupListData);
				if (groupListData != null)
				{
					groupName = groupListData.group_name;
				}
				AddEditGroup addEditGroup = new AddEditGroup(this, this, groupListData, groupName);
				RemotePCSuit remotePCSuit = this;
				if (remotePCSuit == null)
				{
					addEditGroup.WindowStartupLocation = WindowStartupLocation.CenterScreen;
				}
				else if (base.WindowState == WindowState.Minimized)
				{
					addEditGroup.WindowStartupLocation = WindowStartupLocation.CenterScreen;
					addEditGroup.Owner = this;
					this.Opacity = 0.3;
				}
				else
				{
					addEditGroup.Owner = this;
					addEditGroup.WindowStartupLocation = WindowStartupLocation.CenterOwner;
					this.Opacity = 0.3;
				}
				addEditGroup.ShowDialog();
				this.Opacity = 1.0;
				return;
			}
			// The upgrade box is skipped when bPopupOpned is already set. In that case the click
			// is still marked handled.
			if (!this.bPopupOpned)
			{
				UpgradeBox upgradeBox = new UpgradeBox(this);
				upgradeBox.Owner = this;
				upgradeBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
				this.Opacity = 0.3;
				upgradeBox.ShowDialog();
				upgradeBox.Opacity = 1.0;
				this.Opacity = 1.0;
			}
			e.Handled = true;
		}

		/// <summary>
		/// Clears ForAddEditGroupList so the cached list is not reused.
		/// </summary>
		private void UpdateAddEditGroupList()
		{
			this.ForAddEditGroupList = null;
		}

		/// <summary>
		/// One-shot suppression: when HandleRequestToBringIntoView is set, the next bring-into-view
		/// request is marked handled so the tree does not scroll. The flag is cleared after every
		/// request, and any exception also marks the request handled.
		/// </summary>
		private void TreeViewItem_RequestBringIntoView(object sender, System.Windows.RequestBringIntoViewEventArgs e)
		{
			try
			{
				if (this.HandleRequestToBringIntoView)
				{
					e.Handled = true;
				}
				this.HandleRequestToBringIntoView = false;
			}
			catch (Exception)
			{
				e.Handled = true;
			}
		}

		/// <summary>
		/// Every expand first resets inline rename and error state. This covers all hosts in
		/// CompleteHostList and the children of Ent_ObsColGrpHostListData, which go back to row
		/// height 32 and the standard name margin. Individual expands, as opposed to
		/// expand/collapse-all, then record the group and call ExpandGroups.
		/// </summary>
		private void GroupHostListView_Expanded(object sender, RoutedEventArgs e)
		{
			this.CompleteHostList.ToList<GroupListDataModel>().ForEach(delegate(GroupListDataModel x)
			{
				x.RenameGrid = Visibility.Collapsed;
				x.GridHeight = 32.0;
				x.ErrorHostKey = string.Empty;
				x.ConnectMachineNameMargiin = new Thickness(30.0, -30.0, 0.0, 10.0);
			});
			this.Ent_ObsColGrpHostListData.ToList<GroupListDataModel>().ForEach(delegate(GroupListDataModel x)
			{
				x.Children.ToList<GroupListDataModel>().ForEach(delegate(GroupListDataModel y)
				{
					y.RenameGrid = Visibility.Collapsed;
					y.GridHeight = 32.0;
					y.ConnectMachineNameMargiin = new Thickness(30.0, -30.0, 0.0, 10.0);
					y.ErrorHostKey = string.Empty;
				});
			});
			if (!App.IfExpandCollapseClick)
			{
				try
				{
					string groupName = string.Empty;
					if (e != null)
					{
						// Expanded is a routed event, so OriginalSource is the item actually
						// expanded. A header that is not a GroupListDataModel throws here, and the
						// empty catch ignores it.
						TreeViewItem treeViewItem = e.OriginalSource as TreeViewItem;
						if (treeViewItem != null)
						{
							GroupListDataModel groupListDataModel = (GroupListDataModel)treeViewItem.Header;
							groupName = ((groupListDataModel != null) ? groupListDataModel.group_name : null);
							if (string.IsNullOrEmpty(groupName))
							{
								return;
							}
							this.ExpandGroupName = groupName;
							this.ExpandGroups(groupName);
							this.ExpandGroupName = groupName;
						}
					}
				}
				catch (Exception)
				{
				}
			}
			// When every enterprise group is expanded, the header icon switches to collapse-all.
			if (this.Ent_ObsColGrpHostListData != null && this.Ent_ObsColGrpHostListData.Count > 0 && this.Ent_ObsColGrpHostListData.TrueForAll((GroupListDataModel x) => x.IsExpanded))
			{
				this.UpdateGroupExpandCollaspeIcons();
			}
		}

		/// <summary>
		/// Sets App.IfGroupIsExpanded and shows the collapse icon with its tooltip. Errors are only
		/// logged.
		/// </summary>
		private void UpdateGroupExpandCollaspeIcons()
		{
			try
			{
				App.IfGroupIsExpanded = true;
				this.ExpandCollapseIcon.Source = new BitmapImage(new Uri("/Resources/collapse-icon.png", UriKind.Relative));
				this.ExpandCollapseIcon.ToolTip = "Collapse all groups";
			}
			catch (Exception ex)
			{
				RPCSuiteLog.WriteLogFile(string.Format("Error in {0} ,Error : {1}", MethodBase.GetCurrentMethod().Name, (ex != null) ? ex.Message : null));
			}
		}

		/// <summary>
		/// Restores IsSelected on the rebuilt tree from the static SelectedNodes. Each saved node
		/// is matched to groups by CurrentGroupName, then to a child by MachineName. Looping over a
		/// ToList snapshot lets entries be removed from SelectedNodes inside the loop.
		/// </summary>
		private void MapSelectedGroups(List<GroupListDataModel> _sortedGroups)
		{
			try
			{
				if (RemotePCSuit.SelectedNodes != null && RemotePCSuit.SelectedNodes.ToList<GroupListDataModel>().Count > 0)
				{
					foreach (GroupListDataModel node in RemotePCSuit.SelectedNodes.ToList<GroupListDataModel>())
					{
						// Null entries are dropped from the selection. A group node is also
						// dropped when a matching group has no child with its MachineName.
						if (node == null)
						{
							RemotePCSuit.SelectedNodes.Remove(node);
						}
						else
						{
							List<GroupListDataModel> matchingGroups = (from x in _sortedGroups
							where x.CurrentGroupName == node.CurrentGroupName
							select x).ToList<GroupListDataModel>();
							if (matchingGroups != null)
							{
								foreach (GroupListDataModel groupItem in matchingGroups)
								{
									GroupListDataModel host = (from x in groupItem.Children.ToList<GroupListDataModel>()
									where x.MachineName == node.MachineName
									select x).FirstOrDefault<GroupListDataModel>();
									if (host != null)
									{
										host.IsSelected = true;
									}
									else if (node != null && node.IsGroup)
									{
										RemotePCSuit.SelectedNodes.Remove(node);
									}
								}
								// This is checked after each node. Whenever exactly one selection
								// remains, HostReselection runs on every matching host in the
								// groups for the node being processed.
								if (RemotePCSuit.SelectedNodes.Count == 1)
								{
									foreach (GroupListDataModel groupItem2 in matchingGroups)
									{
										GroupListDataModel selectedHost = (from x in groupItem2.Children.ToList<GroupListDataModel>()
										where x.MachineName == node.MachineName
										select x).FirstOrDefault<GroupListDataModel>();
										if (selectedHost != null)
										{
											this.HostReselection(selectedHost);
										}
									}
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				RPCSuiteLog.WriteLogFile("Mapping Selection Error " + ((ex != null) ? ex.Message : null));
			}
		}

		/// <summary>
		/// Renames the group called "Default" using GetNameForDefaultGroup and sets HostListCount
		/// to " (n)", so 3 hosts gives " (3)". For free users, the "Recently Accessed" group is
		/// removed from the passed list.
		/// </summary>
		private void MapDefaultGroupName(List<GroupListDataModel> sortedGroups)
		{
			try
			{
				GroupListDataModel defaultGroup = (sortedGroups != null) ? (from x in sortedGroups
				where x.group_name == "Default"
				select x).FirstOrDefault<GroupListDataModel>() : null;
				if (defaultGroup != null)
				{
					defaultGroup.group_name = this.GetNameForDefaultGroup();
					defaultGroup.HostListCount = " (" + defaultGroup.Children.Count.ToString() + ")";
				}
				if (this.IsFreeUser())
				{
					GroupListDataModel recentGroup = (sortedGroups != null) ? (from x in sortedGroups
					where x.group_name == "Recently Accessed"
					select x).FirstOrDefault<GroupListDataModel>() : null;
					if (recentGroup != null)
					{
						sortedGroups.Remove(recentGroup);
					}
				}
			}
			catch (Exception ex)
			{
				RPCSuiteLog.WriteLogFile("Exception at MapDefaultGroupName for default group [" + ex.ToString() + "]");
			}
		}

		/// <summary>
		/// Returns "Default" unless the lowercased plan is consumer/soho, consumer, soho, team or
		/// free. For those plans, more than one host in CompleteHostList gives "My Computers",
		/// exactly one gives "My Computer", and zero stays "Default".
		/// </summary>
		private string GetNameForDefaultGroup()
		{
			string result = "Default";
			try
			{
				string planType = this.GetUserPlanTye();
				if (!string.IsNullOrEmpty(planType) && (planType == "consumer/soho" || planType == "consumer" || planType == "soho" || planType == "team" || planType == "free"))
				{
					if (this.CompleteHostList.Count > 1)
					{
						result = "My Computers";
					}
					else if (this.CompleteHostList.Count == 1)
					{
						result = "My Computer";
					}
				}
			}
			catch (Exception ex)
			{
				RPCSuiteLog.WriteLogFile("Exception at Getname for default group [" + ex.ToString() + "]");
			}
			return result;
		}

		/// <summary>
		/// The username from section "DesktopIconClick" is used as the section name for plan_desc.
		/// The result is lowercased and is never null, so callers can compare it directly with
		/// "enterprise".
		/// </summary>
		private string GetUserPlanTye()
		{
			string key = this.ini.Read("Username", "DesktopIconClick");
			string planDesc = this.ini.Read("plan_desc", key);
			return ((planDesc != null) ? planDesc.ToLower() : null) ?? string.Empty;
		}

		/// <summary>
		/// Deserializes the text into JsonObject with JavaScriptSerializer and returns its
		/// host_details. Any deserialization error is passed on to the caller.
		/// </summary>
		public static IList<GroupListDataModel> LoadJsonFile(string json)
		{
			JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer();
			JsonObject jsonObject;
			try
			{
				jsonObject = javaScriptSerializer.Deserialize<JsonObject>(json);
			}
			catch (Exception ex)
			{
				throw ex;
			}
			return jsonObject.host_details;
		}

		/// <summary>
		/// Sends a GET to url + "?" + postData with a 12-second timeout and a user agent containing
		/// App.Version. Setting SecurityProtocol changes the TLS versions for the whole process.
		/// </summary>
		public static HttpWebResponse HTTPHelper(string url, string method, string postData, ref string result)
		{
			new JavaScriptSerializer();
			try
			{
				ServicePointManager.SecurityProtocol = (SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12);
				HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
				HttpWebRequest httpWebRequest2 = (HttpWebRequest)WebRequest.Create(url + "?" + postData);
				httpWebRequest2.Timeout = 12000;
				httpWebRequest2.Method = "GET";
				httpWebRequest2.UserAgent = "RemotePC Windows:" + App.Version;
				httpWebRequest2.ContentType = "application/x-www-form-urlencoded";
				// HttpWebRequest throws WebException for error status codes, and that is rethrown.
				// So the "NO INTERNET" fallback only covers responses that arrive without error
				// but are not 200, such as 204.
				HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest2.GetResponse();
				if (httpWebResponse != null && httpWebResponse.StatusCode == HttpStatusCode.OK)
				{
					StreamReader streamReader = new StreamReader(httpWebResponse.GetResponseStream());
					result = streamReader.ReadToEnd();
					httpWebResponse.Close();
					streamReader.Close();
				}
				else
				{
					result = "NO INTERNET";
				}
				return httpWebResponse;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// The cache file name is App.dataPath plus the Base64 of the UTF-8 username. For example,
		/// "user" gives "dXNlcg==.rpc" for the full list or "dXNlcg==.rpc_inc" for the incremental
		/// list.
		/// </summary>
		public static string ReadFile(bool bIncremental = false)
		{
			string hostListText = string.Empty;
			IniFile iniFile = new IniFile("RPCSettings.ini");
			string username = iniFile.Read("Username", "DesktopIconClick");
			string encodedUsername = Convert.ToBase64String(Encoding.UTF8.GetBytes(username));
			if (!bIncremental)
			{
				if (File.Exists(App.dataPath + encodedUsername + ".rpc"))
				{
					// Reads under CommonUtilityFunctions._lockObject so the read does not overlap
					// other code holding the same lock.
					object lockObject = CommonUtilityFunctions._lockObject;
					lock (lockObject)
					{
						hostListText = File.ReadAllText(App.dataPath + encodedUsername + ".rpc");
					}
					// "No Hosts" and "removed host" are only logged and are still returned
					// unchanged. A missing file returns an empty string, so callers must check for
					// these cases themselves.
					if (string.IsNullOrEmpty(hostListText) || hostListText.Trim() == "No Hosts" || hostListText.Trim() == "removed host")
					{
						RPCSuiteLog.WriteLogFile("No host available");
					}
				}
			}
			else if (File.Exists(App.dataPath + encodedUsername + ".rpc_inc"))
			{
				object lockObject2 = CommonUtilityFunctions._lockObject;
				lock (lockObject2)
				{
					hostListText = File.ReadAllText(App.dataPath + encodedUsername + ".rpc_inc");
				}
				if (string.IsNullOrEmpty(hostListText) || hostListText.Trim() == "No Hosts" || hostListText.Trim() == "removed host")
				{
					RPCSuiteLog.WriteLogFile("No host available");
				}
			}
			return hostListText;
		}

		/// <summary>
		/// Picks hosts with a set HostRecentAccessTime, newest first, capped at
		/// GetGroupDisplayCount. For example, 10 timed hosts and a count of 5 keeps the 5 most
		/// recent. Each is passed through Ent_DeepCopy with "Recently Accessed"; a null result or
		/// an exception skips that host.
		/// </summary>
		private List<GroupListDataModel> GetRecentHostList()
		{
			List<GroupListDataModel> recentCopies = new List<GroupListDataModel>();
			List<GroupListDataModel> recentHosts = new List<GroupListDataModel>();
			try
			{
				recentHosts = (from x in this.CompleteHostList
				where x != null && x.HostRecentAccessTime != default(DateTime)
				select x).OrderByDescending((GroupListDataModel x) => x.HostRecentAccessTime).Take(this.GetGroupDisplayCount()).ToList<GroupListDataModel>();
				if (recentHosts != null && recentHosts.Count > 0)
				{
					foreach (GroupListDataModel h in recentHosts)
					{
						try
						{
							GroupListDataModel item = h.Ent_DeepCopy("Recently Accessed");
							if (item != null)
							{
								recentCopies.Add(item);
							}
						}
						catch (Exception ex)
						{
							RPCSuiteLog.WriteLogFile("Error in Deep copy , Error : " + ex.ToString());
						}
					}
				}
			}
			catch (Exception ex2)
			{
				RPCSuiteLog.WriteLogFile("Error in Creating deepcopy of recently accessed list,Error : " + ex2.ToString());
			}
			return recentCopies;
		}

		/// <summary>
		/// An empty pattern uses the whole online list; otherwise it keeps hosts whose lowercased
		/// MachineName contains the pattern. The pattern itself is not lowercased, so callers must
		/// pass it in lower case. Any failure returns an empty dictionary without logging.
		/// </summary>
		private Dictionary<string, List<GroupListDataModel>> GetOnlineGroupsInfo(string SearchPattern)
		{
			Dictionary<string, List<GroupListDataModel>> result = new Dictionary<string, List<GroupListDataModel>>();
			try
			{
				if (string.IsNullOrEmpty(SearchPattern))
				{
					result = this.GetFinalDic(this.OnlineList);
				}
				else
				{
					List<GroupListDataModel> onlineList = this.OnlineList;
					List<GroupListDataModel> matchingHosts = ((onlineList != null) ? onlineList.Where((GroupListDataModel a) => a.MachineName.ToLower().Contains(SearchPattern)) : null).ToList<GroupListDataModel>();
					result = this.GetFinalDic(matchingHosts);
				}
			}
			catch (Exception)
			{
			}
			return result;
		}

		/// <summary>
		/// Same filtering as GetOnlineGroupsInfo, applied to InsessionList.
		/// </summary>
		private Dictionary<string, List<GroupListDataModel>> GetInsessionGroupsInfo(string SearchPattern)
		{
			Dictionary<string, List<GroupListDataModel>> result = new Dictionary<string, List<GroupListDataModel>>();
			try
			{
				if (string.IsNullOrEmpty(SearchPattern))
				{
					result = this.GetFinalDic(this.InsessionList);
				}
				else
				{
					List<GroupListDataModel> insessionList = this.InsessionList;
					List<GroupListDataModel> matchingHosts = ((insessionList != null) ? insessionList.Where((GroupListDataModel a) => a.MachineName.ToLower().Contains(SearchPattern)) : null).ToList<GroupListDataModel>();
					result = this.GetFinalDic(matchingHosts);
				}
			}
			catch (Exception)
			{
			}
			return result;
		}

		/// <summary>
		/// Same filtering as GetOnlineGroupsInfo, applied to OfflineList.
		/// </summary>
		private Dictionary<string, List<GroupListDataModel>> GetOfflineGroupsInfo(string SearchPattern)
		{
			Dictionary<string, List<GroupListDataModel>> result = new Dictionary<string, List<GroupListDataModel>>();
			try
			{
				if (string.IsNullOrEmpty(SearchPattern))
				{
					result = this.GetFinalDic(this.OfflineList);
				}
				else
				{
					List<GroupListDataModel> offlineList = this.OfflineList;
					List<GroupListDataModel> matchingHosts = ((offlineList != null) ? offlineList.Where((GroupListDataModel a) => a.MachineName.ToLower().Contains(SearchPattern)) : null).ToList<GroupListDataModel>();
					result = this.GetFinalDic(matchingHosts);
				}
			}
			catch (Exception)
			{
			}
			return result;
		}

		/// <summary>
		/// Buckets hosts by group_info in input order, and hosts with "-1" or an empty group_info
		/// go under "Default". A null group_info passes the first filter but fails the
		/// IsNullOrEmpty check, so that host is left out. For example, A(g1), B(-1), C(g1), D("")
		/// gives {g1:[A,C], Default:[B,D]}.
		/// </summary>
		private Dictionary<string, List<GroupListDataModel>> GetFinalDic(List<GroupListDataModel> ComputersList)
		{
			Dictionary<string, List<GroupListDataModel>> dictionary = new Dictionary<string, List<GroupListDataModel>>();
			try
			{
				List<GroupListDataModel> tempList = (from x in ComputersList
				where x.group_info != "-1" && x.group_info != string.Empty
				select x).ToList<GroupListDataModel>();
				List<GroupListDataModel> DefaultList = new List<GroupListDataModel>();
				DefaultList = (from x in ComputersList
				where x.group_info == "-1" || x.group_info == string.Empty
				select x).ToList<GroupListDataModel>();
				foreach (GroupListDataModel host in tempList)
				{
					if (!string.IsNullOrEmpty(host.group_info))
					{
						if (dictionary.ContainsKey(host.group_info))
						{
							dictionary[host.group_info].Add(host);
						}
						else
						{
							dictionary.Add(host.group_info, new List<GroupListDataModel>
							{
								host
							});
						}
					}
				}
				bool hasDefaultHosts = DefaultList.Count > 0;
				if (hasDefaultHosts)
				{
					foreach (GroupListDataModel host2 in DefaultList)
					{
						if (!string.IsNullOrEmpty("Default"))
						{
							if (dictionary.ContainsKey("Default"))
							{
								dictionary["Default"].Add(host2);
							}
							else
							{
								dictionary.Add("Default", new List<GroupListDataModel>
								{
									host2
								});
							}
						}
					}
				}
				else if (string.IsNullOrEmpty(RemotePCSuit.Searchtext.ToLower()) && this.ini.Read("List", "General Settings") == "0")
				{
					// With no ungrouped hosts, an empty "Default" entry is still added when the
					// static Searchtext is empty and the saved list filter is "0", the all-hosts
					// value written by getGroups2.
					List<GroupListDataModel> value = new List<GroupListDataModel>();
					dictionary.Add("Default", value);
				}
				try
				{
					// This runs on the window's dispatcher on every call. bShowDefaultGroup
					// becomes false only when both lists are empty, the header shows the Always-ON
					// label, the search box is empty and this is a fresh login.
					this.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(delegate()
					{
						if (tempList.Count == 0 && DefaultList.Count == 0 && (this.SelectedListName.Text == "Always - ON Remote Access" || this.SelectedListName.Text == "Always-ON Remote Access") && string.IsNullOrEmpty(this.treeSearchBox.Text) && this.treeSearchBox.Text.Length == 0 && App.isFreshLogin)
						{
							this.bShowDefaultGroup = false;
							return;
						}
						this.bShowDefaultGroup = true;
					}));
				}
				catch (Exception ex)
				{
					RPCSuiteLog.WriteLogFile("Exception while changing empty list arrow display" + ex.ToString());
				}
			}
			catch (Exception ex2)
			{
				RPCSuiteLog.WriteLogFile("Exception in  Get final Dictionary" + ex2.ToString());
			}
			return dictionary;
		}

		/// <summary>
		/// Same filtering over CompleteHostList. Unlike the status-specific versions, this one logs
		/// its exceptions before returning what it has.
		/// </summary>
		private Dictionary<string, List<GroupListDataModel>> GetAllGroupsInfo(string SearchPattern)
		{
			Dictionary<string, List<GroupListDataModel>> result = new Dictionary<string, List<GroupListDataModel>>();
			try
			{
				if (string.IsNullOrEmpty(SearchPattern))
				{
					result = this.GetFinalDic(this.CompleteHostList);
				}
				else
				{
					List<GroupListDataModel> completeHostList = this.CompleteHostList;
					List<GroupListDataModel> matchingHosts = ((completeHostList != null) ? completeHostList.Where((GroupListDataModel a) => a.MachineName.ToLower().Contains(SearchPattern)) : null).ToList<GroupListDataModel>();
					result = this.GetFinalDic(matchingHosts);
				}
			}
			catch (Exception ex)
			{
				RPCSuiteLog.WriteLogFile("Exception @ GetAllGroupsInfo [" + ex.ToString() + "]");
			}
			return result;
		}
	}
}
