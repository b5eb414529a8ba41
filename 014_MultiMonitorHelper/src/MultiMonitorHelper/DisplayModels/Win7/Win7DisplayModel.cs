/*
 * Reads and changes the monitor layout through the Windows display configuration API.
 * QueryActivePaths fetches the active paths and modes in two calls. GetActiveDisplays turns each
 * path into a Display, using the path's source mode and GetSourceName. DisconnectDisplay
 * re-queries the layout, clears the active flag on one path and writes the whole set back through
 * ToNative and SetDisplayConfig, so its index is a position in its own fresh path array.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using PInvoke.WindowsResolution;

namespace MultiMonitorHelper.DisplayModels.Win7
{
    /// <summary>
    /// Displays through the CCD calls: one per active path of QueryDisplayConfig, in path order; a display is
    /// detached by applying the configuration without its path.
    /// </summary>
    class Win7DisplayModel : IDisplayModel
    {
        [DllImport("user32.dll")]
        static extern int DisplayConfigGetDeviceInfo(ref DISPLAYCONFIG_SOURCE_DEVICE_NAME deviceName);

        public IEnumerable<Display> GetActiveDisplays()
        {
            List<Display> displays = new List<Display>();
            DISPLAYCONFIG_PATH_INFO[] paths;
            DISPLAYCONFIG_MODE_INFO[] modes;
            if (!QueryActivePaths(out paths, out modes))
                return displays;
            foreach (DISPLAYCONFIG_PATH_INFO path in paths)
            {
                // The path stores an index into the mode array; when that index falls outside the
                // array, a zeroed mode is used instead, giving a 0x0 size at origin 0,0 rather
                // than an exception.
                DISPLAYCONFIG_SOURCE_MODE source = path.sourceInfo.modeInfoIdx < modes.Length ? modes[path.sourceInfo.modeInfoIdx].sourceMode : new DISPLAYCONFIG_SOURCE_MODE();
                // The refresh rate is a ratio: 60000 over 1001 becomes 59 after the cast to int,
                // and a zero denominator gives 0 instead of dividing by zero.
                displays.Add(new Display
                {
                    Name = GetSourceName(path.sourceInfo),
                    Resolution = new Size((int)source.width, (int)source.height),
                    Origin = new Point(source.positionX, source.positionY),
                    Rotation = path.targetInfo.rotation.ToScreenRotation(),
                    RefreshRate = path.targetInfo.refreshRate.Denominator == 0 ? 0 : (int)(path.targetInfo.refreshRate.Numerator / path.targetInfo.refreshRate.Denominator),
                    IsActive = (path.flags & DISPLAYCONFIG_PATH_INFO.DISPLAYCONFIG_PATH_ACTIVE) != 0
                });
            }
            return displays;
        }

        public void DisconnectDisplay(int displayNumber)
        {
            DISPLAYCONFIG_PATH_INFO[] paths;
            DISPLAYCONFIG_MODE_INFO[] modes;
            // Returns without any change when the query fails or displayNumber is out of range,
            // for example 3 when only paths 0 to 2 exist.
            if (!QueryActivePaths(out paths, out modes) || displayNumber < 0 || displayNumber >= paths.Length)
                return;
            // Only the chosen path's active flag is cleared, and every path and mode is still
            // passed on. The flags tell Windows to apply this supplied set, allow it to adjust the
            // set, and save it as the stored configuration.
            paths[displayNumber].flags &= ~DISPLAYCONFIG_PATH_INFO.DISPLAYCONFIG_PATH_ACTIVE;
            IntPtr pathArray = ToNative(paths);
            IntPtr modeArray = ToNative(modes);
            try
            {
                NativeMethods.SetDisplayConfig((uint)paths.Length, pathArray, (uint)modes.Length, modeArray,
                    ChangeDisplayConfigFlags.SDC_APPLY | ChangeDisplayConfigFlags.SDC_USE_SUPPLIED_DISPLAY_CONFIG | ChangeDisplayConfigFlags.SDC_ALLOW_CHANGES | ChangeDisplayConfigFlags.SDC_SAVE_TO_DATABASE);
            }
            finally
            {
                // Freed in finally, so the unmanaged copies are released even if SetDisplayConfig
                // throws.
                Marshal.FreeHGlobal(pathArray);
                Marshal.FreeHGlobal(modeArray);
            }
        }

        static bool QueryActivePaths(out DISPLAYCONFIG_PATH_INFO[] paths, out DISPLAYCONFIG_MODE_INFO[] modes)
        {
            uint numPath = 0, numMode = 0, flags = (uint)QueryDisplayFlags.QDC_ONLY_ACTIVE_PATHS;
            paths = new DISPLAYCONFIG_PATH_INFO[0];
            modes = new DISPLAYCONFIG_MODE_INFO[0];
            if (NativeMethods.GetDisplayConfigBufferSizes(flags, ref numPath, ref numMode) != 0)
                return false;
            paths = new DISPLAYCONFIG_PATH_INFO[numPath];
            modes = new DISPLAYCONFIG_MODE_INFO[numMode];
            // A nonzero result means failure. If the layout grew after the size query and the
            // buffers are now too small, this also returns false rather than retrying.
            if (NativeMethods.QueryDisplayConfig(flags, ref numPath, paths, ref numMode, modes, IntPtr.Zero) != 0)
                return false;
            // QueryDisplayConfig writes back how many entries it filled, which can be fewer than
            // were allocated; trimming keeps unfilled zero entries out of the loops and out of
            // SetDisplayConfig.
            Array.Resize(ref paths, (int)numPath);
            Array.Resize(ref modes, (int)numMode);
            return true;
        }

        static string GetSourceName(DISPLAYCONFIG_PATH_SOURCE_INFO source)
        {
            DISPLAYCONFIG_SOURCE_DEVICE_NAME name = new DISPLAYCONFIG_SOURCE_DEVICE_NAME();
            name.header.type = DISPLAYCONFIG_DEVICE_INFO_TYPE.DISPLAYCONFIG_DEVICE_INFO_GET_SOURCE_NAME;
            name.header.size = (uint)Marshal.SizeOf(typeof(DISPLAYCONFIG_SOURCE_DEVICE_NAME));
            name.header.adapterId = source.adapterId;
            name.header.id = source.id;
            return DisplayConfigGetDeviceInfo(ref name) == 0 ? name.viewGdiDeviceName : string.Empty;
        }

        static IntPtr ToNative<T>(T[] items) where T : struct
        {
            int size = Marshal.SizeOf(typeof(T));
            // At least one byte is allocated, so an empty mode array still yields a pointer that
            // FreeHGlobal can release. False is passed to StructureToPtr because the fresh memory
            // holds no old structure to free.
            IntPtr array = Marshal.AllocHGlobal(Math.Max(1, size * items.Length));
            for (int i = 0; i < items.Length; i++)
                Marshal.StructureToPtr(items[i], array + i * size, false);
            return array;
        }
    }
}
