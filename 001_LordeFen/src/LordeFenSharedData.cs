/*
 * Declares enumerations that name icons, an ini key, error report fields, product folders, a
 * header and services, with no logic or state.
 */
using System;
using System.Windows;
using System.ServiceProcess;
using System.Windows.Threading;

namespace LordeFen
{
    #region Enum
    /// <summary>
    /// Only this enum pins explicit values, so reordering its members keeps Tray, MainWindowLogo
    /// and TrayAbout at 0, 1 and 2.
    /// </summary>
    public enum IconNameEnum
    {
        Tray = 0,
        MainWindowLogo = 1,
        TrayAbout = 2,
    }

    public enum IniKeyEnum
    {
        VersionNumberBelowLogo,
    }

    public enum ErrorReportFiledsEnum
    {
        Header,
        ReleaseDate,
        PrinterVersion,
    }

    public enum ProductFolderNameNameEnum
    {
        RemotePC,
        RemotePCViewer,
        RemotePCHost,
        RemoteDesktop,
        RemoteDesktopViewer,
        RemoteDesktopHost
    }
    
    public enum HeaderNameEnum
    {
        Performance
    }

    /// <summary>
    /// Members number implicitly from 0 in declaration order, so inserting one shifts every later
    /// value.
    /// </summary>
    public enum ServiceName
    {
        RPCService,
        RemoteDesktopService,
        RPCPerformanceService,
        RemoteDesktopPerformanceService,
    }
    #endregion
}
