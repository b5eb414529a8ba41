/*
 * Lists message kinds as int values, Text 0 through ChatInitiated 6.
 */
namespace Chat.UserControls
{
    enum DataType : int { Text, DeliveryNotification, TypingNotification, CloseRequest, NickUpdate, Attachment, ChatInitiated };
}
