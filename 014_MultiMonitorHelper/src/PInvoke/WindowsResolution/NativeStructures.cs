/*
 * Interop declarations for two Windows display APIs: the older GDI calls (DEVMODE, DISPLAY_DEVICE,
 * ChangeDisplaySettingsEx flags) and the Connecting and Configuring Displays calls
 * (QueryDisplayConfig paths and modes, SetDisplayConfig flags, DisplayConfigGetDeviceInfo
 * packets). Only data is declared here, with no code. Each layout must match its native structure
 * byte for byte, because the marshaller copies fields in declared order. Two rotation enums with
 * different numbering follow, and then plain data structs in a separate namespace.
 */
using System;
using System.Runtime.InteropServices;

namespace PInvoke.WindowsResolution
{
    /// <summary>
    /// The display form of the Win32 DEVMODE (ANSI), as EnumDisplaySettings and ChangeDisplaySettingsEx take it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct DevMode
    {
        /// <summary>
        /// Bits for dmFields. The API reads only the fields whose bit is set: moving a display
        /// needs DM_POSITION with dmPositionX/Y filled, and resizing needs DM_PELSWIDTH |
        /// DM_PELSHEIGHT (0x180000) with dmPelsWidth/Height.
        /// </summary>
        public const int DM_POSITION = 0x20;
        public const int DM_PELSWIDTH = 0x80000;
        public const int DM_PELSHEIGHT = 0x100000;

        /// <summary>
        /// With CharSet.Ansi each 32-character ByValTStr takes 32 bytes, so the whole struct comes
        /// to 156 bytes. dmSize must hold that size (Marshal.SizeOf) before the struct is passed
        /// in.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string dmDeviceName;
        public short dmSpecVersion;
        public short dmDriverVersion;
        public short dmSize;
        public short dmDriverExtra;
        public int dmFields;
        /// <summary>
        /// The display branch of DEVMODE's printer/display union: position, orientation and fixed
        /// output fill the 16 bytes that the printer fields would take.
        /// </summary>
        public int dmPositionX;
        public int dmPositionY;
        /// <summary>
        /// Holds the values of the XP Rotation enum below, 0 to 3.
        /// </summary>
        public int dmDisplayOrientation;
        public int dmDisplayFixedOutput;
        public short dmColor;
        public short dmDuplex;
        public short dmYResolution;
        public short dmTTOption;
        public short dmCollate;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string dmFormName;
        public short dmLogPixels;
        public int dmBitsPerPel;
        public int dmPelsWidth;
        public int dmPelsHeight;
        public int dmDisplayFlags;
        public int dmDisplayFrequency;
        public int dmICMMethod;
        public int dmICMIntent;
        public int dmMediaType;
        public int dmDitherType;
        public int dmReserved1;
        public int dmReserved2;
        public int dmPanningWidth;
        public int dmPanningHeight;
    }

    /// <summary>
    /// CDS_NORESET stages a change without applying it, so several displays can be changed and then
    /// applied together by a final call. CDS_UPDATEREGISTRY keeps the change across restarts.
    /// </summary>
    [Flags]
    public enum ChangeDisplaySettingsFlags : uint
    {
        CDS_NONE = 0,
        CDS_UPDATEREGISTRY = 0x00000001,
        CDS_SET_PRIMARY = 0x00000010,
        CDS_NORESET = 0x10000000
    }

    /// <summary>Results of ChangeDisplaySettings(Ex).</summary>
    public enum DISP_CHANGE : int
    {
        /// <summary>
        /// Other codes arrive as unnamed values of this enum, so a result counts as a success only
        /// when it equals Successful.
        /// </summary>
        Successful = 0
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct DISPLAY_DEVICE
    {
        /// <summary>
        /// The StateFlags bit for a device that is part of the desktop. cb must be set to the
        /// struct's 424 bytes (4 + 32 + 128 + 4 + 128 + 128 in ANSI) before EnumDisplayDevices
        /// fills it.
        /// </summary>
        public const int DISPLAY_DEVICE_ATTACHED_TO_DESKTOP = 0x1;

        public int cb;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string DeviceName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string DeviceString;
        public int StateFlags;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string DeviceID;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string DeviceKey;
    }

