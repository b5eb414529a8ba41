/*
 * Translates process, icon, folder, service, header and report identifiers into the concrete
 * string for the product the program runs as. One shared instance, obtained through GetInstance,
 * holds one dictionary per kind of name. Most of these dictionaries are keyed by a pair of
 * ProductInfo.ProductType and the requested enum value. Each Get method builds that pair from the
 * current ProductInfo values on every call, so a later change to ProductInfo is seen on the next
 * lookup. A missing entry yields an empty string, or "Unknown" for ErrorReportSetupType, never an
 * exception. Product code and protocol strings come from a direct RemoteDesktop check instead of a
 * table.
 */
using System;
using System.Collections.Generic;
namespace GalviRio
{
    /// <summary>
    /// The dictionaries are public, mutable instance fields, so any entry added or changed through
    /// the shared instance is seen by every later lookup.
    /// </summary>
    internal class SetupProductTypeMapping
    {
        /// <summary>
        /// Guards only the creation of the shared instance; lookups take no lock.
        /// </summary>
        private static object _lockSetupProductTypeMappingObject = new object();
        /// <summary>
        /// Stays null until the first GetInstance read; afterwards every caller shares this object
        /// and its tables.
        /// </summary>
        private static SetupProductTypeMapping instance = null;

        /*
         Assign Exe name according to product type. CalvaBex or RemoteDesktop
        */
        public string GetExeName(ExeNameEnum exeNameType)
        {
            string exeName;
            // Tuple.Create builds a new key on each call, which still matches because Tuple
            // compares its items by value. Example: ProductType RemoteDesktop with
            // ExeNameEnum.CoreViewer finds "RemoteDesktopClient". ProductType Mirror has no exe
            // entries at all, so every exe lookup returns empty for it.
            if (!ExeNameMapping.TryGetValue(Tuple.Create(ProductInfo.ProductType, exeNameType), out exeName))
                return "";

            // Only the WebLauncher entries include a .exe extension; every other exe value is a
            // bare name.
            return exeName;
        }

        /*
         Assign Icon name according to product type. 
        */
        public string GetIconName(IconNameEnum iconNameType)
        {
            string iconName;
            // The icon table holds only Tray and TrayAbout, for CalvaBex and RemoteDesktop, so any
            // other product type returns empty.
            if (!IconNameMapping.TryGetValue(Tuple.Create(ProductInfo.ProductType, iconNameType), out iconName))
                return "";

            return iconName;
        }

        /*
         Assign the URL according to product type. 
        */
        public string GetWebUrl(WebUrlEnum urlType)
        {
            string webUrlValue;

            // URLs come from APIURLS.APIUrlMapping, not from a table in this class. The key has
            // the same product-first shape, and a miss also yields an empty string.
            if (!APIURLS.APIUrlMapping.TryGetValue(Tuple.Create(ProductInfo.ProductType, urlType), out webUrlValue))
                return "";

            return webUrlValue;
        }

        /*
         Append Product Code according to product type. 
        */
        public string AppendProductCode()
        {
            // Only RemoteDesktop gets rdp; CalvaBex, Mirror and any other type fall through to
            // rpc.
            if (ProductInfo.ProductType == ProductTypeEnum.RemoteDesktop)
            {
                return "&productCode=rdp";
            }

            // The leading ampersand lets the result follow an existing query parameter. For a
            // CalvaBex build, a query ending in ?id=5 becomes ?id=5&productCode=rpc.
            return "&productCode=rpc";
        }

        /*
        Append Product Code without &.
       */
        public string AppendProductCodeWithoutAmpersand()
        {
            // Makes the same rdp or rpc choice as AppendProductCode, but leaves any separator
            // before it to the caller.
            if (ProductInfo.ProductType == ProductTypeEnum.RemoteDesktop)
            {
                return "productCode=rdp";
            }
            else {
                return "productCode=rpc";
            }
        }

