/*
 * Connects a chat window's view model to a ChatSession and to a FileTransferSession that is
 * created later. Init subscribes to the chat session's events, and each time the peer sends
 * attachment details, chat_StartAttachmentSocket replaces any earlier file-transfer session and
 * wires the same handlers to the new one. Message, delivery, progress and failure notifications
 * find entries in the shared Messages collection by message number and update them on the WPF
 * dispatcher, while AddMessage appends under messagesLock. Two DispatcherTimers hide the typing
 * banner and refresh relative send times, and background loops wait on named system events for
 * close, bring-to-front and file-transfer policy changes. Init must run first, because the
 * handlers rely on chatSession and the typing timer it creates.
 */
using Chat.Constants;
using Chat.UserControls;
using Chat.HelperClasses;
using Emoji.Wpf;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Media;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Communications.Utils;
using Microsoft.Win32;
using System.Windows.Controls.Primitives;
using Rectangle = System.Drawing.Rectangle;
using System.Runtime.InteropServices;
using System.Text;

namespace ChatAppWpf
{
    public partial class ChatViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Guards Messages in the methods here that read or append it, so appends and snapshot
        /// queries from different threads do not overlap.
        /// </summary>
        private readonly object messagesLock = new object();

        /// <summary>
        /// JSON emoji list that emojiSetup passes to setEmojiViewModel only when both ends run
        /// Windows 11 or later.
        /// </summary>
        public string EmojisListJson_Win11 = string.Empty;
        public string EmojisListJson = string.Empty;

