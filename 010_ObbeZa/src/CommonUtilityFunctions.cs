using System.Windows;

namespace ObbeZa
{
    /// <summary>
    /// The viewer's message boxes: the shared dialog of RPCViewerDnDUtility.CommonClasses, in its
    /// full and its small form. displayType: 1 OK/Cancel, 2 OK only, 3 Yes/No.
    /// </summary>
    public static class CommonUtilityFunctions
    {
        public enum MsgBoxType
        {
            MB_CTRL_YESNO = 3
        }

        public static bool ShowMsgBox(Window parent, string displayString, int displayType = 1, string header = "")
        {
            return RPCViewerDnDUtility.CommonClasses.CommonUtilityFunctions.ShowMsgBox(parent, displayString, displayType, header);
        }

        public static bool ShowMsgBox(Window parent, string displayString, MessageBoxButton buttons, string header = "")
        {
            return ShowMsgBox(parent, displayString, buttons == MessageBoxButton.YesNo ? 3 : buttons == MessageBoxButton.OK ? 2 : 1, header);
        }

        public static bool ShowSmallMsgBox(Window parent, string displayString, int displayType = 1, string header = "")
        {
            return RPCViewerDnDUtility.CommonClasses.CommonUtilityFunctions.ShowMsgBox(parent, displayString, displayType, header);
        }
    }
}
