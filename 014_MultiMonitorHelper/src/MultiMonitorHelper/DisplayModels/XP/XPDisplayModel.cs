/*
 * Lists desktop displays through GDI: each adapter from EnumDisplayDevices that is attached to the
 * desktop and has readable current settings becomes a Display, so IsActive is always true.
 * DisconnectDisplay picks a display by its position in that list and writes a zero-size mode for
 * it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using MultiMonitorHelper.DisplayModels.XP.Enum;
using PInvoke.WindowsResolution;

namespace MultiMonitorHelper.DisplayModels.XP
{
    /// <summary>
    /// Displays through GDI: EnumDisplayDevices and EnumDisplaySettings; a display is detached by giving it a 0x0 mode.
    /// </summary>
    class XPDisplayModel : IDisplayModel
    {
        public IEnumerable<Display> GetActiveDisplays()
        {
            List<Display> displays = new List<Display>();
            DISPLAY_DEVICE device = new DISPLAY_DEVICE();
            device.cb = Marshal.SizeOf(device);
            // cb is reset before every call because the API requires it and the same structure is
            // reused; the loop ends at the first adapter index the API rejects.
            for (uint i = 0; NativeMethods.EnumDisplayDevices(null, i, ref device, 0); i++, device.cb = Marshal.SizeOf(device))
            {
                if ((device.StateFlags & DISPLAY_DEVICE.DISPLAY_DEVICE_ATTACHED_TO_DESKTOP) == 0)
                    continue;
                DevMode dm = new DevMode();
                dm.dmSize = (short)Marshal.SizeOf(dm);
                if (NativeMethods.EnumDisplaySettings(device.DeviceName, NativeMethods.ENUM_CURRENT_SETTINGS, ref dm) == 0)
                    continue;
                displays.Add(new Display
                {
                    Name = device.DeviceName,
                    Resolution = new Size(dm.dmPelsWidth, dm.dmPelsHeight),
                    Origin = new Point(dm.dmPositionX, dm.dmPositionY),
                    Rotation = ((Rotation)dm.dmDisplayOrientation).ToScreenRotation(),
                    RefreshRate = dm.dmDisplayFrequency,
                    IsActive = true
                });
            }
            return displays;
        }

        public void DisconnectDisplay(int displayNumber)
        {
            // displayNumber counts only the listed displays, so it can differ from the adapter
            // index used in the enumeration; an out-of-range number gives null, and nothing
            // changes.
            Display display = GetActiveDisplays().ElementAtOrDefault(displayNumber);
            if (display == null)
                return;
            DevMode dm = new DevMode();
            dm.dmSize = (short)Marshal.SizeOf(dm);
            dm.dmDeviceName = display.Name;
            // Width, height and position are left at zero but flagged as set, so the display gets
            // a 0x0 mode at 0,0. CDS_NORESET records this in the registry without applying it, and
            // Display.SetAllResolution is called next.
            dm.dmFields = DevMode.DM_POSITION | DevMode.DM_PELSWIDTH | DevMode.DM_PELSHEIGHT;
            NativeMethods.ChangeDisplaySettingsEx(display.Name, ref dm, IntPtr.Zero, ChangeDisplaySettingsFlags.CDS_UPDATEREGISTRY | ChangeDisplaySettingsFlags.CDS_NORESET, IntPtr.Zero);
            Display.SetAllResolution();
        }
    }
}
