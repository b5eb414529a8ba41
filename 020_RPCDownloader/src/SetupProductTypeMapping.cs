/*
 * Singleton holding lookup tables from (product type, item kind) tuples to names and download
 * URLs. Initializemappings fills the tables, and each getter builds its key from
 * ProductInfo.ProductType at the time of the call and returns an empty string when the key is
 * absent. ProductInfo should be set before the first GetInstance, since SetupProductKey is
 * captured then. Initializemappings must run before the getters; until then the tables are empty
 * and every lookup returns an empty string.
 */
using System;
using System.Collections.Generic;

namespace RPCDownloader
{
    internal class SetupProductTypeMapping
    {
        private static object _lockSetupProductTypeMappingObject = new object();

        private static SetupProductTypeMapping instance = null;

        #region Variables
        /// <summary>
        /// Tuple keys compare by value, so a freshly created Tuple.Create(type, kind) finds the
        /// entry added with the same pair.
        /// </summary>
        public Dictionary<Tuple<ProductTypeEnum, ExeNameEnum>, string> ExeNameMapping = new Dictionary<Tuple<ProductTypeEnum, ExeNameEnum>, string>();

        public Dictionary<Tuple<ProductTypeEnum, SetupTypeEnum>, string> FolderFileNameMapping = new Dictionary<Tuple<ProductTypeEnum, SetupTypeEnum>, string>();

        /// <summary>
        /// Captured once, in setup-then-product order, when the singleton is first created; later
        /// changes to ProductInfo do not update it.
        /// </summary>
        public static Tuple<SetupTypeEnum, ProductTypeEnum> SetupProductKey;

        /// <summary>
        /// Unlike the other tables this one is static, though with a single instance the difference
        /// only shows if it is reached through the type rather than the instance.
        /// </summary>
        public static Dictionary<Tuple<ProductTypeEnum, WebUrlEnum>, string> APIUrlMapping = new Dictionary<Tuple<ProductTypeEnum, WebUrlEnum>, string>();

        public Dictionary<Tuple<ProductTypeEnum, PrinterNameEnum>, string> PrinterNameMapping = new Dictionary<Tuple<ProductTypeEnum, PrinterNameEnum>, string>();
        #endregion

        #region Properties
        public static SetupProductTypeMapping GetInstance
        {
            get
            {
                if (instance == null)
                {
                    lock (_lockSetupProductTypeMappingObject)
                    {
                        if (instance == null)
                        {
                            // Taken from ProductInfo at this moment, which is why ProductInfo must
                            // be assigned before anything first touches GetInstance.
                            SetupProductKey = Tuple.Create(ProductInfo.SetupType, ProductInfo.ProductType);
                            instance = new SetupProductTypeMapping();
                        }
                    }
                }
                return instance;
            }
        }
        #endregion

