/*
 * String helper: true when toCheck occurs in source under the caller's comparison. A null source
 * gives false, because null compared with 0 is false.
 */
using System;
using System.Management;
using System.Net.Sockets;
using System.Security.AccessControl;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using Clipboard = System.Windows.Clipboard;
using Timer = System.Timers.Timer;

namespace RPCWebOpener
{
    internal static class ExtensionMethodsHelper
    {
        public static bool ContainsWithIgnoreCase(this string source, string toCheck, StringComparison comp)
        {
            return source?.IndexOf(toCheck, comp) >= 0;
        }

    }
}
