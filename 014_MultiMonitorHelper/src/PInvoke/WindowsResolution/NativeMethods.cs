/*
 * Declares P/Invoke bindings to user32.dll functions for reading and changing monitor display
 * modes, listing display devices and working with display-path configuration. The older mode calls
 * marshal strings as ANSI and pass DevMode by reference, while the path-based calls use
 * caller-sized arrays and info packets. A caller gets the buffer sizes first, then queries paths
 * and modes into arrays of those lengths.
 */
using System;
using System.Runtime.InteropServices;

namespace PInvoke.WindowsResolution
{
    internal class NativeMethods
    {
        /// <summary>
        /// Passed as iModeNum to EnumDisplaySettings to read the mode currently in use instead of
        /// an indexed entry from the device's mode list.
        /// </summary>
        internal const Int32 ENUM_CURRENT_SETTINGS = -1;

        #region User32

        [DllImport("user32.dll", EntryPoint = "EnumDisplaySettings", SetLastError = false, CharSet = CharSet.Ansi)]
        internal static extern Int32 EnumDisplaySettings([In] String lpszDeviceName, [In] Int32 iModeNum, [In, MarshalAs(UnmanagedType.Struct)] ref DevMode lpDevMode);

        [DllImport("user32.dll", EntryPoint = "ChangeDisplaySettingsEx", CharSet = CharSet.Ansi)]
        internal static extern DISP_CHANGE ChangeDisplaySettingsEx([In] String lpszDeviceName, [In, MarshalAs(UnmanagedType.Struct)] ref DevMode lpDevMode, [In] IntPtr hwnd, [In] ChangeDisplaySettingsFlags dwFlags, [In] IntPtr lParam);

        /// <summary>
        /// Same entry point, but the mode is a raw pointer, so a caller can pass IntPtr.Zero when
        /// it has no DevMode to supply.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "ChangeDisplaySettingsEx", CharSet = CharSet.Ansi)]
        internal static extern DISP_CHANGE ChangeDisplaySettingsEx([In] String lpszDeviceName, [In] IntPtr lpDevMode, [In] IntPtr hwnd, [In] ChangeDisplaySettingsFlags dwFlags, [In] IntPtr lParam);

        [DllImport("user32.dll", EntryPoint = "ChangeDisplaySettings", CharSet = CharSet.Ansi)]
        internal static extern DISP_CHANGE ChangeDisplaySettings([MarshalAs(UnmanagedType.Struct)] ref DevMode lpDevMode, Int32 dwFlags);


        [DllImport("user32.dll", EntryPoint = "EnumDisplayDevices", SetLastError = false)]
        internal static extern Boolean EnumDisplayDevices([In] String lpDevice, [In] UInt32 iDevNum, [In, Out, MarshalAs(UnmanagedType.Struct)] ref DISPLAY_DEVICE lpDisplayDevice, [In] UInt32 dwFlags);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        internal static extern Int32 SetDisplayConfig(
            UInt32 numPathArrayElements,
            IntPtr pathArray,
            UInt32 numModeArrayElements,
            IntPtr modeArray,
            ChangeDisplayConfigFlags flags);

        [DllImport("user32.dll")]
        internal static extern Int32 DisplayConfigGetDeviceInfo(ref DISPLAYCONFIG_SOURCE_DPI_SCALE_GET displayPacket);
        
        /// <summary>
        /// The ref counts go in as the array lengths and come back as the number of entries filled;
        /// both arrays are marshaled out only.
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern Int32 QueryDisplayConfig(UInt32 flags, ref UInt32 numPathArrayElements, 
            [Out] DISPLAYCONFIG_PATH_INFO[] pathArray, ref UInt32 numModeInfoArrayElements,
            [Out] DISPLAYCONFIG_MODE_INFO[] modeInfoArray, IntPtr currentTopologyId);

        /// <summary>
        /// Returns the path and mode counts used to size the arrays handed to QueryDisplayConfig.
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern Int32 GetDisplayConfigBufferSizes(UInt32 flags, ref UInt32 numPathArrayElements,
            ref UInt32 numModeInfoArrayElements);

        [DllImport("user32.dll")]
        internal static extern Int32 DisplayConfigSetDeviceInfo(ref DISPLAYCONFIG_DEVICE_INFO_HEADER setPacket);
        #endregion
    }
}
