// 011's WindowIconHelper, for the suite's windows
global using WindowIconHelper = ViewerHostKeyPopup.WindowIconHelper;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Interop;

namespace ObriTo
{
    /// <summary>
    /// Unattended-access results of the last registration of this computer.
    /// </summary>
    public static class Program
    {
        public const int UACCESS_SUCCESS = 0;
        public const int UACCESS_ERROR = 1;
        public const int UACCESS_INVALID = 2;
        public const int UACCESS_UPGRADE = 3;

        public static int g_uAccessStatus = UACCESS_ERROR;
        public static int g_allowedHosts;
    }

    /// <summary>
    /// The host's stored credentials: AES for keys and passwords, written to the RegSettings
    /// sections of RPCSettings.ini that the service reads.
    /// </summary>
    public class RPCRegitryAPIs
    {
        // placeholder: the real 32-byte key goes here
        private static readonly byte[] keyValue = Encoding.ASCII.GetBytes("YOUR-32-BYTE-AES-KEY-PLACEHOLDER");
        // placeholder: the real 16-byte IV goes here
        private static readonly byte[] ivValue = Encoding.ASCII.GetBytes("IV-PLACEHOLDER16");

        public static string AesHostKeyEncrypt(string plainText)
        {
            if (string.IsNullOrEmpty(plainText))
            {
                return string.Empty;
            }
            using (Aes aes = Aes.Create())
            {
                byte[] plain = Encoding.UTF8.GetBytes(plainText);
                return Convert.ToBase64String(aes.CreateEncryptor(keyValue, ivValue).TransformFinalBlock(plain, 0, plain.Length));
            }
        }

        /// <summary>
        /// An empty or unreadable value gives an empty string.
        /// </summary>
        public static string AesHostKeyDecrypt(string cipherText)
        {
            if (string.IsNullOrEmpty(cipherText))
            {
                return string.Empty;
            }
            try
            {
                using (Aes aes = Aes.Create())
                {
                    byte[] cipher = Convert.FromBase64String(cipherText.Trim());
                    return Encoding.UTF8.GetString(aes.CreateDecryptor(keyValue, ivValue).TransformFinalBlock(cipher, 0, cipher.Length));
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is CryptographicException)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Saves the account and host of a registration: the instant-access one in "RegSettings
        /// Instant", the unattended one in "RegSettings" (and its description in HostDesc.ini).
        /// </summary>
        public void StoreUserData(string username, string password, string hostDescription, string hostKey, string token, bool unattended, bool isNewUser, string unicodeHostDescription, bool instant, bool isDefaultKey, string signature)
        {
            string section = instant ? "RegSettings Instant" : "RegSettings";
            IniFile ini = new IniFile("RPCSettings.ini");
            ini.Write("Username", username, section);
            if (!string.IsNullOrEmpty(password))
            {
                ini.Write("Password", Convert.ToBase64String(Encoding.UTF8.GetBytes(password)), section);
            }
            ini.Write("Host Description", hostDescription, section);
            bool isUnicode = false;
            ini.Write("Access Password", AesHostKeyEncrypt(Utilities.ConvertToBase64ForPK(hostKey ?? string.Empty, ref isUnicode)), section);
            ini.Write("isPKUnicode", isUnicode ? "1" : "0", section);
            ini.Write("IsDefaultkey", isDefaultKey ? "1" : "0", section);
            ini.Write(instant ? "HostAT" : "pno", token, section);
            if (!string.IsNullOrEmpty(signature))
            {
                ini.Write("Sig", signature, section);
            }
            if (!instant)
            {
                new IniFileForUnicode("HostDesc.ini").WriteUnicode("Host Description", unicodeHostDescription, "RegSettings");
                ini.Write("NewUser", isNewUser ? "1" : "0", section);
                ini.Write("Unattended", unattended ? "1" : "0", section);
            }
        }
    }

    /// <summary>
    /// Text encodings of names and keys as the service and the viewers expect them.
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// Base64 of the text: ASCII bytes when every character is ASCII, otherwise UTF-16 with
        /// isUnicode set.
        /// </summary>
        public static string ConvertToBase64(string text, ref bool isUnicode)
        {
            isUnicode = text.Any(c => c > 127);
            return Convert.ToBase64String((isUnicode ? Encoding.Unicode : Encoding.ASCII).GetBytes(text));
        }

        /// <summary>
        /// A key with a character outside printable ASCII, or with the '|' that separates stored
        /// fields, is kept as Base64 of its UTF-8 bytes and isUnicode is set (stored as
        /// isPKUnicode, which tells the reader to decode it); any other key as it is.
        /// </summary>
        public static string ConvertToBase64ForPK(string key, ref bool isUnicode)
        {
            isUnicode = key.Any(c => c < 0x20 || c > 0x7E || c == '|');
            return isUnicode ? Convert.ToBase64String(Encoding.UTF8.GetBytes(key)) : key;
        }

        /// <summary>
        /// The reverse of ConvertToBase64 and ConvertToBase64ForPK: unicodeFlag "1" reads UTF-16,
        /// anything else UTF-8 (which reads ASCII alike). A key that ConvertToBase64ForPK kept as it
        /// is (not Base64, or not decoding to text) comes back unchanged.
        /// </summary>
        public static string ConvertFromBase64(string base64, string unicodeFlag)
        {
            try
            {
                string text = (unicodeFlag == "1" ? Encoding.Unicode : Encoding.UTF8).GetString(Convert.FromBase64String(base64));
                if (unicodeFlag == "1" || text.All(c => c != '\uFFFD' && (!char.IsControl(c) || char.IsWhiteSpace(c))))
                    return text;
            }
            catch (FormatException)
            {
            }
            return base64;
        }

        /// <summary>
        /// True when the name has a character other than a letter, digit, space, '-', '_' or '.'
        /// (such names are stored Base64-encoded); isUnicode tells whether it is non-ASCII.
        /// </summary>
        public static bool IsSpecialCharacter(string name, ref bool isUnicode)
        {
            isUnicode = name.Any(c => c > 127);
            return name.Any(c => !(char.IsLetterOrDigit(c) && c <= 127) && c != ' ' && c != '-' && c != '_' && c != '.');
        }

        /// <summary>
        /// The personal key as newer hosts take it: Base64, then AES.
        /// </summary>
        public static void EncryptHostKey(string hostKey, ref string encryptedKey)
        {
            bool isUnicode = false;
            encryptedKey = RPCRegitryAPIs.AesHostKeyEncrypt(ConvertToBase64ForPK(hostKey, ref isUnicode));
        }

        /// <summary>
        /// The proxy account of RPCSettings.ini, for proxy types 1 and 2 (those with a login).
        /// </summary>
        public static void GetProxyCredentials(ref string userName, ref string password)
        {
            IniFile ini = new IniFile("RPCSettings.ini");
            string proxyType = ini.Read("proxytype", "Proxy Settings");
            if (proxyType == "1" || proxyType == "2")
            {
                userName = ini.Read("username", "Proxy Settings");
                password = ini.Read("password", "Proxy Settings");
            }
        }
    }

