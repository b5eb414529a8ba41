/*
 * Holds a transfer client, built in the constructor from the client address in the shared settings
 * instance.
 */
using Communications;
using Communications.Utils;
using TransferConnector.Communications;

namespace TransferConnector
{
    public class ClientCommandExecutor
    {
        private bool connected;

        private TransferClient _client;

        public ClientCommandExecutor()
        {
            _client = new TransferClient(Settings.Instance.ClientAddress);
        }   
    }
}
