using System.Diagnostics;
using System.Threading;
using RPCDownloader;

namespace CalvaBex.Common
{
    /// <summary>
    /// Starts a command line as the signed-in user from the service, through 013's DesktopUser (the
    /// user's WTS token and CreateProcessAsUser).
    /// </summary>
    public static class ProcessAsUser
    {
        /// <summary>In the session of the user at the console.</summary>
        public static bool Launch(string cmd, ref int processId)
        {
            return DesktopUser.RunInSession(-1, null, cmd, null, out processId) == 1;
        }

        public static bool LaunchInSession(string cmd, int sessionId, out int processId)
        {
            return LaunchInSession(cmd, sessionId, out processId, 1, false);
        }

        /// <summary>
        /// Tries up to retries times, a second apart (a session's user token comes a little after
        /// its logon), and waits for the process to end when waitForExit.
        /// </summary>
        public static bool LaunchInSession(string cmd, int sessionId, out int processId, int retries, bool waitForExit)
        {
            processId = 0;
            for (int i = 0; i < retries && processId == 0; i++)
            {
                if (i > 0)
                    Thread.Sleep(1000);
                DesktopUser.RunInSession(sessionId, null, cmd, null, out processId);
            }
            if (processId > 0 && waitForExit)
                Process.GetProcessById(processId).WaitForExit();
            return processId > 0;
        }
    }
}
