/*
 * Holds one chat message's data as settable properties; both constructors stamp the date from the
 * time the caller passes in, and one also sets the text.
 */
using System;

namespace ChatAppWpf
{
    public class MessageItem
    {
        public MessageItem(DateTime utcNow)
        {
            MessageDate = utcNow;
            this.utcNow = utcNow;
        }

        /// <summary>
        /// Only this constructor sets Message; the other leaves it null.
        /// </summary>
        public MessageItem(string messageInfoString, DateTime utcNow)
        {
            MessageDate = utcNow;
            this.utcNow = utcNow;
            Message = messageInfoString;
        }

        public string Message { get; set; }

        public DateTime MessageDate { get; set; }

        public string Sender { get; set; }

        public object DeliveryStatus { get; set; }

        public int MessageNumber { get; set; }

        public string AttachedFilePath { get; set; }

        public string FileSize { get; set; }

        public bool IsAttachementAdded { get; set; }

        public bool IsTextAdded { get; set; }

        /// <summary>
        /// Keeps the constructor's time even if the MessageDate setter later changes the date.
        /// </summary>
        private DateTime utcNow;
    }

    public enum MessageDeliveryStatus
    {
        PartiallyDelivered,
        Delivered,
        Undelivered
    }
}
