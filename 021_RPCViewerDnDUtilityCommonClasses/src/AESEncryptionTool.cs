using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace RPCViewerDnDUtility.CommonClasses
{
    /// <summary>
    /// AES-CBC with PKCS7 padding. File-transfer chunks on LAN links use the key and IV that both
    /// peers read from RPCSettings.ini (LANDataYek, LanDataIV); the saved host keys use the
    /// placeholder below.
    /// </summary>
    public class AESEncryptionTool
    {
        // placeholder: the real 32-byte key goes here
        private readonly byte[] key = new byte[32];

        // placeholder: the real 16-byte IV goes here
        private readonly byte[] iv = new byte[16];

        public AESEncryptionTool() { }

        public AESEncryptionTool(string key, string iv)
        {
            this.key = Encoding.ASCII.GetBytes(key);
            this.iv = Encoding.ASCII.GetBytes(iv);
        }

        public byte[] EncryptData(byte[] data)
        {
            using (var aes = new AesCryptoServiceProvider())
            using (ICryptoTransform encryptor = aes.CreateEncryptor(key, iv))
            {
                return Transform(data, encryptor);
            }
        }

        public byte[] DecryptData(byte[] data)
        {
            using (var aes = new AesCryptoServiceProvider())
            using (ICryptoTransform decryptor = aes.CreateDecryptor(key, iv))
            {
                return Transform(data, decryptor);
            }
        }

        private static byte[] Transform(byte[] data, ICryptoTransform transform)
        {
            using (var memStream = new MemoryStream())
            {
                using (var cryptoStream = new CryptoStream(memStream, transform, CryptoStreamMode.Write))
                {
                    cryptoStream.Write(data, 0, data.Length);
                }
                return memStream.ToArray();
            }
        }
    }
}
