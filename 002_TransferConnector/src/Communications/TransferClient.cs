using System.Net.Sockets;
using System.Threading.Tasks;

namespace TransferConnector.Communications
{
    /// <summary>
    /// TCP client of the transfer peer; it starts connecting to the "host:port" address it is given.
    /// </summary>
    public class TransferClient
    {
        private readonly TcpClient _tcpClient = new TcpClient();
        private readonly Task _connectTask;

        public TransferClient(string address)
        {
            int colon = address.LastIndexOf(':');
            int port;
            if (colon > 0 && int.TryParse(address.Substring(colon + 1), out port))
            {
                _connectTask = _tcpClient.ConnectAsync(address.Substring(0, colon), port);
            }
        }
    }
}
