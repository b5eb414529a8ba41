namespace ObriTo
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.Windows.Markup;

	/// <summary>
	/// RemotePCSuit
	/// </summary>
	public partial class RemotePCSuit : Window, System.ComponentModel.INotifyPropertyChanged
	{
		/// <summary>
		/// TextBlock_MouseLeftButtonDown_1
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">e</param>
		private void TextBlock_MouseLeftButtonDown_1(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			// Click handler for a listed computer. Any exception, including a click whose source
			// has no GroupListDataModel context, ends silently in the empty catch.
			try
			{
				string status = string.Empty;
				status = this.ini.Read("AccountStatus", "General Settings");
				GroupListDataModel item = null;
				// A null item is not checked here, so item.RenameGrid below throws and the catch
				// swallows it.
				item = (e.OriginalSource as System.Windows.FrameworkElement).DataContext as GroupListDataModel;
				// Visibility.Visible is 0, so a row whose rename grid is showing is being edited
				// and the click must not connect.
				if (item.RenameGrid == 0)
				{
					return;
				}

				// Every row's rename grid is closed and its height reset to 32 before any connect
				// attempt, so only one row is ever left in rename state.
				this.TobeRenamedList.Clear();
				System.Linq.Enumerable.ToList(this.CompleteHostList).ForEach(x =>
				{
					x.RenameGrid = System.Windows.Visibility.Collapsed;
					x.GridHeight = 32;
				});
				string IsFTExpiredOrTrail = string.Empty;
				// The Username value read from DesktopIconClick is used as the section name, so
				// the trial flag is stored per user. A value of "0" skips connecting and falls
				// through to the upgrade dialog.
				IsFTExpiredOrTrail = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));
				// This branch is skipped only when the status is exactly "S". An empty or missing
				// status still enters it.
				if (status != "S" || string.IsNullOrEmpty(status))
				{
					if (IsFTExpiredOrTrail != "0")
					{
						this.OnlineGridExpanded = false;
						string UnattendedFTLaunchTimeString = string.Empty;
						// The timestamp is stored per machine, in the section named by the Base64
						// of its name as the file transfer launch writes it. A file transfer
						// started on this machine leaves a value here that blocks a direct
						// connection for a short time afterwards.
						bool isUnicodeName = false;
						UnattendedFTLaunchTimeString = this.ini.Read("UnattendedFTLaunch", Utilities.ConvertToBase64(item.MachineName, ref isUnicodeName));
						if (!string.IsNullOrEmpty(UnattendedFTLaunchTimeString))
						{
							long UnattendedFTLaunchTimeInt64 = Convert.ToInt64(UnattendedFTLaunchTimeString);
							// The timestamp is year to second in fourteen zero-padded digits, so a
							// later time always gives a larger number. It must be built the same
							// way as the stored value, or the difference below has no meaning.
							// Within the same minute, only the trailing seconds digits differ, so
							// a difference under 3 means under 3 seconds.
							long CurrentTimeInInt64 = Convert.ToInt64(DateTime.Now.ToString("yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture));
							long nDiffFT = CurrentTimeInInt64 - UnattendedFTLaunchTimeInt64;
							RPCSuiteLog.WriteLogFile("^^^^^^^ nDiffFT [" + nDiffFT + "]");
							// A difference below 3, including a negative one, blocks the click.
							// This leaves the file transfer launch time to take the connection.
							if (nDiffFT < 3)
							{
								string strMsg = "Unattaended FT Click, blocking direct connection";
								RPCSuiteLog.WriteLogFile("Connect click [" + strMsg + "]");
								return;
							}
						}

						// ShowConnectButton equal to 0 means the Connect button is Visible.
						// Offline rows, or rows where the button is hidden, do nothing but still
						// return below.
						if (item != null && item.IsOnline == true && item.ShowConnectButton == 0)
						{
							// BlockMessage "1" marks a suspended account. The row grows to 48 and
							// its name margin shifts up to make room for the error text.
							if (item.BlockMessage != "1")
							{
								// ConnectFunction receives the item while its key and credentials
								// are still filled in. They are cleared only afterwards, and only
								// when the user chose not to keep them.
								this.ConnectFunction(item);
								if (ini.Read("RememberKey", "Advanced Settings") != "1")
								{
									item.HostKey = "";
								}

								if (ini.Read("SaveWinCred", "Advanced Settings") != "1")
								{
									item.HostOSUser = "";
									item.HostOSPass = "";
								}
							}
							else
							{
								item.ShowErrorHostKey = System.Windows.Visibility.Visible;
								item.ErrorHostKey = "Your account has been suspended. Contact Admin.";
								item.GridHeight = 48;
								item.ConnectMachineNameMargiin = new Thickness(30, -38, 0, 10);
							}

							// The cursor is reset because the hover handlers may have left a Hand
							// override in place.
							Mouse.OverrideCursor = Cursors.Arrow;
						}

						// With the trial flag not "0", every path ends here, so the upgrade dialog
						// appears only for a suspended status or an ended trial.
						return;
					}
				}

				// bPopupOpned stops a second dialog from stacking on top of an open one.
				if (!bPopupOpned)
				{
					UpgradeBox ub = new UpgradeBox(this) { Owner = this, WindowStartupLocation = WindowStartupLocation.CenterOwner };
					// The main window is dimmed while the modal dialog is shown. ShowDialog
					// blocks, so the opacity is restored only after the dialog closes.
					this.Opacity = 0.3;
					ub.ShowDialog();
					ub.Opacity = 1;
					this.Opacity = 1;
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// TextBlock_MouseEnter_1
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">e</param>
		private void TextBlock_MouseEnter_1(object sender, MouseEventArgs e)
		{
		}

		/// <summary>
		/// TextBlock_MouseLeave_1
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">e</param>
		private void TextBlock_MouseLeave_1(object sender, MouseEventArgs e)
		{
		}

		/// <summary>
		/// InstantLabelContent_MouseEnter
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">e</param>
		private void InstantLabelContent_MouseEnter(object sender, MouseEventArgs e)
		{
			// None of the hover handlers touch the cursor while the window shows Wait, so a busy
			// indicator is never replaced. Enter sets Hand, and leave restores Arrow through the
			// global override.
			if (Cursor != Cursors.Wait)
			{
				// Mouse.OverrideCursor applies to the whole application, not just this control. It
				// remains until a leave handler or another code path resets it.
				Mouse.OverrideCursor = Cursors.Hand;
			}
		}

		/// <summary>
		/// InstantLabelContent_MouseLeave
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">e</param>
		private void InstantLabelContent_MouseLeave(object sender, MouseEventArgs e)
		{
			if (Cursor != Cursors.Wait)
			{
				Mouse.OverrideCursor = Cursors.Arrow;
			}
		}

		/// <summary>
		/// AccessInstantLabelContent_MouseEnter
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">e</param>
		private void AccessInstantLabelContent_MouseEnter(object sender, MouseEventArgs e)
		{
			if (Cursor != Cursors.Wait)
			{
				Mouse.OverrideCursor = Cursors.Hand;
			}
		}

		/// <summary>
		/// AccessInstantLabelContent_MouseLeave
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">e</param>
		private void AccessInstantLabelContent_MouseLeave(object sender, MouseEventArgs e)
		{
			if (Cursor != Cursors.Wait)
			{
				Mouse.OverrideCursor = Cursors.Arrow;
			}
		}

		/// <summary>
		/// optionsToolStripMenuItem_MouseEnter_1
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">e</param>
		private void optionsToolStripMenuItem_MouseEnter_1(object sender, MouseEventArgs e)
		{
			if (Cursor != Cursors.Wait)
			{
				Mouse.OverrideCursor = Cursors.Hand;
			}
		}

		/// <summary>
		/// optionsToolStripMenuItem_MouseLeave_1
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">e</param>
		private void optionsToolStripMenuItem_MouseLeave_1(object sender, MouseEventArgs e)
		{
			if (Cursor != Cursors.Wait)
			{
				Mouse.OverrideCursor = Cursors.Arrow;
			}
		}

		/// <summary>
		/// optionsToolStripMenuItem_MouseEnter_2
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">e</param>
		private void optionsToolStripMenuItem_MouseEnter_2(object sender, MouseEventArgs e)
		{
			if (Cursor != Cursors.Wait)
			{
				Mouse.OverrideCursor = Cursors.Hand;
			}
		}

		/// <summary>
		/// optionsToolStripMenuItem_MouseLeave_2
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">e</param>
		private void optionsToolStripMenuItem_MouseLeave_2(object sender, MouseEventArgs e)
		{
			if (Cursor != Cursors.Wait)
			{
				Mouse.OverrideCursor = Cursors.Arrow;
			}
		}

		/// <summary>
		/// LoginAccountLabelSelect_MouseEnter
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">e</param>
		private void LoginAccountLabelSelect_MouseEnter(object sender, MouseEventArgs e)
		{
			if (Cursor != Cursors.Wait)
			{
				Mouse.OverrideCursor = Cursors.Hand;
			}
		}

		/// <summary>
		/// LoginAccountLabelSelect_MouseLeave
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">e</param>
		private void LoginAccountLabelSelect_MouseLeave(object sender, MouseEventArgs e)
		{
			if (Cursor != Cursors.Wait)
			{
				Mouse.OverrideCursor = Cursors.Arrow;
			}
		}

		/// <summary>
		/// LogoutMenu_MouseEnter
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">e</param>
		internal void LogoutMenu_MouseEnter(object sender, MouseEventArgs e)
		{
			if (Cursor != Cursors.Wait)
			{
				Mouse.OverrideCursor = Cursors.Hand;
			}
		}

		/// <summary>
		/// LogoutMenu_MouseLeave
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">e</param>
		internal void LogoutMenu_MouseLeave(object sender, MouseEventArgs e)
		{
			if (Cursor != Cursors.Wait)
			{
				Mouse.OverrideCursor = Cursors.Arrow;
			}
		}

		/// <summary>
		/// menu2_MouseEnter
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">e</param>
		private void menu2_MouseEnter(object sender, MouseEventArgs e)
		{
			if (Cursor != Cursors.Wait)
			{
				Mouse.OverrideCursor = Cursors.Hand;
			}
		}

		/// <summary>
		/// menu2_MouseLeave
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">e</param>
		private void menu2_MouseLeave(object sender, MouseEventArgs e)
		{
			if (Cursor != Cursors.Wait)
			{
				Mouse.OverrideCursor = Cursors.Arrow;
			}
		}

		/// <summary>
		/// ConfigureForWOL_MouseEnter
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">e</param>
		internal void ConfigureForWOL_MouseEnter(object sender, MouseEventArgs e)
		{
			if (Cursor != Cursors.Wait)
			{
				Mouse.OverrideCursor = Cursors.Hand;
			}
		}

		/// <summary>
		/// ConfigureForWOL_MouseLeave
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">e</param>
		internal void ConfigureForWOL_MouseLeave(object sender, MouseEventArgs e)
		{
			if (Cursor != Cursors.Wait)
			{
				Mouse.OverrideCursor = Cursors.Arrow;
			}
		}

		/// <summary>
		/// QualityComboBox_MouseEnter
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">e</param>
		private void QualityComboBox_MouseEnter(object sender, MouseEventArgs e)
		{
			if (Cursor != Cursors.Wait)
			{
				Mouse.OverrideCursor = Cursors.Hand;
			}
		}

		/// <summary>
		/// QualityComboBox_MouseLeave
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">e</param>
		private void QualityComboBox_MouseLeave(object sender, MouseEventArgs e)
		{
			if (Cursor != Cursors.Wait)
			{
				Mouse.OverrideCursor = Cursors.Arrow;
			}
		}

		/// <summary>
		/// SetupUAccess_MouseEnter
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">e</param>
		private void SetupUAccess_MouseEnter(object sender, MouseEventArgs e)
		{
			if (Cursor != Cursors.Wait)
			{
				Mouse.OverrideCursor = Cursors.Hand;
			}
		}

		/// <summary>
		/// SetupUAccess_MouseLeave
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">e</param>
		private void SetupUAccess_MouseLeave(object sender, MouseEventArgs e)
		{
			if (Cursor != Cursors.Wait)
			{
				Mouse.OverrideCursor = Cursors.Arrow;
			}
		}

		/// <summary>
		/// Button_MouseEnter
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">e</param>
		private void Button_MouseEnter(object sender, MouseEventArgs e)
		{
			if (Cursor != Cursors.Wait)
			{
				Mouse.OverrideCursor = Cursors.Hand;
			}
		}

		/// <summary>
		/// Button_MouseLeave
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">e</param>
		private void Button_MouseLeave(object sender, MouseEventArgs e)
		{
			if (Cursor != Cursors.Wait)
			{
				Mouse.OverrideCursor = Cursors.Arrow;
			}
		}

		/// <summary>
		/// Image_MouseEnter_3
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">e</param>
		internal void Image_MouseEnter_3(object sender, MouseEventArgs e)
		{
			if (Cursor != Cursors.Wait)
			{
				Mouse.OverrideCursor = Cursors.Hand;
			}
		}

		/// <summary>
		/// Image_MouseLeave_3
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">e</param>
		internal void Image_MouseLeave_3(object sender, MouseEventArgs e)
		{
			if (Cursor != Cursors.Wait)
			{
				Mouse.OverrideCursor = Cursors.Arrow;
			}
		}

		/// <summary>
		/// Image_MouseDown
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">e</param>
		internal void Image_MouseDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				// A "true" Login value refreshes the host list in place. Any other value,
				// including a missing one, opens the sign-in page in the default browser.
				if (ini.Read("Login", "DesktopIconClick") == "true")
				{
					this.GeneralRefreshForXaml();
					// Items.Refresh re-reads the bound rows so that the regenerated data is shown.
					this.GroupHostListView.Items.Refresh();
				}
				else
				{
					System.Diagnostics.Process.Start("https://www.deskhost.example/signin");
				}
			}
			catch (Exception ex)
			{
				RPCSuiteLog.WriteLogFile("Exception on OpenWebsiteLink_Click: " + ex.ToString());
				System.Diagnostics.Process.Start("https://www.deskhost.example/signin");
			}
		}
	}
}
