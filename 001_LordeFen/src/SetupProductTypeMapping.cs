/*
 * Resolves product-specific strings (download URLs, executable names, install folder names and
 * service names) by looking up a (product type, kind) tuple in one of four dictionaries. Callers
 * obtain a lazily created singleton through GetInstance and then call Initializemappings to fill
 * the tables. Until that call, every getter finds nothing and returns an empty string. Each getter
 * builds its key from ProductInfo.ProductType at the time of the call, so the product in effect
 * then decides the answer, not the one captured in SetupProductKey at first access.
 */
using System;
using System.Collections.Generic;
using static LordeFen.ProductInfo;

namespace LordeFen
{
    internal class SetupProductTypeMapping
    {
        /// <summary>
        /// Assigned only once, on the first GetInstance access, from ProductInfo.SetupType and
        /// ProductInfo.ProductType as they are at that moment. Later changes to ProductInfo do not
        /// update it.
        /// </summary>
        public static Tuple<SetupTypeEnum, ProductTypeEnum> SetupProductKey;
        /// <summary>
        /// Static, unlike the three maps below, so it belongs to the type rather than the
        /// singleton. It starts empty and is replaced, not merged, by Initializemappings. Tuple
        /// keys compare by their component values, so a fresh Tuple.Create(product, kind) finds the
        /// stored entry.
        /// </summary>
        public static Dictionary<Tuple<ProductTypeEnum, WebUrlEnum>, string> APIUrlMapping = new Dictionary<Tuple<ProductTypeEnum, WebUrlEnum>, string>();
        /// <summary>
        /// These three start empty and are overwritten by Initializemappings. Each is public, so
        /// anything that edits them afterwards changes what the getters return for the current
        /// product.
        /// </summary>
        public Dictionary<Tuple<ProductTypeEnum, ExeNameEnum>, string> ExeNameMapping = new Dictionary<Tuple<ProductTypeEnum, ExeNameEnum>, string>();
        public Dictionary<Tuple<ProductTypeEnum, SetupTypeEnum>, string> FolderFileNameMapping = new Dictionary<Tuple<ProductTypeEnum, SetupTypeEnum>, string>();
        public Dictionary<Tuple<ProductTypeEnum, ServiceNameEnum>, string> ServiceNameMapping = new Dictionary<Tuple<ProductTypeEnum, ServiceNameEnum>, string>();
        /// <summary>
        /// Guards the first creation of instance in GetInstance; instance stays null until then.
        /// </summary>
        private static object _lockSetupProductTypeMappingObject = new object();
        private static SetupProductTypeMapping instance = null;

