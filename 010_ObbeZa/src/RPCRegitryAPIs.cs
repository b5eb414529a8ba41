using System;
using System.Text;

namespace ObbeZa
{
    /// <summary>
    /// The saved host credentials and host key: AES with the key shared with the host (see
    /// AESEncryptionTool), Base64 in the ini files.
    /// </summary>
    public static class RPCRegitryAPIs
    {
        public static string AesHostKeyEncrypt(string plainText)
        {
            if (string.IsNullOrEmpty(plainText))
                return string.Empty;
            try
            {
                return Convert.ToBase64String(new AESEncryptionTool().EncryptData(Encoding.UTF8.GetBytes(plainText)));
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception @ AesHostKeyEncrypt [" + ex.Message + "]");
                return string.Empty;
            }
        }

        /// <summary>Returns an empty string for empty input or a value that does not decrypt.</summary>
        public static string AesHostKeyDecrypt(string encryptedText)
        {
            if (string.IsNullOrEmpty(encryptedText))
                return string.Empty;
            try
            {
                return Encoding.UTF8.GetString(new AESEncryptionTool().DecryptData(Convert.FromBase64String(encryptedText)));
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception @ AesHostKeyDecrypt [" + ex.Message + "]");
                return string.Empty;
            }
        }
    }
}