    /// <summary>Flags of SetDisplayConfig.</summary>
    [Flags]
    public enum ChangeDisplayConfigFlags : uint
    {
        /// <summary>
        /// SDC_USE_SUPPLIED_DISPLAY_CONFIG together with SDC_APPLY makes SetDisplayConfig apply the
        /// path and mode arrays passed in. SDC_ALLOW_CHANGES lets Windows adjust them, and
        /// SDC_SAVE_TO_DATABASE keeps the result.
        /// </summary>
        SDC_USE_SUPPLIED_DISPLAY_CONFIG = 0x00000020,
        SDC_APPLY = 0x00000080,
        SDC_SAVE_TO_DATABASE = 0x00000200,
        SDC_ALLOW_CHANGES = 0x00000400
    }

    [Flags]
    public enum QueryDisplayFlags : uint
    {
        /// <summary>
        /// With this flag QueryDisplayConfig returns only the paths in use, which is the usual set
        /// to edit and pass back to SetDisplayConfig.
        /// </summary>
        QDC_ONLY_ACTIVE_PATHS = 0x00000002
    }

    /// <summary>
    /// An adapter identifier; together with an id it names a source or a target in the packets
    /// below.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct LUID
    {
        public uint LowPart;
        public int HighPart;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct DISPLAYCONFIG_RATIONAL
    {
        public uint Numerator;
        public uint Denominator;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct DISPLAYCONFIG_PATH_SOURCE_INFO
    {
        public LUID adapterId;
        public uint id;
        public uint modeInfoIdx;
        public uint statusFlags;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct DISPLAYCONFIG_PATH_TARGET_INFO
    {
        public LUID adapterId;
        public uint id;
        public uint modeInfoIdx;
        public uint outputTechnology;
        public CCD.Enum.DisplayConfigRotation rotation;
        public uint scaling;
        public DISPLAYCONFIG_RATIONAL refreshRate;
        public uint scanLineOrdering;
        /// <summary>
        /// A Win32 BOOL, which is why it is an int and not a bool.
        /// </summary>
        public int targetAvailable;
        public uint statusFlags;
    }

    /// <summary>
    /// 72 bytes: a 20-byte source, a 48-byte target and the flags word. QueryDisplayConfig fills an
    /// array of these in exactly this layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct DISPLAYCONFIG_PATH_INFO
    {
        /// <summary>
        /// The flags bit of an active path; clearing it on a path before SetDisplayConfig
        /// deactivates that path.
        /// </summary>
        public const uint DISPLAYCONFIG_PATH_ACTIVE = 0x1;

        /// <summary>
        /// sourceInfo.modeInfoIdx and targetInfo.modeInfoIdx index into the mode array returned
        /// with the paths.
        /// </summary>
        public DISPLAYCONFIG_PATH_SOURCE_INFO sourceInfo;
        public DISPLAYCONFIG_PATH_TARGET_INFO targetInfo;
        public uint flags;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct DISPLAYCONFIG_SOURCE_MODE
    {
        /// <summary>
        /// 20 bytes, well inside the 48-byte union at offset 16. positionX/Y place the source on
        /// the desktop, with the primary display at 0,0.
        /// </summary>
        public uint width;
        public uint height;
        public uint pixelFormat;
        public int positionX;
        public int positionY;
    }

    /// <summary>A source or target mode; infoType 1 is a source mode. The union is 48 bytes (a target's video signal info).</summary>
    [StructLayout(LayoutKind.Explicit, Size = 64)]
    public struct DISPLAYCONFIG_MODE_INFO
    {
        /// <summary>
        /// Offsets 0, 4 and 8 reach 16, and the 48-byte union brings the total to 64. sourceMode is
        /// meaningful only when infoType marks a source mode.
        /// </summary>
        [FieldOffset(0)] public uint infoType;
        [FieldOffset(4)] public uint id;
        [FieldOffset(8)] public LUID adapterId;
        [FieldOffset(16)] public DISPLAYCONFIG_SOURCE_MODE sourceMode;
    }

    /// <summary>Device-info packet types; the DPI scale ones are the undocumented values -3 and -4.</summary>
    public enum DISPLAYCONFIG_DEVICE_INFO_TYPE : int
    {
        DISPLAYCONFIG_DEVICE_INFO_GET_SOURCE_NAME = 1,
        DISPLAYCONFIG_DEVICE_INFO_GET_DPI_SCALE = -3,
        DISPLAYCONFIG_DEVICE_INFO_SET_DPI_SCALE = -4
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct DISPLAYCONFIG_DEVICE_INFO_HEADER
    {
        /// <summary>
        /// size must hold the byte size of the whole packet, not only the header: 32 for the DPI
        /// get packet, 24 for the set packet and 84 for the source name (a 20-byte header plus 32
        /// UTF-16 characters).
        /// </summary>
        public DISPLAYCONFIG_DEVICE_INFO_TYPE type;
        public uint size;
        public LUID adapterId;
        public uint id;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct DISPLAYCONFIG_SOURCE_DPI_SCALE_GET
    {
        public DISPLAYCONFIG_DEVICE_INFO_HEADER header;
        public int minScaleRel;
        public int curScaleRel;
        public int maxScaleRel;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct DISPLAYCONFIG_SOURCE_DPI_SCALE_SET
    {
        public DISPLAYCONFIG_DEVICE_INFO_HEADER header;
        public uint scaleRel;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct DISPLAYCONFIG_SOURCE_DEVICE_NAME
    {
        public DISPLAYCONFIG_DEVICE_INFO_HEADER header;
        /// <summary>
        /// With CharSet.Unicode the 32 characters take 64 bytes. This is a GDI device name, the
        /// same kind of string as DevMode.dmDeviceName and DISPLAY_DEVICE.DeviceName, so it links a
        /// CCD source to the GDI calls.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string viewGdiDeviceName;
    }
}

namespace CCD.Enum
{
    /// <summary>
    /// Numbered from 1, one above the XP Rotation values below: ROTATE90 is 2 where Rotate90 is 1,
    /// so converting between the two enums adds or subtracts one.
    /// </summary>
    public enum DisplayConfigRotation : uint
    {
        DISPLAYCONFIG_ROTATION_IDENTITY = 1,
        DISPLAYCONFIG_ROTATION_ROTATE90 = 2,
        DISPLAYCONFIG_ROTATION_ROTATE180 = 3,
        DISPLAYCONFIG_ROTATION_ROTATE270 = 4
    }
}

namespace MultiMonitorHelper.DisplayModels.XP.Enum
{
    /// <summary>DEVMODE's dmDisplayOrientation (DMDO_*).</summary>
    enum Rotation
    {
        Default = 0,
        Rotate90 = 1,
        Rotate180 = 2,
        Rotate270 = 3
    }
}

namespace RemotePCDriverControllerAPI
{
    /// <summary>
    /// Has no StructLayout attribute, but C# structs are sequential by default.
    /// </summary>
    public struct DPIScalingInfo
    {
        public uint mininum;
        public uint maximum;
        public uint current;
        public uint recommended;
        public bool bInitDone;
    }

    /// <summary>
    /// What the display adapter process receives: the monitor count and up to four widths (x) and heights (y).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct MonitorData
    {
        /// <summary>
        /// 36 bytes: the count and two four-element arrays. When the struct is marshalled, x and y
        /// must hold exactly four elements each, because ByValArray copies a fixed length.
        /// </summary>
        public int monitor_count;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public int[] x;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public int[] y;
    }
}
