/*
 * Shows a 370-pixel-wide notification window in the lower-right corner of the screen's work area,
 * with its text built from the incoming text and from group-name entries kept in the ini store.
 * The full constructor first chains to the two-argument constructor, then places the window and
 * picks the wording. It can start a 10-second timer that refreshes the connected-viewer list, and
 * it starts two STA threads that wait for the whiteboard-open and end-session events. The
 * remaining handlers drive the hover styling, logout and the feedback form, which is shown in the
 * rpcSuit host view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using ObriTo.Common;
using ObriTo.Properties;

namespace ObriTo
{
	public partial class ToastPopUp_New : Window
	{
		/// <summary>
		/// The text parameter does two jobs: it selects a group event ("Group Create", "Group
		/// Rename", "Group Delete"), and it is also used as the viewer name when bCustomMessage is
		/// false.
		/// </summary>
		public ToastPopUp_New(string title, string text, NotificationType notificationType, bool isManyToOne = false, RemotePCSuit rpc = null, bool bCustomMessage = false, bool linux = false) : this(title, notificationType)
		{
			if (rpc != null)
			{
				// RPC and rpcSuit end up pointing to the same object; the logout and feedback
				// handlers below use rpcSuit.
				this.RPC = rpc;
				this.rpcSuit = rpc;
			}
			if (this.Whiteboard == null)
			{
				this.Whiteboard = new WhiteboardCanvas(this);
			}
			this.Width = 370.0;
			this.wcp = null;
			// Stores the raw incoming text through ini under the WhiteBoardCapturePopUp entry,
			// before any rewording below.
			this.ini.Write("WhiteBoardCapturePopUp", "0", text);
			this.LessThanSymbol.Visibility = Visibility.Hidden;
			this.LogoSymbol.Visibility = Visibility.Hidden;
			Rect workArea = SystemParameters.WorkArea;
			// The window sits flush against the right edge of the work area. With a right edge of
			// 1920, Left becomes 1550 and CollapsedLeft becomes 1850, so a collapsed window would
			// leave 70 of its 370 pixels visible.
			base.Left = (this.workleftArea = workArea.Right - this.Width);
			base.Top = workArea.Bottom - base.Height;
			this.CollapsedLeft = this.workleftArea + 300.0;
			this.Screenleft = workArea.Right - this.Width;
			this.ScreenTop = workArea.Bottom - base.Height;
			this.TextBoxShortDescription.Text = text;
			string oldGroupName = string.Empty;
			string newGroupName = string.Empty;
			string fullDecodedOldGroupName = string.Empty;
			string fullDecodedNewGroupName = string.Empty;
			switch (text)
			{
			case "Group Create":
				// Group names are read URL-encoded from the ini store and decoded here. The full
				// name goes into the tooltip, and a name longer than 10 characters is cut to 7
				// plus "...". For example, "Engineering Team" (16 characters) becomes
				// "Enginee...", which is 10 characters.
				oldGroupName = this.ini.Read("Old Group Name", "Group Name");
				oldGroupName = HttpUtility.UrlDecode(oldGroupName);
				if (!string.IsNullOrEmpty(oldGroupName))
				{
					fullDecodedOldGroupName = oldGroupName;
					if (oldGroupName.Length > 10)
					{
						oldGroupName = oldGroupName.Substring(0, 7) + "...";
					}
					this.TextBoxShortDescription.ToolTip = strings.Strings_GroupName + " " + fullDecodedOldGroupName + " " + strings.Strings_GroupCreate + ".";
					this.TextBoxShortDescription.Text = strings.Strings_GroupName + " " + oldGroupName + " " + strings.Strings_GroupCreate + ".";
				}
				// The keys are deleted even when they were empty, so a later toast cannot reuse a
				// stale name.
				this.ini.DeleteKey("Old Group Name", "Group Name");
				break;
			case "Group Rename":
				oldGroupName = this.ini.Read("Old Group Name", "Group Name");
				oldGroupName = HttpUtility.UrlDecode(oldGroupName);
				if (!string.IsNullOrEmpty(oldGroupName))
				{
					fullDecodedOldGroupName = oldGroupName;
					if (oldGroupName.Length > 10)
					{
						oldGroupName = oldGroupName.Substring(0, 7) + "...";
					}
					// The new name is read only when an old name exists; otherwise both names stay
					// empty in the sentence below.
					newGroupName = this.ini.Read("New Group Name", "Group Name");
					newGroupName = HttpUtility.UrlDecode(newGroupName);
					if (!string.IsNullOrEmpty(newGroupName))
					{
						fullDecodedNewGroupName = newGroupName;
						if (newGroupName.Length > 10)
						{
							newGroupName = newGroupName.Substring(0, 7) + "...";
						}
					}
				}
				this.TextBoxShortDescription.ToolTip = string.Concat(new string[]
				{
					strings.Strings_Group,
					" ",
					fullDecodedOldGroupName,
					" ",
					strings.Strings_GroupRename,
					" ",
					fullDecodedNewGroupName,
					"."
				});
				this.TextBoxShortDescription.Text = string.Concat(new string[]
				{
					strings.Strings_Group,
					" ",
					oldGroupName,
					" ",
					strings.Strings_GroupRename,
					" ",
					newGroupName,
					"."
				});
				this.ini.DeleteKey("Old Group Name", "Group Name");
				this.ini.DeleteKey("New Group Name", "Group Name");
				break;
			case "Group Delete":
				oldGroupName = this.ini.Read("Old Group Name", "Group Name");
				oldGroupName = HttpUtility.UrlDecode(oldGroupName);
				if (!string.IsNullOrEmpty(oldGroupName))
				{
					fullDecodedOldGroupName = oldGroupName;
					if (oldGroupName.Length > 10)
					{
						oldGroupName = oldGroupName.Substring(0, 7) + "...";
					}
				}
				// Unlike Group Create, the delete sentence is always set, even when no name was
				// found.
				this.TextBoxShortDescription.ToolTip = strings.Strings_Group + " " + fullDecodedOldGroupName + " " + strings.String_HasBeenDeleted + ".";
				this.TextBoxShortDescription.Text = strings.Strings_Group + " " + oldGroupName + " " + strings.String_HasBeenDeleted + ".";
				this.ini.DeleteKey("Old Group Name", "Group Name");
				break;
			}
			if (isManyToOne)
			{
				try
				{
					// The count comes back as a string. The refresh timer runs only when the count
					// is neither empty nor "0".
					string connectedViewersCount = this.GetClassicAndPerfConnectedViewersCount();
					if (connectedViewersCount != "0" && !string.IsNullOrEmpty(connectedViewersCount))
					{
						try
						{
							// Refreshes once right away so the list is filled before the first
							// 10-second tick.
							this.RefreshConnectedMachineList(null, null);
							this.Timer = new DispatcherTimer();
							this.Timer.Interval = TimeSpan.FromSeconds(10.0);
							this.Timer.Tick += this.RefreshConnectedMachineList;
							this.Timer.Start();
						}
						catch (Exception ex)
						{
							// The inner catch keeps a timer failure separate in the log from a
							// failure to read the count.
							RPCSuiteLog.WriteLogFile("Exception in running timer: " + ex.ToString());
						}
					}
				}
				catch (Exception ex2)
				{
					RPCSuiteLog.WriteLogFile("Exception @ Refreshconnected list toast popup: " + ex2.ToString());
				}
			}
			if (bCustomMessage)
			{
				// A custom message is centred and the sidebar is hidden, so MainGrid widens to the
				// full window width.
				this.TextBoxShortDescription.VerticalAlignment = VerticalAlignment.Center;
				this.Sidebar.Visibility = Visibility.Hidden;
				this.MainGrid.Width = 370.0;
			}
			else
			{
				// When bCustomMessage is false, this branch replaces any group sentence set above.
				// A name longer than 13 characters keeps 11 characters plus "..", so
				// "workstation-alpha" becomes "workstation..".
				string viewerName = text;
				if (viewerName.Trim() == "@RPCWeb")
				{
					// The "@RPCWeb" marker (compared after trimming) gets a fixed message instead
					// of a viewer name, and no tooltip is set.
					this.TextBoxShortDescription.Text = strings.String_RemotelyAccessedViaRPCViewerLite;
				}
				else
				{
					if (viewerName.Length > 13)
					{
						viewerName = viewerName.Substring(0, 11) + "..";
					}
					this.TextBoxShortDescription.Text = strings.String_RemotelyAccessedBy + " " + viewerName;
					this.TextBoxShortDescription.ToolTip = this.TextBoxShortDescription.Text;
				}
				this.Sidebar.Visibility = Visibility.Visible;
			}
			try
			{
				// A new waiting thread is created only when none exists or the previous one has
				// finished, so two waiters never run at once. STA is needed because the waiter may
				// create WPF objects.
				if (this.WhiteBoardEventThread != null)
				{
					if (!this.WhiteBoardEventThread.IsAlive)
					{
						this.WhiteBoardEventThread = new Thread(new ThreadStart(this.WaitForOpenWhiteBoardEvent));
						this.WhiteBoardEventThread.SetApartmentState(ApartmentState.STA);
						this.WhiteBoardEventThread.Start();
					}
				}
				else
				{
					this.WhiteBoardEventThread = new Thread(new ThreadStart(this.WaitForOpenWhiteBoardEvent));
					this.WhiteBoardEventThread.SetApartmentState(ApartmentState.STA);
					this.WhiteBoardEventThread.Start();
				}
			}
			catch (Exception ex3)
			{
				RPCSuiteLog.WriteLogFile("Exception @ WhiteBoardEventThread -ToastPopUp_New [" + ex3.ToString() + "]");
			}
			try
			{
				// Same reuse rule as the whiteboard thread; each thread is started inside its own
				// try, so a failure in one does not stop the other.
				if (this.EndSessionEventThread != null)
				{
					if (!this.EndSessionEventThread.IsAlive)
					{
						this.EndSessionEventThread = new Thread(new ThreadStart(this.WaitEndSessionEvent));
						this.EndSessionEventThread.SetApartmentState(ApartmentState.STA);
						this.EndSessionEventThread.Start();
					}
				}
				else
				{
					this.EndSessionEventThread = new Thread(new ThreadStart(this.WaitEndSessionEvent));
					this.EndSessionEventThread.SetApartmentState(ApartmentState.STA);
					this.EndSessionEventThread.Start();
				}
			}
			catch (Exception ex4)
			{
				RPCSuiteLog.WriteLogFile("Exception @ EndSessionEventThread - ToastPopUp_New [" + ex4.ToString() + "]");
			}
		}

		public event EventHandler<EventArgs> ClosedByUser;

		public object HyperlinkObjectForRaisedEvent { get; set; }

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string name)
		{
			// The handler is copied to a local first, so an unsubscribe between the null check and
			// the call cannot cause a null invocation.
			PropertyChangedEventHandler propertyChangedEventHandler = this.PropertyChanged;
			if (propertyChangedEventHandler != null)
			{
				propertyChangedEventHandler(this, new PropertyChangedEventArgs(name));
			}
		}

		/// <summary>
		/// Setting the list raises PropertyChanged so that bound controls redraw. Only a new list
		/// assignment notifies; changing items inside the same list does not.
		/// </summary>
		public List<ConnectedViewerMachineModel> ConnectedViewerListData
		{
			get
			{
				return this._ConnectedViewerListData;
			}
			set
			{
				this._ConnectedViewerListData = value;
				this.OnPropertyChanged("ConnectedViewerListData");
			}
		}

		private void SetHyperLinkButton(string hyperlinkText)
		{
			string.IsNullOrEmpty(hyperlinkText);
		}

		private void AboutCalvaBex_Click(object sender, RoutedEventArgs e)
		{
			// Invoke runs synchronously on the window's UI thread; MethodInvoker simply serves as
			// a parameterless delegate here.
			base.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate()
			{
				CommonUtilityFunctions.AboutCalvaBex(this);
			}));
		}

		/// <summary>
		/// Highlights the hovered label; the matching MouseLeave handler restores a transparent
		/// background.
		/// </summary>
		private void AboutCalvaBex_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
			(sender as System.Windows.Controls.Label).Background = System.Windows.Media.Brushes.LightBlue;
		}

		private void AboutCalvaBex_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			(sender as System.Windows.Controls.Label).Background = System.Windows.Media.Brushes.Transparent;
		}

		private void LogoutArrow_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
			// Swaps the dropdown arrow image on hover; MouseLeave puts back the normal icon.
			this.LogoutArrow.Source = new BitmapImage(new Uri("/Resources/dropdown_hover.png", UriKind.Relative));
		}

		private void LogoutArrow_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			this.LogoutArrow.Source = new BitmapImage(new Uri("/Resources/dropdown-icon.png", UriKind.Relative));
		}

		private void LogoutMenuItem_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Logout is delegated to rpcSuit. The toast closes only if rpcSuit.sw reports
				// bLogout; if that check itself throws, the toast closes anyway.
				this.rpcSuit.LogoutMenuItem_Click(null, null);
				try
				{
					if (this.rpcSuit.sw != null && this.rpcSuit.sw.bLogout)
					{
						base.Close();
					}
				}
				catch (Exception)
				{
					base.Close();
				}
			}
			catch (Exception ex)
			{
				// Failures in the logout call itself, including a missing rpcSuit, are only
				// logged, and the toast stays open.
				RPCSuiteLog.WriteLogFile("Exception @ ToastPopup LogoutMenuItem [" + ex.ToString() + "]");
			}
		}

		private void LogoutMenu_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
			// OverrideCursor applies to the whole application, not just this control, so the leave
			// handler must reset it.
			System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
		}

		private void LogoutMenu_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
		}

		private void SendErrorReport_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
			(sender as System.Windows.Controls.Label).Background = System.Windows.Media.Brushes.LightBlue;
		}

		private void SendErrorReport_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			(sender as System.Windows.Controls.Label).Background = System.Windows.Media.Brushes.Transparent;
		}

		private void logoutStripMenuItem_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
			(sender as System.Windows.Controls.Label).Background = System.Windows.Media.Brushes.LightBlue;
		}

		private void logoutStripMenuItem_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			(sender as System.Windows.Controls.Label).Background = System.Windows.Media.Brushes.Transparent;
		}

		private void UsernameDisplayStack_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
			try
			{
				// The username is read fresh on every hover and shown in lower case.
				string username = this.ini.Read("Username", "DesktopIconClick");
				this.UsernameDisplayStack.ToolTip = username.ToString().ToLower();
			}
			catch (Exception ex)
			{
				RPCSuiteLog.WriteLogFile("Exception @ UsernameDisplayStack_MouseEnter [" + ex.ToString() + "]");
			}
		}

		private void SendErrorReportMenu_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				IniFile iniFile = new IniFile("RPCSettings.ini");
				// The host compact view is created on first use and then reused on later clicks.
				if (this.rpcSuit != null && this.rpcSuit.hostCompactView == null)
				{
					this.rpcSuit.hostCompactView = new HostCompactView(this.rpcSuit);
					RPCSuiteLog.WriteLogFile("29");
				}
				string username = iniFile.Read("Username", "DesktopIconClick");
				if (!string.IsNullOrEmpty(username))
				{
					// Only the first letter, uppercased, is shown as the avatar initial. When no
					// username is stored, the initial keeps its previous text.
					this.rpcSuit.hostCompactView.UsernameForDisplayLabel.Text = username.Substring(0, 1).ToUpper();
				}
				this.UsernameForDisplayLabel.Visibility = Visibility.Visible;
				this.rpcSuit.hostCompactView.fbUsername.Text = iniFile.Read("Username", "DesktopIconClick");
				// Every other panel of the compact view is hidden so that only the feedback form
				// and logout menu show. The message and contact fields are cleared for a new
				// report.
				this.rpcSuit.hostCompactView.LoginGrid.Visibility = Visibility.Hidden;
				this.rpcSuit.hostCompactView.SignUpNowGrid.Visibility = Visibility.Hidden;
				this.rpcSuit.hostCompactView.ConfigureRemoteAccess.Visibility = Visibility.Hidden;
				this.rpcSuit.hostCompactView.EnterPriseConfigureRemoteAccess.Visibility = Visibility.Hidden;
				this.rpcSuit.hostCompactView.FeedbackGrid.Visibility = Visibility.Visible;
				this.rpcSuit.hostCompactView.LogoutMenu.Visibility = Visibility.Visible;
				this.rpcSuit.hostCompactView.FreeTrialGrid.Visibility = Visibility.Hidden;
				this.rpcSuit.hostCompactView.FreeTrialWithoutConfigureGrid.Visibility = Visibility.Hidden;
				this.rpcSuit.hostCompactView.PreferenceGrid.Visibility = Visibility.Hidden;
				this.rpcSuit.hostCompactView.fbUsername.Text = iniFile.Read("Username", "DesktopIconClick");
				this.rpcSuit.hostCompactView.fbMsg.Text = string.Empty;
				this.rpcSuit.hostCompactView.fbContactNo.Text = string.Empty;
				// Focus goes to the contact field before Refresh and Show, so the cursor is ready
				// there when the view appears.
				this.rpcSuit.hostCompactView.fbContactNo.Focus();
				Keyboard.Focus(this.rpcSuit.hostCompactView.fbContactNo);
				this.Refresh(this.rpcSuit.hostCompactView.fbContactNo);
				this.rpcSuit.hostCompactView.Show();
			}
			catch (Exception ex)
			{
				RPCSuiteLog.WriteLogFile("Ex @ SendErrorReportMenu_Click " + ex.ToString());
			}
		}

		/// <summary>
		/// Left edge of the fully shown window, taken from the work area in the constructor.
		/// </summary>
		private double workleftArea;

		/// <summary>
		/// Left position that would leave only 70 pixels of the window visible.
		/// </summary>
		private double CollapsedLeft;

		/// <summary>
		/// Set to the same value as workleftArea.
		/// </summary>
		private double Screenleft;

		private double ScreenTop;

		private string title;

		/// <summary>
		/// Only created in many-to-one mode when viewers are connected, and it ticks every 10
		/// seconds.
		/// </summary>
		private DispatcherTimer Timer;

		public bool ShowHostWhiteBoardToolbar;

		public bool ShowCanvas;

		public WhiteboardCanvas Whiteboard;

		/// <summary>
		/// Cleared by the constructor so that no capture popup is carried over.
		/// </summary>
		private WhiteboardCapturePopUp wcp;

		private Thread WhiteBoardToolThread;

		private bool cursorChecked;

		private bool penChecked;

		private bool eraserChecked;

		private RemotePCSuit RPC;

		/// <summary>
		/// Thread that runs WaitForOpenWhiteBoardEvent; it is replaced only after the old one has
		/// finished.
		/// </summary>
		private Thread WhiteBoardEventThread;

		/// <summary>
		/// Thread that runs WaitEndSessionEvent, under the same reuse rule as the whiteboard
		/// thread.
		/// </summary>
		private Thread EndSessionEventThread;

		/// <summary>
		/// The application object that logout and the feedback form go through; it is set only when
		/// the constructor receives a non-null rpc.
		/// </summary>
		public RemotePCSuit rpcSuit;

		public EventHandler CloseConnectionEvent;

		public EventHandler StartChatEvent;

		public string[] ViewernamesArray;

		public System.Windows.Media.Color selectedColorHost;

		public int thicknessHost;

		public bool fillShapeHost;

		public bool tBoldHost;

		public bool tItalicHost;

		public bool tUnderlineHost;

		private bool TPLoaded;

		public bool _isColorPopUpOpen;

		public bool _isSizePopUpOpen;

		public bool _isColorPopUpOpen1;

		public bool _isSizePopUpOpen1;

		public System.Windows.Media.Color selectedColor;

		public int thickness;

		public bool IsObjectCreating;

		public bool focusLost;

		public bool fillShape;

		public bool tBold;

		public bool tItalic;

		public bool tUnderline;

		public System.Windows.Controls.TextBox selectedTextBox;

		public int eraserSize;

		internal System.Windows.Controls.MenuItem AboutCalvaBex1;

		internal System.Windows.Controls.Image CalvaBexLogo;
	}
}
