/*
 * Wraps one MessageItem for the chat list and turns every setter call into a PropertyChanged
 * notice named after that property, so bound controls redraw; the wrapped message itself is fixed
 * at construction.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ChatAppWpf
{
    /// <summary>
    /// A message shown in the chat list, with the state the view binds to: delivery (null while queued),
    /// attachment progress, success and the age label.
    /// </summary>
    public class ChatMessageItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private bool? isDelivered;
        private int progressBarValue;
        /// <summary>
        /// Starts true, so a new item shows as successful until a sender sets it false.
        /// </summary>
        private bool isSuccess = true;
        private string sendTimeString;

        public ChatMessageItem(MessageItem message)
        {
            Message = message;
            // Formatted once, in the current culture's short time pattern: a MessageDate of 14:05
            // gives "2:05 PM" under en-US; later age labels replace it through the setter.
            sendTimeString = message.MessageDate.ToShortTimeString();
        }

        public MessageItem Message { get; }

        public bool? IsDelivered
        {
            get { return isDelivered; }
            set { isDelivered = value; OnPropertyChanged(); }
        }

        public int ProgressBarValue
        {
            get { return progressBarValue; }
            set { progressBarValue = value; OnPropertyChanged(); }
        }

        public bool IsSuccess
        {
            get { return isSuccess; }
            set { isSuccess = value; OnPropertyChanged(); }
        }

        public string SendTimeString
        {
            get { return sendTimeString; }
            set { sendTimeString = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// CallerMemberName fills in the calling setter's name, so each property raises its own
        /// change; setters raise even when the value is unchanged.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
