/*
 * Holds one screen's bounds, primary flag and device name, so a layout captured before a display
 * change can be compared afterwards.
 */
using System.Runtime.CompilerServices;
using Microsoft.Win32;
using System;
using System.Drawing;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows.Forms;

namespace BlackScreenManager
{
    public class ScreenInfo
    {
        public bool IsPrimary { get; set; }
        public Rectangle Bound { get; set; }
        public String Name { get; set; }
    }
}
