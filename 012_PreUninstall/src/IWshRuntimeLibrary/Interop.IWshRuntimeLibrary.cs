/*
 * Declares Windows Script Host COM types for embedded interop, so the program can drive them
 * without a separate interop assembly. The network types expose printer connection methods, which
 * are invoked through IDispatch by DispId. The shortcut interface exposes the target, arguments,
 * icon, working directory and window style of a shortcut, plus a Save method. Each member's DispId
 * is the identifier the COM object dispatches on, so it must stay as declared.
 */
namespace IWshRuntimeLibrary
{
    using System;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Uses the same Guid as the WshNetwork interface below, so an object created through
    /// WshNetwork can be used as this interface.
    /// </summary>
    [TypeIdentifier, ComImport, Guid("24BE5A31-EDFE-11D2-B933-00104B365C9F"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IWshNetwork2 : IWshNetwork
    {
        /// <summary>
        /// DispId 0x7d0 is 2000. The optional ref object parameters are marshalled as VARIANTs, and
        /// C# lets callers omit them on COM interfaces, in which case Type.Missing is passed.
        /// </summary>
        [DispId(0x7d0)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void AddPrinterConnection([In, MarshalAs(UnmanagedType.BStr)] string LocalName, [In, MarshalAs(UnmanagedType.BStr)] string RemoteName, [In, Optional, MarshalAs(UnmanagedType.Struct)] ref object UpdateProfile, [In, Optional, MarshalAs(UnmanagedType.Struct)] ref object UserName, [In, Optional, MarshalAs(UnmanagedType.Struct)] ref object Password);
        /// <summary>
        /// DispId 0x7d1 is 2001. Force and UpdateProfile are passed as VARIANTs, like the optional
        /// arguments of AddPrinterConnection.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(0x7d1)]
        void RemovePrinterConnection([In, MarshalAs(UnmanagedType.BStr)] string Name, [In, Optional, MarshalAs(UnmanagedType.Struct)] ref object Force, [In, Optional, MarshalAs(UnmanagedType.Struct)] ref object UpdateProfile);
    }

    /// <summary>
    /// The first network interface; IWshNetwork2 is reached through IDispatch by DispId, so none of
    /// its vtable slots are declared here.
    /// </summary>
    [ComImport, Guid("F935DC25-1CF0-11D0-ADB9-00C04FD58A0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IWshNetwork
    {
    }

    /// <summary>
    /// The WScript.Network object: "new WshNetwork()" creates the WshNetworkClass coclass and
    /// queries it for IWshNetwork2.
    /// </summary>
    [ComImport, Guid("24BE5A31-EDFE-11D2-B933-00104B365C9F"), CoClass(typeof(WshNetworkClass))]
    public interface WshNetwork : IWshNetwork2
    {
    }

    /// <summary>
    /// ClassInterfaceType.None means no class interface is generated, so the coclass is used only
    /// through the interfaces it implements.
    /// </summary>
    [ComImport, Guid("093FF999-1EA0-4079-9525-9614C3504B74"), ClassInterface(ClassInterfaceType.None)]
    public class WshNetworkClass
    {
    }

    /// <summary>
    /// No InterfaceType is given, so the interface is dual by default, and DispId 0 on FullName
    /// makes it the default value, matching DefaultMember.
    /// </summary>
    [DefaultMember("FullName"), TypeIdentifier, Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B"), ComImport]
    public interface IWshShortcut
    {
        /// <summary>
        /// This property is read-only: it has a getter and no setter.
        /// </summary>
        [DispId(0)]
        string FullName { [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        [DispId(0x3e8)]
        string Arguments { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3e8)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3e8)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        [DispId(0x3eb)]
        string IconLocation { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3eb)] get; [param: In, MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3eb)] set; }
        /// <summary>
        /// The setter is listed before the getter, but both accessors share DispId 0x3ed.
        /// </summary>
        [DispId(0x3ed)]
        string TargetPath { [param: In, MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3ed)] set; [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3ed)] get; }
        [DispId(0x3ee)]
        int WindowStyle { [param: In] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3ee)] set; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3ee)] get; }
        [DispId(0x3ef)]
        string WorkingDirectory { [return: MarshalAs(UnmanagedType.BStr)] [DispId(0x3ef), MethodImpl(MethodImplOptions.InternalCall)] get; [param: In, MarshalAs(UnmanagedType.BStr)] [DispId(0x3ef), MethodImpl(MethodImplOptions.InternalCall)] set; }
        /// <summary>
        /// Changes made through the setters above are held by the COM object until Save is called.
        /// </summary>
        [DispId(0x7d1), MethodImpl(MethodImplOptions.InternalCall)]
        void Save();
    }
}
