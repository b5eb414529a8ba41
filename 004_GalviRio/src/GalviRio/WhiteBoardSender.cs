// The whiteboard tools are the launcher's view, built in ZaldaRio.csproj.
global using WhiteBoardToolBox = RPCWebOpener.WhiteBoardToolBox;

using System;

namespace GalviRio
{
    /// <summary>
    /// Where the viewer's whiteboard tools go (WhiteBoardToolbar.ToolSender, set at start).
    /// </summary>
    internal static class WhiteBoardSender
    {
        /// <summary>
        /// To a performance host that takes whiteboard messages: its whiteboard data through the web
        /// socket. Else the suite's sender hands the codes to the CoreViewer; it calls back here
        /// while this sender is set, so that is cleared around the call.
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
                WhiteBoardToolbar.ToolSender = null;
                WhiteBoardToolbar.SendWhiteBoardTool(hostDesc, machineID, false, tool, shape, color);
                WhiteBoardToolbar.ToolSender = SendToHost;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("WhiteBoard : E @ SendToHost : " + ex.ToString());
            }
        }
    }
}
