using System.Runtime.InteropServices;

namespace GalviRio.NETWORKLIST
{
    /// <summary>
    /// COM interop for the Windows network list manager (netprofm), called late-bound through
    /// IDispatch; only the internet-connectivity flag is read.
    /// </summary>
    [ComImport, Guid("DCB00000-570F-4A9B-8D69-199FDBA5723B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface NetworkListManager
    {
        [DispId(5)]
        bool IsConnectedToInternet { get; }
    }
}
