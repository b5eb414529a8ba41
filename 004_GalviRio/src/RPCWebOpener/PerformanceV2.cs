using System;
using System.IO;
using System.Text;
using System.Security;
using System.Security.Cryptography;

namespace RPCWebOpener
{

    public class PerformanceV2
    {
        /* Singleton instance */
        private static PerformanceV2 _singletonInstance = null;

        /* An object used for mutual exclusion */
        private static object _lockObject = new Object();


        private byte[] _key = null;
        private byte[] _pwd = null;
        private byte[] _ivBytes = null;
        private byte[] _iv = null;
        private AesCryptoServiceProvider _rcipher = null;
        private UTF8Encoding _enc = null;


        /* Singleton Methodology */
        private PerformanceV2()
        {
            /* Need to ensure that this is a singleton class */
            _enc = new UTF8Encoding();
            _rcipher = new AesCryptoServiceProvider();

            _rcipher.Mode = CipherMode.CBC;
            _rcipher.Padding = PaddingMode.PKCS7;
            _rcipher.KeySize = 256;
            _rcipher.BlockSize = 128;

            _key = new byte[32];
            _iv = new byte[_rcipher.BlockSize / 8];
            _ivBytes = new byte[16];
        }


        public static PerformanceV2 Instance
        {
            get
            {
                if (_singletonInstance == null)
                {
                    lock (_lockObject)
                    {
                        if (null == _singletonInstance)
                        {
                            _singletonInstance = new PerformanceV2();
                        }
                    }

                }

                return _singletonInstance;
            }
        }

        public string encryptV2(string secret)
        {
            return this.PKencryptDecryptV2(secret, EncryptMode.ENCRYPT);
        }

        public string decrypt(string encryptedSecret)
        {
            return decryptV2(encryptedSecret);
        }

        public string decryptV2(string encryptedSecret)
        {
            return this.PKencryptDecryptV2(encryptedSecret, EncryptMode.DECRYPT);
        }

        /* The two main functions : used to encrypt/decrypt information */
        private string PKencryptDecrypt(string _inputText, string _encryptionKey, EncryptMode _mode)
        {
           
            string _output = "";
            this._pwd = Encoding.UTF8.GetBytes(_encryptionKey);
            _ivBytes = new byte[] { 0x11, 0x22, 0x33, 0x44, 0x55, 0x66, 0x77, 0x88,
                                    0x11, 0x22, 0x33, 0x44, 0x55, 0x66, 0x77, 0x88};
            int _keyLen = this._pwd.Length;

            if (_keyLen > this._key.Length)
            {
                _keyLen = this._key.Length;
            }

            int _ivLen = this._ivBytes.Length;
            if (_ivLen > this._iv.Length)
            {
                _ivLen = this._iv.Length;
            }

            Array.Copy(this._pwd, this._key, _keyLen);
            Array.Copy(this._ivBytes, this._iv, _ivLen);

            _rcipher.Key = this._key;
            _rcipher.IV = this._iv;

            if (_mode.Equals(EncryptMode.ENCRYPT))
            {
                byte[] inputBytes = _enc.GetBytes(_inputText);
                _output = Convert.ToBase64String(_rcipher.CreateEncryptor().TransformFinalBlock(inputBytes, 0, inputBytes.Length));
            }

            if (_mode.Equals(EncryptMode.DECRYPT))
            {            

                byte[] xBuff = _rcipher.CreateDecryptor().TransformFinalBlock(Convert.FromBase64String(_inputText), 0, Convert.FromBase64String(_inputText).Length);
                _output = _enc.GetString(xBuff);
            }
            return _output;
        }

        private string PKencryptDecryptV2(string _inputText, EncryptMode _mode)
        {
            string _output = string.Empty;
            try
            {
                using (Aes clearAlgorithm = Aes.Create())
                {
                    
                    #region ENC V2
                    IniFile iniFile = new IniFile("RPCSettings.ini");
                    string pwd =iniFile.Read("SeaPerformance", "General Settings");
                    byte[] _pwd = Convert.FromBase64String(pwd);
                    string s = Encoding.ASCII.GetString(_pwd);
                    clearAlgorithm.Key =Encoding.UTF8.GetBytes(s);

                    clearAlgorithm.IV = new byte[] { 0x11, 0x22, 0x33, 0x44, 0x55, 0x66, 0x77, 0x88,
                                    0x11, 0x22, 0x33, 0x44, 0x55, 0x66, 0x77, 0x88};


                    if (_mode.Equals(EncryptMode.ENCRYPT))
                    {
                        ICryptoTransform encryptor = clearAlgorithm.CreateEncryptor(clearAlgorithm.Key, clearAlgorithm.IV);
                        using (MemoryStream memoryStream = new MemoryStream())
                        {
                            using (CryptoStream cs = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                            {
                                using (StreamWriter sw = new StreamWriter(cs))
                                {
                                    sw.Write(_inputText);
                                }
                                _output = Convert.ToBase64String(memoryStream.ToArray());
                            }
                        }

                    }

                    if (_mode.Equals(EncryptMode.DECRYPT))
                    {
                        byte[] cipherBytes = Convert.FromBase64String(_inputText);
                        ICryptoTransform decryptor = clearAlgorithm.CreateDecryptor(clearAlgorithm.Key, clearAlgorithm.IV);
                        using (MemoryStream memoryStream = new MemoryStream(cipherBytes))
                        {
                            using (CryptoStream cs = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                            {
                                using (StreamReader sr = new StreamReader(cs))
                                {
                                    _output = sr.ReadToEnd();
                                }
                            }
                        }
                    }

                    #endregion
                }
            }
            catch
            {

            }

            return _output;
        }

        public string encode(string secret)
        {
            return  Convert.ToBase64String(Encoding.Unicode.GetBytes(secret));
        }

        public string decode(string encodedSecret)
        {
            byte[] b = Convert.FromBase64String(encodedSecret);
            return Encoding.Unicode.GetString(b);
        }


        private enum EncryptMode
        {
            ENCRYPT = 0,
            DECRYPT = 1
        }
    }
}