    /// <summary>
    /// Whether the suite runs as the Microsoft Store package (installed under WindowsApps).
    /// </summary>
    public class WindowsStoreApp
    {
        public static readonly WindowsStoreApp GetInstance = new WindowsStoreApp();

        public bool IsWindowsStoreAppUI()
        {
            return (Path.GetDirectoryName(typeof(WindowsStoreApp).Assembly.Location) ?? string.Empty).Contains("WindowsApps");
        }
    }
}

namespace ObriTo.Common
{
    /// <summary>
    /// Starts a viewer program of the install folder in the signed-in user's session.
    /// </summary>
    public static class ImpersonationUtils
    {
        public static int LaunchAsCurrentUser(string commandLine, string exeName)
        {
            string arguments = commandLine.StartsWith(exeName) ? commandLine.Substring(exeName.Length).TrimStart() : commandLine;
            using (Process process = Process.Start(new ProcessStartInfo(Path.Combine(App.InstallPath, exeName), arguments) { UseShellExecute = false }))
            {
                return process.Id;
            }
        }
    }

    /// <summary>
    /// Host-list messages from the broker, handed one at a time and in order to the handler
    /// that the main window sets (its incremental refresh).
    /// </summary>
    public class CQJson
    {
        private static readonly object _lockCQJsonObject = new object();
        private static CQJson instance = null;
        private readonly BlockingCollection<string> queue = new BlockingCollection<string>(new ConcurrentQueue<string>());
        private Thread worker;

        public Action<string> Handler;

        public static CQJson GetInstance
        {
            get
            {
                lock (_lockCQJsonObject)
                {
                    if (instance == null)
                    {
                        instance = new CQJson();
                    }
                }
                return instance;
            }
        }

        public void EnqueJson(string json)
        {
            queue.Add(json);
            lock (_lockCQJsonObject)
            {
                if (worker == null)
                {
                    worker = new Thread(Run) { IsBackground = true, Name = "CQJson" };
                    worker.Start();
                }
            }
        }

        private void Run()
        {
            foreach (string json in queue.GetConsumingEnumerable())
            {
                try
                {
                    Handler?.Invoke(json);
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("E @ CQJson handler [" + ex.Message + "]");
                }
            }
        }
    }
}
