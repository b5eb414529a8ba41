using System;
using System.Text;

namespace BranoVo
{
    /// <summary>
    /// The host key check of opcode 222, shared by the file-transfer loops and the command line:
    /// whether a key matches, and which opcodes a session may have served before a valid key.
    /// </summary>
    public static class HostKeyCheck
    {
        /// <summary>
        /// What a session may do before a valid key: the handshake itself, the alive checks,
        /// the channel index and close.
        /// </summary>
        private static readonly byte[] HandshakeOpcodes = { 222, 223, 94, 224, 68, 171, 172, 75, 47 };

        /// <summary>
        /// A key sent with opcode 222 (plain, or Base64 when it holds special characters) matches
        /// the host key or the alternative key. Without a personal key the first four letters of
        /// the user name are the key, as the viewer sends them.
        /// </summary>
        public static bool IsValid(string receivedKey, string hostKey, string altHostKey, string userName)
        {
            string expectedKey = hostKey;
            if (string.IsNullOrEmpty(expectedKey))
            {
                if (userName == null || userName.Length < 4)
                    return false;
                expectedKey = userName.Substring(0, 4);
            }
            if (receivedKey == expectedKey || (!string.IsNullOrEmpty(altHostKey) && receivedKey == altHostKey))
                return true;
            try
            {
                string decodedKey = Encoding.UTF8.GetString(Convert.FromBase64String(receivedKey));
                return decodedKey == expectedKey || (!string.IsNullOrEmpty(altHostKey) && decodedKey == altHostKey);
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// The command-line viewer sends the key on suite connections (3 LAN, 4 relay) of every
        /// product but Helpdesk, first and on each reconnection; elsewhere the viewer's own
        /// session has checked it.
        /// </summary>
        public static bool IsRequired(int connType, string productName)
        {
            return (connType == 3 || connType == 4) && productName != "Helpdesk";
        }

        /// <summary>
        /// Whether an opcode may be served: always after a valid key (keyValid true); never, past
        /// the handshake, after a refused one (false); before any key (null) only where none is
        /// required.
        /// </summary>
        public static bool Allows(byte opcode, bool? keyValid, bool keyRequired)
        {
            if (keyValid == true || Array.IndexOf(HandshakeOpcodes, opcode) >= 0)
                return true;
            return keyValid == null && !keyRequired;
        }
    }
}
