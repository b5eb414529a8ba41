using System.Windows;

namespace ObriTo.Common
{
    /// <summary>
    /// The message-box forms that callers use besides the numbered display types.
    /// </summary>
    public partial class CommonUtilityFunctions
    {
        public enum StyleClass { Alert = 1, Confirm = 3 }

        public static bool ShowMsgBox(Window parent, string displayString, StyleClass style, string header = "")
        {
            return ShowMsgBox(parent, displayString, (int)style, header);
        }

        public static bool ShowMsgBox(Window parent, string displayString, DialogType dialogType, string header = "")
        {
            return ShowMsgBox(parent, displayString, (int)dialogType, header);
        }

        /// <summary>
        /// OK alone gives an OK box; any Yes/No flag a Yes / No box.
        /// </summary>
        public static bool ShowMsgBox(Window parent, string displayString, MsgBoxButton buttons, string header = "")
        {
            return ShowMsgBox(parent, displayString, buttons == MsgBoxButton.OK ? 1 : 3, header);
        }

        /// <summary>
        /// The form with Windows message-box values: OK, OKCancel, YesNo... (the image and the
        /// two options do not change the suite's box).
        /// </summary>
        public static bool ShowMsgBox(Window parent, string displayString, int messageBoxButton, string header, int messageBoxImage, bool topmost, bool rightToLeft)
        {
            return ShowMsgBox(parent, displayString, messageBoxButton == (int)MessageBoxButton.OK ? 1 : 3, header);
        }

        public static bool ShowMsgBox(Window parent, string displayString, ObriTo.Properties.MsgBoxType type, string header = "")
        {
            return ShowMsgBox(parent, displayString, (int)type, header);
        }

        public static bool ShowMsgBox(Window parent, string displayString, MessageBoxButton buttons, string header = "")
        {
            return ShowMsgBox(parent, displayString, buttons == MessageBoxButton.OK ? 1 : 3, header);
        }

        /// <summary>
        /// The about box: product and version.
        /// </summary>
        public static void AboutCalvaBex(Window parent)
        {
            AboutRemotePC(parent);
        }
    }
}
