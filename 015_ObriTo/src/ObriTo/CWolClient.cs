using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace ObriTo
{
    /// <summary>
    /// Where a magic packet goes: a UDP port, and when UseAddress is set the address given (a
    /// mediator's or a public IP); otherwise the local broadcast address.
    /// </summary>
    public class CBroadCastData
    {
        public int Port;
        public bool UseAddress;
        public string Address;

        public CBroadCastData(int port, bool useAddress, string address)
        {
            Port = port;
            UseAddress = useAddress;
            Address = address;
        }

        public IPEndPoint EndPoint
        {
            get
            {
                IPAddress address;
                if (!UseAddress || !IPAddress.TryParse((Address ?? string.Empty).Trim(), out address))
                {
                    address = IPAddress.Broadcast;
                }
                return new IPEndPoint(address, Port);
            }
        }
    }

    /// <summary>
    /// A wake-on-LAN request that the broker passes to this computer as a mediator:
    /// "type|MAC,MAC,...|host|host...". The MACs are woken on the local network.
    /// </summary>
    public class WakeOnLanCollection
    {
        public string[] SavedWolParametrs;

        public void WakeOnLanWebsocket()
        {
            foreach (string mac in SavedWolParametrs[1].Split(',').Select(m => m.Trim()).Where(m => m.Length > 0))
            {
                CBroadCastData broadcast = new CBroadCastData(9, false, "0");
                new CWolClient(mac).BroadcastMagicPacket(ref broadcast);
            }
        }
    }

    /// <summary>
    /// Wakes a computer by its network card's MAC address with a wake-on-LAN magic packet.
    /// </summary>
    public class CWolClient
    {
        private readonly string macAddress;

        public CWolClient(string macAddress)
        {
            this.macAddress = macAddress;
        }

        /// <summary>
        /// Six 0xFF bytes and then the six MAC bytes sixteen times (102 bytes). The MAC may be
        /// written with '-', ':' or '.' between the bytes, or without separators.
        /// </summary>
        public byte[] MagicPacket()
        {
            string hex = (macAddress ?? string.Empty).Replace("-", "").Replace(":", "").Replace(".", "").Replace(" ", "").Trim();
            if (hex.Length != 12)
            {
                throw new FormatException("Invalid MAC address [" + macAddress + "]");
            }
            byte[] mac = new byte[6];
            for (int i = 0; i < 6; i++)
            {
                mac[i] = byte.Parse(hex.Substring(i * 2, 2), NumberStyles.HexNumber);
            }
            byte[] packet = new byte[102];
            for (int i = 0; i < 6; i++)
            {
                packet[i] = 0xFF;
            }
            for (int i = 1; i <= 16; i++)
            {
                Buffer.BlockCopy(mac, 0, packet, i * 6, 6);
            }
            return packet;
        }

        public void BroadcastMagicPacket(ref CBroadCastData broadcastData)
        {
            byte[] packet = MagicPacket();
            using (UdpClient client = new UdpClient())
            {
                client.EnableBroadcast = true;
                client.Send(packet, packet.Length, broadcastData.EndPoint);
            }
        }
    }
}
