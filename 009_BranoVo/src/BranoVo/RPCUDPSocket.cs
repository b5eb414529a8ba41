/*
 * Host side of a link through the native peer-to-peer library. The constructor records the channel
 * and a context handle. GetUDPPairInfo passes one STUN URL to p2p_init, keeps the two callback
 * delegates in fields, and returns the pair info. ConnectToViewerUDP runs p2p_connect with
 * remotepairinfo on a thread of its own. When the session opens, the native layer calls
 * loopCallBackFunc, which stores the session handle, exchanges ping and pong, sets IsConnected and
 * then blocks on closeEvent. A closed or failed state, or CloseConnection, sets that event and
 * releases the callback. Send and Receive read and write through the stored session handle.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using FileBrowser.cs;

namespace BranoVo
{
    /// <summary>
    /// The host side of the project's wrapper of the native peer-to-peer library p2pft-win.dll,
    /// as the viewer's ObbeZa.RPCUDPSocket is its viewer side: GetUDPPairInfo(true) creates the
    /// native handle and the local pair info, ConnectToViewerUDP connects to remotepairinfo, and
    /// once the session is open the host sends "ping" and reads the viewer's "pong". Where the
    /// library is missing, the pair info is empty and the connection is reported as failed.
    /// </summary>
    public class RPCUDPSocket : IDisposable
    {
        /// <summary>
        /// The DLL is loaded at the first call into it; if it cannot be found, that call throws
        /// DllNotFoundException.
        /// </summary>
        public const string P2PDLLName = "p2pft-win.dll";

        [StructLayout(LayoutKind.Sequential)]
        private struct msg_return
        {
            /// <summary>
            /// n is the number of bytes a read returned; RecieveP2PData treats 0 or less as
            /// failure. The done field is not read here.
            /// </summary>
            public long n;
            public IntPtr done;
        }

        /// <summary>A pointer and a length, with no terminating zero.</summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct GoString
        {
            public IntPtr p;
            /// <summary>
            /// IntPtr gives a length with the size of a pointer.
            /// </summary>
            public IntPtr n;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct GoSlice
        {
            /// <summary>
            /// Every slice built here sets cap equal to len.
            /// </summary>
            public IntPtr data;
            public IntPtr len;
            public IntPtr cap;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct p2p_pair_info_return
        {
            /// <summary>
            /// r0 points to an ANSI string, read with PtrToStringAnsi; r1 is not read here.
            /// </summary>
            public IntPtr r0;
            public long r1;
        }

        /// <summary>
        /// Both callbacks are Cdecl to match the imports. The context argument is the value passed
        /// to p2p_init.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void loopFunc(long p2phandle, long handle, long context);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void onStateChangeFunc(long p2phandle, long state, long context);

        /// <summary>
        /// host is 1 or 0, stunUrls is a slice of GoString entries, and CharSet.Ansi marshals the
        /// log path as an ANSI string.
        /// </summary>
        [DllImport(P2PDLLName, EntryPoint = "p2p_init", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern long p2p_init(int host, loopFunc fn, onStateChangeFunc stateFn, GoSlice stunUrls, long context, string p2pLogPath);

        [DllImport(P2PDLLName, EntryPoint = "p2p_pair_info", CallingConvention = CallingConvention.Cdecl)]
        private static extern p2p_pair_info_return p2p_pair_info(long signalHandle);

        [DllImport(P2PDLLName, EntryPoint = "p2p_connect", CallingConvention = CallingConvention.Cdecl)]
        private static extern long p2p_connect(long signalHandle, GoString value, long timeout);

        /// <summary>
        /// Reads and writes take the session handle delivered by loopCallBackFunc, not the handle
        /// returned by p2p_init.
        /// </summary>
        [DllImport(P2PDLLName, EntryPoint = "p2p_write_msg", CallingConvention = CallingConvention.Cdecl)]
        private static extern long p2p_write_msg(long signalHandle, GoSlice data);

        [DllImport(P2PDLLName, EntryPoint = "p2p_read_msg", CallingConvention = CallingConvention.Cdecl)]
        private static extern msg_return p2p_read_msg(long signalHandle, GoSlice data);

        // The states the native layer reports (the viewer's P2PConnectionState).
        private const long STATE_OPEN = 1;
        private const long STATE_CLOSED = 2;
        private const long STATE_FAILED = 3;

        /// <summary>
        /// The channel number, used in every log line.
        /// </summary>
        public int con;
        public string localpairinfo = string.Empty;
        public string remotepairinfo = string.Empty;
        /// <summary>
        /// Set only by ConnectP2P after p2p_connect returns; HostMainClass polls it to end its wait
        /// early.
        /// </summary>
        public bool IsConnectionFailed;
        private string stun_url = "stun:stun.example:443";

        // Kept in fields so that the collector leaves them while native code holds them.
        private loopFunc loopFuncDelegate;
        private onStateChangeFunc onStateChangeFuncDelegate;

        /// <summary>
        /// p2pHandle comes from p2p_init and is used for pair info and connect. p2pSessionHandle
        /// stays 0 until the loop callback sets it.
        /// </summary>
        private long p2pHandle;
        private long p2pSessionHandle;
        /// <summary>
        /// Volatile, because the native callback thread writes this flag while other threads poll
        /// IsConnected.
        /// </summary>
        private volatile bool _p2ploopcallbacksuccess;
        private readonly long thishandle;
        /// <summary>
        /// Manual reset and never reset in this class, so once it is set, any later WaitOne returns
        /// at once.
        /// </summary>
        private readonly ManualResetEvent closeEvent = new ManualResetEvent(false);

        /// <summary>True once the session is open and the ping/pong has run.</summary>
        public bool IsConnected
        {
            get { return _p2ploopcallbacksuccess; }
        }

        public RPCUDPSocket(int ncon)
        {
            con = ncon;
            // This value becomes the context argument of p2p_init and of both callbacks.
            thishandle = FileTransferHostUI.GetCurrentHandle();
            RPCFTLog.WriteLogFileWSstring(con.ToString() + ", thishandle : " + thishandle.ToString());
        }

        /// <summary>
        /// Starts the native session (1 for host) and returns its pair info; empty when the
        /// library fails or is missing.
        /// </summary>
        public string GetUDPPairInfo(bool isudphost)
        {
            string pairinfo = string.Empty;
            // The URL bytes are pinned so the native code can read them at a fixed address. urls
            // holds one GoString in unmanaged memory.
            byte[] url = Encoding.ASCII.GetBytes(stun_url);
            GCHandle pinnedUrl = GCHandle.Alloc(url, GCHandleType.Pinned);
            IntPtr urls = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(GoString)));
            try
            {
                // The GoString carries the pinned address and the byte count; no terminating zero
                // is added.
                Marshal.StructureToPtr(new GoString { p = pinnedUrl.AddrOfPinnedObject(), n = (IntPtr)url.Length }, urls, false);
                // Assigned before p2p_init, so the delegates the native layer receives stay
                // reachable through this object.
                loopFuncDelegate = loopCallBackFunc;
                onStateChangeFuncDelegate = on_state_changeCallBackFunc;
                string p2pLogPath = App.TestingLogEnable ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "CalvaBex", "p2pLogs.log") : string.Empty;
                // A slice of length 1 and capacity 1, holding the single STUN URL entry.
                p2pHandle = p2p_init(isudphost ? 1 : 0, loopFuncDelegate, onStateChangeFuncDelegate, new GoSlice { data = urls, len = (IntPtr)1, cap = (IntPtr)1 }, thishandle, p2pLogPath);
                RPCFTLog.WriteLogFileWSstring(con.ToString() + ", p2pHandle : " + p2pHandle.ToString() + " thishandle : " + thishandle.ToString());
                p2p_pair_info_return info = p2p_pair_info(p2pHandle);
                // A null r0 leaves pairinfo empty.
                if (info.r0 != IntPtr.Zero)
                    pairinfo = Marshal.PtrToStringAnsi(info.r0);
            }
            catch (Exception ex)
            {
                // A missing library or export throws here; the exception is logged and the empty
                // pair info is returned.
                RPCFTLog.WriteLogFileWSstring("E @ GetUDPPairInfo : " + ex.ToString());
            }
            finally
            {
                // Both buffers are freed even after an exception, once p2p_init and p2p_pair_info
                // have returned.
                Marshal.FreeHGlobal(urls);
                pinnedUrl.Free();
            }
            // Stored even when empty.
            localpairinfo = pairinfo;
            return pairinfo;
        }

        /// <summary>Connects on a thread of its own; p2p_connect returns only when the link fails.</summary>
        public void ConnectToViewerUDP()
        {
            Thread work = new Thread(ConnectP2P);
            work.SetApartmentState(ApartmentState.STA);
            work.Start();
        }

        private void ConnectP2P()
        {
            // A null remotepairinfo becomes an empty string, sent with length 0.
            byte[] info = Encoding.ASCII.GetBytes(remotepairinfo ?? string.Empty);
            GCHandle pinned = GCHandle.Alloc(info, GCHandleType.Pinned);
            try
            {
                RPCFTLog.WriteLogFileWSstring(con.ToString() + ", P2P Connect Start : " + remotepairinfo);
                long retconnect = p2p_connect(p2pHandle, new GoString { p = pinned.AddrOfPinnedObject(), n = (IntPtr)info.Length }, 60L);
                RPCFTLog.WriteLogFileWSstring(con.ToString() + ", P2P Connect End : " + retconnect.ToString());
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFileWSstring(con.ToString() + ", E @ ConnectP2P : " + ex.ToString());
            }
            finally
            {
                pinned.Free();
            }
            // Whatever p2p_connect returned, the link is marked lost and failed. This ends
            // HostMainClass's 65 s wait.
            _p2ploopcallbacksuccess = false;
            IsConnectionFailed = true;
        }

        /// <summary>
        /// The native session is open: the host sends "ping" and reads the viewer's 4-byte answer,
        /// then holds the session until it is closed.
        /// </summary>
        private void loopCallBackFunc(long p2phandle, long handle, long context)
        {
            try
            {
                RPCFTLog.WriteLogFileWSstring(con.ToString() + ", P2P loopCallBackFunc Start -> p2phandle : " + p2phandle.ToString() + ", handle : " + handle.ToString());
                // Stored before the ping so that SendP2PData and RecieveP2PData use this session.
                p2pSessionHandle = handle;
                try
                {
                    SendP2PData(Encoding.UTF8.GetBytes("ping"), 4);
                    byte[] answer = new byte[4];
                    // Timeout 0 makes this a blocking read of exactly 4 bytes.
                    RecieveP2PData(ref answer, 4, 0);
                    RPCFTLog.WriteLogFileWSstring(con.ToString() + ", P2P R msg : " + Encoding.UTF8.GetString(answer, 0, 4));
                }
                catch (Exception ex)
                {
                    // A failed ping is only logged. IsConnected still becomes true below.
                    RPCFTLog.WriteLogFileWSstring(con.ToString() + ", E @ P2P ping : " + ex.ToString());
                }
                // IsConnected stays true only while this callback blocks, which holds the native
                // callback thread until closeEvent is set.
                _p2ploopcallbacksuccess = true;
                closeEvent.WaitOne();
                _p2ploopcallbacksuccess = false;
                RPCFTLog.WriteLogFileWSstring(con.ToString() + ", P2P loopCallBackFunc End");
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFileWSstring(con.ToString() + ", E @ loopCallBackFunc : " + ex.ToString());
            }
        }

        private void on_state_changeCallBackFunc(long p2phandle, long state, long context)
        {
            RPCFTLog.WriteLogFileWSstring(con.ToString() + ", P2P state change -> p2phandle : " + p2phandle.ToString() + ", state : " + state.ToString());
            // Only the closed and failed states act; other states are only logged.
            if (state == STATE_CLOSED || state == STATE_FAILED)
            {
                _p2ploopcallbacksuccess = false;
                closeEvent.Set();
            }
        }

        private void SendP2PData(byte[] data, int len)
        {
            GCHandle pinned = GCHandle.Alloc(data, GCHandleType.Pinned);
            long ret;
            try
            {
                // Writes the first len bytes of data through the pinned array, which is freed
                // right after the call.
                ret = p2p_write_msg(p2pSessionHandle, new GoSlice { data = pinned.AddrOfPinnedObject(), len = (IntPtr)len, cap = (IntPtr)len });
            }
            finally
            {
                pinned.Free();
            }
            // Any positive return counts as success.
            if (ret <= 0)
            {
                RPCFTLog.WriteLogFile(con.ToString() + ", handle : " + p2pSessionHandle.ToString() + ", Write : " + ret.ToString());
                throw new Exception("P2P Send Failed");
            }
        }

        /// <summary>Reads until len bytes are in data; a timeout above 0 (ms) bounds each read and closes the session when it passes.</summary>
        private void RecieveP2PData(ref byte[] data, int len, int timeout)
        {
            // Each read fills this pinned buffer from the start and is then copied into data at
            // offset received. For example, with len 4, a 3-byte read fills data[0..2], and the
            // next read asks for 1 byte, which goes to data[3].
            byte[] buffer = new byte[len];
            GCHandle pinned = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            try
            {
                int received = 0;
                while (received < len)
                {
                    GoSlice slice = new GoSlice { data = pinned.AddrOfPinnedObject(), len = (IntPtr)(len - received), cap = (IntPtr)(len - received) };
                    msg_return m;
                    if (timeout > 0)
                    {
                        // The read runs on a pool thread so Wait can bound it. After a timeout
                        // that native read is not cancelled.
                        Task<msg_return> read = Task.Run(() => p2p_read_msg(p2pSessionHandle, slice));
                        if (!read.Wait(timeout))
                        {
                            RPCFTLog.WriteLogFile(con.ToString() + ", handle : " + p2pSessionHandle.ToString() + ", Read Timeout");
                            // The session is released before the exception goes up to the caller.
                            CloseConnection();
                            throw new Exception("P2P Recieve Failed - TimeOut");
                        }
                        m = read.Result;
                    }
                    else
                        m = p2p_read_msg(p2pSessionHandle, slice);
                    // 0 or less from the native read is a failure and ends the read.
                    if (m.n <= 0)
                    {
                        RPCFTLog.WriteLogFile(con.ToString() + ", handle : " + p2pSessionHandle.ToString() + ", Read : " + m.n.ToString());
                        throw new Exception("P2P Recieve Failed");
                    }
                    Array.Copy(buffer, 0, data, received, (int)m.n);
                    received += (int)m.n;
                }
            }
            finally
            {
                pinned.Free();
            }
        }

        /// <summary>
        /// Public entry points for transfers over this link; both need the session handle set by
        /// loopCallBackFunc.
        /// </summary>
        public void Send(byte[] data, int len)
        {
            SendP2PData(data, len);
        }

        public void Receive(ref byte[] data, int len, int timeout)
        {
            RecieveP2PData(ref data, len, timeout);
        }

        /// <summary>Releases the session that loopCallBackFunc holds.</summary>
        public void CloseConnection()
        {
            // Does not call into the native library. It clears the flag and releases
            // loopCallBackFunc, which then returns to its native caller.
            _p2ploopcallbacksuccess = false;
            closeEvent.Set();
            RPCFTLog.WriteLogFileWSstring(con.ToString() + ", CloseConnection p2pSessionHandle : " + p2pSessionHandle.ToString());
        }

        public void Dispose()
        {
            // Dispose does the same as CloseConnection.
            CloseConnection();
        }
    }
}