        /// <summary>
        /// Deserializes an emoji JSON list and hands it to the picker view model. Empty content is
        /// only logged, so the picker keeps its current data, and malformed JSON is logged by the
        /// catch instead of propagating.
        /// </summary>
        private void setEmojiViewModel(string content)
        {
            try
            {
                if (!string.IsNullOrEmpty(content))
                {
                    List<NewEmojis> list = Newtonsoft.Json.JsonConvert.DeserializeObject<List<NewEmojis>>(content);
                    EmojiPickerViewModel.SetEmojiData(list);
                }
                else
                {
                    Log.WriteLogFile("setEmojiViewModel : EmojisListJson Content is empty");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile($"ChatViewModel - setEmojiViewModel : @ E Exception : {ex.ToString()}");
            }
        }
        private void OnEmojiSelected(string select)
        {
            EmojiSelectAction?.Invoke(select);
        }

        /// <summary>
        /// Enables input and then appends a "session started" info line only when the newest
        /// message is an info item whose ConnectionStatus is not 1. Because the new line itself has
        /// status 1, repeated connects do not add another line straight after it, and an empty list
        /// adds none.
        /// </summary>
        private void StartedChat()
        {
            try
            {
                SetChatEnabled(true);
                if (Messages.Any() && Messages[messages.Count - 1] is ChatMessageInfoItem && ((ChatMessageInfoItem)Messages[messages.Count - 1]).ConnectionStatus != 1)
                {
                    AddMessage(new ChatMessageInfoItem(new MessageItem(ChatAppWpf.Properties.Resources.ChatSessionStartedAt + " " + MachineName, DateTime.Now), 1));
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile($"ChatViewModel - StartedChat : @ E Exception : {ex.ToString()}");
            }
        }

        /// <summary>
        /// Stops the close-event loop in BackgroundWorkerClose_DoWork at its next 500 ms poll.
        /// </summary>
        public void SetExit(bool exit)
        {
            _exit = exit;
        }

        /// <summary>
        /// ChatEnabled is bound to the UI, so the change is queued on the dispatcher, and callers
        /// on socket threads can use this safely. When Application.Current is null, nothing
        /// happens.
        /// </summary>
        public void SetChatEnabled(bool isEnable)
        {
            try
            {
                System.Windows.Application.Current?.Dispatcher.BeginInvoke((System.Action)(() =>
                {
                    ChatEnabled = isEnable;
                }));
            }
            catch (Exception ex)
            {
                Log.WriteLogFile($"ChatViewModel - SetChatEnabled : @ E Exception : {ex.ToString()}");
            }
        }

        /// <summary>
        /// Returns true only when the user confirms the dialog and the write succeeds. Cancelling
        /// returns false, and an exception returns false with its message placed in ErrorText for
        /// the view.
        /// </summary>
        public bool SaveChat()
        {
            bool isSaved = false;
            try
            {
                string text = GetAllChat();
                // The suggested folder is a product-named subfolder of the user's documents,
                // created on demand so InitialDirectory points at an existing path.
                string cPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ProductInfo.Name);

                if (!Directory.Exists(cPath))
                {
                    Directory.CreateDirectory(cPath);
                }

                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.RestoreDirectory = true;
                saveFileDialog.InitialDirectory = cPath;
                saveFileDialog.OverwritePrompt = true;
                saveFileDialog.AddExtension = true;
                saveFileDialog.Filter = "Text file (*.txt)|*.txt";
                saveFileDialog.DefaultExt = ".txt";
                // The default name combines the local machine name with a yyyyMMdd_HHmmss
                // timestamp, so saves made in different seconds do not suggest the same file.
                saveFileDialog.FileName = "Chat_" + Settings.Instance.LocalMachineName + "_" + (DateTime.Now.ToString("yyyyMMdd_HHmmss"));

                if (saveFileDialog.ShowDialog().GetValueOrDefault())
                {
                    File.WriteAllText(saveFileDialog.FileName, text);
                    isSaved = true;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile($"ChatViewModel - SaveChat : @ E Exception : {ex.ToString()}");
                ErrorText = ex.Message;
            }
            return isSaved;
        }

        /// <summary>
        /// Subscribes every chat-session event before creating the timers. Calling this twice on
        /// the same session would subscribe each handler twice, so every event would be handled
        /// twice.
        /// </summary>
        public void Init(ChatSession chat)
        {
            try
            {
                Log.WriteLogFile("ChatViewModel : Init : Intialising the ChatSession Actions");
                chatSession = chat;

                chatSession.Connected += chatSession_Connected;
                chatSession.EnableAttachmentAction += chat_StartAttachmentSocket;
                chatSession.AttachmentVisiblityAction += chat_AttachmentVisiblity;
                chatSession.MessageReceived += chat_MessageReceived;
                chatSession.MessageDeliveryNotification += chat_MessageDeliveryNotification;
                chatSession.MessageSendNotification += chat_MessageSendNotification;
                chatSession.PeerTyping += chat_PeerTyping;
                chatSession.CloseRequest += chat_CloseRequest;
                chatSession.BringToFrontReceived += BringToFrontCurrentWindow;

                // Four-second window: each peer-typing signal restarts it, and the Tick hides the
                // banner if no further signal arrives.
                timerTypingNotification = new DispatcherTimer();
                timerTypingNotification.Interval = TimeSpan.FromSeconds(4);
                timerTypingNotification.Tick += timerTypingNotification_Tick;

                // Runs for the life of the view model, recomputing the "n min/hr ago" labels every
                // 30 seconds.
                sendTimeUpdateTimer = new DispatcherTimer();
                sendTimeUpdateTimer.Interval = TimeSpan.FromSeconds(30d);
                sendTimeUpdateTimer.Tick += sendTimeUpdateNotification_Tick;
                sendTimeUpdateTimer.Start();

                try
                {
                    // A missing or unreadable sound file is only traced, leaving _player null.
                    _player = new SoundPlayer(File.OpenRead("notification.wav"));
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine(ex);
                }

                // Only the client side listens for the file-transfer policy event. The listener
                // runs on the thread pool, so Init returns at once.
                if (!Settings.Instance.IsServer)
                {
                    Task.Run(() => WaitForFTPolicyChangeEvent());
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile($"ChatViewModel - Init : @ E Exception : {ex.ToString()}");
            }
        }

        /// <summary>
        /// Applies the peer's attachment on/off decision, updating the bound flag and notifying the
        /// view through EnableAttachmentAction.
        /// </summary>
        public void chat_AttachmentVisiblity(string JsonData)
        {
            AttachmentVisibility attachmentVisibility = Newtonsoft.Json.JsonConvert.DeserializeObject<AttachmentVisibility>(JsonData);
            EnableAttachment = attachmentVisibility.Show;
            EnableAttachmentAction?.Invoke(attachmentVisibility.Show);
        }

        /// <summary>
        /// Handles the peer's attachment handshake. It records the remote OS and version, decides
        /// whether chunked transfer with progress bars is used, loads Windows 11 emojis if both
        /// ends qualify, then replaces the file-transfer session.
        /// </summary>
        public void chat_StartAttachmentSocket(string JsonData)
        {
            try
            {
                AttachmentData attachmentData = new AttachmentData();
                attachmentData = Newtonsoft.Json.JsonConvert.DeserializeObject<AttachmentData>(JsonData);

                RemoteOS = attachmentData.RemoteOS;
                RemoteChatVersion = attachmentData.RemoteChatVersion;
                RemoteOSVersion = attachmentData.RemoteOSVersion;

                // The same result is stored globally in App and locally, so the transfer code and
                // the progress-bar binding agree on whether advance chunking is on.
                App.isAdvanceChunkEnabled = IsProgressBarEnabled = CommonMethods.GetInstance.Version_AdvanceDataChunk(RemoteOS, RemoteChatVersion);
                Log.WriteLogFile($"Remote Machine Info - RemoteOS : {RemoteOS} | RemoteChatVersion : {RemoteChatVersion} | RemoteOSVersion : {RemoteOSVersion}");
                Log.WriteLogFile($"AdvanceChunk - isAdvanceChunkEnabled : {App.isAdvanceChunkEnabled} | IsProgressBarEnabled : {IsProgressBarEnabled}");

                emojiSetup();

                // Unsubscribing before Close keeps the old session's late callbacks, such as a
                // Disconnect raised during Close, from changing attachment state that belongs to
                // the new session.
                FileTransferSession previousSession = fileTransferSession;
                if (previousSession != null)
                {
                    previousSession.Connected -= fileTransfer_Connected;
                    previousSession.MessageReceived -= chat_MessageReceived;
                    previousSession.MessageDeliveryNotification -= chat_MessageDeliveryNotification;
                    previousSession.MessageSendNotification -= chat_MessageSendNotification;
                    previousSession.AttachmentProgressBarUpdate -= attachmentProgressBarUpdate;
                    previousSession.MessageUnsuccessfulUpdate -= messageIsUnsuccessfulUpdate;
                    previousSession.Disconnect -= fileTransfer_Disconnected;
                    previousSession.Close();
                }
                // The new session gets the same message handlers as the chat session, so file
                // messages land in the same Messages list and use the same delivery tracking.
                fileTransferSession = new FileTransferSession(Settings.Instance.IsServer);
                fileTransferSession.Connected += fileTransfer_Connected;
                fileTransferSession.MessageReceived += chat_MessageReceived;
                fileTransferSession.MessageDeliveryNotification += chat_MessageDeliveryNotification;
                fileTransferSession.MessageSendNotification += chat_MessageSendNotification;
                fileTransferSession.AttachmentProgressBarUpdate += attachmentProgressBarUpdate;
                fileTransferSession.MessageUnsuccessfulUpdate += messageIsUnsuccessfulUpdate;
                fileTransferSession.Disconnect += fileTransfer_Disconnected;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile($"ChatViewModel - chat_StartAttachmentSocket : @ E Exception : {ex.ToString()}");
            }
        }

        private void emojiSetup()
        {

            // The Windows 11 list is used only when the remote reports the Win10 OS index with
            // version 11 or above and the local Windows version is also 11 or above. Otherwise the
            // picker keeps its existing data.
            if (RemoteOS == (int)OsIndex.Win10 && RemoteOSVersion >= 11
                && CommonMethods.GetInstance.GetWindowsVersion() >= 11)
            {
                setEmojiViewModel(EmojisListJson_Win11);
                Log.WriteLogFile("Added Win11 Emojis to EmojiPicker");
            }
        }

        void chatSession_Connected()
        {
            StartedChat();
            ChatEnableAction?.Invoke();
        }

        /// <summary>
        /// Awaits the current transfer session's Close. Errors are logged, so callers can await it
        /// during shutdown without a try block.
        /// </summary>
        public async Task fileSessionClose()
        {
            try
            {
                await fileTransferSession.Close();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile($"ChatViewModel - filesessionClose : @ E Exception : {ex.ToString()}");
            }
        }

        /// <summary>
        /// The peer asked to end the session: input is disabled first, then the view is told to
        /// close.
        /// </summary>
        void chat_CloseRequest()
        {
            SetChatEnabled(false);
            CloseAction?.Invoke();
        }

        void chat_PeerTyping(string sender)
        {
            ShowPeerTypingNotification(sender, true);
        }

        /// <summary>
        /// Searches a ToList snapshot, so the search does not run over the live collection, and
        /// then marks the item delivered on the UI thread, where bound properties must change.
        /// </summary>
        void chat_MessageDeliveryNotification(int msgId)
        {
            ChatMessageItem msgItem = Messages.ToList().Find(x => x.Message.MessageNumber == msgId);
            if (msgItem != null)
            {
                System.Windows.Application.Current?.Dispatcher?.BeginInvoke((System.Action)(() =>
                {
                msgItem.IsDelivered = true;
                }));
            }
        }

        /// <summary>
        /// A send notification sets IsDelivered to false, which differs from null. That moves the
        /// item out of the queued state counted by ifAnyMessageInQue while it is still undelivered.
        /// </summary>
        void chat_MessageSendNotification(int msgId)
        {
            ChatMessageItem msgItem = Messages.ToList().Find(x => x.Message.MessageNumber == msgId);
            if (msgItem != null)
            {
                System.Windows.Application.Current?.Dispatcher?.BeginInvoke((System.Action)(() =>
                {
                    msgItem.IsDelivered = false;
                }));
            }
        }

        /// <summary>
        /// Forwards the transfer progress value for the matching attachment message to its bound
        /// progress bar. Unknown message numbers are ignored.
        /// </summary>
        void attachmentProgressBarUpdate(int msgId, int value)
        {
            ChatMessageItem msgItem = Messages.ToList().Find(x => x.Message.MessageNumber == msgId);
            if (msgItem != null)
            {
                System.Windows.Application.Current?.Dispatcher?.BeginInvoke((System.Action)(() =>
                {
                msgItem.ProgressBarValue = value;
                }));
            }
        }

        /// <summary>
        /// Flags the matching message as failed so the view can show the failure. Unknown message
        /// numbers are ignored.
        /// </summary>
        void messageIsUnsuccessfulUpdate(int msgId)
        {
            ChatMessageItem msgItem = Messages.ToList().Find(x => x.Message.MessageNumber == msgId);
            if (msgItem != null)
            {
                System.Windows.Application.Current?.Dispatcher?.BeginInvoke((System.Action)(() =>
                {
                    msgItem.IsSuccess = false;
                }));
            }
        }

        /// <summary>
        /// Stamps the sender onto the item before adding it as a message from the other side. A
        /// received message also clears the typing banner and asks the window to come forward.
        /// </summary>
        void chat_MessageReceived(string sender, MessageItem message)
        {
            message.Sender = sender;
            AddMessage(new ChatMessageTextItemOthers(message));

            ShowPeerTypingNotification(sender, false);
            MessageReceiveAction?.Invoke();
        }
        /// <summary>
        /// Attachments are enabled only once the transfer socket connects. The remote username is
        /// copied from the chat session for use by the transfer session.
        /// </summary>
        void fileTransfer_Connected()
        {
            EnableAttachment = true;
            EnableAttachmentAction?.Invoke(true);
            fileTransferSession.RemoteUsername = chatSession.RemoteUsername;
        }
        /// <summary>
        /// Disables attachments whenever the transfer socket drops.
        /// </summary>
        void fileTransfer_Disconnected()
        {
            EnableAttachment = false;
            EnableAttachmentAction?.Invoke(false);
        }

        void setImage()
        {
            TitleImage = "/Resources/app.ico";
            WindowTitle = ProductInfo.Name + " " + ChatAppWpf.Properties.Resources.Chat;
        }

        // Background Thread Definition Methods Starts

        void startBackgroundWorker() // For Closing Chat Session
        {
            Task.Run(() => WaitForBringToFrontEvent());

            BackgroundWorkerClose = new BackgroundWorker();
            BackgroundWorkerClose.DoWork += new DoWorkEventHandler(BackgroundWorkerClose_DoWork);
            BackgroundWorkerClose.RunWorkerAsync();
        }

        /// <summary>
        /// The auto-reset named event is per machine id, so each Set wakes this loop exactly once.
        /// The 500 ms timeout lets the loop notice cancellation or SetExit without a signal;
        /// WaitAny returns 0 only for CloseEvent and WaitTimeout otherwise.
        /// </summary>
        private void BackgroundWorkerClose_DoWork(object sender, DoWorkEventArgs e)
        {
            EventWaitHandle CloseEvent = new EventWaitHandle(false, EventResetMode.AutoReset, PredefinedGlobalEvents.EVENT_CHAT_CLOSE + Settings.Instance.MachineId);
            WaitHandle[] WaitHandles = new WaitHandle[] { CloseEvent };

            while (!BackgroundWorkerClose.CancellationPending && !_exit)
            {
                int handle = WaitHandle.WaitAny(WaitHandles, 500);
                if (handle == 0)
                {
                    CloseAction?.Invoke();
                }
            }
        }

        /// <summary>
        /// Messages less than a minute old keep their existing label. For example, 45 minutes gives
        /// 0.75 hours, so the label shows "45 Min Ago". 90 minutes gives 1.5 hours, and
        /// Convert.ToInt32 rounds halves to even, so the label shows "2 Hr Ago". 150 minutes gives
        /// 2.5 hours, which also rounds to 2.
        /// </summary>
        void sendTimeUpdateNotification_Tick(object sender, EventArgs e)
        {
            double minutes = 0;
            double mode = 0;
            Messages.ToList().ForEach((ChatMessageItem x) =>
            {
                minutes = (System.DateTime.Now - x.Message.MessageDate).TotalMinutes;
                if (minutes >= 1)
                {
                    mode = minutes / 60;
                    x.SendTimeString = (mode >= 1 ? Convert.ToInt32(mode).ToString() + " "
                    + ChatAppWpf.Properties.Resources.Hr + " " + ChatAppWpf.Properties.Resources.Ago :
                    Convert.ToInt32(minutes).ToString() + " " + ChatAppWpf.Properties.Resources.Min + " "
                    + ChatAppWpf.Properties.Resources.Ago);
                }
            });
        }

        void timerTypingNotification_Tick(object sender, EventArgs e)
        {
            // Passing add = false hides the banner and stops the timer, so it does not tick again
            // until the next typing signal.
            lock (timerTypingNotification)
            {
                ShowPeerTypingNotification(null, false);
            }
        }

        /// <summary>
        /// With add = true, the banner is shown and the timer is stopped and started again,
        /// restarting the full four-second countdown. With add = false, the banner is hidden. Both
        /// branches run on the dispatcher because DispatcherTimer and bound properties belong to
        /// the UI thread.
        /// </summary>
        private void ShowPeerTypingNotification(string peerName, bool add)
        {
            lock (timerTypingNotification)
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke((System.Action)(() =>
                {
                    if (add)
                    {
                        IsTypingNotificationShow = true;
                        timerTypingNotification.Stop();
                        timerTypingNotification.Start();
                        return;
                    }
                    IsTypingNotificationShow = false;
                    timerTypingNotification.Stop();
                }));
            }
        }

        // Background Thread Definition Methods Ends

        #region Task Routine - WaitForBringToFrontEvent
        
        private async Task WaitForBringToFrontEvent()
        {
            // The counter only rises when the outer catch runs, meaning the wait handle could not
            // be created or used. After five such failures the listener stops for good.
            int bkp_no_of_tries = 5;    // Default value for No of loops
            int loopCount = 0;  // No of loops

            CancellationToken token;
            token = DarkModeMethods.GetInstance._EventCancellationTokenSource.Token;
            while (true)
            {
                bool restart = false;
                try
                {
                    // Manual-reset named event, per machine id. It stays signalled until Reset, so
                    // the Reset after each wake is what lets the next await block again.
                    using (EventWaitHandle BringToFrontEvent = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.EVENT_BRING_TO_FRONT_CHAT + Settings.Instance.MachineId))
                    {
                        while (!token.IsCancellationRequested)
                        {
                            try
                            {
                                Log.WriteLogFile("WaitForBringToFrontEvent : Waiting " + PredefinedGlobalEvents.EVENT_BRING_TO_FRONT_CHAT + Settings.Instance.MachineId);
                                await DarkModeMethods.GetInstance.WaitForEventAsync(BringToFrontEvent, token);
                                Log.WriteLogFile("WaitForBringToFrontEvent : Received");

                                BringToFrontEvent.Reset();
                                // Pressing bring-to-front locally also asks the peer to raise its
                                // chat window.
                                await BringToFront();
                            }
                            catch (TaskCanceledException)
                            {
                                BringToFrontEvent.Close();
                                return;
                            }
                            catch (Exception Ex)    //For set & reset
                            {
                                BringToFrontEvent.Close();
                                Log.WriteLogFile($"ChatViewModel - WaitForBringToFrontEvent Inner : @E Exception : {Ex.Message}");
                                restart = true;
                                break;
                            }
                        }
                    }
                    if (restart)
                        continue;
                    break;
                }
                catch (TaskCanceledException te)
                {
                    Log.WriteLogFile("Task WaitForBringToFrontEvent - TaskCanceledException : " + te.Message);
                    break;
                }
                catch (Exception ex)
                {
                    // Waits one second before the next attempt; the delay is cancelled together
                    // with the shared token.
                    await Task.Delay(1000, token);
                    Log.WriteLogFile($"ChatViewModel - WaitForBringToFrontEvent Outer - [ Retry - {++loopCount} ] : @E Exception : {ex.Message}");
                }
                if (loopCount == bkp_no_of_tries)
                    break;
            }   // retry loop ends.
        }

        private async Task BringToFront()
        {
            Log.WriteLogFile("ChatViewModel - BringToFront : Send Protocol to Bring RemoteChat Front");
            // Sends the request to the peer first, then raises the local window.
            await chatSession.SendBringToFrontRequest(0);
            BringToFrontCurrentWindow();
        }
        /// <summary>
        /// Runs both on a local bring-to-front and when the peer asks. It reuses the same action
        /// that an incoming message raises to surface the window.
        /// </summary>
        private void BringToFrontCurrentWindow()
        {
            MessageReceiveAction?.Invoke();
        }

        #endregion

        /// <summary>
        /// Dispatcher.Invoke is synchronous, so the item is in Messages before this returns and
        /// before saving is enabled. Calling from any thread is allowed, but Application.Current
        /// must not be null.
        /// </summary>
        public void AddMessage(ChatMessageItem chatmessageItem)
        {
            System.Windows.Application.Current.Dispatcher.Invoke((System.Action)(() =>
            {
                lock (messagesLock)
                {
                    Messages.Add(chatmessageItem);
                }
            }));
            EnableChatSave = true;
        }

        /// <summary>
        /// Info lines such as "session started" do not count. Only items from either side of the
        /// conversation make this true.
        /// </summary>
        public bool HasMessage()
        {
            lock (messagesLock)
            {
                return Messages.OfType<ChatMessageTextItemMine>().Any() || Messages.OfType<ChatMessageTextItemOthers>().Any();
            }
        }

        /// <summary>
        /// Returns null when no item carries that number.
        /// </summary>
        public MessageItem GetMessageById(int mId)
        {
            lock (messagesLock)
            {
                return Messages.ToList().Find(x => x.Message.MessageNumber == mId)?.Message;
            }
        }

        /// <summary>
        /// The next id is one past the highest number in use, skipping App.MessageNo. For example,
        /// with numbers 1, 2 and 5 the result is 6, or 7 if App.MessageNo is 6. An empty list gives
        /// 1, or 2 if App.MessageNo is 1. Any failure is logged and returns 1.
        /// </summary>
        public int GetNextMessageId()
        {
            lock (messagesLock)
            {
                int next = 1;
                try
                {
                    int max = Messages.ToList().Select(x => x.Message.MessageNumber).DefaultIfEmpty(0).Max();
                    next = (max == 0 ? 1 : max + 1);
                    next = (next == App.MessageNo ? next + 1 : next);
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile($"ChatViewModel - GetNextMessageId : E @ Exception : {ex.ToString()}");
                }
                return next;
            }
        }

        public bool ifAnyMessageInQue()
        {
            lock (messagesLock)
            {
                // If we dont have delivery status, it means its still on queue.
                return Messages.Any(x => x?.IsDelivered == null);
            }
        }
        /// <summary>
        /// Builds one line per conversation message as "sender : [file name - ]text", skipping info
        /// items. For example, sender A sending docs\report.pdf with "see this" gives "A :
        /// report.pdf - see this". The same attachment with no text gives "A : report.pdf".
        /// </summary>
        private string GetAllChat()
        {
            lock (messagesLock)
            {
                StringBuilder text = new StringBuilder();
                try
                {
                    foreach (ChatMessageItem item in Messages)
                    {
                        MessageItem message = null;

                        if (item is ChatMessageTextItemOthers)
                            message = ((ChatMessageTextItemOthers)item).Message;
                        else if (item is ChatMessageTextItemMine)
                            message = ((ChatMessageTextItemMine)item).Message;

                        if (message != null)
                        {
                            string path = string.Empty;
                            string filename = message.AttachedFilePath;

                            if (!string.IsNullOrEmpty(filename))
                                path = Path.GetFileName(filename) + (String.IsNullOrEmpty(message.Message) ? "" : " - ");

                            text.AppendLine(message.Sender + " : " + path + message.Message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile($"ChatViewModel - GetAllChat : E @ Exception : {ex.Message}");
                }
                return text.ToString();
            }
        }


        #region Task Routine - WaitForFTPolicyChangeEvent

        /// <summary>
        /// Same retry structure as WaitForBringToFrontEvent, but it waits on a machine-wide policy
        /// event with no machine id, so every chat instance wakes on a change.
        /// </summary>
        private async Task WaitForFTPolicyChangeEvent()
        {
            int bkp_no_of_tries = 5;    // Default value for No of loops
            int loopCount = 0;  // No of loops

            CancellationToken token;
            token = DarkModeMethods.GetInstance._EventCancellationTokenSource.Token;
            while (true)
            {
                bool restart = false;
                try
                {
                    using (EventWaitHandle FTPolicyChangeEvent = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.EVENT_FT_POLICY_CHANGE))
                    {
                        while (!token.IsCancellationRequested)
                        {
                            try
                            {
                                Log.WriteLogFile("WaitForFTPolicyChangeEvent : Waiting");
                                await DarkModeMethods.GetInstance.WaitForEventAsync(FTPolicyChangeEvent, token);
                                Log.WriteLogFile("WaitForFTPolicyChangeEvent : Received");

                                FTPolicyChangeEvent.Reset();
                                await FTPolicyChanged();
                            }
                            catch (TaskCanceledException)
                            {
                                FTPolicyChangeEvent.Close();
                                return;
                            }
                            catch (Exception Ex)    //For set & reset
                            {
                                FTPolicyChangeEvent.Close();
                                Log.WriteLogFile($"CommonMethods - WaitForFTPolicyChangeEvent Inner : @E Exception : {Ex.Message}");
                                restart = true;
                                break;
                            }
                        }
                    }
                    if (restart)
                        continue;
                    break;
                }
                catch (TaskCanceledException te)
                {
                    Log.WriteLogFile("Task WaitForFTPolicyChangeEvent - TaskCanceledException : " + te.Message);
                    break;
                }
                catch (Exception ex)
                {
                    await Task.Delay(1000, token);
                    Log.WriteLogFile($"CommonMethods - WaitForFTPolicyChangeEvent Outer - [ Retry -> {++loopCount} ] : @E Exception : {ex.Message}");
                }
                if (loopCount == bkp_no_of_tries)
                    break;
            }   // retry loop ends.
        }

        /// <summary>
        /// Only a connected transfer session can apply the new policy. The policy is read locally,
        /// sent to the peer, and then applied to the local attachment state.
        /// </summary>
        private async Task FTPolicyChanged()
        {
            if (fileTransferSession != null && fileTransferSession.isConnected())
            {
                bool FTEnabled = !CommonMethods.GetInstance.GetIsFTDisabled();
                await chatSession.SendAttachmentVisibility(FTEnabled);

                EnableAttachment = FTEnabled;
                EnableAttachmentAction?.Invoke(FTEnabled);
            }
            else
                await chatSession.SendEnableAttachment(true); // Just to notify the OtherEndpoint that we are Trying to Start the FileSocket.
        }

        #endregion
    }
}