        #region Operations
        /// <summary>
        /// Each table is replaced with a new dictionary rather than added to, so calling this again
        /// resets the tables instead of throwing on duplicate keys. A duplicate pair inside one
        /// initializer would throw ArgumentException.
        /// </summary>
        public void Initializemappings()
        {
            APIUrlMapping = new Dictionary<Tuple<ProductTypeEnum, WebUrlEnum>, string>()
            {
                {Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.DownloadPrinterx64), "https://download.printerdist.example/downloads/WindowsPrinter/15092025/Printer_x64.msi"},
                {Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.DownloadPrinterx86), "https://download.printerdist.example/downloads/WindowsPrinter/15092025/Printer_x86.msi"},
                {Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.DownloadPrinterRedist), "https://download.printerdist.example/downloads/WindowsPrinter/VC_redist.x64.exe"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.DownloadPrinterx64), "https://download.printerdist.example/downloads/RemoteDesktop/Windows/RDPrinter/RDPrinter_x64.msi"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.DownloadPrinterx86), "https://download.printerdist.example/downloads/RemoteDesktop/Windows/RDPrinter/RDPrinter_x86.msi"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.DownloadPrinterRedist), "https://download.printerdist.example/downloads/WindowsPrinter/VC_redist.x64.exe"},
            };

            // Both products list all eight ExeNameEnum members, so a lookup with any defined
            // member succeeds.
            ExeNameMapping = new Dictionary<Tuple<ProductTypeEnum, ExeNameEnum>, string>()
            {
                {Tuple.Create(ProductTypeEnum.RemotePC, ExeNameEnum.CodecEngine), "RPCCodecEngine"},
                {Tuple.Create(ProductTypeEnum.RemotePC, ExeNameEnum.CoreViewer), "RPCCoreViewer"},
                {Tuple.Create(ProductTypeEnum.RemotePC, ExeNameEnum.FileTransfer), "ObbeZa"},
                {Tuple.Create(ProductTypeEnum.RemotePC, ExeNameEnum.CommandLine), "RPCCmdViewer"},
                {Tuple.Create(ProductTypeEnum.RemotePC, ExeNameEnum.DesktopShortcut), "RemotePCShortcut"},
                {Tuple.Create(ProductTypeEnum.RemotePC, ExeNameEnum.CodecChat), "RPCChat"},
                {Tuple.Create(ProductTypeEnum.RemotePC, ExeNameEnum.Printer), "RemotePCPrinter"},
                {Tuple.Create(ProductTypeEnum.RemotePC, ExeNameEnum.Service), "RemotePCService"},

                {Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.CodecEngine), "RemoteDesktopCodecEngine"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.CoreViewer), "RemoteDesktopViewer"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.FileTransfer), "RDFTViewer"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.CommandLine), "RDCmdViewer"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.DesktopShortcut), "RemoteDesktopShortcut"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.CodecChat), "RDChat"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.Printer), "RemoteDesktopPrinter"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.Service), "RemoteDesktopService"},
            };

            // Every product and setup combination is present. For RemoteDesktop FullSuite the
            // value is "RemoteDesktop Client" rather than the REMOTEDESKTOP constant.
            FolderFileNameMapping = new Dictionary<Tuple<ProductTypeEnum, SetupTypeEnum>, string>()
            {
                {Tuple.Create(ProductTypeEnum.RemotePC, SetupTypeEnum.FullSuite), PredefinedElements.REMOTEPC},
                {Tuple.Create(ProductTypeEnum.RemotePC, SetupTypeEnum.ViewerOnly), PredefinedElements.REMOTEPCVIWER},
                {Tuple.Create(ProductTypeEnum.RemotePC, SetupTypeEnum.Host), PredefinedElements.REMOTEPCHOST},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, SetupTypeEnum.FullSuite), "RemoteDesktop Client"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, SetupTypeEnum.ViewerOnly), PredefinedElements.REMOTEDESKTOPVIEWER},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, SetupTypeEnum.Host), PredefinedElements.REMOTEDESKTOPHOST},
            };

            // Keyed only with PrinterNameEnum.RPC; the product part alone decides the name, so
            // (RemoteDesktop, RPC) gives "RemoteDesktop Printer".
            PrinterNameMapping = new Dictionary<Tuple<ProductTypeEnum, PrinterNameEnum>, string>()
            {
                {Tuple.Create(ProductTypeEnum.RemotePC, PrinterNameEnum.RPC), "RemotePC Printer"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, PrinterNameEnum.RPC), "RemoteDesktop Printer"},
            };
        }

        /// <summary>
        /// Each call is written to the error log, even when the lookup succeeds. Example: with
        /// ProductType RemoteDesktop and DownloadPrinterx64 it returns the RDPrinter_x64.msi URL.
        /// </summary>
        public string GetWebUrl(WebUrlEnum urlType)
        {
            Log.WriteErrorLog($"GetWebUrl called with urlType: {urlType} for ProductType: {ProductInfo.ProductType}");

            // The key uses the current ProductInfo.ProductType, not SetupProductKey, so
            // reassigning ProductType later changes what every getter returns.
            if (!APIUrlMapping.TryGetValue(Tuple.Create(ProductInfo.ProductType, urlType), out string url))
            {
                return "";
            }
            return url;
        }

        public string GetExeName(ExeNameEnum exeNameType)
        {
            if (!ExeNameMapping.TryGetValue(Tuple.Create(ProductInfo.ProductType, exeNameType), out string exeName))
            {
                return "";
            }
            return exeName;
        }

        /// <summary>
        /// The parameter is a setup type; combined with the current product it gives the folder
        /// name, for example (RemotePC, Host) gives "RemotePC Host".
        /// </summary>
        public string GetFolderFileName(SetupTypeEnum fileNameType)
        {
            if (!FolderFileNameMapping.TryGetValue(Tuple.Create(ProductInfo.ProductType, fileNameType), out string fileName))
            {
                return "";
            }
            return fileName;
        }

        /// <summary>
        /// A PrinterNameEnum.RemoteDesktop argument has no entry for either product and yields an
        /// empty string.
        /// </summary>
        public string GetPrinterName(PrinterNameEnum PrinterName)
        {
            if (!PrinterNameMapping.TryGetValue(Tuple.Create(ProductInfo.ProductType, PrinterName), out string printerName))
            {
                return "";
            }
            return printerName;
        }
        #endregion
    }
}
