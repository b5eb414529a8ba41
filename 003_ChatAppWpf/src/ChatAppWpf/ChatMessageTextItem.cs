/*
 * Declares two ChatMessageItem subclasses whose constructors only pass a MessageItem to the base,
 * so they differ only by type.
 */
using System.Windows;
using System.Windows.Controls;
namespace ChatAppWpf
{
    public class ChatMessageTextItemMine : ChatMessageItem
    {
        public ChatMessageTextItemMine(MessageItem message) : base(message)
        {
        }
    }
    public class ChatMessageTextItemOthers : ChatMessageItem
    {
        public ChatMessageTextItemOthers(MessageItem message) : base(message)
        {
        }
    }
}
