// Stand-in for the host's UDP peer-to-peer channel: the real one runs over the native
// p2pft-win.dll and a STUN server, which are not part of this tree. It hands out no pair info
// and reports every connection attempt as failed, so the transfer stays on the web socket.
using System;

namespace BranoVo
{
    public class RPCUDPSocket : IDisposable
    {
        public int con;
        public string remotepairinfo = string.Empty;
        public bool IsConnected { get; private set; }
        public bool IsConnectionFailed { get; private set; }

        public RPCUDPSocket(int con)
        {
            this.con = con;
        }

        public string GetUDPPairInfo(bool local)
        {
            return string.Empty;
        }

        public void ConnectToViewerUDP()
        {
            IsConnected = false;
            IsConnectionFailed = true;
        }

        public void Send(byte[] data, int len)
        {
            throw new InvalidOperationException("UDP channel is not connected");
        }

        public void Receive(ref byte[] data, int len, int timeout)
        {
            throw new InvalidOperationException("UDP channel is not connected");
        }

        public void CloseConnection()
        {
            IsConnected = false;
        }

        public void Dispose()
        {
            CloseConnection();
        }
    }
}
