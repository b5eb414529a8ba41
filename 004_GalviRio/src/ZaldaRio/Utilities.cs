using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace ZaldaRio
{
    /// <summary>
    /// Text helpers for host descriptions and personal keys.
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// True when the text has anything outside letters, digits, "_", space, apostrophe or
        /// hyphen, an ideographic-type letter or an accented letter; the ref flag mirrors it.
        /// </summary>
        public static bool IsSpecialCharacter(string hostDes, ref bool IsUnicodeSpecialString)
        {
            bool isSpecial = !new Regex("^[a-zA-Z0-9_ '-]+$").IsMatch(hostDes);
            bool isSpecialCharacter = false;
            foreach (char ch in hostDes.ToCharArray())
            {
                if (char.GetUnicodeCategory(ch) == UnicodeCategory.OtherLetter || isSpecial || IsLetterWithDiacritics(ch))
                {
                    isSpecialCharacter = true;
                    IsUnicodeSpecialString = true;
                    break;
                }
                IsUnicodeSpecialString = false;
            }
            return isSpecialCharacter;
        }

        private static bool IsLetterWithDiacritics(char c)
        {
            var letterFormD = c.ToString().Normalize(NormalizationForm.FormD);
            return letterFormD.Length > 1 && char.IsLetter(letterFormD[0]) && letterFormD.Skip(1).All(c2 => CharUnicodeInfo.GetUnicodeCategory(c2) == UnicodeCategory.NonSpacingMark);
        }

        /// <summary>
        /// A text with special characters becomes UTF-8 Base64 and sets isUnicode; plain text is
        /// returned as it is.
        /// </summary>
        public static string ConvertToBase64(string HostDes, ref bool isUnicode)
        {
            if (IsSpecialCharacter(HostDes, ref isUnicode))
                return Convert.ToBase64String(Encoding.UTF8.GetBytes(HostDes));
            return HostDes;
        }

        /// <summary>
        /// A key with a special character or a '|' (the field separator of the stored rows)
        /// becomes UTF-8 Base64; isPKEmpty tells that the key is empty.
        /// </summary>
        public static string ConvertToBase64ForPK(string HostKey, ref bool isPKEmpty)
        {
            isPKEmpty = string.IsNullOrEmpty(HostKey);
            if (isPKEmpty)
                return string.Empty;
            bool isSpecial = !new Regex(@"^[a-zA-Z0-9-/!/@/#/$/%/^/&/*""/(/)/{/}/;/'\/:/'/<\[\]/,/>/?/ /./=/+/`/~/_//-s]+$").IsMatch(HostKey)
                || HostKey.Contains("|") || HostKey.Any(c => char.GetUnicodeCategory(c) == UnicodeCategory.OtherLetter || IsLetterWithDiacritics(c));
            return isSpecial ? Convert.ToBase64String(Encoding.UTF8.GetBytes(HostKey)) : HostKey;
        }

        public static bool ContainsWithIgnoreCase(string source, string toCheck, StringComparison comp = StringComparison.OrdinalIgnoreCase)
        {
            return source != null && toCheck != null && source.IndexOf(toCheck, comp) >= 0;
        }
    }
}
