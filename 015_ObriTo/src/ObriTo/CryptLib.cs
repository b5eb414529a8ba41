using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ObriTo
{
    /// <summary>
    /// AES-256-CBC encryption of credentials sent to the web API: the key (ini "yeksea") and the
    /// IV are text, cut or zero-padded to 32 and 16 bytes; the result is Base64.
    /// </summary>
    public class CryptLib
    {
        public string encrypt(string plainText, string key, string iv)
        {
            using (Aes aes = Aes.Create())
            using (ICryptoTransform encryptor = aes.CreateEncryptor(Fit(key, 32), Fit(iv, 16)))
            {
                byte[] data = Encoding.UTF8.GetBytes(plainText ?? string.Empty);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }

        public string decrypt(string cipherText, string key, string iv)
        {
            using (Aes aes = Aes.Create())
            using (ICryptoTransform decryptor = aes.CreateDecryptor(Fit(key, 32), Fit(iv, 16)))
            {
                byte[] data = Convert.FromBase64String(cipherText);
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }

        static byte[] Fit(string text, int length)
        {
            byte[] result = new byte[length];
            byte[] bytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
            Array.Copy(bytes, result, Math.Min(bytes.Length, length));
            return result;
        }
    }
}
