using System;
using System.Linq;

namespace ObbeZa
{
    /// <summary>The paths shown in the local (left) and remote (right) panes, and small shared helpers.</summary>
    public static class RPCConstants
    {
        public static string LeftSourcePath = string.Empty;
        public static string RightSourcePath = string.Empty;

        /// <summary>Extensions of files that are already compressed: their chunks go without zlib.</summary>
        public const string EXCLUDE_EXTN = RPCViewerDnDUtility.CommonClasses.RPCConstants.EXCLUDE_EXTN;

        static readonly Random random = new Random();

        /// <summary>A random name part of upper-case letters and digits, for temporary files.</summary>
        public static string RandomString(int length)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            lock (random)
                return new string(Enumerable.Range(0, length).Select(_ => chars[random.Next(chars.Length)]).ToArray());
        }
    }
}
