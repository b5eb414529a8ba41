/*
 * Shows the application's modal message dialogs and returns whether the user confirmed. When the
 * parent window is present and not minimized, the dialog is owned by it, centered over it, and the
 * parent is dimmed to 70% opacity while the dialog is open. Otherwise the dialog is centered on
 * the screen. The second method also keeps its dialog topmost and passes back two checkbox states.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using Microsoft.Win32;
using System.Windows.Forms;

namespace RPCViewerDnDUtility.CommonClasses
{
    public class CommonUtilityFunctions
    {
        public static bool ShowMsgBox(Window parent, string displayString, int displayType = 1, string header = "")
        {
            RPCMessageBox rpcMessageBox = new RPCMessageBox(displayString, displayType, header);
            // A null or minimized parent is neither owner nor dimmed, so the dialog opens centered
            // on the screen.
            if (parent == null || parent.WindowState == WindowState.Minimized)
                rpcMessageBox.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            else
            {
                rpcMessageBox.Owner = parent;
                rpcMessageBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                // This dim lasts only while the dialog is open; opacity is set back to 1.0 after
                // it closes.
                parent.Opacity = 0.7;
            }
            rpcMessageBox.ShowInTaskbar = false;
            // ShowDialog blocks until the dialog closes, and its result becomes this method's
            // return value.
            bool isOkChkd = (bool)rpcMessageBox.ShowDialog();
            if (parent != null)
                parent.Opacity = 1.0;
            return isOkChkd;
        }

        public static bool ShowMsgBoxWithRemAll(Window parent, string displayString, ref bool isRemAllChkd, ref bool isRemAllNotOverride, int displayType = 1, string header = "")
        {
            RPCMessageBoxWithRemAll rpcMessageBoxWithRemAll = new RPCMessageBoxWithRemAll(displayString, displayType, header);
            rpcMessageBoxWithRemAll.Topmost = true;
            if (parent == null || parent.WindowState == WindowState.Minimized)
                rpcMessageBoxWithRemAll.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            else
            {
                rpcMessageBoxWithRemAll.Owner = parent;
                rpcMessageBoxWithRemAll.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                parent.Opacity = 0.7;
            }
            rpcMessageBoxWithRemAll.ShowInTaskbar = false;
            bool isOkChkd = (bool)rpcMessageBoxWithRemAll.ShowDialog();
            // Both checkbox states are read after the dialog closes and always overwrite whatever
            // the caller passed in through the ref parameters.
            isRemAllChkd = rpcMessageBoxWithRemAll.ChkBoxForRemAll;
            isRemAllNotOverride = rpcMessageBoxWithRemAll.ChkBoxForRemAll1;
            if (parent != null)
                parent.Opacity = 1.0;
            return isOkChkd;
        }
    }
}