        /// <summary>
        /// The outer null test skips the lock once the singleton exists, and the inner test stops a
        /// thread that waited on the lock from building another one. Construction fills none of the
        /// mappings, so Initializemappings still has to be called.
        /// </summary>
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
                            // Runs only on the path that creates the instance. For example, if
                            // ProductType is RemoteDesktop at the first access, the key stays
                            // (SetupType, RemoteDesktop) even if ProductType changes later.
                            SetupProductKey = Tuple.Create(ProductInfo.SetupType, ProductInfo.ProductType);
                            instance = new SetupProductTypeMapping();
                        }
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// Rebuilds all four tables by assigning new dictionaries, so calling it again discards
        /// entries added at run time and restores these defaults. The collection initializers call
        /// Add, so listing the same (product, kind) pair twice throws an ArgumentException here
        /// instead of overwriting the first entry.
        /// </summary>
        public void Initializemappings()
        {
            // All three products carry the same 13 URL kinds. RemotePC and Mirror share every URL
            // except the two RpcApp archives, which sit in different folders. RemoteDesktop uses a
            // separate domain for everything but the Vc22 redistributables, which are identical
            // for all three products.
            APIUrlMapping = new Dictionary<Tuple<ProductTypeEnum, WebUrlEnum>, string>
            {
                // RemotePC
                {
                    Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.DownloadVcredistx64),
                    "https://download.vendor-one.example/downloads/rpc/vc12r/vcredistx64.exe"
                },
                {
                    Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.DownloadVcredistx86),
                    "https://download.vendor-one.example/downloads/rpc/vc12r/vcredistx86.exe"
                },
                {
                    Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.DownloadVc22redistx64),
                    "https://aka.ms/vc14/vc_redist.x64.exe"
                },
                {
                    Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.DownloadVc22redistx86),
                    "https://aka.ms/vc14/vc_redist.x86.exe"
                },

                {
                    Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.DownloadRpcApp64),
                    "https://download.vendor-one.example/downloads/PerformanceCUZips/02062026/RpcApp64.zip"
                },
                {
                    Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.DownloadRpcApp86),
                    "https://download.vendor-one.example/downloads/PerformanceCUZips/02062026/RpcApp86.zip"
                },
                {
                    Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.DownloadDrivers64),
                    "https://download.vendor-one.example/downloads/nonmicrosoftdrivers/27102025/rpcdrivers64.zip"
                },
                {
                    Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.DownloadDrivers86),
                    "https://download.vendor-one.example/downloads/nonmicrosoftdrivers/27102025/rpcdrivers32.zip"
                },
                {
                    Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.DownloadAvcodec59),
                    "https://download.vendor-one.example/downloads/rpc/UDPdll/avcodec-59.dll"
                },
                {
                    Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.DownloadAvfilter8),
                    "https://download.vendor-one.example/downloads/rpc/UDPdll/avfilter-8.dll"
                },
                {
                    Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.DownloadAvformat59),
                    "https://download.vendor-one.example/downloads/rpc/UDPdll/avformat-59.dll"
                },
                {
                    Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.DownloadDllzip),
                    "https://download.vendor-one.example/downloads/rpc/UDPdll/dllzip.zip"
                },
                {
                    Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.S3BucketUrl),
                    "https://web1.vendor-one.example/rpchd/api/s3/resource/add"
                },
                // Mirror
                {
                    Tuple.Create(ProductTypeEnum.Mirror, WebUrlEnum.DownloadRpcApp64),
                    "https://download.vendor-one.example/downloads/PerformanceCUZips/18122025/RpcApp64.zip"
                },
                {
                    Tuple.Create(ProductTypeEnum.Mirror, WebUrlEnum.DownloadRpcApp86),
                    "https://download.vendor-one.example/downloads/PerformanceCUZips/18122025/RpcApp86.zip"
                },
                {
                    Tuple.Create(ProductTypeEnum.Mirror, WebUrlEnum.DownloadDrivers64),
                    "https://download.vendor-one.example/downloads/nonmicrosoftdrivers/27102025/rpcdrivers64.zip"
                },
                {
                    Tuple.Create(ProductTypeEnum.Mirror, WebUrlEnum.DownloadDrivers86),
                    "https://download.vendor-one.example/downloads/nonmicrosoftdrivers/27102025/rpcdrivers32.zip"
                },
                {
                    Tuple.Create(ProductTypeEnum.Mirror, WebUrlEnum.DownloadAvcodec59),
                    "https://download.vendor-one.example/downloads/rpc/UDPdll/avcodec-59.dll"
                },
                {
                    Tuple.Create(ProductTypeEnum.Mirror, WebUrlEnum.DownloadAvfilter8),
                    "https://download.vendor-one.example/downloads/rpc/UDPdll/avfilter-8.dll"
                },
                {
                    Tuple.Create(ProductTypeEnum.Mirror, WebUrlEnum.DownloadAvformat59),
                    "https://download.vendor-one.example/downloads/rpc/UDPdll/avformat-59.dll"
                },
                {
                    Tuple.Create(ProductTypeEnum.Mirror, WebUrlEnum.DownloadDllzip),
                    "https://download.vendor-one.example/downloads/rpc/UDPdll/dllzip.zip"
                },
                {
                    Tuple.Create(ProductTypeEnum.Mirror, WebUrlEnum.S3BucketUrl),
                    "https://web1.vendor-one.example/rpchd/api/s3/resource/add"
                },
                {
                    Tuple.Create(ProductTypeEnum.Mirror, WebUrlEnum.DownloadVcredistx64),
                    "https://download.vendor-one.example/downloads/rpc/vc12r/vcredistx64.exe"
                },
                {
                    Tuple.Create(ProductTypeEnum.Mirror, WebUrlEnum.DownloadVcredistx86),
                    "https://download.vendor-one.example/downloads/rpc/vc12r/vcredistx86.exe"
                },
                {
                    Tuple.Create(ProductTypeEnum.Mirror, WebUrlEnum.DownloadVc22redistx64),
                    "https://aka.ms/vc14/vc_redist.x64.exe"
                },
                {
                    Tuple.Create(ProductTypeEnum.Mirror, WebUrlEnum.DownloadVc22redistx86),
                    "https://aka.ms/vc14/vc_redist.x86.exe"
                },
                // RemoteDesktop
                {
                    Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.DownloadVcredistx64),
                    "https://download.vendor-two.example/downloads/rpc/vc12r/vcredistx64.exe"
                },
                {
                    Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.DownloadVcredistx86),
                    "https://download.vendor-two.example/downloads/rpc/vc12r/vcredistx86.exe"
                },
                {
                    Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.DownloadVc22redistx64),
                    "https://aka.ms/vc14/vc_redist.x64.exe"
                },
                {
                    Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.DownloadVc22redistx86),
                    "https://aka.ms/vc14/vc_redist.x86.exe"
                },

                
                {
                    Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.DownloadRpcApp64),
                    "https://download.vendor-two.example/downloads/RemoteDesktopPerformanceCUZips/20112025/RpcApp64.zip"
                },
                {
                    Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.DownloadRpcApp86),
                    "https://download.vendor-two.example/downloads/RemoteDesktopPerformanceCUZips/20112025/RpcApp86.zip"
                },
                {
                    Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.DownloadDrivers64),
                    "https://download.vendor-two.example/downloads/RemoteDesktop/Windows/nonmicrosoftdrivers/24092025/rpcdrivers64.zip"
                },
                {
                    Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.DownloadDrivers86),
                    "https://download.vendor-two.example/downloads/RemoteDesktop/Windows/nonmicrosoftdrivers/24092025/rpcdrivers32.zip"
                },
                {
                    Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.DownloadAvcodec59),
                    "https://download.vendor-two.example/downloads/rpc/UDPdll/avcodec-59.dll"
                },
                {
                    Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.DownloadAvfilter8),
                    "https://download.vendor-two.example/downloads/rpc/UDPdll/avfilter-8.dll"
                },
                {
                    Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.DownloadAvformat59),
                    "https://download.vendor-two.example/downloads/rpc/UDPdll/avformat-59.dll"
                },
                {
                    Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.DownloadDllzip),
                    "https://download.vendor-two.example/downloads/rpc/UDPdll/dllzip.zip"
                },
                {
                    Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.S3BucketUrl),
                    "https://web1.vendor-two.example/rpchd/api/s3/resource/add"
                },
            };

            // RemotePC and RemoteDesktop each have the same eight kinds, but Mirror has only
            // Service. So with ProductType set to Mirror, GetExeName(ExeNameEnum.CoreViewer) finds
            // no key and returns an empty string. The names carry no file extension.
            ExeNameMapping = new Dictionary<Tuple<ProductTypeEnum, ExeNameEnum>, string>
            {
                // RemotePC
                {
                    Tuple.Create(ProductTypeEnum.RemotePC, ExeNameEnum.CodecEngine),
                    "RPCCodecEngine"
                },
                {
                    Tuple.Create(ProductTypeEnum.RemotePC, ExeNameEnum.CoreViewer),
                    "RPCCoreViewer"
                },
                {
                    Tuple.Create(ProductTypeEnum.RemotePC, ExeNameEnum.FileTransfer),
                    "ObbeZa"
                },
                {
                    Tuple.Create(ProductTypeEnum.RemotePC, ExeNameEnum.CommandLine),
                    "RPCCmdViewer"
                },
                {
                    Tuple.Create(ProductTypeEnum.RemotePC, ExeNameEnum.DesktopShortcut),
                    "RemotePCShortcut"
                },
                {
                    Tuple.Create(ProductTypeEnum.RemotePC, ExeNameEnum.CodecChat),
                    "RPCChat"
                },
                {
                    Tuple.Create(ProductTypeEnum.RemotePC, ExeNameEnum.Printer),
                    "RemotePCPrinter"
                },
                {
                    Tuple.Create(ProductTypeEnum.RemotePC, ExeNameEnum.Service),
                    "RemotePCService"
                },

                // Mirror
                {
                    Tuple.Create(ProductTypeEnum.Mirror, ExeNameEnum.Service),
                    "MirrorRemotePCService"
                },

                // RemoteDesktop
                {
                    Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.CodecEngine),
                    "RemoteDesktopCodecEngine"
                },
                {
                    Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.CoreViewer),
                    "RemoteDesktopClient"
                },
                {
                    Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.FileTransfer),
                    "RDFTViewer"
                },
                {
                    Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.CommandLine),
                    "RDCmdViewer"
                },
                {
                    Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.DesktopShortcut),
                    "RDShortcut"
                },
                {
                    Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.CodecChat),
                    "RDChat"
                },
                {
                    Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.Printer),
                    "RemoteDesktopPrinter"
                },
                {
                    Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.Service),
                    "RemoteDesktopService"
                },
            };

            // RemotePC and RemoteDesktop define FullSuite, ViewerOnly and Host, but Mirror defines
            // only Host. So GetFolderFileName(SetupTypeEnum.ViewerOnly) under Mirror returns an
            // empty string.
            FolderFileNameMapping = new Dictionary<Tuple<ProductTypeEnum, SetupTypeEnum>, string>
            {
                // RemotePC
                {
                    Tuple.Create(ProductTypeEnum.RemotePC, SetupTypeEnum.FullSuite),
                    "RemotePC"
                },
                {
                    Tuple.Create(ProductTypeEnum.RemotePC, SetupTypeEnum.ViewerOnly),
                    "RemotePC Viewer"
                },
                {
                    Tuple.Create(ProductTypeEnum.RemotePC, SetupTypeEnum.Host),
                    "RemotePC Host"
                },

                // RemoteDesktop
                {
                    Tuple.Create(ProductTypeEnum.RemoteDesktop, SetupTypeEnum.FullSuite),
                    "RemoteDesktop Client"
                },
                {
                    Tuple.Create(ProductTypeEnum.RemoteDesktop, SetupTypeEnum.ViewerOnly),
                    "RemoteDesktop Viewer"
                },
                {
                    Tuple.Create(ProductTypeEnum.RemoteDesktop, SetupTypeEnum.Host),
                    "RemoteDesktop Host"
                },

                // Mirror
                {
                    Tuple.Create(ProductTypeEnum.Mirror, SetupTypeEnum.Host),
                    "Mirror Remote Access"
                },
            };

            // Mirror has only the RPC kind, so a Performance lookup under Mirror yields an empty
            // string. RemotePC and RemoteDesktop map Performance to the same name, while their RPC
            // names differ.
            ServiceNameMapping = new Dictionary<Tuple<ProductTypeEnum, ServiceNameEnum>, string>
            {
                // RemotePC
                {
                    Tuple.Create(ProductTypeEnum.RemotePC, ServiceNameEnum.RPC),
                    "RPCService"
                },
                {
                    Tuple.Create(ProductTypeEnum.RemotePC, ServiceNameEnum.Performance),
                    "RPCPerformanceService"
                },
                // RemoteDesktop
                {
                    Tuple.Create(ProductTypeEnum.RemoteDesktop, ServiceNameEnum.RPC),
                    "RemoteDesktopService"
                },
                {
                    Tuple.Create(ProductTypeEnum.RemoteDesktop, ServiceNameEnum.Performance),
                    "RPCPerformanceService"
                },
                // Mirror
                {
                    Tuple.Create(ProductTypeEnum.Mirror, ServiceNameEnum.RPC),
                    "RPCMirrorService"
                },
            };

        }



        /// <summary>
        /// Looks up the URL of the given kind for the product in ProductInfo.ProductType at call
        /// time. For example, with ProductType RemoteDesktop and WebUrlEnum.S3BucketUrl it returns
        /// the RemoteDesktop entry, not the RemotePC one. Every call is logged, including calls
        /// that find nothing.
        /// </summary>
        public string GetWebUrl(WebUrlEnum urlType)
        {
            Log.WriteErrorLog($"GetWebUrl called with urlType: {urlType} for ProductType: {ProductInfo.ProductType}");
            // Retrieve and return the value from the dictionary
            if (!APIUrlMapping.TryGetValue(Tuple.Create(ProductInfo.ProductType, urlType), out string entry))
            {
                // Handle the case where the key is not found
                return "";
            }

            // A non-empty result is one of the entries placed in APIUrlMapping, by
            // Initializemappings or by other code that writes to the public static field.
            return entry;
        }

        /// <summary>
        /// Uses the same lookup as GetWebUrl, against ExeNameMapping. An empty return means the
        /// current product has no name for that kind, or Initializemappings has not run yet. Unlike
        /// GetWebUrl, it writes nothing to the log.
        /// </summary>
        public string GetExeName(ExeNameEnum exeNameType)
        {
            // Retrieve and return the value from the dictionary
            if (!ExeNameMapping.TryGetValue(Tuple.Create(ProductInfo.ProductType, exeNameType), out string entry))
            {
                // Handle the case where the key is not found
                return "";
            }

            return entry;
        }

        /// <summary>
        /// The key pairs the current product with a setup type; for example, (RemotePC, Host) gives
        /// "RemotePC Host". Callers that build a path from the result need to handle the empty
        /// string returned for unmapped pairs such as (Mirror, FullSuite).
        /// </summary>
        public string GetFolderFileName(SetupTypeEnum fileNameType)
        {
            // Retrieve and return the value from the dictionary
            if (!FolderFileNameMapping.TryGetValue(Tuple.Create(ProductInfo.ProductType, fileNameType), out string entry))
            {
                // Handle the case where the key is not found
                return "";
            }

            return entry;
        }

        /// <summary>
        /// Returns the service name for the current product; for example, (RemoteDesktop, RPC)
        /// gives "RemoteDesktopService". It returns an empty string for Mirror with Performance,
        /// and for every kind before Initializemappings runs.
        /// </summary>
        public string GetServiceName(ServiceNameEnum serviceNameType)
        {
            // Retrieve and return the value from the dictionary
            if (!ServiceNameMapping.TryGetValue(Tuple.Create(ProductInfo.ProductType, serviceNameType), out string entry))
            {
                // Handle the case where the key is not found
                return "";
            }

            // The empty-string fallback means callers test for "" rather than null to detect a
            // missing service name.
            return entry;
        }
    }
}
