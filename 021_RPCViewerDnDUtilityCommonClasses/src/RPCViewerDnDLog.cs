using System;
using System.IO;

namespace RPCViewerDnDUtility.CommonClasses
{
    /// <summary>
    /// The drag-and-drop utility's log, RPCViewerDnDlogfile.txt beside the program; failures are swallowed.
    /// </summary>
    internal static class RPCViewerDnDLog
    {
        public static void WriteLogFile(string logToBeWritten)
        {
            try
            {
                File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RPCViewerDnDlogfile.txt"), "Data Time: " + DateTime.Now + " --> " + logToBeWritten + Environment.NewLine);
            }
            catch (Exception)
            {
            }
        }
    }
}
