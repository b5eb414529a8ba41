using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ObbeZa
{
    /// <summary>Display types of the viewer's message boxes (see CommonUtilityFunctions).</summary>
    public static class DialogBox
    {
        public enum MsgType
        {
            OkOnly = 2,
            YesNo = 3
        }
    }

    /// <summary>Builds the plain dialogs of the viewer: a column of rows and an OK / Cancel bar.</summary>
    public class ViewerDialog : Window
    {
        protected readonly StackPanel Body = new StackPanel { Margin = new Thickness(16) };
        protected readonly Button OkButton = new Button { Content = "OK", MinWidth = 75, Margin = new Thickness(6, 12, 0, 0), IsDefault = true };
        protected readonly Button CancelButton = new Button { Content = "Cancel", MinWidth = 75, Margin = new Thickness(6, 12, 0, 0), IsCancel = true };

        public ViewerDialog(string title)
        {
            Title = title;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            MinWidth = 320;
            Content = Body;
            OkButton.Click += (s, e) => { if (Accept()) DialogResult = true; };
        }

        protected void AddButtons(bool withCancel = true)
        {
            var bar = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            bar.Children.Add(OkButton);
            if (withCancel)
                bar.Children.Add(CancelButton);
            Body.Children.Add(bar);
        }

        protected T Add<T>(T element) where T : UIElement
        {
            Body.Children.Add(element);
            return element;
        }

        protected TextBlock Label(string text) => Add(new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 6, 0, 2) });

        /// <summary>Checks the input before the dialog closes with OK.</summary>
        protected virtual bool Accept() => true;
    }

    /// <summary>What FTHostAuthentication collected.</summary>
    public class HostAuthenticationCredentials
    {
        public string HostPersonalKeyEntered { get; set; } = string.Empty;
        public string HostProfileUsernameEntered { get; set; } = string.Empty;
        public string HostProfilePasswordEntered { get; set; } = string.Empty;
    }

    /// <summary>
    /// Asks for what the host requires: its personal key, a Windows login or both.
    /// </summary>
    public class FTHostAuthentication : ViewerDialog
    {
        public TextBlock txtHostAuthenticationTitle;
        public ConnectionAuthentication AuthenticationType { get; private set; }
        public HostAuthenticationCredentials HostAuthenticationCredentials { get; } = new HostAuthenticationCredentials();
        public bool bIsRememberMeTicked { get => rememberMe.IsChecked == true; set => rememberMe.IsChecked = value; }

        readonly PasswordBox key = new PasswordBox();
        readonly TextBox user = new TextBox();
        readonly PasswordBox password = new PasswordBox();
        readonly CheckBox rememberMe = new CheckBox { Content = "Remember me", Margin = new Thickness(0, 8, 0, 0) };
        readonly TextBlock error;

        public FTHostAuthentication(ConnectionAuthentication authenticationType, string errorMessage) : base("Authentication")
        {
            AuthenticationType = authenticationType;
            txtHostAuthenticationTitle = Add(new TextBlock { FontWeight = FontWeights.SemiBold });
            bool askKey = authenticationType == ConnectionAuthentication.PersonalKey || authenticationType == ConnectionAuthentication.PersonalKeyAndWindowsLogin;
            bool askLogin = !askKey || authenticationType == ConnectionAuthentication.PersonalKeyAndWindowsLogin;
            if (askKey)
            {
                Label("Personal key");
                Add(key);
            }
            if (askLogin)
            {
                Label("Windows username");
                Add(user);
                Label("Windows password");
                Add(password);
            }
            Add(rememberMe);
            error = Add(new TextBlock { Text = errorMessage ?? string.Empty, Foreground = Brushes.Red, TextWrapping = TextWrapping.Wrap });
            AddButtons();
        }

        protected override bool Accept()
        {
            HostAuthenticationCredentials.HostPersonalKeyEntered = key.Password;
            HostAuthenticationCredentials.HostProfileUsernameEntered = user.Text.Trim();
            HostAuthenticationCredentials.HostProfilePasswordEntered = password.Password;
            return true;
        }
    }

    /// <summary>Asks again for the host's personal key after a wrong one.</summary>
    public class PromptForHostKey : ViewerDialog
    {
        public string NewHostKey = string.Empty;
        readonly PasswordBox key = new PasswordBox { MaxLength = 20 };

        public PromptForHostKey(string hostDesc, string errorMessage, Window owner) : base("Enter Personal Key")
        {
            Add(new TextBlock { Text = "Connect to: " + hostDesc, FontWeight = FontWeights.SemiBold });
            Label("Enter Personal Key");
            Add(key);
            Add(new TextBlock { Text = errorMessage ?? string.Empty, Foreground = Brushes.Red, TextWrapping = TextWrapping.Wrap });
            AddButtons();
            Loaded += (s, e) => key.Focus();
        }

        protected override bool Accept()
        {
            NewHostKey = key.Password;
            return true;
        }
    }

    /// <summary>Asks for an administrator's Windows login for the command-line session.</summary>
    public class AdminCredAuthentication : ViewerDialog
    {
        public TextBlock WAHeader;
        public TextBox WAUsernameTB = new TextBox();
        public PasswordBox WAPasswordTB = new PasswordBox();
        public CheckBox SaveCredentials_CheckBox = new CheckBox { Content = "Save Windows Credentials", Margin = new Thickness(0, 8, 0, 0) };
        public bool bError;
        public bool bAlways => SaveCredentials_CheckBox.IsChecked == true;
        public string NewWinUser = string.Empty;
        public string NewWinPass = string.Empty;
        public string strEnteredUserName = string.Empty;

        public AdminCredAuthentication() : base("Administrator credentials")
        {
            WAHeader = Add(new TextBlock { Text = "Enter valid Windows credentials", FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap });
            Label("Username");
            Add(WAUsernameTB);
            Label("Password");
            Add(WAPasswordTB);
            Add(SaveCredentials_CheckBox);
            AddButtons();
        }

        protected override bool Accept()
        {
            if (string.IsNullOrWhiteSpace(WAUsernameTB.Text) || string.IsNullOrEmpty(WAPasswordTB.Password))
            {
                WAHeader.Text = "Enter valid Windows credentials";
                WAHeader.Foreground = Brushes.Red;
                return false;
            }
            strEnteredUserName = WAUsernameTB.Text.Trim();
            NewWinUser = strEnteredUserName;
            NewWinPass = WAPasswordTB.Password;
            return true;
        }
    }

    /// <summary>A small non-modal notice with an OK button.</summary>
    public class RPCSmallMessageBox : ViewerDialog
    {
        public RPCSmallMessageBox(string displayString, int displayType, string header, bool topmost) : base(string.IsNullOrEmpty(header) ? ProductInfo.Name : header)
        {
            Topmost = topmost;
            Add(new TextBlock { Text = displayString, TextWrapping = TextWrapping.Wrap, MaxWidth = 360 });
            AddButtons(displayType == 1 || displayType == 3);
            OkButton.Click += (s, e) => Close();
            CancelButton.Click += (s, e) => Close();
        }
    }

    /// <summary>Tells where the command-line session's text was saved.</summary>
    public class SavePopup : ViewerDialog
    {
        public TextBox Savedpath = new TextBox { IsReadOnly = true, BorderThickness = new Thickness(0) };

        public SavePopup() : base("Saved")
        {
            Label("The session was saved to:");
            Add(Savedpath);
            AddButtons(false);
        }
    }

    /// <summary>
    /// Asks whether to save the command-line session before closing; bAlways keeps the answer,
    /// bClosed tells that the dialog was closed without one.
    /// </summary>
    public class CloseConfirmation : ViewerDialog
    {
        readonly CheckBox always = new CheckBox { Content = "Always do this", Margin = new Thickness(0, 8, 0, 0) };
        public bool bAlways => always.IsChecked == true;
        public bool bClosed { get; private set; } = true;

        public CloseConfirmation() : base("Close")
        {
            Add(new TextBlock { Text = "Do you want to save the session before closing?", TextWrapping = TextWrapping.Wrap });
            Add(always);
            OkButton.Content = "Yes";
            CancelButton.Content = "No";
            CancelButton.IsCancel = false;
            CancelButton.Click += (s, e) => { bClosed = false; DialogResult = false; };
            AddButtons();
        }

        protected override bool Accept()
        {
            bClosed = false;
            return true;
        }
    }
}

