/*
 * Sends small command messages to the compact UI window of another process through WM_COPYDATA.
 * SendToCompactUI reads the window handle stored under CompactUIHandle in the ini file and treats
 * it as live when Windows reports an owning process ID for it. It then sends module 2, command 2
 * with the counter as the value. The handle is cached in a field, so SendMessage only delivers
 * anything after SendToCompactUI has found a valid handle. When no window is found, it signals the
 * UI to open and keeps polling once a second, then gives up and deletes the matching SendToFiles
 * JSON file.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;

namespace GalviRio
{
    public class InterProcessSender
    {
        /// <summary>
        /// WM_COPYDATA is the Win32 message that has the system copy a data buffer into the
        /// receiving process.
        /// </summary>
        private const int WM_COPYDATA = 0x004A;
        /// <summary>
        /// Matches the Win32 COPYDATASTRUCT layout: a caller-defined value, a byte count, and a
        /// pointer to the data.
        /// </summary>
        public struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;
        }

        /// <summary>
        /// The 12-byte payload made of three ints; the receiver is expected to read module, command
        /// and value in this order.
        /// </summary>
        public struct MsgCmd
        {
            public int module;
            public int command;
            public int value;
        }
        /// <summary>
        /// Stays zero until SendToCompactUI parses a handle from the ini; while it is zero,
        /// SendMessage only logs.
        /// </summary>
        private IntPtr CompactUIHandle = IntPtr.Zero;

        [DllImport("user32.dll", EntryPoint = "FindWindow", CharSet = CharSet.Auto)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, ref COPYDATASTRUCT lParam);

        [DllImport("user32.dll")]
        static extern int GetWindowThreadProcessId(IntPtr hWnd, out int lpdwProcessId);

        static object _lockObjectForMainUI = new object();
        static InterProcessSender instance = null;
        /// <summary>
        /// Double-checked locking creates a single shared instance on first access.
        /// </summary>
        public static InterProcessSender GetInstance
        {
            get
            {
                if (instance == null)
                {
                    lock (_lockObjectForMainUI)
                    {
                        if (instance == null)
                        {
                            instance = new InterProcessSender();
                        }
                    }
                }
                return instance;
            }
        }

        public InterProcessSender() { }

        public void SendMessage(int module_, int command_, int value_)
        {
            try
            {
                Log.WriteLogFile(string.Format("SendMessage() - To CompactUI -> Module : {0}, Command : {1}, Value : {2}", module_, command_, value_));

                if (CompactUIHandle == IntPtr.Zero) return;

                MsgCmd msgCmd = new MsgCmd();
                msgCmd.module = module_;
                msgCmd.command = command_;
                msgCmd.value = value_;

                int size = Marshal.SizeOf(typeof(MsgCmd));
                IntPtr ptrStruct = Marshal.AllocHGlobal(size);
                //From structure to unmanaged memory
                Marshal.StructureToPtr(msgCmd, ptrStruct, false);

                COPYDATASTRUCT cds = new COPYDATASTRUCT();
                cds.dwData = IntPtr.Zero;
                cds.cbData = size;
                cds.lpData = ptrStruct;

                // Win32 SendMessage blocks until the target window has processed the message, and
                // by then the data has been copied, so freeing the buffer afterward is valid.
                SendMessage(CompactUIHandle, WM_COPYDATA, IntPtr.Zero, ref cds);

                Marshal.FreeHGlobal(ptrStruct);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ InterProcessCommunication : SendMessage - " + ex.Message);
            }
        }

        /// <summary>
        /// OtherInstanceRunning is only written to the log. The loop makes up to five handle reads
        /// with one-second sleeps between them, so it waits about four seconds before giving up.
        /// </summary>
        public void SendToCompactUI(int Counter, bool OtherInstanceRunning = true)
        {
            try
            {
                Log.WriteLogFile(string.Format("SendTo - SendToCompactUI ->  Counter : {0} | OtherInstanceRunning : {1}", Counter, OtherInstanceRunning));
                App.isSendTo = false;

                int sendRetryCount = 0;
                while(true)
                {
                    string handleValue = ConfigurationIniFile.GetInstance.Read("CompactUIHandle", "General Settings");
                    int processId = 0;
                    long lHandleValue;

                    if (Int64.TryParse(handleValue, out lHandleValue))
                    {
                        CompactUIHandle = new IntPtr(lHandleValue);
                        // For a handle that is not a valid window, this leaves processId at 0,
                        // which is the retry signal below.
                        GetWindowThreadProcessId(CompactUIHandle, out processId);
                    }

                    Log.WriteLogFile(string.Format("SendTo - SendToCompactUI -> CompactUIHandle : {0} | CompactprocessId : {1} | SendRetryCount : {2}", handleValue, processId, sendRetryCount));
                    if (processId != 0)
                    {
                        this.SendMessage(2, 2, Counter);
                        break;
                    }
                    else
                    {
                        if (sendRetryCount == 0)
                        {
                            // The UI-open event is raised only on the first miss, not on each
                            // retry.
                            App.SetUIOpenEvent();
                        }

                        if (sendRetryCount >= 4)
                        {
                            string filepath = Path.Combine(RemotePCMainUI.GetInstance.strAppdataFolder, string.Format("SendToFiles{0}.json", Counter));
                            // After the last retry the pending SendToFiles file for this counter
                            // is removed. File.Delete does not throw when the file does not exist.
                            File.Delete(filepath);
                            break;
                        }
                        sendRetryCount++;
                        System.Threading.Thread.Sleep(1000);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("SendTo - Exception @E - SendToCompactUI : " + ex.ToString());
            }
        }
    }
}
