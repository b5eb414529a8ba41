/*
 * Holds four lookup tables whose keys pair a ProductTypeEnum with a second enum, with the entries
 * for both product types side by side. Each lookup answers for whichever product
 * ProductInfo.ProductType names at the moment of the call. Callers get the single shared object
 * from GetInstance and must run Initializemappings once to fill the tables. They then use the four
 * Get methods, each of which builds a Tuple key and returns the stored string, or "" when the pair
 * is absent. Before Initializemappings runs, every table is empty, so every getter returns "" and
 * GetWebUrl also writes an error log line.
 */
using System;
using System.Collections.Generic;

namespace RPCDownloader
{
    /// <summary>
    /// The downloader's tables, keyed by the current ProductInfo.ProductType: download links,
    /// program names, install folder names and service names. A missing pair gives "".
    /// </summary>
    public class SetupProductTypeMapping
    {
        /// <summary>
        /// Lock object used only by GetInstance, so that two threads reaching the first access
        /// together cannot both build an instance.
        /// </summary>
        private static object _lockSetupProductTypeMappingObject = new object();
        /// <summary>
        /// Stays null until the first read of GetInstance; after that it holds the same object for
        /// every later read.
        /// </summary>
        private static SetupProductTypeMapping instance = null;
        /// <summary>
        /// This table is static, unlike the other three, so it belongs to the class as a whole;
        /// Initializemappings, although an instance method, reassigns this static field, and
        /// GetWebUrl reads it. Keys are Tuple objects, whose Equals and GetHashCode compare both
        /// items by value, so a key freshly made with Tuple.Create finds the stored entry.
        /// </summary>
        public static Dictionary<Tuple<ProductTypeEnum, WebUrlEnum>, string> APIUrlMapping = new Dictionary<Tuple<ProductTypeEnum, WebUrlEnum>, string>();
        /// <summary>
        /// Per-instance tables that start empty and are replaced by filled dictionaries in
        /// Initializemappings, so reading them before that call finds no entries.
        /// </summary>
        public Dictionary<Tuple<ProductTypeEnum, ExeNameEnum>, string> ExeNameMapping = new Dictionary<Tuple<ProductTypeEnum, ExeNameEnum>, string>();
        public Dictionary<Tuple<ProductTypeEnum, SetupTypeEnum>, string> FolderFileNameMapping = new Dictionary<Tuple<ProductTypeEnum, SetupTypeEnum>, string>();
        public Dictionary<Tuple<ProductTypeEnum, ServiceNameEnum>, string> ServiceNameMapping = new Dictionary<Tuple<ProductTypeEnum, ServiceNameEnum>, string>();

