/*
 * Backs a two-tab WPF dialog that keeps a blocked list and an allowed list of IPv4 addresses and
 * email addresses, each stored per user as a '|'-joined string under the keys BlockedIP,
 * BlockedEmailid, AllowedIP and AllowedEmailid of an INI file. On construction the stored strings
 * are split into the two list boxes. The Add button reveals an input textbox for the current tab.
 * Enter, OK, a click on the list or a tab switch then sends the typed text to Validate, which
 * classifies it as an IP or an email and hands it to AddIP or AddEmail. Those check for
 * duplicates, append to storage and update the list box. ErrorLabel's visibility is the shared
 * signal of a rejected entry, and the OK and tab handlers read it right after validating.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using ObriTo.Common;
using ObriTo.Properties;

namespace ObriTo
    {
    /// <summary>
    /// Interaction logic for BlockAndAllowIPListWindow.xaml
    /// </summary>
    public partial class BlockAndAllowIPListWindow : Window
    {
        public List<string> BlockedIpList = new List<string>();
        public List<string> AllowedIpList = new List<string>();
        /// <summary>
        /// Every read and write in this window goes through this one INI handle, first fetching the
        /// user name and then using it with each list key.
        /// </summary>
        IniFile ini = new IniFile("RPCSettings.ini");
        /// <summary>
        /// Tells the add paths which list a new entry goes to; most handlers reset it from
        /// Tabs.SelectedIndex (0 = blocked, 1 = allowed). Its initial value also lets the
        /// constructor's load step pass its header check.
        /// </summary>
        string header = strings.String_BlockedList;

        /// <summary>
        /// Loading runs after InitializeComponent because it fills BlockedIPListBox and
        /// AllowIPListBox, which exist only once the XAML is built.
        /// </summary>
        public BlockAndAllowIPListWindow()
        {
            InitializeComponent();
            // Subscribed to SourceInitialized so the helper runs once the native window handle
            // exists, which is before the window is first shown.
            this.SourceInitialized += WindowIconHelper.RemoveIcon;
            LoadAllowAndBlockIplist();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Commits any entry still being typed, then closes only if no error is showing.
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // The tab index picks the target list; an index other than 0 or 1 leaves header at its
            // previous value.
            int Index = Tabs.SelectedIndex;

            // Both textboxes are checked independently, so if both were visible the same header
            // would be used for each and Validate would run twice.
            if (BlockedEmailIdTextbox.Visibility == Visibility.Visible)
            {
                if (Index == 0)
                    header = strings.String_BlockedList;
                if (Index == 1)
                    header = strings.String_AllowedList;
                string value = BlockedEmailIdTextbox.Text.ToString();
                Validate(value, header);
            }
            if (AllowedEmailIdTextbox.Visibility == Visibility.Visible)
            {
                if (Index == 0)
                    header = strings.String_BlockedList;
                if (Index == 1)
                    header = strings.String_AllowedList;
                string value = AllowedEmailIdTextbox.Text.ToString();
                Validate(value, header);
            }

            // Validate, AddIP and AddEmail report failure only by showing ErrorLabel, so this test
            // is how OK learns the outcome. An error shown earlier and not yet hidden also keeps
            // the window open, even when nothing was typed.
            if (ErrorLabel.Visibility != Visibility.Visible)
                this.Close();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void CloseMenuStripItem_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Swaps the close icon between its hover and normal images using relative resource
            // URIs; the MouseLeave handler restores the normal image.
            CloseIcon.Source = new BitmapImage(new Uri("/Resources/windows_close-btn-hvr.png", UriKind.Relative));
        }

        private void CloseMenuStripItem_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            CloseIcon.Source = new BitmapImage(new Uri("/Resources/windows_close-btn.png", UriKind.Relative));
        }

        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            remove();
        }

        private void fbClose_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Mouse.OverrideCursor applies to the whole application, so it is changed only while
            // the window's own Cursor isn't the wait cursor. This keeps a busy indicator from
            // being replaced by hover feedback, and the same guard recurs in the other hover
            // handlers.
            if (Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Hand;
        }

        private void fbClose_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void OK_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void OK_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Hand;
        }

        private void ConfigureForAdd_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Arrow;
            // Alongside the cursor, the add button's icon alternates between its normal and hover
            // image; the remove button does the same with its own pair.
            AddIcon.Source = new BitmapImage(new Uri("\\Resources\\add-icon.png", UriKind.Relative));
        }

        private void ConfigureForAdd_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Hand;
            AddIcon.Source = new BitmapImage(new Uri("\\Resources\\add-hover-icon.png", UriKind.Relative));
        }

        private void ConfigureForRemove_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Hand;
            RemoveIcon.Source = new BitmapImage(new Uri("\\Resources\\remove-hovew.png", UriKind.Relative));
        }

        private void ConfigureForRemove_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Arrow;
            RemoveIcon.Source = new BitmapImage(new Uri("\\Resources\\remove.png", UriKind.Relative));
        }

        private void Tab_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Hand;
        }

        private void Tab_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Arrow;
        }

        /// <summary>
        /// Starts a new entry by revealing the input row and textbox of the current tab and moving
        /// keyboard focus into it.
        /// </summary>
        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            int Index = Tabs.SelectedIndex;
            // Only one list has its selection cleared: if the blocked list has a selection, the
            // allowed list's selection is left as it is.
            if (BlockedIPListBox.SelectedItem != null)
                BlockedIPListBox.SelectedItem = null;
            else if (AllowIPListBox.SelectedItem != null)
                AllowIPListBox.SelectedItem = null;
            // header is refreshed from the tab here because the visibility branch below and the
            // later Validate calls depend on it.
            if (Index == 0)
                header = strings.String_BlockedList;
            if (Index == 1)
                header = strings.String_AllowedList;
            if (header == strings.String_BlockedList)
            {
                BlockEmailListView.Visibility = Visibility.Visible;                
                BlockedEmailIdTextbox.Visibility = Visibility.Visible;  
                // Focus is queued at Input priority rather than set directly: the textbox was
                // hidden a moment ago, and WPF won't give focus to an element that isn't visible
                // yet.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new Action(() =>
                {
                    BlockedEmailIdTextbox.Focus();
                    Keyboard.Focus(BlockedEmailIdTextbox);
                }));
            }
            else if (header == strings.String_AllowedList)
            {
                AllowedEmailListviewitem.Visibility = Visibility.Visible;               
                AllowedEmailIdTextbox.Visibility = Visibility.Visible;
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new Action(() =>
                {
                    AllowedEmailIdTextbox.Focus();
                    Keyboard.Focus(AllowedEmailIdTextbox);
                }));
            }
        }

        private void EmailIdTextbox_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Arrow;
        }

        /// <summary>
        /// Enter in the input textbox commits the entry. The tab index, not the visible textbox,
        /// decides which textbox's text is read and which list it goes to.
        /// </summary>
        private void BlockedEmailIdTextbox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {

                if (e.Key == (Key.Return) || e.Key == (Key.Enter))
            {
                
                // Marking the key handled stops Enter from routing further once this handler has
                // consumed it.
                e.Handled = true;
                if (BlockedEmailIdTextbox.Visibility == Visibility.Visible)
                {
                    // With the blocked textbox visible on tab 1, the allowed textbox's text is
                    // validated instead, which is usually empty and so yields the invalid-entry
                    // error.
                    int Index = Tabs.SelectedIndex;
                    if (Index == 0)
                    {
                        string value = BlockedEmailIdTextbox.Text.ToString();
                        Validate(value, strings.String_BlockedList);
                    }
                    if (Index == 1)
                    {
                        string value = AllowedEmailIdTextbox.Text.ToString();
                        Validate(value, strings.String_AllowedList);
                    }
                   
                }
                else
                   if (AllowedEmailIdTextbox.Visibility == Visibility.Visible)
                {
                    int Index = Tabs.SelectedIndex;
                    if (Index == 1)
                    {
                        string value = AllowedEmailIdTextbox.Text.ToString();
                        Validate(value, strings.String_AllowedList);
                    }
                    if (Index == 0)
                    {
                        string value = BlockedEmailIdTextbox.Text.ToString();
                        Validate(value, strings.String_BlockedList);
                    }
                   
                }



            }
        }

        /// <summary>
        /// A left click on the list commits any pending typed entry, in the same way as Enter, so
        /// clicking away from the textbox doesn't silently lose the text.
        /// </summary>
        private void BlockedIPListBox_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (BlockedEmailIdTextbox.Visibility == Visibility.Visible)
            {
                int Index = Tabs.SelectedIndex;
                if (Index == 0)
                {
                    string value = BlockedEmailIdTextbox.Text.ToString();
                    Validate(value, strings.String_BlockedList);
                }
                if (Index == 1)
                {
                    string value = AllowedEmailIdTextbox.Text.ToString();
                    Validate(value, strings.String_AllowedList);
                }

            }
            else
                if (AllowedEmailIdTextbox.Visibility == Visibility.Visible)
            {
                int Index = Tabs.SelectedIndex;
                if (Index == 1)
                {
                    string value = AllowedEmailIdTextbox.Text.ToString();
                    Validate(value, strings.String_AllowedList);
                }
                if (Index == 0)
                {
                    string value = AllowedEmailIdTextbox.Text.ToString();
                    Validate(value, strings.String_BlockedList);
                }

            }
        }

        private void BlockedIPListBox_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (Cursor != Cursors.Hand)
                Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void BlockedEmailIdTextbox_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Hovering over the input textbox gives it keyboard focus. The focus call is deferred
            // at Input priority for the same reason as in AddButton_Click.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new Action(() =>
            {
                BlockedEmailIdTextbox.Focus();
                Keyboard.Focus(BlockedEmailIdTextbox);
            }));
            if (Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Hand;
        }

        private void BlockedEmailIdTextbox_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (Cursor != Cursors.Hand)
                Mouse.OverrideCursor = Cursors.Arrow;
        }
        private void BlockedIPListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
        private void AllowIPListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void AllowedEmailIdTextbox_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new Action(() =>
            {
                BlockedEmailIdTextbox.Focus();
                Keyboard.Focus(AllowedEmailIdTextbox);
            }));
            if (Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Hand;
        }

        /// <summary>
        /// Single entry point for new entries. It rejects empty or over-long text, tries IPv4 first
        /// and then an email form, and forwards accepted values to AddIP or AddEmail with the given
        /// list header. Each failure shows ErrorLabel and returns without touching storage.
        /// </summary>
        void Validate(string Value, string TabHeader)
        {
            string[] patterns = new[] { "^",
            @"([01]?[0-9]?[0-9]|2[0-4][0-9]|25[0-5])\.",
            @"([01]?[0-9]?[0-9]|2[0-4][0-9]|25[0-5])\.",
            @"([01]?[0-9]?[0-9]|2[0-4][0-9]|25[0-5])\.",
            @"([01]?[0-9]?[0-9]|2[0-4][0-9]|25[0-5])",
            "$"};

            // Null or empty input skips every check and goes straight to the generic invalid-entry
            // error in the else branch.
            if (!string.IsNullOrEmpty(Value))
            {
                // The limit is on length alone, so at most 99 characters get through; this runs
                // before any pattern test.
                if (Value.Length >= 100)
                {
                    ErrorLabel.Text = strings.Erroe_IPoremailaddresscannotcontainmorethan100characters;
                    ErrorLabel.Visibility = Visibility.Visible;
                    return;
                }
                // The IP result also routes the value at the end: true sends it to AddIP, and
                // anything else that passes goes to AddEmail.
                bool result = System.Text.RegularExpressions.Regex.IsMatch(Value, string.Join(string.Empty, patterns));
                if (!result)
                {
                    if (!(System.Text.RegularExpressions.Regex.IsMatch(Value, @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z", RegexOptions.IgnoreCase)
               || System.Text.RegularExpressions.Regex.IsMatch(BlockedEmailIdTextbox.Text, @"^([1-9]|[1-9][0-9]|1[0-9][0-9]|2[0-4][0-9]|25[0-5])(\.([0-9]|[1-9][0-9]|1[0-9][0-9]|2[0-4][0-9]|25[0-5])){3}$")) && !result)
                    {
                        ErrorLabel.Text = strings.Error_EnterValidIPorEmailaddress;
                        ErrorLabel.Visibility = System.Windows.Visibility.Visible;
                        return;
                    }
                }
                // The IP result is reused rather than re-tested, so anything that passed only the
                // second check is stored as an email entry.
                if (result == true)
                    AddIP(Value, TabHeader);
                else
                    AddEmail(Value, TabHeader);
            }
            else
            {
                // The empty-input path uses the same invalid-entry message as a malformed value,
                // so the user sees no separate empty-field error.
                ErrorLabel.Text = strings.Error_EnterValidIPorEmailaddress;
                ErrorLabel.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Adds an address that already passed the IP pattern to the list named by Header. Any
        /// header other than the blocked one is treated as the allowed list. The INI string is
        /// written before the list box is updated, and success also hides the error and the input
        /// row.
        /// </summary>
        private void AddIP(string value, string Header)
        {
            // The stored user name selects whose lists are read and written, so every list key
            // below is used together with this value.
            string username = ini.Read("Username", "RPCEnterprise");

            // The blocked path only checks for duplicates in the blocked list; an address already
            // on the allowed list is added here without a prompt.
            if (Header == strings.String_BlockedList)
            {
                string BlockedIPId = ini.Read("BlockedIP", username);
                if (!string.IsNullOrEmpty(BlockedIPId))
                {
                    // The duplicate test compares the value against each '|'-separated stored
                    // entry. Only an exact entry match counts as already added.
                    if (Array.IndexOf(BlockedIPId.Split('|'), value) >= 0)
                    {
                        ErrorLabel.Text = strings.error_ThisIPoremailaddressisalreadyaddedtothelist;
                        ErrorLabel.Visibility = Visibility.Visible;
                        return;
                    }
                    else
                    {
                        ini.Write("BlockedIP", BlockedIPId + "|" + value, username);
                        BlockedIPListBox.Items.Add(value);
                        ErrorLabel.Visibility = System.Windows.Visibility.Hidden;
                        BlockedEmailIdTextbox.Clear();
                        BlockedEmailIdTextbox.Visibility = System.Windows.Visibility.Hidden;
                        BlockEmailListView.Visibility = System.Windows.Visibility.Hidden;
                    }
                }
                else
                {
                    // When nothing is stored, the value is written alone so that later splits
                    // don't produce an empty first entry.
                    ini.Write("BlockedIP", value, username);
                    BlockedIPListBox.Items.Add(value);
                    ErrorLabel.Visibility = System.Windows.Visibility.Hidden;
                    BlockedEmailIdTextbox.Clear();
                    BlockedEmailIdTextbox.Visibility = System.Windows.Visibility.Hidden;
                    BlockEmailListView.Visibility = System.Windows.Visibility.Hidden;
                }
            }
            else
            {

                // The blocked string is read as well so that adding an address already on the
                // blocked list can be confirmed first.
                string AllowedIPid = ini.Read("AllowedIP", username);
                string BlockedIPId = ini.Read("BlockedIP", username);
                if (!string.IsNullOrEmpty(AllowedIPid) && Array.IndexOf(AllowedIPid.Split('|'), value) >= 0)
                {
                    ErrorLabel.Text = strings.error_ThisIPoremailaddressisalreadyaddedtothelist;
                    ErrorLabel.Visibility = Visibility.Visible;
                    return;
                }
                // An address already on the blocked list needs confirmation before it is allowed.
                // On confirmation it is added to the allowed list and also stays on the blocked
                // list, because nothing here removes it.
                if (!string.IsNullOrEmpty(BlockedIPId) && Array.IndexOf(BlockedIPId.Split('|'), value) >= 0)
                {
                    var dialog = new RPCMessageBox(strings.Message_YouareaddingablockedIPoremailaddresstotheAllowedListDoyouwanttocontinue, 3, string.Format(strings.String_RemotePCConfirmation, ProductInfo.Name))
                    {
                        WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen
                    };
                    // A declined prompt drops the typed value and hides the input row without
                    // showing an error, so the caller sees no ErrorLabel and treats the entry as
                    // handled.
                    if (dialog.ShowDialog().Value == false)
                    {
                        AllowedEmailIdTextbox.Clear();
                        AllowedEmailIdTextbox.Visibility = System.Windows.Visibility.Hidden;
                        AllowedEmailListviewitem.Visibility = Visibility.Hidden;
                        return;
                    }
                    else
                    {
                        // The confirmed and unprompted paths below write the same way: the value
                        // is appended after '|' when entries exist and written alone otherwise.
                        if (!string.IsNullOrEmpty(AllowedIPid))
                        {
                            ini.Write("AllowedIP", AllowedIPid + "|" + value, username);
                            AllowIPListBox.Items.Add(value);
                            ErrorLabel.Visibility = System.Windows.Visibility.Hidden;
                            AllowedEmailIdTextbox.Clear();
                            AllowedEmailIdTextbox.Visibility = System.Windows.Visibility.Hidden;
                            AllowedEmailListviewitem.Visibility = Visibility.Hidden;
                        }
                        else
                        {
                            ini.Write("AllowedIP", value, username);
                            AllowIPListBox.Items.Add(value);
                            ErrorLabel.Visibility = System.Windows.Visibility.Hidden;
                            AllowedEmailIdTextbox.Clear();
                            AllowedEmailIdTextbox.Visibility = System.Windows.Visibility.Hidden;
                            AllowedEmailListviewitem.Visibility = Visibility.Hidden;
                        }

                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(AllowedIPid))
                    {
                        ini.Write("AllowedIP", AllowedIPid + "|" + value, username);
                        AllowIPListBox.Items.Add(value);
                        ErrorLabel.Visibility = System.Windows.Visibility.Hidden;
                        AllowedEmailIdTextbox.Clear();
                        AllowedEmailIdTextbox.Visibility = System.Windows.Visibility.Hidden;
                        AllowedEmailListviewitem.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        ini.Write("AllowedIP", value, username);
                        AllowIPListBox.Items.Add(value);
                        ErrorLabel.Visibility = System.Windows.Visibility.Hidden;
                        AllowedEmailIdTextbox.Clear();
                        AllowedEmailIdTextbox.Visibility = System.Windows.Visibility.Hidden;
                        AllowedEmailListviewitem.Visibility = Visibility.Hidden;
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors AddIP for email entries, using the BlockedEmailid and AllowedEmailid strings.
        /// Both kinds of entry still go into the same list box as IPs, so each list box mixes
        /// addresses and emails.
        /// </summary>
        private void AddEmail(string value, string Header)
        {
            string username = ini.Read("Username", "RPCEnterprise");

            if (Header == strings.String_BlockedList)
            {
                string BlockedEmailId = ini.Read("BlockedEmailid", username);
                if (!string.IsNullOrEmpty(BlockedEmailId))
                {
                    if (Array.IndexOf(BlockedEmailId.Split('|'), value) >= 0)
                    {
                        ErrorLabel.Text = strings.error_ThisIPoremailaddressisalreadyaddedtothelist;
                        ErrorLabel.Visibility = Visibility.Visible;
                        return;
                    }
                    else
                    {
                        // The new email is appended to the email string, not the IP string; the
                        // list box gets it at its end, after any IP entries loaded earlier.
                        ini.Write("BlockedEmailid", BlockedEmailId + "|" + value, username);
                        BlockedIPListBox.Items.Add(value);
                        ErrorLabel.Visibility = Visibility.Hidden;
                        BlockedEmailIdTextbox.Clear();
                        BlockedEmailIdTextbox.Visibility = Visibility.Hidden;
                        BlockEmailListView.Visibility = Visibility.Hidden;
                    }
                }
                else
                {
                    // First email for this user: written without a separator so the stored string
                    // has no empty leading entry.
                    ini.Write("BlockedEmailid", value, username);
                    BlockedIPListBox.Items.Add(value);
                    ErrorLabel.Visibility = Visibility.Hidden;
                    BlockedEmailIdTextbox.Clear();
                    BlockedEmailIdTextbox.Visibility = Visibility.Hidden;
                    BlockEmailListView.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                string AllowedEmailId = ini.Read("AllowedEmailid", username);
                string BlockedEmailId = ini.Read("BlockedEmailid", username);
                // Duplicates in the allowed list are rejected outright, before the blocked list is
                // consulted, so an email on both lists never reaches the confirmation prompt.
                if (!string.IsNullOrEmpty(AllowedEmailId) && Array.IndexOf(AllowedEmailId.Split('|'), value) >= 0)
                {

                    ErrorLabel.Text = strings.error_ThisIPoremailaddressisalreadyaddedtothelist;
                    ErrorLabel.Visibility = Visibility.Visible;
                    return;
                }

                // Allowing an already blocked email asks for confirmation. A yes adds it to the
                // allowed list and leaves it on the blocked list; a no clears the typed text
                // without an error.
                if (!string.IsNullOrEmpty(BlockedEmailId) && Array.IndexOf(BlockedEmailId.Split('|'), value) >= 0)
                {
                    var dialog = new RPCMessageBox(strings.Message_YouareaddingablockedIPoremailaddresstotheAllowedListDoyouwanttocontinue, 3, string.Format(strings.String_RemotePCConfirmation, ProductInfo.Name))
                    {
                        WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen
                    };
                    if (dialog.ShowDialog().Value == false)
                    {
                        AllowedEmailIdTextbox.Clear();
                        AllowedEmailIdTextbox.Visibility = System.Windows.Visibility.Hidden;
                        AllowedEmailListviewitem.Visibility = Visibility.Hidden;
                        return;
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(AllowedEmailId))
                        {
                            ini.Write("AllowedEmailid", AllowedEmailId + "|" + value, username);
                            AllowIPListBox.Items.Add(value);
                            ErrorLabel.Visibility = Visibility.Hidden;
                            AllowedEmailIdTextbox.Clear();
                            AllowedEmailIdTextbox.Visibility = System.Windows.Visibility.Hidden;
                            AllowedEmailListviewitem.Visibility = Visibility.Hidden;
                        }
                        else
                        {
                            ini.Write("AllowedEmailid", value, username);
                            AllowIPListBox.Items.Add(value);
                            ErrorLabel.Visibility = System.Windows.Visibility.Hidden;
                            AllowedEmailIdTextbox.Clear();
                            AllowedEmailIdTextbox.Visibility = System.Windows.Visibility.Hidden;
                            AllowedEmailListviewitem.Visibility = Visibility.Hidden;
                        }
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(AllowedEmailId))
                    {
                        ini.Write("AllowedEmailid", AllowedEmailId + "|" + value, username);
                        AllowIPListBox.Items.Add(value);
                        ErrorLabel.Visibility = System.Windows.Visibility.Hidden;
                        AllowedEmailIdTextbox.Clear();
                        AllowedEmailIdTextbox.Visibility = System.Windows.Visibility.Hidden;
                        AllowedEmailListviewitem.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        ini.Write("AllowedEmailid", value, username);
                        AllowIPListBox.Items.Add(value);
                        ErrorLabel.Visibility = System.Windows.Visibility.Hidden;
                        AllowedEmailIdTextbox.Clear();
                        AllowedEmailIdTextbox.Visibility = System.Windows.Visibility.Hidden;
                        AllowedEmailListviewitem.Visibility = Visibility.Hidden;
                    }
                }
            }
        }

        /// <summary>
        /// Handles a click on the blocked-list tab while an allowed entry is still open. Text
        /// present is committed first: an error keeps the allowed tab selected so the message stays
        /// in view, and success moves to the blocked tab. An empty textbox is hidden and the
        /// blocked tab selected.
        /// </summary>
        private void tabItem1_Clicked(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only one list has its selection cleared, and the allowed list is cleared only when
            // the blocked list has nothing selected.
            if (BlockedIPListBox.SelectedItem != null)
                BlockedIPListBox.SelectedItem = null;
            else if (AllowIPListBox.SelectedItem != null)
                AllowIPListBox.SelectedItem = null;
            // If the allowed textbox isn't visible, this handler does nothing and the tab switches
            // in the ordinary way.
            if (AllowedEmailIdTextbox.Visibility == Visibility.Visible)
            {
                if (!string.IsNullOrEmpty(AllowedEmailIdTextbox.Text.ToString()))
                {
                    string value = AllowedEmailIdTextbox.Text.ToString();
                    Validate(value, strings.String_AllowedList);
                    // The tab index is set through the dispatcher at Render priority so the
                    // assignment runs after the click has finished. This way it wins over any
                    // selection change the click itself makes.
                    if (ErrorLabel.Visibility == Visibility.Visible)
                        Application.Current.Dispatcher.BeginInvoke(new Action(() => Tabs.SelectedIndex = 1), System.Windows.Threading.DispatcherPriority.Render);
                    else
                        Application.Current.Dispatcher.BeginInvoke(new Action(() => Tabs.SelectedIndex = 0), System.Windows.Threading.DispatcherPriority.Render);
                }
                else
                {
                    AllowedEmailIdTextbox.Visibility = Visibility.Hidden;
                    Application.Current.Dispatcher.BeginInvoke(new Action(() => Tabs.SelectedIndex = 0), System.Windows.Threading.DispatcherPriority.Render);
                }
            }
        }

        /// <summary>
        /// Removes the list box entries selected on the current tab, after confirmation, and
        /// rewrites the affected stored strings. It first deals with a visible input textbox:
        /// discarding typed text asks for confirmation, and an empty one is simply hidden.
        /// </summary>
        void remove()
        {
            // Any earlier error is cleared up front, so a stale message doesn't linger after a
            // remove.
            ErrorLabel.Visibility = Visibility.Hidden;
            // Same IPv4 pattern as in Validate; it decides whether each selected entry is deleted
            // from the IP string or the email string.
            string[] patterns = new[] { "^",
            @"([01]?[0-9]?[0-9]|2[0-4][0-9]|25[0-5])\.",
            @"([01]?[0-9]?[0-9]|2[0-4][0-9]|25[0-5])\.",
            @"([01]?[0-9]?[0-9]|2[0-4][0-9]|25[0-5])\.",
            @"([01]?[0-9]?[0-9]|2[0-4][0-9]|25[0-5])",
            "$"};

            int Index = Tabs.SelectedIndex;
            if (Index == 0)
            {
                // This confirmation is separate from the one for selected items, so the user may
                // see two prompts in a row. Declining only leaves the textbox visible.
                if (this.BlockedEmailIdTextbox.Visibility == Visibility.Visible)
                {
                    if (!string.IsNullOrEmpty(this.BlockedEmailIdTextbox.Text.ToString()))
                    {
                        var dialog = new RPCMessageBox(strings.String_Areyousureyouwishtoremovetheselecteditems, 3, string.Format(strings.String_RemotePCConfirmation, ProductInfo.Name))
                        {
                            WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen
                        };

                        if (dialog.ShowDialog().Value == true)
                            this.BlockedEmailIdTextbox.Visibility = Visibility.Hidden;
                    }

                    else
                        this.BlockedEmailIdTextbox.Visibility = Visibility.Hidden;
                }

                // The stored strings are read fresh here, and the later writes are based on them
                // rather than on the list box contents.
                int selectedItemCount = BlockedIPListBox.SelectedItems.Count;
                string username = ini.Read("Username", "RPCEnterprise");
                string blockedIPid = ini.Read("BlockedIP", username);
                string allowedIPid = ini.Read("AllowedIP", username);
                string blockedEmailId = ini.Read("BlockedEmailid", username);
                string allowedEmailId = ini.Read("AllowedEmailid", username);
                // The last selected item decides whether to prompt at all; items whose text is the
                // ListViewItem type name are never treated as removable entries.
                if (selectedItemCount > 0 && BlockedIPListBox.SelectedItems[selectedItemCount - 1].ToString() != @"System.Windows.Controls.ListViewItem")
                {
                    var dialog = new RPCMessageBox(strings.String_Areyousureyouwishtoremovetheselecteditems, 3, string.Format(strings.String_RemotePCConfirmation, ProductInfo.Name))
                    {
                        WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen
                    };
                    if (dialog.ShowDialog().Value == true)
                    {
                        // Iterates backward because removing an item from Items also drops it from
                        // SelectedItems and shifts later indices. Going from the end, each index
                        // still points at an unvisited selected item.
                        for (int i = selectedItemCount - 1; i >= 0; i--)
                        {
                            string selectedEntry = BlockedIPListBox.SelectedItems[i].ToString();
                            if (selectedEntry != @"System.Windows.Controls.ListViewItem")
                            {
                                // The split is redone each time from the running string, which the
                                // branches below update, so several removals build on each other.
                                string[] splitedBlockedIpid = blockedIPid.Split('|');
                                string[] splitedBlockedEmailId = blockedEmailId.Split('|');
                                List<string> blockedIPs = new List<string>(splitedBlockedIpid);
                                List<string> blockedEmailIDs = new List<string>(splitedBlockedEmailId);
                                if (System.Text.RegularExpressions.Regex.IsMatch(selectedEntry, string.Join(string.Empty, patterns)))
                                {
                                    blockedIPs.Remove(selectedEntry);
                                    BlockedIPListBox.Items.Remove(selectedEntry);
                                    string joinedBlockedList = string.Join("|", blockedIPs);
                                    ini.Write("BlockedIP", joinedBlockedList, username);
                                    blockedIPid = joinedBlockedList;
                                }
                                else
                                {
                                    // Anything not matching the IPv4 pattern is taken out of the
                                    // blocked email string. The rejoined result is written with
                                    // ini.Write and kept as the base for the next iteration.
                                    blockedEmailIDs.Remove(selectedEntry);
                                    BlockedIPListBox.Items.Remove(selectedEntry);
                                    string joinedBlockedEmailId = string.Join("|", blockedEmailIDs);
                                    ini.Write("BlockedEmailId", joinedBlockedEmailId, username);
                                    blockedEmailId = joinedBlockedEmailId;
                                }
                            }
                        }
                    }
                }
            }
            if (Index == 1)
            {
                // The count is taken before the textbox prompt, and the selection itself isn't
                // changed by that prompt.
                int selectedItemCount = AllowIPListBox.SelectedItems.Count;
                if (this.AllowedEmailIdTextbox.Visibility == Visibility.Visible)
                {
                    if (!string.IsNullOrEmpty(this.AllowedEmailIdTextbox.Text.ToString()))
                    {
                        var dialog = new RPCMessageBox(strings.String_Areyousureyouwishtoremovetheselecteditems, 3, string.Format(strings.String_RemotePCConfirmation, ProductInfo.Name))
                        {
                            WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen
                        };
                        if (dialog.ShowDialog().Value == true)
                            this.AllowedEmailIdTextbox.Visibility = Visibility.Hidden;
                    }
                    else
                        this.AllowedEmailIdTextbox.Visibility = Visibility.Hidden;
                }

                string username = ini.Read("Username", "RPCEnterprise");
                string blockedIPid = ini.Read("BlockedIP", username);
                string allowedIPid = ini.Read("AllowedIP", username);
                string blockedEmailId = ini.Read("BlockedEmailid", username);
                string allowedEmailId = ini.Read("AllowedEmailid", username);
                // Allowed-tab counterpart of the blocked removal: same placeholder check,
                // confirmation and backward loop, with entries removed from the AllowedIP or
                // AllowedEmailid string.
                if (selectedItemCount > 0 && AllowIPListBox.SelectedItems[selectedItemCount - 1].ToString() != @"System.Windows.Controls.ListViewItem")
                {
                    var dialog = new RPCMessageBox(strings.String_Areyousureyouwishtoremovetheselecteditems, 3, string.Format(strings.String_RemotePCConfirmation, ProductInfo.Name))
                    {
                        WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen
                    }; if (dialog.ShowDialog().Value == true)
                    {
                        string selectedEntry;
                        bool isIP;
                        // Backward for the same reason as on the blocked tab: each Items.Remove
                        // also shrinks SelectedItems.
                        for (int i = selectedItemCount - 1; i >= 0; i--)
                        {
                            selectedEntry = AllowIPListBox.SelectedItems[i].ToString();
                            if (selectedEntry != @"System.Windows.Controls.ListViewItem")
                            {
                                // Entries are classified by the IPv4 pattern alone, so an
                                // email-list entry can only be removed from the email string if it
                                // doesn't look like an IP.
                                isIP = System.Text.RegularExpressions.Regex.IsMatch(selectedEntry, string.Join(string.Empty, patterns));
                                string[] splitedAllowedIpid = allowedIPid.Split('|');
                                string[] splitedAllowedEmailId = allowedEmailId.Split('|');
                                List<string> allowedIPs = new List<string>(splitedAllowedIpid);
                                List<string> allowedEmailIDs = new List<string>(splitedAllowedEmailId);
                                if (isIP)
                                {

                                    allowedIPs.Remove(selectedEntry);
                                    AllowIPListBox.Items.Remove(selectedEntry);
                                    string joinedAllowedList = string.Join("|", allowedIPs);
                                    ini.Write("AllowedIP", joinedAllowedList, username);
                                    allowedIPid = joinedAllowedList;
                                }
                                else
                                {
                                    allowedEmailIDs.Remove(selectedEntry);
                                    AllowIPListBox.Items.Remove(selectedEntry);
                                    string joinedAllowedEmailId = string.Join("|", allowedEmailIDs);
                                    ini.Write("AllowedEmailid", joinedAllowedEmailId, username);
                                    allowedEmailId = joinedAllowedEmailId;
                                }
                            }

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles a click on the allowed-list tab while a blocked entry is still open: it commits
        /// the text into the blocked list, or hides an empty textbox. The tab is then chosen by the
        /// outcome.
        /// </summary>
        private void tabItem2_Clicked(object sender, MouseButtonEventArgs e)
        {
            if (BlockedIPListBox.SelectedItem != null)
                BlockedIPListBox.SelectedItem = null;
            else if (AllowIPListBox.SelectedItem != null)
                AllowIPListBox.SelectedItem = null;

            if (BlockedEmailIdTextbox.Visibility == Visibility.Visible)
            {
                if (!string.IsNullOrEmpty(BlockedEmailIdTextbox.Text.ToString()))
                {
                    string value = BlockedEmailIdTextbox.Text.ToString();
                    Validate(value, strings.String_BlockedList);
                    // An error keeps the blocked tab so ErrorLabel is seen next to the rejected
                    // text, and success moves to the allowed tab. Both assignments are deferred so
                    // they run after the click's own handling.
                    if (ErrorLabel.Visibility == Visibility.Visible)
                        Application.Current.Dispatcher.BeginInvoke(new Action(() => Tabs.SelectedIndex = 0), System.Windows.Threading.DispatcherPriority.Render);
                    else
                        Application.Current.Dispatcher.BeginInvoke(new Action(() => Tabs.SelectedIndex = 1), System.Windows.Threading.DispatcherPriority.Render);
                }
                else
                {
                    BlockedEmailIdTextbox.Visibility = Visibility.Hidden;
                    Application.Current.Dispatcher.BeginInvoke(new Action(() => Tabs.SelectedIndex = 1), System.Windows.Threading.DispatcherPriority.Render);
                }
            }
        }

        /// <summary>
        /// Fills the two list boxes from the stored strings. Blocked IPs come first, then blocked
        /// emails, then the same for the allowed list. Items are appended without clearing, so
        /// calling this again on an open window adds every entry a second time.
        /// </summary>
        public void LoadAllowAndBlockIplist()
        {
            // The user name read here selects which stored lists are loaded, just as in the add
            // and remove paths.
            string username = ini.Read("Username", "RPCEnterprise");
            string blockedIPid = ini.Read("BlockedIP", username);
            string allowedIPid = ini.Read("AllowedIP", username);
            string blockedEmailId = ini.Read("BlockedEmailid", username);
            string allowedEmailId = ini.Read("AllowedEmailid", username);
            // header starts as the blocked-list text, so on the constructor's call this check
            // passes and all four strings are loaded.
            if (header == strings.String_BlockedList || header == strings.String_AllowedList)
            {
                // The length check skips an empty stored string, which would otherwise split into
                // one empty entry and show a blank row.
                if (blockedIPid.Length > 0)
                {
                    string[] BlockedList = blockedIPid.Split('|');
                    if (BlockedIPListBox.Items != null)
                    {
                        foreach (string bip in BlockedList)
                        {
                            BlockedIPListBox.Items.Add(bip);
                        }
                    }
                }
                // Blocked emails go into the same list box as blocked IPs, after them, which is
                // why the remove path tells the two apart by pattern.
                if (blockedEmailId.Length > 0)
                {
                    string[] BlockedEmailList = blockedEmailId.Split('|');
                    if (BlockedIPListBox.Items != null)
                    {
                        foreach (string bId in BlockedEmailList)
                        {
                            BlockedIPListBox.Items.Add(bId);
                        }
                    }
                }
                // The allowed list box is filled the same way: allowed IPs first, then allowed
                // emails, each split on '|'.
                if (allowedIPid.Length > 0)
                {
                    string[] AllowedList = allowedIPid.Split('|');
                    if (AllowIPListBox.Items != null)
                    {
                        foreach (string aip in AllowedList)
                        {
                            AllowIPListBox.Items.Add(aip);
                        }
                    }
                }
                if (allowedEmailId.Length > 0)
                {
                    string[] AllowedEmailList = allowedEmailId.Split('|');
                    if (AllowIPListBox.Items != null)
                    {
                        foreach (string aId in AllowedEmailList)
                        {
                            AllowIPListBox.Items.Add(aId);
                        }
                    }
                }
            }
        }
    }

}
