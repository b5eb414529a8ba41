/*
 * Drives the main window's text console, plus a set of helpers around it. Typed commands are
 * echoed locally through WriteOutput. They are then framed as one tag byte, a four-byte length and
 * UTF-8 text, and sent through the shared SocketCommunication instance on a worker thread; output
 * coming back passes WriteOutput's filters into sbConsoleText and the on-screen box. lastInput
 * links the two directions: WriteInput records it, and WriteOutput uses it to drop echoes and tidy
 * output after cls. Other members do several jobs: they offer command history suggestions, delete
 * log files older than a week, map remote paths to Windows form, swap byte order, and test and
 * Base64-encode host descriptions. For scheduled hosts they also count down to the schedule's end
 * and close the window.
 */
using GongSolutions.Wpf.DragDrop;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using ObbeZa.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Media;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace ObbeZa
{
    public partial class FileTransferMainUI : Window, IDragSource, INotifyPropertyChanged, IDropTarget
    {
        /// <summary>
        /// Filters one chunk of backend or local text and appends it to sbConsoleText and
        /// richTextBoxConsole. Filtering compares against lastInput, which WriteInput sets, so call
        /// order matters: a local echo written before WriteInput runs is kept, while the backend's
        /// later echo of that command is dropped.
        /// </summary>
        public void WriteOutput(string Output, Color color)
        {
            try
            {
                if (!string.IsNullOrEmpty(Output))
                {
                    if (!string.IsNullOrEmpty(lastInput))
                    {
                        // Drops a chunk equal to the last command, either exactly or once its CRLF
                        // pairs are removed; with lastInput dir, both dir and dir\r\n are dropped.
                        if (Output == lastInput || Output.Replace("\r\n", "") == lastInput)
                        {
                            return;
                        }
                    }

                    // Right after a cls command, bare line breaks and form feeds are discarded so
                    // the cleared console does not start with blank lines. Only the exact
                    // spellings cls and CLS are matched here.
                    if (lastInput == "cls" || lastInput == "CLS")
                    {
                        if (Output == "\r\n" || Output == "\f")
                        {
                            return;
                        }
                    }

                    if (lastInput == "cls" || lastInput == "CLS")
                    {
                        // Removes everything before the first drive-letter path, so a chunk such
                        // as \f\r\nC:\Users> becomes C:\Users>. Singleline lets the lazy prefix
                        // span line breaks, and a chunk with no such path is left as it is.
                        Output = Regex.Replace(Output, @"^.*?(?=[A-Za-z]:[\\/])", "", RegexOptions.Singleline);
                    }
                    string[] lines = Output.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);

                    // A chunk that reads cls once trimmed and lowercased clears the on-screen box
                    // and is not appended; sbConsoleText keeps its earlier text.
                    if (Output.ToLower().Trim() == "cls")
                    {
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            richTextBoxConsole.Clear();
                        }));
                        return;
                    }
                    // A lone newline is ignored; a chunk that is only \r\n still gets through
                    // unless the cls case above caught it.
                    if (Output == "\n")
                    {
                        return;
                    }

                    // sbConsoleText is the full transcript returned by GetFullConsoleText; the
                    // lock serializes appends that arrive from different threads.
                    lock (lockObj)
                    {
                        sbConsoleText.Append(Output);
                    }
                    // The UI update is queued at Input priority, so WriteOutput can be called from
                    // any thread and returns without waiting for the box to change.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        richTextBoxConsole.AppendText(Output);
                        // Caps the box: once it passes 150000 characters only the last 100000 are
                        // kept, so each trim removes at least 50000 characters and the next one
                        // waits for 50000 more. sbConsoleText is not trimmed.
                        if (richTextBoxConsole.Text.Length > 150000)
                        {
                            richTextBoxConsole.Text = richTextBoxConsole.Text.Substring(richTextBoxConsole.Text.Length - 100000);
                        }

                        richTextBoxConsole.ScrollToEnd();
                    }), DispatcherPriority.Input);
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ WriteOutput " + ex.ToString());
            }
        }

        /// <summary>
        /// Shows a system message in the text console and, when the modern terminal web view is
        /// active and initialised, also through the page's writeSystemNotice function. The text is
        /// passed as Base64 of its UTF-8 bytes, so quotes, backslashes or line breaks in it cannot
        /// break the single-quoted script literal.
        /// </summary>
        public void LogSystemMessage(string formattedMessage)
        {

            WriteOutput(formattedMessage, Colors.White);

            if (bIsModernTerminalActive && TerminalWebView != null && TerminalWebView.CoreWebView2 != null)
            {
                string base64Payload = Convert.ToBase64String(Encoding.UTF8.GetBytes(formattedMessage));
                // Invoke runs the script call on the UI thread and blocks the caller meanwhile;
                // errors thrown by ExecuteScriptAsync are swallowed, so a failure leaves only the
                // console copy.
                this.Dispatcher.Invoke(() =>
                {
                    try
                    {
                        TerminalWebView.CoreWebView2.ExecuteScriptAsync(
                            $"writeSystemNotice('{base64Payload}');");
                    }
                    catch
                    {
                    }
                });
            }
        }

        /// <summary>
        /// Creates the periodic timer for retain-lines processing only once; later calls return
        /// early. The interval is read from iTimerInterval only here, when the timer is built.
        /// </summary>
        private void InitializeUpdateTimer()
        {
            if (_updateTimer != null)
            {
                return;
            }
            _updateTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(iTimerInterval)
            };
            _updateTimer.Tick += UpdateLogText;
            _updateTimer.Start();
        }

        private void UpdateLogText(object sender, EventArgs e)
        {
            TriggerRetainLinesProcessing();
        }

        /// <summary>
        /// Starts retainLinesWorker unless a previous run is still going. RunWorkerAsync on a busy
        /// BackgroundWorker throws, so ticks that arrive during a run are skipped rather than
        /// queued.
        /// </summary>
        public void TriggerRetainLinesProcessing()
        {
            if (!retainLinesWorker.IsBusy)
            {
                retainLinesWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// GetNextCommand and GetPreviousCommand only forward to commandHistory; the send paths
        /// reset its CurrentIndex to -1 after each command.
        /// </summary>
        public string GetNextCommand()
        {
            return commandHistory.GetNext();
        }

        public string GetPreviousCommand()
        {
            return commandHistory.GetPrevious();
        }

        /// <summary>
        /// Shared by WriteInput and CancelProcess so the three Send calls of one frame are never
        /// interleaved with another frame's, even when several input threads run at once.
        /// </summary>
        private readonly object sendFrameLock = new object();

        /// <summary>
        /// Sends one command to the backend and records it in lastInput for WriteOutput's echo
        /// filter. The key and button handlers start a new thread per command to run it, so socket
        /// sends do not block the UI; errors are logged, not thrown.
        /// </summary>
        public void WriteInput(string input, Color color, bool echo, string WholeLine)
        {
            try
            {
                lastInput = input;

                // A case-insensitive top command sets iTimerInterval to 1500 ms, any other command
                // to 300 ms.
                if (string.Compare(input, "top", true) == 0)
                {
                    iTimerInterval = 1500;
                }
                else
                {
                    iTimerInterval = 300;
                }
                // Frame layout: one tag byte, a four-byte length from BitConverter in machine byte
                // order, then the UTF-8 bytes. For dir on a little-endian machine that is the tag,
                // 03 00 00 00, then three letters; the length counts bytes, so a non-ASCII command
                // gives more than its character count.
                byte[] bData = new byte[1];
                bData[0] = (byte)RPC_FT_H_TO_M_TAGTYPE.RPC_FT_H_COMMAND;
                byte[] byCmd = Encoding.UTF8.GetBytes(input);

                int inputdatalength = byCmd.Length;
                lock (sendFrameLock)
                {
                    SocketCommunication.GetInstance.Send(bData, (int)bData.Length, 0, false);
                    SocketCommunication.GetInstance.Send(BitConverter.GetBytes(inputdatalength), 4, 0, false);
                    SocketCommunication.GetInstance.Send(byCmd, (int)inputdatalength, 0, false);
                }
            }


            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Error While writing the command -WriteInput " + ex);
            }
        }

        /// <summary>
        /// Focuses the command box on the UI thread and sends the bare start tag, a single byte
        /// with no length or payload, before pushing the terminal resize mode.
        /// </summary>
        internal void LoadWelcome()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                InputCommandTextBox.Focus();
            }));

            byte[] bData = new byte[1];
            bData[0] = (byte)RPC_FT_H_TO_M_TAGTYPE.RPC_FT_H_START;

            if (App.hostOsType == "1")
            {
                WriteOutput("\n", Colors.White);
            }

            SocketCommunication.GetInstance.Send(bData, (int)bData.Length, 0, false);
            RPCFTLog.WriteLogFile("Load Welcome : Sent Start command");

            // Push terminal resize mode as early as we have a live backend connection
            PushTerminalResizeMode();
        }

        /// <summary>
        /// Returns the whole transcript built up by WriteOutput, including text the on-screen box
        /// has trimmed or a cls has cleared from view.
        /// </summary>
        public string GetFullConsoleText()
        {
            return sbConsoleText.ToString();
        }

        /// <summary>
        /// Sends a cancel frame in the same layout as WriteInput: the cancel tag, length 1 (01 00
        /// 00 00 on a little-endian machine), then the single byte C.
        /// </summary>
        internal void CancelProcess()
        {
            byte[] bData = new byte[1];
            bData[0] = (byte)RPC_FT_H_TO_M_TAGTYPE.RPC_FT_H_CANCEL;
            string Command = "C";
            byte[] Cmd = System.Text.Encoding.UTF8.GetBytes(Command);
            int inputdatalength = Cmd.Length;
            lock (sendFrameLock)
            {
                SocketCommunication.GetInstance.Send(bData, (int)bData.Length, 0, false);
                SocketCommunication.GetInstance.Send(BitConverter.GetBytes(inputdatalength), 4, 0, false);
                SocketCommunication.GetInstance.Send(Cmd, (int)inputdatalength, 0, false);
            }
        }

        /// <summary>
        /// Adjusts the text box context menu before it opens. The paste entry is taken by position,
        /// as the second item, while select-all is found by its command. In a read-only box paste
        /// is disabled and select-all is left as it was; otherwise select-all is disabled when the
        /// box is empty or holds the localized Enter command prompt, compared case-insensitively.
        /// </summary>
        private void ContextMenu_Opening(object sender, ContextMenuEventArgs args)
        {
            TextBox textBox = args.Source as TextBox;
            RPCFTLog.WriteLogFile("Context menu opening");
            if (textBox != null)
            {
                textBox.Focus();
                var pasteMenuItem = textBox.ContextMenu.Items[1] as MenuItem;
                var selectAllMenuItem = textBox.ContextMenu.Items.OfType<MenuItem>()
                            .FirstOrDefault(item => item.Command == ApplicationCommands.SelectAll);
                RPCFTLog.WriteLogFile("Context menu text " + textBox.Text);
                if (textBox.IsReadOnly)
                {
                    pasteMenuItem.IsEnabled = false;
                    return;
                }
                else
                {
                    pasteMenuItem.IsEnabled = true;
                }

                if (string.IsNullOrEmpty(textBox.Text) ||
                                string.Compare(textBox.Text, global::ObbeZa.Properties.strings.Text_Entercommand, true) == 0)
                    selectAllMenuItem.IsEnabled = false;
                else
                    selectAllMenuItem.IsEnabled = true;

            }
        }




        /// <summary>
        /// Tag carries the placeholder prompt: it is cleared on focus only when text is present,
        /// and set back to the localized prompt when focus leaves an empty box.
        /// </summary>
        private void InputCommandTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            if (InputCommandTextBox.Text != "")
            {
                InputCommandTextBox.Tag = string.Empty;
            }
        }

        private void InputCommandTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (InputCommandTextBox.Text == "")
            {
                InputCommandTextBox.Tag = global::ObbeZa.Properties.strings.Text_Entercommand;
            }
        }

        /// <summary>
        /// Ctrl+C sends a cancel frame to the backend; Ctrl+Z is marked handled so the box's undo
        /// does not run.
        /// </summary>
        private void InputCommandTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.C && Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
            {
                CancelProcess();
            }

            if (e.Key == Key.Z && Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
            {
                e.Handled = true;
            }
        }
        /// <summary>
        /// Main key handler for the command box. bCmdForExit is reset on every key and set again
        /// only when exit is sent with Return.
        /// </summary>
        private void InputCommandTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            bCmdForExit = false;

            if (e.Key == Key.C && Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
            {
                CancelProcess();
            }
            if (e.Key == Key.Z && Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
            {
                // Prevent the "undo" action
                e.Handled = true;
                return;
            }
            // Return sends the typed command unless the suggestion popup is open with a selection
            // and more than one entry. In that case the selected entry is copied into the box and
            // nothing is sent; with a single suggestion, Return sends what was typed.
            if (e.Key == Key.Return)
            {
                if (CommandHistoryPopup.IsOpen && CommandSuggestionList.SelectedItem != null && CommandSuggestionList.Items.Count > 1)
                {
                    InputCommandTextBox.Text = CommandSuggestionList.SelectedItem.ToString();
                    CommandHistoryPopup.IsOpen = false;
                    InputCommandTextBox.CaretIndex = InputCommandTextBox.Text.Length;
                    InputCommandTextBox.Focus();
                    e.Handled = true;
                    return;
                }
                // CR and LF are removed anywhere in the text, so pasted multi-line text is sent as
                // one command with its lines joined.
                InputCommandTextBox.Text = InputCommandTextBox.Text.Replace("\r", "");
                InputCommandTextBox.Text = InputCommandTextBox.Text.Replace("\n", "");

                string input = InputCommandTextBox.Text;
                // The local echo is written before the input thread sets lastInput, so WriteOutput
                // compares it with the previous command. Its trailing newline keeps it from
                // matching even when the same command is repeated.
                WriteOutput(input + "\n", Colors.White);
                // cls also resets the retained-line buffers and inputStart so later processing
                // starts from an empty console.
                if (string.Compare(input, "cls", true) == 0)
                {
                    logBuffer.Clear();
                    sbRetainLines.Clear();
                    inputStart = 0;
                }
                if (string.Compare(input, "exit", true) == 0)
                {
                    bCmdForExit = true;
                }
                // Each command gets its own STA thread running WriteInput; sendFrameLock keeps
                // frames whole if these threads overlap.
                Inputthread = new Thread(() => { WriteInput(input, Colors.White, false, input); });
                Inputthread.SetApartmentState(ApartmentState.STA);
                Inputthread.Start();


                // The history cursor is reset to -1 after the command is stored; clearing the box
                // then fires TextChanged, which closes the suggestion popup.
                commandHistory.AddCommandHistory(input);
                commandHistory.CurrentIndex = -1;
                InputCommandTextBox.Clear();
                InputCommandTextBox.Focus();
                e.Handled = true;
            }
            // Up only moves the popup selection toward the top, stopping at the first entry, and
            // is not marked handled.
            if (e.Key == Key.Up)
            {
                if (CommandHistoryPopup.IsOpen)
                {
                    if (iCurrentSelectedCmdHistory > 0)
                    {
                        iCurrentSelectedCmdHistory--;
                        CommandSuggestionList.SelectedIndex = iCurrentSelectedCmdHistory;
                    }

                }
            }

            // Down on an empty or whitespace box with the popup closed opens the history filtered
            // by that text, with the first entry selected. Otherwise it moves the selection down,
            // stopping at the last entry. Down is always marked handled.
            if (e.Key == Key.Down)
            {
                if (string.IsNullOrWhiteSpace(InputCommandTextBox.Text) && !CommandHistoryPopup.IsOpen)
                {
                    List<string> filteredCommands = commandHistory.GetFilteredCommands(InputCommandTextBox.Text);

                    CommandSuggestionList.ItemsSource = filteredCommands;
                    CommandHistoryPopup.IsOpen = filteredCommands.Any();
                    CommandSuggestionList.SelectedIndex = 0;
                    iCurrentSelectedCmdHistory = 0;
                    e.Handled = true;
                    return;
                }

                if (CommandHistoryPopup.IsOpen)
                {
                    if (iCurrentSelectedCmdHistory < CommandSuggestionList.Items.Count - 1)
                    {
                        iCurrentSelectedCmdHistory++;
                        CommandSuggestionList.SelectedIndex = iCurrentSelectedCmdHistory;
                    }
                }
                e.Handled = true;

            }

            // Escape clears the box, which through TextChanged closes the popup.
            if (e.Key == Key.Escape)
            {
                this.InputCommandTextBox.Text = string.Empty;
            }

        }

        /// <summary>
        /// Button path for sending a command. Unlike Return, it trims CR and LF only at the ends,
        /// matches cls through ToLower and does not set bCmdForExit. It also clears
        /// commandHistory.CurrentCommand.
        /// </summary>
        private void InputCommandbutton_Click(object sender, RoutedEventArgs e)
        {

            InputCommandTextBox.Text = InputCommandTextBox.Text.Trim('\r', '\n');

            string input = InputCommandTextBox.Text;
            WriteOutput(input + "\n", Colors.White);
            if (input.ToLower() == "cls")
            {
                sbRetainLines.Clear();
                logBuffer.Clear();
                inputStart = 0;
            }
            Inputthread = new Thread(() => { WriteInput(input, Colors.White, false, input); });
            Inputthread.SetApartmentState(ApartmentState.STA);
            Inputthread.Start();

            commandHistory.AddCommandHistory(input);
            commandHistory.CurrentIndex = -1;
            commandHistory.CurrentCommand = string.Empty;

            InputCommandTextBox.Clear();
            InputCommandTextBox.Focus();
        }

        /// <summary>
        /// Every edit refilters history by the current text; the popup opens only when some command
        /// matches, with the first one selected and iCurrentSelectedCmdHistory reset to match.
        /// </summary>
        private void InputCommandTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(InputCommandTextBox.Text))
            {
                CommandHistoryPopup.IsOpen = false;
            }
            else
            {
                List<string> filteredCommands = commandHistory.GetFilteredCommands(InputCommandTextBox.Text);
                CommandSuggestionList.ItemsSource = filteredCommands;
                CommandHistoryPopup.IsOpen = filteredCommands.Any();
                CommandSuggestionList.SelectedIndex = 0;
                iCurrentSelectedCmdHistory = 0;
            }
        }

        private void richTextBoxConsole_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Forces a hand cursor while the pointer is over the send button and restores the arrow on
        /// leave; Mouse.OverrideCursor applies across the application.
        /// </summary>
        private void InputCommandbutton_MouseEnter(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Hand;
        }

        private void InputCommandbutton_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        /// <summary>
        /// Clicking a suggestion copies it into the box with the caret at the end and closes the
        /// popup without sending it.
        /// </summary>
        private void CommandSuggestionList_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (CommandSuggestionList.SelectedItem != null)
            {
                InputCommandTextBox.Text = CommandSuggestionList.SelectedItem.ToString();
                InputCommandTextBox.CaretIndex = InputCommandTextBox.Text.Length;
                CommandHistoryPopup.IsOpen = false;
                InputCommandTextBox.Focus();
            }
        }

        /// <summary>
        /// Deletes files in App.dataPath whose paths contain RPCFTlogfile_ or RPCFTPrinterlogfile_,
        /// whose extension is .txt and whose name carries a timestamp more than seven days old.
        /// Paths of 260 characters or more are skipped. The extension check is case-sensitive, and
        /// a file that cannot be deleted is skipped silently.
        /// </summary>
        private void ClearOlderFTLogs()
        {
            try
            {
                List<string> ftLogFiles = Directory.EnumerateFiles(App.dataPath).ToList()
                                 .Where(x => x.Length < 260)
                                 .ToList()
                                 .Where(y => y.Contains("RPCFTlogfile_") || y.Contains("RPCFTPrinterlogfile_"))
                                 .ToList()
                                 .Where(x => new FileInfo(x).Extension == ".txt")
                                 .ToList();
                // One reference time is taken for the whole pass, so every file is judged against
                // the same moment.
                DateTime today = DateTime.Now;
                ftLogFiles.Where(x => IsFTOldLogFile(x, today)).ToList().ForEach(x =>
                {
                    try
                    {
                        File.Delete(x);
                    }
                    catch (Exception) { }
                });
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ ClearOlderFTLogs : " + ex.ToString());
            }
        }

        /// <summary>
        /// Treats the third underscore-separated part of the file name, without extension, as the
        /// timestamp; a name with fewer than three parts is kept. For RPCFTlogfile_a_stamp, stamp
        /// is the part that gets parsed.
        /// </summary>
        private bool IsFTOldLogFile(string filepath, DateTime today)
        {
            bool isOldLogFile = false;
            try
            {
                var filename_split = Path.GetFileNameWithoutExtension(filepath).Split('_').ToList();

                if (filename_split != null && filename_split.Count >= 3)
                {
                    var sDate = filename_split[2];
                    if (!string.IsNullOrEmpty(sDate))
                    {
                        if (IsFTLogOlderthan1Week(sDate, today))
                        {
                            isOldLogFile = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ IsFTOldLogFile : " + ex.ToString());
            }

            return isOldLogFile;
        }

        /// <summary>
        /// Parses the stamp as ddMMyyyyHHmmss in invariant culture and reports it old when more
        /// than 7 days, fractional days counted, lie between it and today; exactly 7.0 days is not
        /// old. A stamp that does not parse throws inside and counts as not old, so that file is
        /// kept.
        /// </summary>
        private bool IsFTLogOlderthan1Week(string sdate, DateTime today)
        {
            bool isOld = false;
            try
            {
                DateTime logDate = DateTime.ParseExact(sdate, "ddMMyyyyHHmmss", CultureInfo.InvariantCulture);
                var DaysOfOperation = (today - logDate).TotalDays;
                if (DaysOfOperation > 7)
                {
                    isOld = true;
                }
            }
            catch (Exception)
            {

            }

            return isOld;
        }

        /// <summary>
        /// Reverses the two bytes of a 16-bit value, so 0x1234 becomes 0x3412; the masks drop sign
        /// bits after shifting, so negative values come out right too.
        /// </summary>
        public static short SwapInt16(short v)
        {
            return (short)((((v) & 0xff) << 8) | ((v >> 8) & 0xff));
        }

        public static ushort SwapUInt16(ushort v)
        {
            return (ushort)((((v) & 0xff) << 8) | ((v >> 8) & 0xff));
        }

        public static int SwapInt32(int v)
        {
            // Byte-swaps each 16-bit half and exchanges the halves, so 0x11223344 becomes
            // 0x44332211. Masking with 0xffff stops a negative short from sign-extending over the
            // upper half when widened to int.
            return (int)((SwapInt16((short)(v)) & 0xffff) << 16) |
                          (SwapInt16((short)(v >> 16)) & 0xffff);
        }

        public static uint SwapUInt32(uint v)
        {
            return (uint)((SwapUInt16((ushort)(v)) & 0xffffu) << 16) |
                          (SwapUInt16((ushort)(v >> 16)) & 0xffffu);
        }

        public static Int64 SwapInt64(Int64 v)
        {
            // Same scheme at 64 bits: each 32-bit half is byte-swapped and the halves trade
            // places, with the 0xffffffffL mask keeping the low half from sign-extending over the
            // high half.
            return (Int64)((SwapInt32((int)(v)) & 0xffffffffL) << 32) |
                          (SwapInt32((int)(v >> 32)) & 0xffffffffL);
        }

        public static UInt64 SwapUInt64(UInt64 v)
        {
            return (UInt64)((SwapUInt32((uint)(v)) & 0xffffffffUL) << 32) |
                          (SwapUInt32((uint)(v >> 32)) & 0xffffffffUL);
        }

        /// <summary>
        /// Turns a path from the remote host into Windows form, depending on App.hostOsType; type 1
        /// returns the path unchanged. For other types, /C:/Users/a loses backslashes and colons,
        /// giving /C/Users/a; type 6 keeps colons. Slashes then become backslashes and leading ones
        /// are trimmed, giving C\Users\a. Last, a colon is inserted before the first backslash,
        /// giving C:\Users\a.
        /// </summary>
        public string WindowsPath(string filepath)
        {
            if (App.hostOsType == "1") return filepath;
            if (filepath.Contains('/'))
            {
                if (App.hostOsType == "6")
                {
                    filepath = filepath.Replace("\\", "");
                }
                else
                {
                    filepath = filepath.Replace("\\", "").Replace(":", "");
                }
            }

            filepath = filepath.Replace('/', '\\');

            // A lone root backslash is returned as it is.
            if (filepath != "\\")
            {
                filepath = filepath.TrimStart('\\');
                // For the Helpdesk product on a Mac host, or for an embedded Linux host, the
                // trimmed form such as Users\a is returned without a drive colon.
                if (App.strProductname == "Helpdesk" && App.ISHostMAC || RPC_FT_H_OSTYPE == (int)OS_TYPE.EMBEDDED_LINUX)
                {
                    return filepath;
                }
                // For host types other than 4, a path without a colon gets one before its first
                // backslash. A single character such as C becomes C:\, while longer text with no
                // backslash is left unchanged.
                if (App.hostOsType != "4")
                {
                    if (!filepath.Contains(':'))
                    {

                        int myIndex = filepath.IndexOf('\\');
                        if (myIndex != -1)
                        {
                            filepath = filepath.Insert(myIndex, ":");
                        }
                        else
                        {
                            if (filepath.Length == 1)
                            {
                                filepath = filepath.Insert(1, ":");
                                filepath = filepath.Insert(2, "\\");
                            }
                        }

                    }
                }

            }
            return filepath;
        }

        /// <summary>
        /// Removes control characters (bell, backspace, form feed, newline, carriage return, tab,
        /// vertical tab, null) and the characters * ? " &lt; &gt; | and forward slash, so a/b*c.txt
        /// becomes abc.txt.
        /// </summary>
        public string ValidateFilePath(string tempPath)
        {

            if (tempPath.Contains('\t') || tempPath.Contains('\b') || tempPath.Contains('\a') || tempPath.Contains('\n') ||
               tempPath.Contains('\v') || tempPath.Contains('\f') || tempPath.Contains('\r') || tempPath.Contains('\\') ||
               tempPath.Contains('\'') || tempPath.Contains('\0') || tempPath.Contains('/') || tempPath.Contains('*') || tempPath.Contains('?') ||
               tempPath.Contains('\"') || tempPath.Contains('<') || tempPath.Contains('>') || tempPath.Contains('|'))
            {
                tempPath = tempPath.Replace("\a", "").Replace("\b", "").Replace("\f", "").Replace("\n", "").Replace("\r", "").Replace("\t", "")
                       .Replace("\v", "").Replace("\0", "").Replace("*", "").Replace("?", "").Replace("\"", "").Replace("<", "")
                       .Replace(">", "").Replace("|", "").Replace("/", "");
            }

            return tempPath;

        }
        /// <summary>
        /// Lists drive names except CD-ROM drives, with the trailing backslash removed, so C:\ is
        /// listed as C:. If enumeration throws, the drives collected so far are returned.
        /// </summary>
        private List<string> GetSystemDrives()
        {
            List<string> drivers = new List<string>();
            try
            {

                foreach (DriveInfo drive in DriveInfo.GetDrives())
                {
                    if (drive.DriveType != DriveType.CDRom)
                    {
                        string systemDrive = drive.Name;
                        if (drive.Name.EndsWith("\\"))
                        {
                            systemDrive = drive.Name.Remove(drive.Name.Length - "\\".Length, "\\".Length);
                        }
                        drivers.Add(systemDrive);
                    }
                }

            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ EnumerateDrives : " + ex.ToString());
            }
            return drivers;
        }

        /// <summary>
        /// Returns free bytes for a transfer target, or 0 if every attempt fails. A drive found in
        /// SystemDrivers is asked through DriveInfo.AvailableFreeSpace, which respects per-user
        /// quotas. Otherwise, or if DriveInfo throws, GetDiskFreeSpaceEx is called on
        /// LeftSourcePath, and its total free bytes on the volume are used.
        /// </summary>
        public long GetDriveFreeSpace(string sdrive, string LeftSourcePath)
        {
            long FreeSpace = 0;
            try
            {

                if (SystemDrivers.Contains(sdrive))
                {
                    try
                    {
                        DriveInfo info = new DriveInfo(sdrive);
                        FreeSpace = info.AvailableFreeSpace;
                    }
                    catch (Exception ex)
                    {
                        RPCFTLog.WriteLogFile("E @ GetDriveFreeSpace DriveInfo : " + ex.ToString());
                        {
                            long lpFreeBytesAvailable = 0;
                            long lpTotalNumberOfBytes = 0;
                            long lpTotalNumberOfFreeBytes = 0;
                            GetDiskFreeSpaceEx(LeftSourcePath, ref lpFreeBytesAvailable, ref lpTotalNumberOfBytes, ref lpTotalNumberOfFreeBytes);
                            FreeSpace = lpTotalNumberOfFreeBytes;
                        }
                    }
                }
                else
                {
                    long lpFreeBytesAvailable = 0;
                    long lpTotalNumberOfBytes = 0;
                    long lpTotalNumberOfFreeBytes = 0;
                    GetDiskFreeSpaceEx(LeftSourcePath, ref lpFreeBytesAvailable, ref lpTotalNumberOfBytes, ref lpTotalNumberOfFreeBytes);
                    FreeSpace = lpTotalNumberOfFreeBytes;
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ GetDriveFreeSpace : " + ex.ToString());
            }
            return FreeSpace;
        }

        /// <summary>
        /// Tells whether a host description needs special handling and reports the same answer
        /// through IsUnicodeSpecialString. Any character outside A-Z, a-z, digits, underscore,
        /// space, apostrophe and hyphen makes the regex fail, and the first loop pass then marks
        /// the text special. Every character the pattern admits is plain ASCII, so for non-empty
        /// input the result equals a failed match. An empty string skips the loop, returns false
        /// and leaves IsUnicodeSpecialString untouched.
        /// </summary>
        public bool IsSpecialCharacter(string hostDes, ref bool IsUnicodeSpecialString)
        {
            bool isSpecial = false;
            bool isSpecialCharacter = false;
            Regex regex = new Regex("^[a-zA-Z0-9_ '-]+$");
            bool flag = !regex.IsMatch(hostDes);

            if (flag)
            {
                isSpecial = true;
            }
            foreach (char ch in hostDes.ToCharArray())
            {
                if (char.GetUnicodeCategory(ch) == UnicodeCategory.OtherLetter || isSpecial || IsLetterWithDiacritics(ch))
                {
                    isSpecialCharacter = true;
                    IsUnicodeSpecialString = true;
                    break;
                }
                isSpecialCharacter = false;
                IsUnicodeSpecialString = false;
            }
            return isSpecialCharacter;
        }

        /// <summary>
        /// Decomposes the character to Unicode form D and checks for a letter followed only by
        /// non-spacing marks. é becomes e plus a combining acute accent and counts; plain e stays
        /// one character and does not.
        /// </summary>
        private bool IsLetterWithDiacritics(char c)
        {
            var letterFormD = c.ToString().Normalize(NormalizationForm.FormD);

            if (letterFormD.Length > 1 && char.IsLetter(letterFormD[0]) && letterFormD.Skip(1).All(c2 => CharUnicodeInfo.GetUnicodeCategory(c2) == UnicodeCategory.NonSpacingMark))  //This checks if first character from decomposed pair is a letter, and the rest are diacritic marks. In this case our original character have this diacritics
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns Base64 of the UTF-8 bytes when the private IsSpecialCharacter flags the text,
        /// else the text as given; Host-1, for example, comes back unchanged.
        /// </summary>
        public String ConvertToBase64(string HostDes)
        {
            if (IsSpecialCharacter(HostDes))
            {
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(HostDes);
                return System.Convert.ToBase64String(bytes);
            }
            else
                return HostDes;
        }

        /// <summary>
        /// Sets encPwd to the Base64 form of plainPwd's UTF-8 bytes, on a single line with no
        /// inserted breaks.
        /// </summary>
        public void EncryptPasswords(string plainPwd, ref string encPwd)
        {
            byte[] plainBytePwd = System.Text.Encoding.UTF8.GetBytes(plainPwd);
            encPwd = Convert.ToBase64String(plainBytePwd, System.Base64FormattingOptions.None);
        }

        /// <summary>
        /// Same test as the public overload without the ref flag, plus one more rule: input whose
        /// trimmed length is exactly 8 counts as special. So Server01 is Base64-encoded by
        /// ConvertToBase64 though every character is plain. An empty string still returns false.
        /// </summary>
        private bool IsSpecialCharacter(string hostDes)
        {
            bool isSpecial = false;
            bool isSpecialCharacter = false;
            Regex regex = new Regex("^[a-zA-Z0-9_ '-]+$");
            bool bSpecialchar = !regex.IsMatch(hostDes);

            if (bSpecialchar)
            {
                isSpecial = true;
            }
            foreach (char ch in hostDes.ToCharArray())
            {
                if (char.GetUnicodeCategory(ch) == UnicodeCategory.OtherLetter || isSpecial || IsLetterWithDiacritics(ch) || hostDes.Trim().Length == 8)
                {
                    isSpecialCharacter = true;
                    break;
                }
                isSpecialCharacter = false;
            }


            return isSpecialCharacter;
        }

        /* To display the notification when notification is received and window is minimized - Starts */
        public void DisplayNotification(string message = "Notification Displayed")
        {
            // Wraps the message in a NotificationContent and hands it to the NotificationManager
            // instance to show; any failure is logged rather than thrown.
            try
            {
                NotificationContent newNotification = new NotificationContent
                {
                    Message = message
                };
                NotificationManager.GetInstance.Show(newNotification);
                newNotification = null;
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ DisplayNotification : " + ex.ToString());
            }
        }
        /* To display the notification when notification is received and window is minimized - Ends */

        /* For Auto restart session at the end of the schedule time ends - Starts */
        private void CheckForSchedulerHostStartMsg()
        {
            // Runs once per window, guarded by isSessionStartNotificationMsgShown, and only for
            // scheduler hosts with notifications enabled. It announces the minutes left and, when
            // disconnect at schedule end is on with a notice lead N above 0, plans the close. Time
            // equal to N shows the final notice now; more waits until N minutes remain; less but
            // positive closes when time runs out; none closes at once. With 30 minutes left and N
            // of 5, it waits 25 minutes, and the notice then waits 5 more before closing.
            try
            {
                if (App.IsSchedulerHost && App.IsShowSchedulerNofications && !isSessionStartNotificationMsgShown)
                {
                    isSessionStartNotificationMsgShown = true;

                    int sessionTimeLeft = GetRemainingSessionTimeInMinutes(App.ScheduledEndTime);
                    RPCFTLog.WriteLogFile("Scheduler Host FT Start sessionTimeLeft : " + sessionTimeLeft.ToString());
                    string operationType = "File transfer";
                    if (App.ViewerModule == ModuleType.CommandLine)
                        operationType = "Command line";
                    string minuteText = sessionTimeLeft == 1 ? "minute" : "minutes";
                    string message = string.Format("{0} operation on {1} will disconnect in {2} {3}", operationType, App.hostdesc, sessionTimeLeft, minuteText);
                    DisplayNotification(message);
                    UpdateMultipleTransferLogsUI(message); //To update log whenever notification is shown
                    if (App.SessionDisconnectOnScheduleEnd == "1")
                    {
                        if (App.NotifyUserBeforeSessionEndMinutes > 0)
                        {
                            if (sessionTimeLeft == App.NotifyUserBeforeSessionEndMinutes)
                            {
                                RPCFTLog.WriteLogFile(string.Format("Scheduler Host Notify Start Session interval and Notify time are same : {0} - {1}", sessionTimeLeft, App.NotifyUserBeforeSessionEndMinutes));
                                this.SchedulerHostEndSessionNotification();
                            }
                            else if (sessionTimeLeft > App.NotifyUserBeforeSessionEndMinutes)
                            {
                                sessionTimeLeft = sessionTimeLeft - App.NotifyUserBeforeSessionEndMinutes;
                                RPCFTLog.WriteLogFile(string.Format("Scheduler Host Notify Start Session interval is greater than Notify time, show end notification after : {0}", sessionTimeLeft));
                                // System.Timers.Timer takes milliseconds, hence minutes times
                                // 60000; AutoReset false makes it fire once. Elapsed runs on a
                                // pool thread, which is why SchedulerHostEndSession marshals to
                                // the dispatcher.
                                System.Timers.Timer endSessionNotifyTimer = new System.Timers.Timer(sessionTimeLeft * 60 * 1000);
                                endSessionNotifyTimer.Elapsed += (object sender, System.Timers.ElapsedEventArgs e) =>
                                {
                                    endSessionNotifyTimer.Stop();
                                    this.SchedulerHostEndSessionNotification();
                                };
                                endSessionNotifyTimer.AutoReset = false;
                                endSessionNotifyTimer.Start();
                            }
                            else if (sessionTimeLeft > 0)
                            {
                                RPCFTLog.WriteLogFile(string.Format("Scheduler Host Notify Start Session interval is less than Notify time, end session after : {0}", sessionTimeLeft));
                                System.Timers.Timer endSessionNotifyTimer = new System.Timers.Timer(sessionTimeLeft * 60 * 1000);
                                endSessionNotifyTimer.Elapsed += (object sender, System.Timers.ElapsedEventArgs e) =>
                                {
                                    endSessionNotifyTimer.Stop();
                                    this.SchedulerHostEndSession();
                                };
                                endSessionNotifyTimer.AutoReset = false;
                                endSessionNotifyTimer.Start();
                            }
                            else
                            {
                                RPCFTLog.WriteLogFile(string.Format("Scheduler Host Notify Start Session interval is passed : {0}", sessionTimeLeft));
                                this.SchedulerHostEndSession();
                            }
                        }
                        else if (sessionTimeLeft > 0)
                        {
                            // With no notice lead configured, the window closes when the remaining
                            // minutes run out, or at once if none are left.
                            RPCFTLog.WriteLogFile("Scheduler Host Start End Session interval : " + sessionTimeLeft.ToString());
                            System.Timers.Timer endSessionNotifyTimer = new System.Timers.Timer(sessionTimeLeft * 60 * 1000);
                            endSessionNotifyTimer.Elapsed += (object sender, System.Timers.ElapsedEventArgs e) =>
                            {
                                endSessionNotifyTimer.Stop();
                                this.SchedulerHostEndSession();
                            };
                            endSessionNotifyTimer.AutoReset = false;
                            endSessionNotifyTimer.Start();
                        }
                        else
                        {
                            RPCFTLog.WriteLogFile(string.Format("Scheduler Host Start End Session interval is passed : {0}", sessionTimeLeft));
                            this.SchedulerHostEndSession();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ CheckForSchedulerHostStartMsg : " + ex.ToString());
            }
        }

        /// <summary>
        /// Ends the session by running ObbeZa_Closed on the UI thread with null arguments; Invoke
        /// is needed because the timer callbacks that call this run on pool threads.
        /// </summary>
        private void SchedulerHostEndSession()
        {
            try
            {
                RPCFTLog.WriteLogFile("Scheduler Host End Session");
                App.Current.Dispatcher.Invoke(() =>
                {
                    this.ObbeZa_Closed(null, null);
                });
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ SchedulerHostEndSession : " + ex.ToString());
            }
        }

        /// <summary>
        /// Shows and logs the final warning with the configured lead of N minutes, then starts a
        /// one-shot timer that ends the session after those N minutes. In the shown code it is
        /// reached only when N is above 0.
        /// </summary>
        private void SchedulerHostEndSessionNotification()
        {
            try
            {
                RPCFTLog.WriteLogFile("Scheduler Host End Session Notify");
                string operationType = "File transfer";
                if (App.ViewerModule == ModuleType.CommandLine)
                    operationType = "Command line";
                string minuteText = App.NotifyUserBeforeSessionEndMinutes == 1 ? "minute" : "minutes";

                string endMsg = string.Format("{0} operation on {1} will disconnect automatically in {2} {3}. Save your work.",
                    operationType, App.hostdesc, App.NotifyUserBeforeSessionEndMinutes, minuteText);
                DisplayNotification(endMsg);
                UpdateMultipleTransferLogsUI(endMsg); //To update log whenever notification is shown
                System.Timers.Timer timer = new System.Timers.Timer(App.NotifyUserBeforeSessionEndMinutes * 60 * 1000);
                timer.Elapsed += (object sender, System.Timers.ElapsedEventArgs e) =>
                {
                    timer.Stop();
                    this.SchedulerHostEndSession();
                };
                timer.AutoReset = false;
                timer.Start();
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ SchedulerHostEndSessionNotification : " + ex.ToString());
            }
        }

        /// <summary>
        /// Computes minutes from now until endTimeStr, an HH:mm time, after converting both times
        /// from the local zone into the scheduler user's offset. The parsed times share today's
        /// date, so they are compared within one day. After conversion, now 14:10 and end 14:45
        /// give 35; an end earlier in the day than now, or any parse failure, gives 0. The int cast
        /// drops partial minutes.
        /// </summary>
        public int GetRemainingSessionTimeInMinutes(string endTimeStr)
        {
            try
            {
                //Get current timezone offset of admin user
                string adminUserTimeZoneOffset = this.GetSchedulerUserTimeZoneOffSet();
                //Get Local user time zone
                TimeZoneInfo localTimeZone = GetCurrentTimeZone();

                //Get current time
                DateTime currentTime = TimeZoneInfo.ConvertTime(DateTime.UtcNow, localTimeZone);
                string currentTimeStr = currentTime.ToString("HH:mm", CultureInfo.InvariantCulture);
                RPCFTLog.WriteLogFile("currentTimeStr : " + currentTimeStr);
                //Converting current time into Admin user time zone
                string currentTimeInAdminTimeZone = ConvertLocalTimeToOffset(currentTimeStr, adminUserTimeZoneOffset, localTimeZone);
                RPCFTLog.WriteLogFile("currentTimeInAdminTimeZone : " + currentTimeInAdminTimeZone);
                //Converting end time into Admin user time zone
                string endTimeInAdminTimeZone = ConvertLocalTimeToOffset(endTimeStr, adminUserTimeZoneOffset, localTimeZone);
                RPCFTLog.WriteLogFile("endTimeInAdminTimeZone : " + endTimeInAdminTimeZone);
                RPCFTLog.WriteLogFile("In Admin User Time Zone - " + currentTimeInAdminTimeZone + " - " + endTimeInAdminTimeZone);
                DateTime currentDateTime = DateTime.ParseExact(currentTimeInAdminTimeZone, "HH:mm", CultureInfo.InvariantCulture);
                DateTime endDateTime = DateTime.ParseExact(endTimeInAdminTimeZone, "HH:mm", CultureInfo.InvariantCulture);
                if (currentDateTime <= endDateTime)
                {
                    TimeSpan remainingTime = endDateTime - currentDateTime;
                    return (int)remainingTime.TotalMinutes;
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ GetRemainingSessionTimeInMinutes : " + ex.ToString());
            }
            return 0;
        }

        /// <summary>
        /// Reads the scheduler user's time zone offset from RPCSettings.ini, passing the entry name
        /// SchedulerUserTimeZoneOffSet and App.ViewerEmailAddress to IniFile.Read, and logs the
        /// value before returning it.
        /// </summary>
        public string GetSchedulerUserTimeZoneOffSet()
        {
            IniFile rpcINIFile = new IniFile("RPCSettings.ini");
            string adminUserTimeZoneOffset = rpcINIFile.Read("SchedulerUserTimeZoneOffSet", App.ViewerEmailAddress);
            RPCFTLog.WriteLogFile("Admin User Time Zone OffSet - " + adminUserTimeZoneOffset);
            return adminUserTimeZoneOffset;
        }
        /* For Auto restart session at the end of the schedule time ends - Ends */
    }
}
