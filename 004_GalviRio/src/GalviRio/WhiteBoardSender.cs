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
        /// socket (the suite's SendWhiteBoardTool hands the other tools to the CoreViewer).
        /// </summary>
        internal static void SendToHost(string hostDesc, string machineID, bool toPerformanceHost, string tool, int shape, string color)
        {
            try
            {
                RemotePCMainUI.GetInstance.SendWhiteBoardDataMessageToPerformanceHost(WhiteBoardToolbar.WhiteBoardData(tool, shape, color), machineID);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("WhiteBoard : E @ SendToHost : " + ex.ToString());
            }
        }
    }
}
