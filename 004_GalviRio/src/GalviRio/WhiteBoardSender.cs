// The whiteboard tools are the launcher's view, built in ZaldaRio.csproj.
global using WhiteBoardToolBox = RPCWebOpener.WhiteBoardToolBox;

using System;
using System.Threading;

namespace GalviRio
{
    /// <summary>
    /// Where the viewer's whiteboard tools go (WhiteBoardToolbar.ToolSender, set at start).
    /// </summary>
    internal static class WhiteBoardSender
    {
        /// <summary>
        /// To a performance host that takes whiteboard messages: its whiteboard data through the web
        /// socket. Else the tool, shape and colour codes go under the host's section (its Base64
        /// description, as the rest of the session settings) and the CoreViewer's draw event for
        /// that host is set.
        /// </summary>
        internal static void SendToHost(string hostDesc, string machineID, bool toPerformanceHost, string tool, int shape, string color)
        {
            try
            {
                if (toPerformanceHost)
                {
                    RemotePCMainUI.GetInstance.SendWhiteBoardDataMessageToPerformanceHost(WhiteBoardToolbar.WhiteBoardData(tool, shape, color), machineID);
                    return;
                }
                string machineName = UnicodeConversionUtility.GetInstance.ConvertToBase64(hostDesc);
                ConfigurationIniFile.GetInstance.Write("WhiteBoardTool", tool, machineName);
                ConfigurationIniFile.GetInstance.Write("WhiteBoardShape", shape.ToString(), machineName);
                ConfigurationIniFile.GetInstance.Write("WhiteBoardColor", color ?? string.Empty, machineName);
                using (EventWaitHandle drawEvent = new EventWaitHandle(false, EventResetMode.AutoReset, PredefinedGlobalEvents.GetInstance.GET_EVENT_WHITEBOARD_DRAW_TO_COREVIEWER(machineName)))
                {
                    drawEvent.Set();
                }
                Log.WriteLogFile("WhiteBoard : " + tool + " sent for " + hostDesc + " [" + machineID + "]");
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("WhiteBoard : E @ SendToHost : " + ex.ToString());
            }
        }
    }
}
