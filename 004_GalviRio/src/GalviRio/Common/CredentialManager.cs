using System;
using System.Security.Cryptography;
using System.Text;
using CalvaBex.Common;

namespace GalviRio
{
    /// <summary>
    /// Encrypts the credentials handed to the performance viewer (AES-256, Base64), with the
    /// first key or the V2 key that newer hosts read.
    /// </summary>
    public class CredentialManager
    {
        public static CredentialManager Instance { get; } = new CredentialManager();

        // Placeholders, as elsewhere in the product: the real keys and IV go here.
        static readonly byte[] Key = Encoding.ASCII.GetBytes("YOUR-32-BYTE-AES-KEY-PLACEHOLDER");
        static readonly byte[] KeyV2 = Encoding.ASCII.GetBytes("YOUR-32-BYTE-AES-V2-PLACEHOLDER!");
        static readonly byte[] IV = Encoding.ASCII.GetBytes("IV-PLACEHOLDER16");

        /// <summary>The first performance host build that reads the V2 key.</summary>
        static readonly VersionInfo LatestRemoteVersion = new VersionInfo(1, 0, 183);

        public string AESEncrypted(string text) => Encrypt(text, Key);

        public string AESEncryptedV2Key(string text) => Encrypt(text, KeyV2);

        public string AESDecryptedV2Key(string cipherText)
        {
            try
            {
                using (Aes aes = Aes.Create())
                using (ICryptoTransform decryptor = aes.CreateDecryptor(KeyV2, IV))
                {
                    byte[] data = Convert.FromBase64String(cipherText);
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 0, data.Length));
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ AESDecryptedV2Key [" + ex.Message + "]");
                return string.Empty;
            }
        }

        public string EnocdeToBase64String(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text ?? string.Empty));

        /// <summary>A credential for a command line (the host's auto-login utility): Base64 of its UTF-8 bytes.</summary>
        public string encode(string text) => EnocdeToBase64String(text);

        public bool IsLatestRemoteVersion(VersionInfo remoteVersion) => !(remoteVersion < LatestRemoteVersion);

        static string Encrypt(string text, byte[] key)
        {
            using (Aes aes = Aes.Create())
            using (ICryptoTransform encryptor = aes.CreateEncryptor(key, IV))
            {
                byte[] data = Encoding.UTF8.GetBytes(text ?? string.Empty);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }
    }
}
