using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ViewerHostKeyPopup
{
    /// <summary>
    /// Decrypts what MainWindow.AesHostKeyEncrypt stores (Base64 of AES-CBC with the same placeholder key and IV),
    /// and gives a personal key its stored form.
    /// </summary>
    public static class CryptLib
    {
        public static string AesHostKeyDecrypt(string encryptedHostkey)
        {
            string plainText = string.Empty;
            if (!string.IsNullOrEmpty(encryptedHostkey))
            {
                try
                {
                    byte[] keyValue = Encoding.ASCII.GetBytes("YOUR-32-BYTE-AES-KEY-PLACEHOLDER");
                    byte[] ivValue = Encoding.ASCII.GetBytes("IV-PLACEHOLDER16");
                    using (AesCryptoServiceProvider aesAlg = new AesCryptoServiceProvider())
                    using (ICryptoTransform decryptor = aesAlg.CreateDecryptor(keyValue, ivValue))
                    using (MemoryStream msDecrypt = new MemoryStream(Convert.FromBase64String(encryptedHostkey)))
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                    {
                        plainText = srDecrypt.ReadToEnd();
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("Exception @ AesHostKeyDecrypt [" + ex.Message + "]");
                }
            }
            return plainText;
        }

        /// <summary>
        /// A key with a character outside plain ASCII letters, digits and punctuation, or with the '|' that
        /// separates stored fields, is kept as Base64 of its UTF-8 bytes; any other key as it is.
        /// </summary>
        public static string ConvertToBase64ForPK(string HostKey)
        {
            foreach (char c in HostKey)
            {
                if (c < 0x20 || c > 0x7E || c == '|')
                {
                    return Convert.ToBase64String(Encoding.UTF8.GetBytes(HostKey));
                }
            }
            return HostKey;
        }
    }
}
