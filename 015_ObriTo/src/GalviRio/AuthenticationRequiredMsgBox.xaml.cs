/*
 * Shows a modal notice that a user must authenticate, with the user name in bold inside a
 * localized message. ShowMessage runs on the application dispatcher and builds the window. The
 * window's constructor calls SetMessage, which fills tbMessage's inlines and records the name, its
 * attached trailing text and its run. ShowMessage then picks an owner and calls
 * AdjustWidthForUserName, which measures that line in the message font and widens the window when
 * it would not fit. The width step reads _userName, _trailing and _userNameRun, so it must run
 * after construction. OK sets DialogResult, and a left-button press on the window drags it.
 */
using GalviRio.Properties;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace GalviRio
{
    /// <summary>
    /// Interaction logic for AuthenticationRequiredMsgBox.xaml
    /// </summary>
    public partial class AuthenticationRequiredMsgBox : Window
    {
        /// <summary>
        /// ParagraphGap is a const, so its value is fixed at compile time and this static
        /// initializer gets it even though it is declared below. SetMessage later splits this text
        /// on {0}, so the name slot must sit in one of the two resource strings.
        /// </summary>
        private static string MessageFormat = string.Concat(strings.AuthReq_Msg1, ParagraphGap, strings.AuthReq_Msg2);
        private const string ParagraphGap = "\n\n"; 
        private string _userName = string.Empty;
        private string _trailing = string.Empty;
        /// <summary>
        /// Holds the bold name run so AdjustWidthForUserName can later swap its word-joined text
        /// for the plain name.
        /// </summary>
        private Run _userNameRun;
        public AuthenticationRequiredMsgBox(string userName)
        {
            try
            {
                // RenderOptions.ProcessRenderMode is process-wide, so this switches every window
                // of the application to software rendering, not just this dialog.
                RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
                InitializeComponent();
                // A null name becomes empty, which takes the no-email message branch in
                // SetMessage.
                SetMessage(userName ?? string.Empty);

                Loaded += (s, e) =>
                {
                    // Clears any cursor override once the window has loaded.
                    Mouse.OverrideCursor = null;

                };
            }
            catch (Exception ex)
            {
                // A failure is logged and swallowed, so the caller still gets a window object,
                // possibly without its message.
                Log.WriteLogFile("E @ AuthenticationRequiredMsgBox : " + ex.ToString());
            }
        }

        /// <summary>
        /// Sets the multi-paragraph message and makes the username bold.
        /// Username characters are joined with word joiners so the name stays on one line; the text directly after it is kept attached without bold.
        /// </summary>
        private void SetMessage(string userName)
        {
            // Clearing first keeps a repeated call from appending a second copy of the text.
            tbMessage.Inlines.Clear();
            if (string.IsNullOrWhiteSpace(userName))
            {
                AddMessageText(strings.AuthReq_Msg1_NoEmail + ParagraphGap + strings.AuthReq_Msg2);
            }
            else
            {
                // With StringSplitOptions.None, a format without {0} gives a single part, and the
                // name is appended after the whole text. A format like "A {0}'s B" gives "A " and
                // "'s B".
                var parts = MessageFormat.Split(new[] { "{0}" }, StringSplitOptions.None);

                // Join username characters with word joiners so the name is not broken across lines.
                string usernameWrapped = string.Join("\u2060", userName.ToCharArray());

                // Add text before {0} (with paragraph breaks)
                AddMessageText(parts[0]);

                _userName = userName;
                _userNameRun = new Run(usernameWrapped);
                tbMessage.Inlines.Add(new Bold(_userNameRun));

                // Add text after username until first space; that part stays on the same line as username.
                string trailing = string.Empty;
                if (parts.Length > 1)
                {
                    string rest = parts[1];
                    int idx = 0;
                    // Scans to the first whitespace. For rest "'s account", idx stops at 2 and
                    // trailing is "'s". If rest starts with a space, idx stays 0 and nothing is
                    // glued to the name.
                    while (idx < rest.Length && !char.IsWhiteSpace(rest[idx]))
                    {
                        idx++;
                    }
                    if (idx > 0)
                    {
                        trailing = rest.Substring(0, idx);
                        // Join trailing characters with word joiners so it stays attached to the username.
                        tbMessage.Inlines.Add(new Run("\u2060" + string.Join("\u2060", trailing.ToCharArray())));
                        rest = rest.Substring(idx);
                    }
                    AddMessageText(rest);
                }

                // Kept without word joiners so the width measurement sees only the visible
                // characters.
                _trailing = trailing;
            }

            // Extra space below message before separator
            var m = tbMessage.Margin;
            // Each call adds half a font size to the current bottom margin.
            tbMessage.Margin = new Thickness(m.Left, m.Top, m.Right, m.Bottom + tbMessage.FontSize / 2);
        }

        /// <summary>
        /// Adjusts window width when message content doesn't fit using tbMessage font.
        /// </summary>
        private void AdjustWidthForUserName(Window parentWindow)
        {
            try
            {
                // An empty name means the short no-email message was shown, so there is no name
                // line to fit.
                if (string.IsNullOrEmpty(_userName)) return;

                // Measure the username-line width: username + trailing text are on the same line.
                string usernameOnly = _userName;
                string trailingOnly = _trailing;

                // Both typefaces copy tbMessage's family, style and stretch so the measurement
                // matches how the text renders.
                var regularTypeface = new Typeface(
                    tbMessage.FontFamily, tbMessage.FontStyle, FontWeights.Normal, tbMessage.FontStretch);
                var boldTypeface = new Typeface(
                    tbMessage.FontFamily, tbMessage.FontStyle, FontWeights.Bold, tbMessage.FontStretch);

                // Username is bold, trailing text is regular; both share the same line.
                double usernameLabelWidth = MeasureText(usernameOnly, boldTypeface)
                                          + MeasureText(trailingOnly, regularTypeface)
                                          + 4;
                double horizontalPadding = tbMessage.Margin.Left + tbMessage.Margin.Right + 2; // text margin + safety gap

                // Example: margins of 10 and 10 give padding 22, and a 250-wide window leaves 228.
                // A measured line of 300 then triggers widening. With a visible 800-wide parent
                // the cap is 760, fitWidth is Math.Ceiling(322) = 322, and the window becomes 322
                // wide.
                double textRowWidth = this.Width - horizontalPadding;

                if (usernameLabelWidth > textRowWidth)
                {
                    // The cap is the visible parent's width less 40, or 90% of the screen work
                    // area when there is no usable parent. Math.Max keeps the cap from falling
                    // below the current width.
                    double maxWindowWidth = parentWindow != null && parentWindow.IsVisible && parentWindow.ActualWidth > 0
                        ? parentWindow.ActualWidth - 40
                        : SystemParameters.WorkArea.Width * 0.9;
                    maxWindowWidth = Math.Max(maxWindowWidth, this.Width);

                    double fitWidth = Math.Ceiling(usernameLabelWidth + horizontalPadding);
                    if (fitWidth <= maxWindowWidth)
                    {
                        Width = fitWidth;
                    }
                    else
                    {
                        // When even the cap is too narrow, the name run gets its plain text
                        // without word joiners so it can wrap inside the capped width.
                        Width = maxWindowWidth;
                        if (_userNameRun != null)
                        {
                            _userNameRun.Text = usernameOnly;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ AuthenticationRequiredMsgBox - AdjustWidthForUserName : " + ex.ToString());
            }
        }

        private double MeasureText(string text, Typeface typeface)
        {
            // Empty text measures 0, so a name with no trailing text adds only the bold width.
            if (string.IsNullOrEmpty(text)) return 0;
            var ft = new FormattedText(
                text,
                System.Globalization.CultureInfo.CurrentUICulture,
                FlowDirection.LeftToRight,
                typeface,
                tbMessage.FontSize,
                Brushes.Black);
            // Trailing whitespace is included so spaces at the end of the text count toward the
            // width.
            return ft.WidthIncludingTrailingWhitespace;
        }

        /// <summary>
        /// Splits text by paragraphs (double newlines) and adds to tbMessage with line breaks.
        /// </summary>
        private void AddMessageText(string text)
        {
            
            // Example: "A\n\nB" yields A, a full line break, a half-height break, then B. Empty
            // pieces add no run but still get the breaks, so leading or repeated gaps keep their
            // spacing.
            var paragraphs = text.Split(new[] { ParagraphGap }, StringSplitOptions.None);
            for (int i = 0; i < paragraphs.Length; i++)
            {
                if (i > 0)
                {
                    tbMessage.Inlines.Add(new LineBreak());
                    // The half-size span makes the blank line between paragraphs shorter than a
                    // full empty line.
                    tbMessage.Inlines.Add(new Span(new LineBreak()) { FontSize = tbMessage.FontSize / 2 });

                }
                if (!string.IsNullOrEmpty(paragraphs[i]))
                {
                    tbMessage.Inlines.Add(new Run(paragraphs[i]));
                }
            }
        }

        public static void ShowMessage(string userName,Window owner = null)
        {
	        try
	        {
                // Invoke runs the whole build-and-show sequence on the UI thread and waits for it,
                // so other threads can call this. With no current Application, nothing is shown.
                System.Windows.Application.Current?.Dispatcher.Invoke(new System.Action(() =>
                {
                    Mouse.OverrideCursor = null;
                    var dlg = new AuthenticationRequiredMsgBox(userName);
                    // An explicit owner takes precedence over the main UI's current parent window.
                    // A hidden parent is not used, and the dialog centres on the screen instead.
                    var parentWindow = owner ?? RemotePCMainUI.GetInstance.GetCurrentParrentWindow();
                    if (parentWindow != null && parentWindow.IsVisible)
                    {
                        dlg.Owner = parentWindow;
                    }
                    else
                    {
                        dlg.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }

                    // Adjust window width after Owner is set
                    dlg.AdjustWidthForUserName(dlg.Owner);

                    dlg.ShowDialogExtention();
                    dlg = null;
                }));
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ AuthenticationRequiredMsgBox - ShowMessage : " + ex.ToString());
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Setting DialogResult closes a window shown modally. On a window not shown as a
                // dialog, WPF throws InvalidOperationException, and the catch then closes it
                // directly.
                DialogResult = true;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ AuthenticationRequiredMsgBox - btnOK_Click : " + ex.ToString());
                Close();
            }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws unless the left button is down, hence the state check.
                if (e.ButtonState == MouseButtonState.Pressed)
                    DragMove();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ AuthenticationRequiredMsgBox - Window_MouseLeftButtonDown : " + ex.ToString());
            }
        }
    }
}
