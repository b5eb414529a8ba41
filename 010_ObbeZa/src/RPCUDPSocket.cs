/*
 * Wraps a native peer-to-peer library through P/Invoke to open a UDP-style connection and move raw
 * byte buffers over it. GetUDPPairInfo starts the native side with one STUN server and the host or
 * viewer role, registers two callbacks, and returns local pairing text for the peer. The caller
 * must then store the peer's text in remotepairinfo before ConnectToHostUDP runs ConnectP2P on a
 * new thread. When native code delivers a session to loopCallBackFunc, a four-byte ping/pong
 * exchange sets IsConnected, and SendData and RecieveDataAsBinary then use the session handle that
 * callback stored. A named manual-reset event keyed on thishandle holds that callback until a
 * Closed or Failed state or CloseConnection signals it; per-connection flags in App dictionaries
 * are then cleared, and Dispose closes the native handle once.
 */
using System;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.IO;
using System.Diagnostics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Web;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Runtime.InteropServices;
using ObbeZa.Common;

namespace ObbeZa
{
    public class RPCUDPSocket : IDisposable
    {
        #region UDP dll Wrapper
        /// <summary>
        /// Library name shared by every DllImport below, so it must be loadable when the first
        /// native call is made.
        /// </summary>
        public const string P2PDLLName = "p2pft-win.dll";

        /// <summary>
        /// Return value of p2p_read_msg: n is the byte count read, and RecieveP2PData treats n
        /// &lt;= 0 as failure; done is not read here.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct msg_return
        {
            public long n;
            public unsafe byte* done;
        }

        /// <summary>
        /// Pointer-plus-length string passed by value; p points at bytes pinned by the caller for
        /// the duration of the native call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct GoString
        {
            public IntPtr p;
            public IntPtr n;
        }
        /// <summary>
        /// Pointer, length and capacity passed by value; every caller here sets cap equal to len.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct GoSlice
        {
            public unsafe void* data;
            public IntPtr len;
            public IntPtr cap;
        }

