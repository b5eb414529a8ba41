using System;
using System.IO;
using System.Threading;
using Newtonsoft.Json;

namespace GalviRio
{
    public static class ExtensionClass
    {
        /// <summary>The text in Base64 when it holds special characters, else as it is.</summary>
        public static string ConvertToBase64(string text, ref bool isSpecialChar)
        {
            isSpecialChar = UnicodeConversionUtility.GetInstance.IsSpecialCharacter(text);
            return isSpecialChar ? UnicodeConversionUtility.GetInstance.ConvertToBase64(text) : text;
        }

        /// <summary>True for the exception that aborting a worker thread raises.</summary>
        public static bool IsThreadAborted(Exception ex)
        {
            return ex is ThreadAbortException || ex?.InnerException is ThreadAbortException;
        }

        /// <summary>Writes the object to the file as JSON.</summary>
        public static void Serialize<T>(string fileName, T value)
        {
            File.WriteAllText(fileName, JsonConvert.SerializeObject(value));
        }

        /// <summary>The object read from a JSON file; default when the file is missing or empty.</summary>
        public static T DeSerialize<T>(string fileName)
        {
            if (!File.Exists(fileName))
                return default(T);
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(fileName));
        }
    }
}
