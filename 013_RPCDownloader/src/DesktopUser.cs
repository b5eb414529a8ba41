/*
 * Starts a program in an interactive user's session from a process that can read that user's
 * token. RunAsDesktopUser builds a quoted command line from folder and exe name and passes it to
 * RunInSession. RunInSession takes the session's user token, duplicates it as a primary token,
 * builds that user's environment block and calls CreateProcessAsUser on the interactive desktop.
 * Failures are logged and returned as 0 rather than thrown, and the finally block releases the
 * tokens and environment block on every path.
 */
using System;
using System.Runtime.InteropServices;

namespace RPCDownloader
{
    /// <summary>
    /// Starts a program in the session of the user signed in at the console, with that user's
    /// token, as a service-started helper must to show UI on the user's desktop.
    /// </summary>
    public static class DesktopUser
    {
        /// <summary>
        /// Returns 1 when the process was created, 0 otherwise (no signed-in user, no rights to
        /// the user's token, or the program could not start).
        /// </summary>
        public static int RunAsDesktopUser(string exeName, string arguments, string workingDirectory)
        {
            // The folder and name are joined without a separator, so workingDirectory must end in
            // a backslash: "C:\App\" + "x.exe" gives "C:\App\x.exe".
            string path = workingDirectory + exeName;
            // The path is quoted as the first token so that a folder containing spaces still
            // parses as one program name.
            return RunInSession(-1, path, "\"" + path + "\" " + arguments, workingDirectory, out _);
        }

        /// <summary>
        /// The same in the given session (-1: the console's), with a whole command line when path is
        /// null; processId is the new process's id, 0 when none started.
        /// </summary>
        public static int RunInSession(int session, string path, string commandLine, string workingDirectory, out int processId)
        {
            processId = 0;
            IntPtr userToken = IntPtr.Zero, primaryToken = IntPtr.Zero, environment = IntPtr.Zero;
            try
            {
                // Session -1 means the console session; 0xFFFFFFFF is what
                // WTSGetActiveConsoleSessionId returns when no session is attached to the console.
                uint sessionId = session < 0 ? WTSGetActiveConsoleSessionId() : (uint)session;
                // This fails when no user is signed in to the session or the caller lacks the
                // rights to read the token.
                if (sessionId == 0xFFFFFFFF || !WTSQueryUserToken(sessionId, out userToken))
                {
                    Log.WriteErrorLog("RunAsDesktopUser: no user token for session [" + sessionId + "] error [" + Marshal.GetLastWin32Error() + "]");
                    return 0;
                }
                // CreateProcessAsUser takes a primary token, so the user token is duplicated as
                // one with MAXIMUM_ALLOWED access.
                if (!DuplicateTokenEx(userToken, MAXIMUM_ALLOWED, IntPtr.Zero, SecurityImpersonation, TokenPrimary, out primaryToken))
                    return 0;
                // The result is not checked, so a failed call does not stop the launch.
                CreateEnvironmentBlock(out environment, primaryToken, false);

                STARTUPINFO si = new STARTUPINFO();
                // cb must hold the structure's size, or the call rejects the STARTUPINFO.
                si.cb = Marshal.SizeOf(si);
                // This names the interactive window station and desktop, so any window the program
                // opens appears on the signed-in user's screen.
                si.lpDesktop = @"winsta0\default";
                PROCESS_INFORMATION pi;
                // CREATE_UNICODE_ENVIRONMENT matches the wide-character block that
                // CreateEnvironmentBlock builds.
                bool created = CreateProcessAsUser(primaryToken, path, commandLine, IntPtr.Zero, IntPtr.Zero, false,
                    CREATE_UNICODE_ENVIRONMENT | NORMAL_PRIORITY_CLASS, environment, workingDirectory, ref si, out pi);
                if (!created)
                {
                    Log.WriteErrorLog("RunAsDesktopUser: CreateProcessAsUser [" + path + "] error [" + Marshal.GetLastWin32Error() + "]");
                    return 0;
                }
                // Only the id is returned; both handles are closed right away, which leaves the
                // new process running.
                processId = pi.dwProcessId;
                CloseHandle(pi.hThread);
                CloseHandle(pi.hProcess);
                return 1;
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Ex @ RunAsDesktopUser [" + ex.ToString() + "]");
                return 0;
            }
            finally
            {
                // Each handle is released only if it was obtained, so early returns and exceptions
                // clean up too.
                if (environment != IntPtr.Zero) DestroyEnvironmentBlock(environment);
                if (primaryToken != IntPtr.Zero) CloseHandle(primaryToken);
                if (userToken != IntPtr.Zero) CloseHandle(userToken);
            }
        }

        private const uint MAXIMUM_ALLOWED = 0x02000000;
        private const int SecurityImpersonation = 2;
        private const int TokenPrimary = 1;
        private const uint CREATE_UNICODE_ENVIRONMENT = 0x00000400;
        private const uint NORMAL_PRIORITY_CLASS = 0x00000020;

        /// <summary>
        /// Unicode marshalling turns the string fields into wide-character pointers, as the wide
        /// form of CreateProcessAsUser expects.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct STARTUPINFO
        {
            public int cb;
            public string lpReserved, lpDesktop, lpTitle;
            public int dwX, dwY, dwXSize, dwYSize, dwXCountChars, dwYCountChars, dwFillAttribute, dwFlags;
            public short wShowWindow, cbReserved2;
            public IntPtr lpReserved2, hStdInput, hStdOutput, hStdError;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct PROCESS_INFORMATION
        {
            public IntPtr hProcess, hThread;
            public int dwProcessId, dwThreadId;
        }

        [DllImport("kernel32.dll")]
        private static extern uint WTSGetActiveConsoleSessionId();

        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSQueryUserToken(uint sessionId, out IntPtr token);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool DuplicateTokenEx(IntPtr existingToken, uint desiredAccess, IntPtr tokenAttributes, int impersonationLevel, int tokenType, out IntPtr newToken);

        [DllImport("userenv.dll", SetLastError = true)]
        private static extern bool CreateEnvironmentBlock(out IntPtr environment, IntPtr token, bool inherit);

        [DllImport("userenv.dll", SetLastError = true)]
        private static extern bool DestroyEnvironmentBlock(IntPtr environment);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CreateProcessAsUser(IntPtr token, string applicationName, string commandLine, IntPtr processAttributes, IntPtr threadAttributes,
            bool inheritHandles, uint creationFlags, IntPtr environment, string currentDirectory, ref STARTUPINFO startupInfo, out PROCESS_INFORMATION processInformation);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);
    }
}