        /// <summary>
        /// r0 is read as an ANSI null-terminated string when non-null; r1 is not read here.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct p2p_pair_info_return
        {
            public unsafe byte* r0;
            public Int64 r1;
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void loopFunc(Int64 p2phandle, Int64 handle, Int64 context);
        /// <summary>
        /// Kept in a field so the delegate stays reachable while native code holds its function
        /// pointer; a delegate referenced only by a local could be collected while native code
        /// still calls it.
        /// </summary>
        public loopFunc loopFuncDelegate;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void onStateChangeFunc(Int64 p2phandle, Int64 state, Int64 context);
        public onStateChangeFunc onStateChangeFuncDelegate;


        /// <summary>
        /// Returns the handle later passed to p2p_pair_info, p2p_connect and p2p_close;
        /// GetUDPPairInfo passes thishandle as context and an empty log path when testing logs are
        /// off.
        /// </summary>
        [DllImport(P2PDLLName, EntryPoint = "p2p_init", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern Int64 p2p_init(int host, loopFunc fn, onStateChangeFunc stateFn, GoSlice stunUrls, Int64 context, string p2pLogPath);

        [DllImport(P2PDLLName, EntryPoint = "p2p_pair_info", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern p2p_pair_info_return p2p_pair_info(Int64 signalHandle);

        [DllImport(P2PDLLName, EntryPoint = "p2p_connect", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern Int64 p2p_connect(Int64 signalHandle, GoString value, Int64 timeout);

        [DllImport(P2PDLLName, EntryPoint = "p2p_write_msg", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern Int64 p2p_write_msg(Int64 signalHandle, GoSlice data);

        [DllImport(P2PDLLName, EntryPoint = "p2p_read_msg", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern msg_return p2p_read_msg(Int64 signalHandle, GoSlice data);

        [DllImport(P2PDLLName, EntryPoint = "p2p_close", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern Int64 p2p_close(Int64 signalHandle);
        #endregion

        /// <summary>
        /// Set by GetUDPPairInfo from p2p_init; Dispose skips p2p_close while it is still zero.
        /// </summary>
        Int64 p2pHandle;
        bool bishost = false;


        /// <summary>
        /// Session handle stored by loopCallBackFunc; every read and write uses it, so sending or
        /// receiving before that callback passes zero to native code.
        /// </summary>
        Int64 p2pSessionHandle;

        volatile bool _p2ponstatechangesuccess = false;
        /// <summary>
        /// Written from native callback threads and from ConnectP2P's thread and read through
        /// IsConnected, hence volatile; true only after a successful handshake and until close,
        /// failure or p2p_connect returning.
        /// </summary>
        volatile bool _p2ploopcallbacksuccess = false;

        public bool IsConnected
        {
            get
            {
                return _p2ploopcallbacksuccess;
            }
        }

        /// <summary>
        /// Connection index used as the key into the App per-connection dictionaries and as the
        /// prefix of every log line.
        /// </summary>
        int con;

        /// <summary>
        /// Set when p2p_connect returns and never reset in this class.
        /// </summary>
        public bool IsConnectionFailed = false;
        public string localpairinfo = string.Empty;
        public string remotepairinfo = string.Empty;
        private string stun_url = "stun:stun.example:443";

        //To track P2P connection time
        public int UDPConnectionTime;

        /// <summary>
        /// Started on the Ready state and stopped on Open or in loopCallBackFunc, whichever comes
        /// first, then set to null so the time is measured only once.
        /// </summary>
        Stopwatch ConnectionStopwatch = new Stopwatch();
        /// <summary>
        /// Passed to native code as context and appended to the named event, so instances sharing
        /// this value also share one close event.
        /// </summary>
        long thishandle;
        public RPCUDPSocket(int ncon)
        {

            con = ncon;

            thishandle = FileTransferMainUI.GetCurrentHandle();

            RPCFTLog.WriteLogFileWSstring(con.ToString() + ", thishandle : " + thishandle.ToString());
        }

        private string GetUnquieId()
        {
            return thishandle.ToString();
        }

        /// <summary>
        /// Records the role, initializes native code and returns its pairing text; any exception is
        /// logged and an empty string is returned, and localpairinfo always receives the result.
        /// </summary>
        public unsafe string GetUDPPairInfo(bool isudphost)
        {
            bishost = isudphost;
            RPCFTLog.WriteLogFileWSstring(con.ToString() + ", bishost : " + bishost.ToString());

            string pairinfo = string.Empty;

            try
            {
                byte[] s = System.Text.Encoding.ASCII.GetBytes(stun_url);
                var retval = GCHandle.Alloc(s, GCHandleType.Pinned);

                GoString goStr = new GoString() { p = retval.AddrOfPinnedObject(), n = (IntPtr)s.Length };

                // A slice holding exactly one GoString; data points at the local goStr, so it is
                // valid only while this method runs.
                GoSlice data = new GoSlice { data = &goStr, len = (IntPtr)1, cap = (IntPtr)1 };

                // Delegates are created and stored in fields before p2p_init receives them,
                // keeping them reachable afterwards.
                loopFuncDelegate = new loopFunc(loopCallBackFunc);
                onStateChangeFuncDelegate = new onStateChangeFunc(on_state_changeCallBackFunc);

                string p2pLogPath = string.Empty;

                //Enable p2p log only if testing log is enabled
                if (App.TestingLogEnable)
                {
                    //Path to store native p2p logs
                    p2pLogPath = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "CalvaBex"), "p2pLogs.log");
                    RPCFTLog.WriteLogFileWSstring(con.ToString() + ", Setting Native Log Path to: " + p2pLogPath);
                }

                // Native code takes the role as an integer: 1 for host, 0 for viewer.
                int uhost = bishost == true ? 1 : 0;
                p2pHandle = p2p_init(uhost, loopFuncDelegate, onStateChangeFuncDelegate, data, thishandle, p2pLogPath);

                RPCFTLog.WriteLogFileWSstring(con.ToString() + ", p2pHandle : " + p2pHandle.ToString() + " thishandle : " + thishandle.ToString());

                p2p_pair_info_return retinfo = RPCUDPSocket.p2p_pair_info(p2pHandle);

                // A null pointer leaves pairinfo empty instead of reading from address zero.
                if ((IntPtr)retinfo.r0 != IntPtr.Zero)
                {
                    pairinfo = Marshal.PtrToStringAnsi((IntPtr)retinfo.r0);
                }

                // The STUN bytes only need to stay pinned across the native calls above, so the
                // pin is released afterwards.
                retval.Free();


            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFileWSstring("E @ GetUDPPairInfo : " + ex.ToString());
            }
            localpairinfo = pairinfo;
            return pairinfo;

        }
        /// <summary>
        /// Returns at once; ConnectP2P runs on a new STA thread because it blocks inside
        /// p2p_connect for as long as the attempt lasts.
        /// </summary>
        public void ConnectToHostUDP()
        {
            try
            {
                Thread WorkThread = new Thread(() =>
                {
                    ConnectP2P();
                });

                WorkThread.SetApartmentState(ApartmentState.STA);
                WorkThread.Start();
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFileWSstring("E @ ConnectToHostUDP : " + ex.ToString());

            }

        }

        /// <summary>
        /// Requires remotepairinfo to hold the peer's pairing text; whatever p2p_connect returns,
        /// its return is treated as a failed connection.
        /// </summary>
        public void ConnectP2P()
        {
            try
            {
                byte[] s = Encoding.ASCII.GetBytes(remotepairinfo);
                var retval = GCHandle.Alloc(s, GCHandleType.Pinned);

                GoString goStr = new GoString() { p = retval.AddrOfPinnedObject(), n = (IntPtr)s.Length };

                RPCFTLog.WriteLogFileWSstring(con.ToString() + ", P2P Connect Start : " + remotepairinfo);
                // Blocks this thread; a live session arrives through loopCallBackFunc rather than
                // through this return value.
                Int64 retconnect = p2p_connect(p2pHandle, goStr, 60L);
                RPCFTLog.WriteLogFileWSstring(con.ToString() + ", P2P Connect End : " + retconnect.ToString());

                //If this function returns it means, P2P connection has failed
                _p2ploopcallbacksuccess = false;

                IsConnectionFailed = true;

                retval.Free();

            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFileWSstring(con.ToString() + ", E @ ConnectP2P : " + ex.ToString());
            }
        }

        /// <summary>
        /// Runs on a native thread for each session. The host sends then receives while the viewer
        /// receives then sends, so the two sides don't both wait to read first. A failing step is
        /// logged and clears handshakeok without skipping the other step, then the thread blocks on
        /// the named event for the life of the session.
        /// </summary>
        public void loopCallBackFunc(Int64 p2phandle, Int64 handle, Int64 context)
        {
            try
            {
                RPCFTLog.WriteLogFileWSstring(con.ToString() + ", P2P loopCallBackFunc Start -> p2phandle : " + p2phandle.ToString() + ", handle : " + handle.ToString() + ", context : " + context.ToString());

                //Update the P2P Connection Time
                UpdateUDPConnectionTime();

                //First packet transfer from UDP host to UDP Viewer
                p2pSessionHandle = handle;
                bool handshakeok = true;

                //If This is Host Machine
                if (bishost)
                {
                    //Send                    
                    try
                    {
                        string msg = "ping";
                        byte[] data = Encoding.UTF8.GetBytes(msg);

                        // "ping" encodes to exactly 4 UTF-8 bytes, matching the 4 bytes the viewer
                        // reads.
                        SendP2PData(data, 4);
                        RPCFTLog.WriteLogFileWSstring(con.ToString() + ", P2P S msg : " + msg);

                        Array.Clear(data, 0, data.Length);
                    }
                    catch (Exception ex)
                    {
                        handshakeok = false;
                        RPCFTLog.WriteLogFileWSstring(con.ToString() + ", E @ P2P S msg : " + ex.ToString());
                    }

                    //Recieve
                    try
                    {
                        byte[] recvdata = new byte[4];
                        RecieveP2PData(ref recvdata, 4);

                        // The received text is only logged; the handshake succeeds whenever both
                        // transfers complete without an exception.
                        string recvmsg = Encoding.UTF8.GetString(recvdata, 0, 4);
                        RPCFTLog.WriteLogFileWSstring(con.ToString() + ", P2P R msg : " + recvmsg);
                        Array.Clear(recvdata, 0, recvdata.Length);
                    }
                    catch (Exception ex)
                    {
                        handshakeok = false;
                        RPCFTLog.WriteLogFileWSstring(con.ToString() + ", E @ P2P R msg : " + ex.ToString());
                    }


                }
                else
                {
                    //Recieve
                    try
                    {
                        byte[] recvdata = new byte[4];
                        RecieveP2PData(ref recvdata, 4);

                        string recvmsg = Encoding.UTF8.GetString(recvdata, 0, 4);
                        RPCFTLog.WriteLogFileWSstring(con.ToString() + ", P2P R msg : " + recvmsg);
                        Array.Clear(recvdata, 0, recvdata.Length);
                    }
                    catch (Exception ex)
                    {
                        handshakeok = false;
                        RPCFTLog.WriteLogFileWSstring(con.ToString() + ", E @ P2P R msg : " + ex.ToString());
                    }

                    //Send 
                    try
                    {
                        string msg = "pong";
                        byte[] data = Encoding.UTF8.GetBytes(msg);

                        SendP2PData(data, 4);
                        RPCFTLog.WriteLogFileWSstring(con.ToString() + ", P2P S msg : " + msg);

                        Array.Clear(data, 0, data.Length);
                    }
                    catch (Exception ex)
                    {
                        handshakeok = false;
                        RPCFTLog.WriteLogFileWSstring(con.ToString() + ", E @ P2P S msg : " + ex.ToString());
                    }
                }

                //UDP Connection Established Successfully only if the exchange succeeded
                _p2ploopcallbacksuccess = handshakeok;

                RPCFTLog.WriteLogFileWSstring(con.ToString() + ", _p2ploopcallbacksuccess : " + _p2ploopcallbacksuccess.ToString());

                RPCFTLog.WriteLogFileWSstring(con.ToString() + ", P2P loopCallBackFunc End 1");

                //Keep On Waiting, Unless an event to be triggered to Exit Loop Callback (UDP Socket Close)
                new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.EVENT_UDP_FT_VIEWER + GetUnquieId()).WaitOne();

                RPCFTLog.WriteLogFileWSstring(con.ToString() + ", P2P loopCallBackFunc End 2");

                //Set Probable UDP Resources in this session to false
                _p2ploopcallbacksuccess = false;
                // The same five flags are cleared by CloseConnection, so either exit path leaves
                // this connection marked as having no UDP link.
                App.IsEnableUdpConnectionDic[con] = false;
                App.V2HSwitchToUdpDic[con] = false;
                App.H2VSwitchToUdpDic[con] = false;
                App.IsUdpConnectionDic[con] = false;
                App.IsUdpSocketFreeDic[con] = false;
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFileWSstring(con.ToString() + ", E @ loopCallBackFunc : " + ex.ToString());
            }
        }

        /// <summary>
        /// Records elapsed milliseconds only while the stopwatch runs and then nulls it, so later
        /// calls do nothing; if Ready never arrives, UDPConnectionTime stays 0.
        /// </summary>
        private void UpdateUDPConnectionTime()
        {
            try
            {
                if (ConnectionStopwatch != null && ConnectionStopwatch.IsRunning)
                {
                    ConnectionStopwatch.Stop();
                    UDPConnectionTime = (int)ConnectionStopwatch.Elapsed.TotalMilliseconds;
                    ConnectionStopwatch = null;

                    RPCFTLog.WriteLogFileWSstring(con.ToString() + ", P2P Connection Time : " + UDPConnectionTime.ToString());
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFileWSstring(con.ToString() + ", E @ UpdateUDPConnectionTime : " + ex.ToString());
            }
        }

        /// <summary>
        /// Open marks the state flag and records connection time, Ready starts the timer, and
        /// Closed or Failed clear IsConnected and release the waiting loop callback.
        /// </summary>
        public void on_state_changeCallBackFunc(Int64 p2phandle, Int64 state, Int64 context)
        {
            try
            {
                RPCFTLog.WriteLogFileWSstring(con.ToString() + ", P2P state change -> p2phandle : " + p2phandle.ToString() + ", state : " + state.ToString() + ", context : " + context.ToString());

                int p2pstate = (int)state;

                if(p2pstate == (int)P2PConnectionState.Open)
                {
                    _p2ponstatechangesuccess = true;

                    //Update the P2P Connection Time
                    UpdateUDPConnectionTime();
                }

                // The null check keeps a later Ready from restarting timing after the time has
                // been recorded.
                if (p2pstate == (int)P2PConnectionState.Ready && ConnectionStopwatch != null)
                {
                    ConnectionStopwatch.Start();
                }

                // Clearing the flag here as well keeps IsConnected false even while native code
                // keeps invoking the loop callback.
                if (p2pstate == (int)P2PConnectionState.Closed || p2pstate == (int)P2PConnectionState.Failed)
                {
                    //Set the UDP loop callback to fail here, because native triggers loop callback continuously & causes erros & loop never ends                    
                    _p2ploopcallbacksuccess = false;

                    //Trigger this event to Exit p2p loop in loop callback function, so that we can clean up
                    EventWaitHandle closeEvent = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.EVENT_UDP_FT_VIEWER + GetUnquieId());
                    closeEvent.Set();
                    RPCFTLog.WriteLogFileWSstring(con.ToString() + ", on_state_changeCallBackFunc Event Triggered p2pSessionHandle : " + p2pSessionHandle.ToString() + ", " + GetUnquieId());
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFileWSstring("E @ on_state_changeCallBackFunc : " + ex.ToString());
            }
        }

        /// <summary>
        /// Pins the caller's array only for the native write and sends its first datalen bytes, so
        /// SendData(buf, 4) sends buf[0..3]; any positive return counts as success, and zero or
        /// negative is logged and thrown.
        /// </summary>
        unsafe private void SendP2PData(byte[] dataarray, int datalen)
        {
            var retval = GCHandle.Alloc(dataarray, GCHandleType.Pinned);
            GoSlice d = new GoSlice { data = (void*)retval.AddrOfPinnedObject(), len = (IntPtr)datalen, cap = (IntPtr)datalen };

            Int64 ret = p2p_write_msg(p2pSessionHandle, d);
            retval.Free();
            if (ret <= 0)
            {
                RPCFTLog.WriteLogFile(con.ToString() + ", handle : " + p2pSessionHandle.ToString() + ", Write : " + ret.ToString());
                throw new Exception("P2P Send Failed");
            }
        }

        /// <summary>
        /// Reads until datalen bytes have arrived: each call asks for the remaining count into the
        /// start of a pinned scratch buffer, then copies what came into resultarray at the running
        /// index. For datalen 10, a first read of 6 leaves 4 to request and copies the next read to
        /// indexes 6..9. resultarray must hold at least datalen bytes.
        /// </summary>
        unsafe void RecieveP2PData(ref byte[] resultarray, int datalen, int nTimeout = 0)
        {
            byte[] buffer = new byte[datalen];
            var retval = GCHandle.Alloc(buffer, GCHandleType.Pinned);

            int remainingsize = datalen;
            int resultarrayindex = 0;
            do
            {
                GoSlice b = new GoSlice { data = (void*)retval.AddrOfPinnedObject(), len = (IntPtr)remainingsize, cap = (IntPtr)remainingsize };
                msg_return m = new msg_return();
                // In this mode the read runs on a pool task limited to 60 seconds; on timeout the
                // connection is closed and an exception thrown, and the native read is left
                // running.
                if (nTimeout == (int)P2PTimeout.Wait)
                {
                    Task<msg_return> work = Task.Run(() => p2p_read_msg(p2pSessionHandle, b));
                    if (work.Wait(TimeSpan.FromSeconds(60)))
                        m = work.Result;
                    else
                    {
                        RPCFTLog.WriteLogFile(con.ToString() + ", handle : " + p2pSessionHandle.ToString() + ", 20 sec Timeout");
                        CloseConnection();
                        throw new Exception("P2P Recieve Failed - TimeOut");
                    }
                    work.Dispose();
                }
                else                
                {
                    m = p2p_read_msg(p2pSessionHandle, b);
                }
                
                Int64 ret = m.n;
                // Zero or negative from native code ends the loop with an exception instead of
                // spinning without progress.
                if (ret <= 0)
                {
                    RPCFTLog.WriteLogFile(con.ToString() + ", handle : " + p2pSessionHandle.ToString() + ", Read : " + ret.ToString());
                    throw new Exception("P2P Recieve Failed");
                }
                remainingsize -= ((int)ret);
                Array.Copy(buffer, 0, resultarray, resultarrayindex, (int)ret);
                resultarrayindex += ((int)ret);
                Array.Clear(buffer, 0, buffer.Length);
            } while (remainingsize > 0);
            retval.Free();
        }

        //PUBLIC FUNCTIONS
        public void SendData(byte[] dataarray, int SizeToSend)
        {
            // Public entry point; it throws if native code reports a failed write.
            SendP2PData(dataarray, SizeToSend);
        }

        /// <summary>
        /// Public entry point; it fills resultarray fully or throws, and nTimeout selects the timed
        /// read mode.
        /// </summary>
        public void RecieveDataAsBinary(ref byte[] resultarray, int SizeToRecieve, int nTimeout = 0)
        {
            RecieveP2PData(ref resultarray, SizeToRecieve, nTimeout);
        }

        /// <summary>
        /// Signals the named event that releases loopCallBackFunc and clears this connection's UDP
        /// flags; the native handle itself is closed only by Dispose.
        /// </summary>
        public void CloseConnection()
        {
            //Trigger this event to Exit p2p loop in loop callback function, so that we can cleanup
            EventWaitHandle closeEvent = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.EVENT_UDP_FT_VIEWER + GetUnquieId());
            closeEvent.Set();

            RPCFTLog.WriteLogFileWSstring(con.ToString() + ", CloseConnection Event Triggered p2pSessionHandle : " + p2pSessionHandle.ToString());

            //Set Probable UDP Resources to false
            App.IsEnableUdpConnectionDic[con] = false;
            App.V2HSwitchToUdpDic[con] = false;
            App.H2VSwitchToUdpDic[con] = false;
            App.IsUdpConnectionDic[con] = false;
            App.IsUdpSocketFreeDic[con] = false;
        }

        #region IDisposable Support
        /// <summary>
        /// Guards Dispose so p2p_close is called at most once per instance.
        /// </summary>
        private bool disposedValue = false;

        /// <summary>
        /// The disposing argument isn't checked, so both paths do the same work.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (p2pHandle != 0)
                {
                    p2p_close(p2pHandle);
                }
                disposedValue = true;
            }
        }

        /// <summary>
        /// The explicit interface form also suppresses finalization; the public Dispose below
        /// doesn't.
        /// </summary>
        void IDisposable.Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