        /// <summary>
        /// Lazily created shared instance. It does not call Initializemappings, so the object it
        /// returns has empty tables until that method has run once.
        /// </summary>
        public static SetupProductTypeMapping GetInstance
        {
            get
            {
                // Fast path: once the instance exists, reads return it without taking the lock.
                if (instance == null)
                {
                    lock (_lockSetupProductTypeMappingObject)
                    {
                        // Checked again inside the lock, because another thread may have created
                        // the instance while this one waited; without this second check a second
                        // object, with its own empty tables, could be made and handed out.
                        if (instance == null)
                            instance = new SetupProductTypeMapping();
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// Replaces every table; App runs it once at start.
        /// </summary>
        public void Initializemappings()
        {
            // Each table is built complete and then assigned in one step, so a lookup sees either
            // the old dictionary or the new one. A collection initializer adds through
            // Dictionary.Add, so listing the same product and key pair twice would throw
            // ArgumentException here. Both product types list the same 21 WebUrlEnum keys, so
            // changing ProductInfo.ProductType never turns a present link into a missing one;
            // PVc64 maps to the same link for both.
            APIUrlMapping = new Dictionary<Tuple<ProductTypeEnum, WebUrlEnum>, string>()
            {
                {Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.EVc64), "https://download.vendor-one.example/downloads/rpc/vc12r/vcredistx64.exe"},
                {Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.EVc32), "https://download.vendor-one.example/downloads/rpc/vc12r/vcredistx86.exe"},
                {Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.PVc64), "https://download.printerdist.example/downloads/WindowsPrinter/VC_redist.x64.exe"},
                {Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.Vc2008x64), "https://download.vendor-one.example/downloads/rpc/vc2008/vcredist_x64.exe"},
                {Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.PV64), "https://download.vendor-one.example/downloads/rpc/PerformanceViewer/PerformanceViewer64.zip"},
                {Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.PView), "https://download.vendor-one.example/downloads/rpc/PerformanceViewer/PerformanceViewer32.zip"},
                {Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.SA64), "https://download.vendor-one.example/downloads/rpc/StoreAppViewer/StoreAppViewer64.zip"},
                {Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.SA32), "https://download.vendor-one.example/downloads/rpc/StoreAppViewer/StoreAppViewer32.zip"},
                {Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.IA64), "https://download.vendor-one.example/downloads/rpc/Viewer/Viewer64.zip"},
                {Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.IA32), "https://download.vendor-one.example/downloads/rpc/Viewer/Viewer32.zip"},
                {Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.ffmpeg), "https://download.vendor-one.example/downloads/rpc/ffmpeg/ffmpeg.exe"},
                {Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.SpirePdf), "https://download.vendor-one.example/downloads/rpc/pdfdll/SpirePdf.zip"},
                {Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.RemotePCViewerzip), "https://download.vendor-one.example/downloads/rpc/CodecViewer/RemotePCViewer.zip"},
                {Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.BriveDor360), "https://download.vendor-one.example/downloads/BriveDor360/BriveDor360Setup.exe"},
                {Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.update_host_info), "https://web1.launchhub.example/rpcnew/api/v1/update_host_info"},
                {Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.winnew), "https://download.vendor-one.example/downloads/rpc/winnew.txt"},
                {Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.Helpdeskwinnew), "https://download.vendor-one.example/downloads/rpchd/winnew.txt"},
                {Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.RemotePC), "https://download.vendor-one.example/downloads/rpc/RemotePC.exe"},
                {Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.RemotePCHost), "https://download.vendor-one.example/downloads/rpc/RemotePCHost.exe"},
                {Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.RemotePCViewer), "https://download.vendor-one.example/downloads/rpc/RemotePCViewer.exe"},
                {Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.HelpDeskViewer), "https://download.vendor-one.example/downloads/rpchd/HelpDeskViewer.exe"},

                {Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.EVc64), "https://download.vendor-two.example/downloads/rd/vc12r/vcredistx64.exe"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.EVc32), "https://download.vendor-two.example/downloads/rd/vc12r/vcredistx86.exe"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.PVc64), "https://download.printerdist.example/downloads/WindowsPrinter/VC_redist.x64.exe"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.Vc2008x64), "https://download.vendor-two.example/downloads/rd/vc2008/vcredist_x64.exe"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.PV64), "https://download.vendor-two.example/downloads/rd/PerformanceViewer/PerformanceViewer64.zip"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.PView), "https://download.vendor-two.example/downloads/rd/PerformanceViewer/PerformanceViewer32.zip"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.SA64), "https://download.vendor-two.example/downloads/rd/StoreAppViewer/StoreAppViewer64.zip"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.SA32), "https://download.vendor-two.example/downloads/rd/StoreAppViewer/StoreAppViewer32.zip"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.IA64), "https://download.vendor-two.example/downloads/rd/Viewer/Viewer64.zip"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.IA32), "https://download.vendor-two.example/downloads/rd/Viewer/Viewer32.zip"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.ffmpeg), "https://download.vendor-two.example/downloads/rd/ffmpeg/ffmpeg.exe"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.update_host_info), "https://web1.connecthub.example/rpcnew/api/v1/update_host_info"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.SpirePdf), "https://download.vendor-two.example/downloads/rd/pdfdll/SpirePdf.zip"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.RemotePCViewerzip), "https://download.vendor-two.example/downloads/rd/CodecViewer/RemoteDesktopViewer.zip"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.BriveDor360), "https://download.vendor-two.example/downloads/BriveDor360/BriveDor360Setup.exe"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.winnew), "https://download.vendor-two.example/downloads/rd/winnew.txt"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.Helpdeskwinnew), "https://download.vendor-two.example/downloads/rdhd/winnew.txt"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.RemotePC), "https://download.vendor-two.example/downloads/rd/RemoteDesktop.exe"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.RemotePCHost), "https://download.vendor-two.example/downloads/rd/RemoteDesktopHost.exe"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.RemotePCViewer), "https://download.vendor-two.example/downloads/rd/RemoteDesktopViewer.exe"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.HelpDeskViewer), "https://download.vendor-two.example/downloads/rdhd/HelpDeskViewer.exe"},
            };

            // Program names, stored without an extension. BackgroundUtility is the one key whose
            // name is the same for both product types; the other five keys get product-specific
            // names.
            ExeNameMapping = new Dictionary<Tuple<ProductTypeEnum, ExeNameEnum>, string>()
            {
                {Tuple.Create(ProductTypeEnum.RemotePC, ExeNameEnum.BackgroundUtility), "LordeFen"},
                {Tuple.Create(ProductTypeEnum.RemotePC, ExeNameEnum.FullUI), "RemotePCUI"},
                {Tuple.Create(ProductTypeEnum.RemotePC, ExeNameEnum.ViewerUI), "RemotePCViewerUI"},
                {Tuple.Create(ProductTypeEnum.RemotePC, ExeNameEnum.RegularHostUI), "RemotePCHostUI"},
                {Tuple.Create(ProductTypeEnum.RemotePC, ExeNameEnum.HostUI), "RemotePCUIU"},
                {Tuple.Create(ProductTypeEnum.RemotePC, ExeNameEnum.Service), "RemotePCService"},

                {Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.BackgroundUtility), "LordeFen"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.FullUI), "RemoteDesktopUI"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.ViewerUI), "RemoteDesktopViewerUI"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.RegularHostUI), "RemoteDesktopHostUI"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.HostUI), "RemoteDesktopUIU"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.Service), "RemoteDesktopService"},
            };

            // Install folder and file names per setup type. Only FullSuite and ViewerOnly have
            // entries, so any other SetupTypeEnum value gives "". Two of the names contain a
            // space, for example (RemotePC, ViewerOnly) gives "RemotePC Viewer", so paths or
            // command lines built from them must allow for it.
            FolderFileNameMapping = new Dictionary<Tuple<ProductTypeEnum, SetupTypeEnum>, string>()
            {
                {Tuple.Create(ProductTypeEnum.RemotePC, SetupTypeEnum.FullSuite), "RemotePC"},
                {Tuple.Create(ProductTypeEnum.RemotePC, SetupTypeEnum.ViewerOnly), "RemotePC Viewer"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, SetupTypeEnum.FullSuite), "RemoteDesktop Client"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, SetupTypeEnum.ViewerOnly), "RemoteDesktop Viewer"},
            };

            // Only ServiceNameEnum.RPC has entries, and its name differs per product: with
            // ProductType set to RemotePC, GetServiceName(ServiceNameEnum.RPC) returns
            // "RPCService", and with RemoteDesktop it returns "RemoteDesktopService".
            ServiceNameMapping = new Dictionary<Tuple<ProductTypeEnum, ServiceNameEnum>, string>()
            {
                {Tuple.Create(ProductTypeEnum.RemotePC, ServiceNameEnum.RPC), "RPCService"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, ServiceNameEnum.RPC), "RemoteDesktopService"},
            };
        }

        /// <summary>
        /// Looks up the link for the current product type. Unlike the other three getters, a miss
        /// is logged with the key and the product before "" is returned, so a caller that downloads
        /// from the result must handle the empty string.
        /// </summary>
        public string GetWebUrl(WebUrlEnum urlType)
        {
            if (!APIUrlMapping.TryGetValue(Tuple.Create(ProductInfo.ProductType, urlType), out string url))
            {
                Log.WriteErrorLog("No download link for [" + urlType + "] of " + ProductInfo.ProductType);
                return "";
            }
            return url;
        }

        /// <summary>
        /// Example: with ProductInfo.ProductType set to RemoteDesktop,
        /// GetExeName(ExeNameEnum.FullUI) builds the key (RemoteDesktop, FullUI) and returns
        /// "RemoteDesktopUI"; a pair with no entry gives "" and writes no log.
        /// </summary>
        public string GetExeName(ExeNameEnum exeNameType)
        {
            return ExeNameMapping.TryGetValue(Tuple.Create(ProductInfo.ProductType, exeNameType), out string exeName) ? exeName : "";
        }

        /// <summary>
        /// The product half of the key comes from ProductInfo.ProductType, while the setup type is
        /// whatever the caller passes; ProductInfo.SetupType is not read. For example, (RemotePC,
        /// FullSuite) gives "RemotePC".
        /// </summary>
        public string GetFolderFileName(SetupTypeEnum fileNameType)
        {
            return FolderFileNameMapping.TryGetValue(Tuple.Create(ProductInfo.ProductType, fileNameType), out string fileName) ? fileName : "";
        }

        /// <summary>
        /// Returns "" whenever the current product has no entry for the given key, which after
        /// Initializemappings is the case for any value other than RPC.
        /// </summary>
        public string GetServiceName(ServiceNameEnum serviceName)
        {
            return ServiceNameMapping.TryGetValue(Tuple.Create(ProductInfo.ProductType, serviceName), out string name) ? name : "";
        }
    }
}