        /*
         Header Name according to product type. 
        */
        public string GetHeaderName(HeaderNameEnum headerNameType)
        {
            string headerName;

            // Header values begin with a space and a dash, so they read as suffixes to a title.
            // Only the Performance header is mapped, and only for CalvaBex and RemoteDesktop.
            if (!HeaderNameMapping.TryGetValue(Tuple.Create(ProductInfo.ProductType, headerNameType), out headerName))
                return "";

            return headerName;
        }

        /*
         Folder File Name according to product type. 
        */
        public string GetFolderFileName(FolderFileNameEnum folderfileNameType)
        {
            string folderfileName;

            // This is the only table with Mirror entries, and they cover five of its nine names.
            // For Mirror, PerformanceFolder, PerformanceRpcAppFolder, FullSuite and ViewerOnly
            // therefore return empty. Four Mirror values repeat the CalvaBex ones, and for
            // CalvaBex the display and DND log folders share one name.
            if (!FolderFileNameMapping.TryGetValue(Tuple.Create(ProductInfo.ProductType, folderfileNameType), out folderfileName))
                return "";

            // Example: RemoteDesktop with PerformanceDisplayFolder returns "Performance", while
            // CalvaBex returns "CalvaBex Performance".
            return folderfileName;
        }

        /*
         Ini Key Name according to product type. 
        */
        public string GetIniKeyName(IniKeyEnum iniKeyType)
        {
            string iniKeyName;

            // Only VersionNumberBelowLogo is mapped, and the two products read it from differently
            // named ini keys.
            if (!IniKeyEnumMapping.TryGetValue(Tuple.Create(ProductInfo.ProductType, iniKeyType), out iniKeyName))
                return "";

            return iniKeyName;
        }

        /*
         Service Name according to product type. 
        */
        public string GetServiceName(ServiceNameEnum serviceNameType)
        {
            string serviceName;

            // Only the RPC and Performance service names are mapped, one pair per product; Mirror
            // has none and gets empty.
            if (!ServiceNameMapping.TryGetValue(Tuple.Create(ProductInfo.ProductType, serviceNameType), out serviceName))
                return "";

            return serviceName;
        }

        /*
         Error Report Setup type name according to setup type
        */
        public string ErrorReportSetupType
        {
            get
            {
                string setupTypeName;
                // The key here is setup type first, then product type, the reverse of the other
                // tables. Example: SetupType ViewerOnly with ProductType RemoteDesktop gives
                // "RDViewer". Every Mirror combination is absent, so Mirror yields "Unknown".
                if (!ErrorReportSetupNameMapping.TryGetValue(Tuple.Create(ProductInfo.SetupType, ProductInfo.ProductType), out setupTypeName))
                    return "Unknown";

                return setupTypeName;
            }
        }

        /// <summary>
        /// Looks up error report field values by product and returns empty when the pair is
        /// missing, which includes every Mirror lookup.
        /// </summary>
        public string GetErrorReportFiledsName(ErrorReportFiledsEnum errorReportFiledsEnumType)
        {
            string errorReportFiledsName;

            if (!ErrorReportFiledsMapping.TryGetValue(Tuple.Create(ProductInfo.ProductType, errorReportFiledsEnumType), out errorReportFiledsName))
                return "";

            return errorReportFiledsName;
        }

        //Application Protocol can be taken on CalvaBex and RemoteDesktop
        public string GetApplicationProtocol()
        {
            // Any type other than RemoteDesktop gets the CalvaBex protocol string.
            string applicationProtocol = ProductInfo.ProductType == ProductTypeEnum.RemoteDesktop ? "REMOTEDESKTOP7691" : "CALVABEX7653";
            // Every call writes the chosen protocol to the log file.
            Log.WriteLogFile("GetApplicationProtocol : " + applicationProtocol);
            return applicationProtocol;
        }

        /// <summary>
        /// Lazily creates the one shared instance with double-checked locking. The outer null test
        /// skips the lock once the instance exists. The inner test stops two threads that both
        /// passed the outer test from each creating an instance.
        /// </summary>
        public static SetupProductTypeMapping GetInstance
        {
            get
            {
                if (instance == null)
                {
                    lock (_lockSetupProductTypeMappingObject)
                    {
                        // Field initializers run during construction, so this first access builds
                        // every dictionary at once.
                        if (instance == null)
                            instance = new SetupProductTypeMapping();
                    }
                }
                return instance;
            }
        }