namespace ObbeZa
{
    /// <summary>
    /// Where a document that the host prints goes: to a local printer (App.P2LP) or opened here
    /// (App.P2D). OK stores the choice for this host in RPCSettings.ini [RPCPrinter] and lets
    /// the print continue (App.bContinue).
    /// </summary>
    public class PrinterDailog : ViewerDialog
    {
        readonly RadioButton toPrinter = new RadioButton { Content = "Print to a local printer", IsChecked = true };
        readonly RadioButton toDocument = new RadioButton { Content = "Open the document" };
        readonly ComboBox printers = new ComboBox { Margin = new Thickness(18, 4, 0, 0) };
        readonly CheckBox dontShow = new CheckBox { Content = "Don't show this again", Margin = new Thickness(0, 8, 0, 0) };

        public PrinterDailog() : base("Remote print")
        {
            Add(toPrinter);
            foreach (string printer in System.Drawing.Printing.PrinterSettings.InstalledPrinters)
                printers.Items.Add(printer);
            printers.SelectedItem = new System.Drawing.Printing.PrinterSettings().PrinterName;
            Add(printers);
            Add(toDocument);
            Add(dontShow);
            AddButtons();
            App.bContinue = false;
        }

        protected override bool Accept()
        {
            var ini = new IniFile("RPCSettings.ini");
            App.SelectedPrinter = printers.SelectedItem as string ?? string.Empty;
            App.P2LP = toPrinter.IsChecked == true;
            App.P2D = !App.P2LP;
            ini.Write("DefaultPrinter", App.SelectedPrinter, "RPCPrinter");
            ini.Write("PrintDocument_" + App.hostMacID, App.P2LP ? "1" : "0", "RPCPrinter");
            ini.Write("OpenDocument_" + App.hostMacID, App.P2D ? "1" : "0", "RPCPrinter");
            ini.Write("DontShowPrintDailoge_" + App.hostMacID, dontShow.IsChecked == true ? "1" : "0", "RPCPrinter");
            App.bContinue = true;
            return true;
        }
    }
}
