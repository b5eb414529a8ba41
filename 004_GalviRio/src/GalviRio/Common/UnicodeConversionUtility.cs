using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace GalviRio
{
    /// <summary>
    /// Base64 wrapping of host descriptions and personal keys that hold characters outside the
    /// plain set, as the host side expects them.
    /// </summary>
    public class UnicodeConversionUtility
    {
        static readonly UnicodeConversionUtility instance = new UnicodeConversionUtility();
        public static UnicodeConversionUtility GetInstance => instance;

        /// <summary>True when the text holds anything but letters, digits, space, _ ' and -.</summary>
        public bool IsSpecialCharacter(string text)
        {
            return !string.IsNullOrEmpty(text) && (!Regex.IsMatch(text, "^[a-zA-Z0-9_ '-]+$") || text.Any(IsUnicodeLetter));
        }

        /// <summary>
        /// True when a personal key holds a character outside the pattern's class, which takes all
        /// printable ASCII but '|' ('\' included), or a '|', which separates fields in the stored
        /// rows; the launcher reads a stored key back by the same rule. An empty key is not special.
        /// </summary>
        public bool IsSpecialCharacterForPK(string key)
        {
            return !string.IsNullOrEmpty(key) && (!Regex.IsMatch(key, @"^[a-zA-Z0-9-/!/@/#/$/%/^/&/*""/(/)/{/}/;/'\/:/'/<\[\]/,/>/?/ /./=/+/`/~/_//-s]+$") || key.Contains("|"));
        }

        /// <summary>True when the name holds a character that a Windows file name cannot.</summary>
        public bool IsWindowsSpecialChar(string name)
        {
            return !string.IsNullOrEmpty(name) && name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0;
        }

        /// <summary>The UTF-8 bytes of the text in Base64.</summary>
        public string ConvertToBase64(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text ?? string.Empty));
        }

        /// <summary>A personal key as sent to the host: Base64 when it holds special characters.</summary>
        public string ConvertToBase64ForPK(string key, ref bool isUnicode)
        {
            isUnicode = IsSpecialCharacterForPK(key);
            if (string.IsNullOrEmpty(key))
                return string.Empty;
            return isUnicode ? ConvertToBase64(key) : key;
        }

        /// <summary>
        /// Decodes Base64 text to UTF-8. Text that is not Base64 comes back unchanged; isUnicode
        /// "1" forces the decoding.
        /// </summary>
        public string ConvertFromBase64(string text, string isUnicode)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;
            string padded = text.Trim().Replace(" ", "+");
            if (padded.Length % 4 > 0)
                padded = padded.PadRight(padded.Length + 4 - padded.Length % 4, '=');
            try
            {
                string decoded = Encoding.UTF8.GetString(Convert.FromBase64String(padded));
                if (isUnicode == "1" || (!decoded.Contains('\uFFFD') && decoded.All(c => !char.IsControl(c) || char.IsWhiteSpace(c))))
                    return decoded;
            }
            catch (FormatException)
            {
            }
            return text;
        }

        /// <summary>The personal key encrypted as stored for the host; false when it is empty.</summary>
        public bool EncryptHostKey(string hostKey, ref string encryptedText)
        {
            bool isUnicode = false;
            encryptedText = string.IsNullOrEmpty(hostKey) ? string.Empty : CommonMethods.AesHostKeyEncrypt(ConvertToBase64ForPK(hostKey, ref isUnicode));
            return !string.IsNullOrEmpty(encryptedText);
        }

        static bool IsUnicodeLetter(char c)
        {
            if (char.GetUnicodeCategory(c) == UnicodeCategory.OtherLetter)
                return true;
            string formD = c.ToString().Normalize(NormalizationForm.FormD);
            return formD.Length > 1 && char.IsLetter(formD[0]) && formD.Skip(1).All(m => CharUnicodeInfo.GetUnicodeCategory(m) == UnicodeCategory.NonSpacingMark);
        }
    }
}