        //Use the Product Type mapping as key, the value will be respective exe name
        public Dictionary<Tuple<ProductTypeEnum, ExeNameEnum>, string> ExeNameMapping = new Dictionary<Tuple<ProductTypeEnum, ExeNameEnum>, string>()
            {   {Tuple.Create(ProductTypeEnum.CalvaBex, ExeNameEnum.CodecEngine), "RPCCodecEngine"},
                {Tuple.Create(ProductTypeEnum.CalvaBex, ExeNameEnum.CoreViewer), "RPCCoreViewer"},
                {Tuple.Create(ProductTypeEnum.CalvaBex, ExeNameEnum.FileTransfer), "ObbeZa"},
                {Tuple.Create(ProductTypeEnum.CalvaBex, ExeNameEnum.CommandLine), "RPCCmdViewer"},
                {Tuple.Create(ProductTypeEnum.CalvaBex, ExeNameEnum.DesktopShortcut), "CalvaBexShortcut"},
                {Tuple.Create(ProductTypeEnum.CalvaBex, ExeNameEnum.CodecChat), "RPCChat"},
                {Tuple.Create(ProductTypeEnum.CalvaBex, ExeNameEnum.Printer), "CalvaBexPrinter"},
                {Tuple.Create(ProductTypeEnum.CalvaBex, ExeNameEnum.FullUI), "GalviRio"},
                {Tuple.Create(ProductTypeEnum.CalvaBex, ExeNameEnum.ViewerUI), "CalvaBexViewerUI"},
                {Tuple.Create(ProductTypeEnum.CalvaBex, ExeNameEnum.RegularHostUI), "CalvaBexHostUI"},
                {Tuple.Create(ProductTypeEnum.CalvaBex, ExeNameEnum.ViewerHostKeyPopup), "RPCViewerHostKeyPopup"},
                {Tuple.Create(ProductTypeEnum.CalvaBex, ExeNameEnum.WebLauncher), "ZaldaRio.exe"},
                {Tuple.Create(ProductTypeEnum.CalvaBex, ExeNameEnum.ViewerUIU), "ViewerUIU"},
                 {Tuple.Create(ProductTypeEnum.CalvaBex, ExeNameEnum.DND_Console), "RpcDND_Console"},

                {Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.CodecEngine), "RemoteDesktopCodecEngine"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.CoreViewer), "RemoteDesktopClient"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.FileTransfer), "RDFTViewer"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.CommandLine), "RDCmdViewer"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.DesktopShortcut), "RemoteDesktopShortcut"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.CodecChat), "RDChat"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.Printer), "RemoteDesktopPrinter"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.FullUI), "RemoteDesktopUI"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.ViewerUI), "RemoteDesktopViewerUI"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.RegularHostUI), "RemoteDesktopHostUI"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.ViewerHostKeyPopup), "RDViewerHostKeyPopup"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.WebLauncher), "RemoteDesktopLauncher.exe"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.ViewerUIU), "RDViewerUIU"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.DND_Console), "RDDND_Console"}
            };

        //Use the Product Type mapping as key, the value will be respective icon name
        public Dictionary<Tuple<ProductTypeEnum, IconNameEnum>, string> IconNameMapping = new Dictionary<Tuple<ProductTypeEnum, IconNameEnum>, string>()
            {   {Tuple.Create(ProductTypeEnum.CalvaBex, IconNameEnum.Tray), ""},
                {Tuple.Create(ProductTypeEnum.CalvaBex, IconNameEnum.TrayAbout), "about_rpc_icon"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, IconNameEnum.Tray), "rd"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, IconNameEnum.TrayAbout), "about_rd_icon"}
            };

        //Use the Product Type mapping as key, the value will be respective header name
        public Dictionary<Tuple<ProductTypeEnum, HeaderNameEnum>, string> HeaderNameMapping = new Dictionary<Tuple<ProductTypeEnum, HeaderNameEnum>, string>()
            {   {Tuple.Create(ProductTypeEnum.CalvaBex, HeaderNameEnum.Performance), " - CalvaBex™"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, HeaderNameEnum.Performance), " - RemoteDesktop™"}
            };

        //Use the Product Type mapping as key, the value will be respective file and folder name
        public Dictionary<Tuple<ProductTypeEnum, FolderFileNameEnum>, string> FolderFileNameMapping = new Dictionary<Tuple<ProductTypeEnum, FolderFileNameEnum>, string>()
            {   {Tuple.Create(ProductTypeEnum.CalvaBex, FolderFileNameEnum.PerformanceErrorReportZipFile), "calvabex-performance-viewer-log.zip"},
                {Tuple.Create(ProductTypeEnum.CalvaBex, FolderFileNameEnum.PrinterFolder), "CalvaBexPrinter"},
                {Tuple.Create(ProductTypeEnum.CalvaBex, FolderFileNameEnum.PerformanceFolder), "RemotePCPerformance"},
                {Tuple.Create(ProductTypeEnum.CalvaBex, FolderFileNameEnum.PerformanceRpcAppFolder), "RpcApp"},
                {Tuple.Create(ProductTypeEnum.CalvaBex, FolderFileNameEnum.PerformanceDisplayFolder), "CalvaBex Performance"},
                {Tuple.Create(ProductTypeEnum.CalvaBex, FolderFileNameEnum.PerformanceDNDLogFolder), "CalvaBex Performance"},
                {Tuple.Create(ProductTypeEnum.CalvaBex, FolderFileNameEnum.FullSuite), "CalvaBex"},
                {Tuple.Create(ProductTypeEnum.CalvaBex, FolderFileNameEnum.ViewerOnly), "CalvaBex Viewer"},
                {Tuple.Create(ProductTypeEnum.CalvaBex, FolderFileNameEnum.HostApplicationFoldername), "CalvaBex Host"},

                {Tuple.Create(ProductTypeEnum.RemoteDesktop, FolderFileNameEnum.PerformanceErrorReportZipFile), "remotedesktop-performance-viewer-log.zip"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, FolderFileNameEnum.PrinterFolder), "RemoteDesktopPrinter"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, FolderFileNameEnum.PerformanceFolder), "RemotePCPerformance"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, FolderFileNameEnum.PerformanceRpcAppFolder), "RpcApp"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, FolderFileNameEnum.PerformanceDisplayFolder), "Performance"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, FolderFileNameEnum.PerformanceDNDLogFolder), "RemoteDesktop Performance Logs"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, FolderFileNameEnum.FullSuite), "RemoteDesktop Client"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, FolderFileNameEnum.ViewerOnly), "RemoteDesktop Viewer"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, FolderFileNameEnum.HostApplicationFoldername), "RemoteDesktop Host"},

                {Tuple.Create(ProductTypeEnum.Mirror, FolderFileNameEnum.HostApplicationFoldername), "Mirror Remote Access"},
                {Tuple.Create(ProductTypeEnum.Mirror, FolderFileNameEnum.PerformanceErrorReportZipFile), "calvabex-performance-viewer-log.zip"},
                {Tuple.Create(ProductTypeEnum.Mirror, FolderFileNameEnum.PrinterFolder), "CalvaBexPrinter"},
                {Tuple.Create(ProductTypeEnum.Mirror, FolderFileNameEnum.PerformanceDisplayFolder), "CalvaBex Performance"},
                {Tuple.Create(ProductTypeEnum.Mirror, FolderFileNameEnum.PerformanceDNDLogFolder), "CalvaBex Performance"}
            };

        //Use the Product Type mapping as key, the value will be respective ini key name
        public Dictionary<Tuple<ProductTypeEnum, IniKeyEnum>, string> IniKeyEnumMapping = new Dictionary<Tuple<ProductTypeEnum, IniKeyEnum>, string>()
            {   {Tuple.Create(ProductTypeEnum.CalvaBex, IniKeyEnum.VersionNumberBelowLogo), "ProductVersion"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, IniKeyEnum.VersionNumberBelowLogo), "ProductDisplayVersion"}
            };

        //Use the Product Type mapping as key, the value will be respective service name
        public Dictionary<Tuple<ProductTypeEnum, ServiceNameEnum>, string> ServiceNameMapping = new Dictionary<Tuple<ProductTypeEnum, ServiceNameEnum>, string>()
            {   {Tuple.Create(ProductTypeEnum.CalvaBex, ServiceNameEnum.RPC), "RPCService"},
                {Tuple.Create(ProductTypeEnum.CalvaBex, ServiceNameEnum.Performance), "RPCPerformanceService"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, ServiceNameEnum.RPC), "RemoteDesktopService"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, ServiceNameEnum.Performance), "RemoteDesktopPerformanceService"}
            };

        //Use the setup type and product type as key, the value will be respective setup name
        public Dictionary<Tuple<SetupTypeEnum, ProductTypeEnum>, string> ErrorReportSetupNameMapping = new Dictionary<Tuple<SetupTypeEnum, ProductTypeEnum>, string>()
            {   {Tuple.Create(SetupTypeEnum.FullSuite, ProductTypeEnum.CalvaBex), "FullSuite"},
                {Tuple.Create(SetupTypeEnum.ViewerOnly, ProductTypeEnum.CalvaBex), "Viewer"},
                {Tuple.Create(SetupTypeEnum.RegularHost, ProductTypeEnum.CalvaBex), "RegularHost"},
                {Tuple.Create(SetupTypeEnum.EntHost, ProductTypeEnum.CalvaBex), "EntHost"},

                {Tuple.Create(SetupTypeEnum.FullSuite, ProductTypeEnum.RemoteDesktop), "RDFullSuite"},
                {Tuple.Create(SetupTypeEnum.ViewerOnly, ProductTypeEnum.RemoteDesktop), "RDViewer"},
                {Tuple.Create(SetupTypeEnum.RegularHost, ProductTypeEnum.RemoteDesktop), "RDRegularHost"},
                {Tuple.Create(SetupTypeEnum.EntHost, ProductTypeEnum.RemoteDesktop), "RDEntHost"}
        };

        /// <summary>
        /// Keyed product first like most tables. CalvaBex and RemoteDesktop each map the same five
        /// fields: Header, ReleaseDate, PrinterVersion, ServiceStatus and SupportEmailID.
        /// </summary>
        public Dictionary<Tuple<ProductTypeEnum, ErrorReportFiledsEnum>, string> ErrorReportFiledsMapping = new Dictionary<Tuple<ProductTypeEnum, ErrorReportFiledsEnum>, string>()
            {   {Tuple.Create(ProductTypeEnum.CalvaBex, ErrorReportFiledsEnum.Header), "CalvaBexWin"},
                {Tuple.Create(ProductTypeEnum.CalvaBex, ErrorReportFiledsEnum.ReleaseDate), "CalvaBex Release Date"},
                {Tuple.Create(ProductTypeEnum.CalvaBex, ErrorReportFiledsEnum.PrinterVersion), "CalvaBex Printer Version"},
                {Tuple.Create(ProductTypeEnum.CalvaBex, ErrorReportFiledsEnum.ServiceStatus), "RPC Service Status"},
                {Tuple.Create(ProductTypeEnum.CalvaBex, ErrorReportFiledsEnum.SupportEmailID), "support@product-one.example"},

                {Tuple.Create(ProductTypeEnum.RemoteDesktop, ErrorReportFiledsEnum.Header), "RemoteDesktopWin"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, ErrorReportFiledsEnum.ReleaseDate), "RemoteDesktop Release Date"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, ErrorReportFiledsEnum.PrinterVersion), "RemoteDesktop Printer Version"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, ErrorReportFiledsEnum.ServiceStatus), "RemoteDesktop Service Status"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, ErrorReportFiledsEnum.SupportEmailID), "support@product-two.example"}
            };
    }
}
