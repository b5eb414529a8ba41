/*
 * Enumerations naming folders, icons, executables, setup kinds, error-report fields, products,
 * services and ini keys, so callers switch on symbols instead of strings.
 */
using System.Runtime.Serialization.Json;

namespace ObriTo
{
  public enum FolderFileNameEnum {PerformanceErrorReportZip, Printer, PerformanceDisplayFolder, HostApplicationFoldername, PerformanceDNDLogFolder}

  public enum IconNameEnum { Tray, MainWindowLogo, TrayAbout, DesktopShortcut }

  public enum ExeNameEnum { CodecEngine, CoreViewer, FileTransfer, CommandLine, DesktopShortcut, CodecChat, Printer, UI, ZaldaRio, BHS, ViewerHostKeyPopup, DnDConsole, Downloader }

  public enum SetupTypeEnum { FullSuite, ViewerOnly, RegularHost, EntHost }

  public enum ErrorReportFiledsEnum { Header, ReleaseDate, PrinterVersion, ServiceStatus, SupportEmailID }

  public enum HeaderNameEnum { Performance }

  /// <summary>
  /// Members carry explicit values and 1004 is skipped, so casting the int 1004 yields a value that
  /// matches no named member.
  /// </summary>
  public enum PerformanceStatusCode { STS1001 =1001, AuthenticationCancelled =1002, STS1003 =1003, ConnectToService =1005 }

  public enum ProductTypeEnum { RemotePC, RemoteDesktop , Mirror}

  public enum ServiceNameEnum { RPC,Performance,Mirror }

  public enum IniKeyEnum { VersionNumberBelowLogo, VersionAbout }

}
