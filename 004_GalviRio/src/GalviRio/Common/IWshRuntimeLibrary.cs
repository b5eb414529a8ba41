/*
 * Declares only enough of the Windows Script Host shell for shortcut work: create a WshShell
 * through its coclass, call CreateShortcut for a link path, then set the IWshShortcut properties
 * and call Save. Every member is dispatched late through IDispatch by its DispId.
 */
using System.Runtime.InteropServices;

namespace IWshRuntimeLibrary
{
    // COM interop for the Windows Script Host shell (WScript.Shell), called late-bound through
    // IDispatch; only the shortcut members the viewer uses are declared.

    [ComImport, Guid("41904400-BE18-11D3-A28B-00104BD35090"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IWshShell3
    {
        [DispId(0x3ea)]
        object CreateShortcut([MarshalAs(UnmanagedType.BStr)] string PathLink);
    }

    [ComImport, Guid("41904400-BE18-11D3-A28B-00104BD35090"), CoClass(typeof(WshShellClass))]
    public interface WshShell : IWshShell3
    {
    }

    [ComImport, Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8"), ClassInterface(ClassInterfaceType.None)]
    public class WshShellClass
    {
    }

    [ComImport, Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IWshShortcut
    {
        [DispId(0x3e8)] string Arguments { get; set; }
        [DispId(0x3e9)] string Description { get; set; }
        [DispId(0x3eb)] string IconLocation { get; set; }
        [DispId(0x3ed)] string TargetPath { get; set; }
        [DispId(0x3ef)] string WorkingDirectory { get; set; }
        /// <summary>
        /// Property values stay on the COM object until Save writes the shortcut file.
        /// </summary>
        [DispId(0x7d1)] void Save();
    }
}
