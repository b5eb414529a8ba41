using System;
using System.Collections.Generic;
using System.Management;
using System.Net.NetworkInformation;

namespace ObriTo
{
    /// <summary>
    /// Lazily created single instance holding per-edition name tables. Every lookup keys on
    /// ProductInfo.ProductType at the moment of the call, not when the instance was built.
    /// </summary>
    internal class SetupProductTypeMapping
    {
        static object _lockSetupProductTypeMappingObject = new object();
        static SetupProductTypeMapping instance = null;
        public static SetupProductTypeMapping GetInstance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // and the inner test stops two threads that both passed the outer test from each
                // building one.
                if (instance == null)
                {
                    lock (_lockSetupProductTypeMappingObject)
                    {
                        if (instance == null)
                        {
                            instance = new SetupProductTypeMapping();
                        }
                    }
                }
                return instance;
            }
        }

        #region Get Executable Name
       /// <summary>
       /// Keys are (edition, kind) pairs. Tuple compares by value, so a fresh Tuple.Create in the
       /// getter finds the entry. The field is public and mutable, so entries added at run time are
       /// seen by later lookups.
       /// </summary>
       public Dictionary<Tuple<ProductTypeEnum, ExeNameEnum>, string> ExeNameMapping = new Dictionary<Tuple<ProductTypeEnum, ExeNameEnum>, string>()
        {
            //RemotePC
            {Tuple.Create(ProductTypeEnum.RemotePC, ExeNameEnum.Printer), "RemotePCPrinter" },
            {Tuple.Create(ProductTypeEnum.RemotePC, ExeNameEnum.ZaldaRio),"ZaldaRio" },
            {Tuple.Create(ProductTypeEnum.RemotePC, ExeNameEnum.UI),"RemotePCHostUI" },
            {Tuple.Create(ProductTypeEnum.RemotePC, ExeNameEnum.BHS), "RemotePCBHS" },
            {Tuple.Create(ProductTypeEnum.RemotePC, ExeNameEnum.ViewerHostKeyPopup),"RPCViewerHostKeyPopup"},
            {Tuple.Create(ProductTypeEnum.RemotePC, ExeNameEnum.DnDConsole),"RpcDND_Console" },
            {Tuple.Create(ProductTypeEnum.RemotePC, ExeNameEnum.Downloader), "RPCDownloader"},
            {Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.DnDConsole), "RDDND_Console"},
            {Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.BHS), "RemoteDesktopBHS"},
            {Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.UI), "RemoteDesktopHostUI"},
            {Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.Printer),"RemoteDesktopPrinter" },
            {Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.ZaldaRio),"RemoteDesktopLauncher" },
            {Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.ViewerHostKeyPopup), "RDViewerHostKeyPopup"},
            {Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.Downloader),"RDDownloader.exe" }
        };

        /// <summary>
        /// Returns an empty string, not null, when the current edition has no entry for this kind.
        /// Callers must treat "" as "not mapped".
        /// </summary>
        public string GetExeName(ExeNameEnum exeNameType)
        {
            if (!ExeNameMapping.TryGetValue(Tuple.Create(ProductInfo.ProductType,exeNameType), out string exeName))
            {
                return "";
            }
            return exeName;
        }
        #endregion

        #region Icons
        /// <summary>
        /// Only DesktopShortcut is mapped for each edition. Any other icon kind resolves to "".
        /// </summary>
        public Dictionary<Tuple<ProductTypeEnum, IconNameEnum>, string> IconNameMapping = new Dictionary<Tuple<ProductTypeEnum, IconNameEnum>, string>()
        {
                //RemotePC
               {Tuple.Create(ProductTypeEnum.RemotePC, IconNameEnum.DesktopShortcut), "remotepc_noBorder"},
               {Tuple.Create(ProductTypeEnum.RemoteDesktop, IconNameEnum.DesktopShortcut), "remotedesktop_noBorder" }
        };

        /// <summary>
        /// Empty string on a missing pair, the same as the other getters.
        /// </summary>
        public string GetIconName(IconNameEnum iconNameType)
        {
            if(!IconNameMapping.TryGetValue(Tuple.Create(ProductInfo.ProductType,iconNameType),out string iconName))
            {
                return "";
            }
            return iconName; 
        }

        #endregion


        /// <summary>
        /// Looks up the shared APIURLS table with the same (edition, kind) key scheme. An unmapped
        /// endpoint yields "" rather than throwing.
        /// </summary>
        public string GetWebUrl(APIEndpoint urlType)
        {
            if(!APIURLS.APIUrlMapping.TryGetValue(Tuple.Create(ProductInfo.ProductType,urlType),out string webUrl))
            {
                return "";
            }
            return webUrl;
            
        }

        /// <summary>
        /// The two editions do not share a layout. RemotePC uses one folder name for both
        /// performance entries, while RemoteDesktop uses different names for each.
        /// </summary>
        public Dictionary<Tuple<ProductTypeEnum,FolderFileNameEnum>,string> FolderFileNameMapping = new Dictionary<Tuple<ProductTypeEnum, FolderFileNameEnum>, string>()
        {
            //RemotePC
            {Tuple.Create(ProductTypeEnum.RemotePC, FolderFileNameEnum.PerformanceDisplayFolder), "RemotePC Performance"}, 
            {Tuple.Create(ProductTypeEnum.RemotePC, FolderFileNameEnum.HostApplicationFoldername), "RemotePC Host" },
            {Tuple.Create(ProductTypeEnum.RemotePC, FolderFileNameEnum.PerformanceDNDLogFolder), "RemotePC Performance"}, 
            {Tuple.Create(ProductTypeEnum.RemotePC, FolderFileNameEnum.Printer), "RemotePCPrinter"},
            {Tuple.Create(ProductTypeEnum.RemoteDesktop, FolderFileNameEnum.HostApplicationFoldername), "RemoteDesktop Host" },
            {Tuple.Create(ProductTypeEnum.RemoteDesktop, FolderFileNameEnum.PerformanceDisplayFolder), "Performance" },
            {Tuple.Create(ProductTypeEnum.RemoteDesktop, FolderFileNameEnum.PerformanceDNDLogFolder), "RemoteDesktop Performance Logs" },
            {Tuple.Create(ProductTypeEnum.RemoteDesktop, FolderFileNameEnum.Printer), "RemoteDesktopPrinter"}

        };


        /// <summary>
        /// "" when the pair is absent. Path building from an empty name would then land in the
        /// parent folder.
        /// </summary>
        public string GetFolderFileName(FolderFileNameEnum folderfileNameType)
        {
           if (!FolderFileNameMapping.TryGetValue(Tuple.Create(ProductInfo.ProductType, folderfileNameType), out string folderfileName))
            {
                return "";
            }
            return folderfileName;
        }

        /// <summary>
        /// The settings key read for the version text differs by edition. RemoteDesktop reads
        /// separate keys for the logo and the about box, while RemotePC reads the same key for
        /// both.
        /// </summary>
        public Dictionary<Tuple<ProductTypeEnum, IniKeyEnum>, string> IniKeyEnumMapping = new Dictionary<Tuple<ProductTypeEnum, IniKeyEnum>, string>()
        {
            //RemotePC
            {Tuple.Create(ProductTypeEnum.RemotePC, IniKeyEnum.VersionNumberBelowLogo), "ProductVersion"},
            {Tuple.Create(ProductTypeEnum.RemotePC, IniKeyEnum.VersionAbout), "ProductVersion" },
            {Tuple.Create(ProductTypeEnum.RemoteDesktop, IniKeyEnum.VersionNumberBelowLogo), "ProductDisplayVersion"},
            {Tuple.Create(ProductTypeEnum.RemoteDesktop, IniKeyEnum.VersionAbout), "ProductNewVersion" }
        };

        /// <summary>
        /// "" when the pair is absent.
        /// </summary>
        public string GetIniKeyName(IniKeyEnum iniKeyType)
        {
            if(!IniKeyEnumMapping.TryGetValue(Tuple.Create(ProductInfo.ProductType, iniKeyType),out string iniKeyName))
            {
                return "";
            }
            return iniKeyName;
        }

        /// <summary>
        /// Support contact per edition. Only SupportEmailID is mapped.
        /// </summary>
        public Dictionary<Tuple<ProductTypeEnum, ErrorReportFiledsEnum>, string> ErrorReportFiledsMapping = new Dictionary<Tuple<ProductTypeEnum, ErrorReportFiledsEnum>, string>()
        {
            { Tuple.Create(ProductTypeEnum.RemotePC,ErrorReportFiledsEnum.SupportEmailID),"support@product-a.example"},
            { Tuple.Create(ProductTypeEnum.RemoteDesktop,ErrorReportFiledsEnum.SupportEmailID),"support@product-b.example"}
        };       
        /// <summary>
        /// "" when the pair is absent.
        /// </summary>
        public string GetErrorReportFiledsName(ErrorReportFiledsEnum errorReportFiledsEnumType)
        {
           if(!ErrorReportFiledsMapping.TryGetValue(Tuple.Create(ProductInfo.ProductType, errorReportFiledsEnumType), out string errorReportFiledsName))
            {
                return "";
            }
             return errorReportFiledsName;
        }

        /// <summary>
        /// Reads the stored ID from the "General Settings" section, trimmed. Only when it is empty
        /// does it probe the adapters, so a stored value always wins over hardware changes.
        /// </summary>
        public string GetSystemMACID()
            /*
             * If MACID is not exist at RPCSettings.ini, then get MACID from the system
             * and save this MACID to RPCSettings.ini
             * If file already contains MACID then get it from the file.
             */
        {
            IniFile RPCSettingIni = new IniFile("RPCSettings.ini");
            string MACID = RPCSettingIni.Read("ID", "General Settings").Trim();
            if (string.IsNullOrEmpty(MACID))
            {
                RPCSuiteLog.WriteLogFile("System MACID is empty, fetching from system...");
                //Fetch MACID from the systemp
                MACID = GetMACAddress(MACID);
                if (!string.IsNullOrEmpty(MACID))
                {
                    // A RemoteDesktop ID gets "-RD" appended before saving, e.g. "00155D0A1B2C"
                    // becomes "00155D0A1B2C-RD". It is written only when the suffix is newly
                    // added.
                    if (ProductInfo.ProductType == ProductTypeEnum.RemoteDesktop)
                    {
                        //Add -RD siffix to MACID 
                        if (!MACID.Contains("-RD") && !MACID.Contains("-RDViewer"))
                        {
                            //Just to verify MACID is appended with -RD
                            MACID += "-RD";
                            RPCSettingIni.Write("ID", MACID, "General Settings");
                        }
                    }

                    else if (ProductInfo.ProductType == ProductTypeEnum.RemotePC)
                    {
                        RPCSettingIni.Write("ID", MACID, "General Settings");
                    }
                }
                else
                {
                    // Nothing is written when no adapter gave an address, so the next call retries
                    // the probe.
                    RPCSuiteLog.WriteLogFile("System MACID is empty, unable to fetch from system.");
                }
            }
            RPCSuiteLog.WriteLogFile("Local System MACID - " + MACID);
            return MACID;
        }
        
        /// <summary>
        /// With a non-empty previous ID, it prefers a PCI adapter whose address equals it. Failing
        /// that, it takes the first PCI adapter. After that, it tries any interface. With an empty
        /// previous ID, it takes the first PCI adapter, else the first interface with a non-empty
        /// address. It returns "" if nothing is found.
        /// </summary>
        public string GetMACAddress(string PrevMACID)
        /*
         * Logic-1 We need to select network adapter card with PCI slot with associated MACAddress
         * SQL querry for selecting expected network adapter cards - Select MACAddress,PNPDeviceID FROM Win32_NetworkAdapter WHERE MACAddress IS NOT NULL AND PNPDeviceID IS NOT NULL
         * With the above querry, it will return collection of MAC Address with associated PNP Device.
         * PNP Device with "PCI\\" tells it is PCI Port with that MAC Address. Remove ':' from the MACAddress and get the value,
         * Note-1 Chances is possible having more than one PCI Port MAC Address in a system
         * Prioriterize saved PrevMACID. If no match found, prioritize non-empty MACID is better over empty MACID.
         * Note-2 Chances is possible having more than PCI Port MAC with non-empty MACID
         * If the outer loop is not succeed with either Prioriterize saved PrevMACID or non-empty MACID,
         * move on to Logic-2
         * Logic-2 Fetch first Network adapter MAC ID as MACID - This scenario is to make sure we get MACID somehow
         * Note-3  Chances is possible having more than one Network adapters
         */
        {
                string buildInMacID = string.Empty;

                // The earlier ID is compared after colons are stripped, so it must be in the same
                // separator-free form to match.
                if (!string.IsNullOrEmpty(PrevMACID.Trim()))
                {
                    //Fetch only PCI or Primary Network adapters MAC ID
                    //This scenario is needed to avoid HID devices which are newly added like cameras
                    //Sometimes HID devices are added in systems and system returns newly added HID device mac ID
                    //The mac id won't helpful for our use case. We need actual network adapater. New HID devices won't work in no-network mode.
                    //which is the reason for finding MACID with PCI Network Adapters.
                    string PrefConnAdapterMACID = string.Empty;
                    try
                    {
                        ManagementObjectSearcher objMOS = new ManagementObjectSearcher("Select MACAddress,PNPDeviceID FROM Win32_NetworkAdapter WHERE MACAddress IS NOT NULL AND PNPDeviceID IS NOT NULL");
                        foreach (ManagementObject mo in objMOS.Get())
                        {
                            // PNPDeviceID containing "PCI\\" marks an adapter on the PCI bus. USB
                            // and virtual adapters are skipped by this test.
                            if (mo["PNPDeviceID"].ToString().Contains("PCI\\"))
                            {
                                buildInMacID = mo["MACAddress"].ToString();
                                // WMI reports "00:15:5D:0A:1B:2C". Stripping colons gives
                                // "00155D0A1B2C", the form stored in settings.
                                buildInMacID = buildInMacID.Replace(":", string.Empty);
                                if (PrevMACID == buildInMacID)
                                {
                                    //This is prefered adapter MAC ID, return this MAC ID
                                    PrefConnAdapterMACID = buildInMacID;
                                    // Leaving on a match keeps buildInMacID set, which skips the
                                    // second pass below.
                                    break;
                                }
                                else
                                {
                                    // Keeps the first PCI address seen as the fallback when no
                                    // adapter matches the earlier ID.
                                    if (string.IsNullOrEmpty(PrefConnAdapterMACID.Trim()))
                                    {
                                        PrefConnAdapterMACID = buildInMacID;
                                    }
                                }
                                // Cleared so that a non-matching address never looks like a match
                                // to the check after the loop.
                                buildInMacID = string.Empty;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A WMI failure only logs. The interface pass below still runs.
                        RPCSuiteLog.WriteLogFile("Exception Fetching MACID with PNPDI");
                    }

                    // Try #2 - Old trail - No significance
                    if (string.IsNullOrEmpty(buildInMacID.Trim()))
                    {
                        // Runs whenever no PCI adapter matched the earlier ID, even if a PCI
                        // fallback was already kept. The kept fallback is not replaced, because
                        // only an empty fallback is filled.
                        foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
                        {
                            if (buildInMacID != string.Empty)
                            {
                                break;
                            }

                            IPInterfaceProperties adapterProperties = adapter.GetIPProperties();
                            // PhysicalAddress.ToString gives uppercase hex with no separators, the
                            // same form as the stripped WMI value, so the equality test works
                            // across both sources.
                            buildInMacID = adapter.GetPhysicalAddress().ToString();
                            if (PrevMACID == buildInMacID)
                            {
                                //This is prefered adapter MAC ID, return this MAC ID
                                PrefConnAdapterMACID = buildInMacID;
                                break;
                            }
                            else
                            {
                                if (string.IsNullOrEmpty(PrefConnAdapterMACID.Trim()))
                                {
                                    PrefConnAdapterMACID = buildInMacID;
                                }
                            }
                            buildInMacID = string.Empty;
                        }
                    }
                    // A match from either pass, or else the first address kept, becomes the
                    // result.
                    if (!string.IsNullOrEmpty(PrefConnAdapterMACID.Trim()))
                    {
                        buildInMacID = PrefConnAdapterMACID;
                    }
                }
                else
                {
                    try
                    {
                        ManagementObjectSearcher objMOS = new ManagementObjectSearcher("Select MACAddress,PNPDeviceID FROM Win32_NetworkAdapter WHERE MACAddress IS NOT NULL AND PNPDeviceID IS NOT NULL");
                        foreach (ManagementObject mo in objMOS.Get())
                        {
                            // Takes the first PCI adapter in WMI enumeration order. With several
                            // PCI adapters, the choice depends on that order.
                            if (mo["PNPDeviceID"].ToString().Contains("PCI\\"))
                            {
                                buildInMacID = mo["MACAddress"].ToString();
                                buildInMacID = buildInMacID.Replace(":", string.Empty);
                                break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        RPCSuiteLog.WriteLogFile("Exception Fetching MACID with PNPDI");
                    }

                    // Try #2 - Old trail - No significance but still good trial for fetching MACID
                    // This trial to support non-PCI MacID devices
                    if (string.IsNullOrEmpty(buildInMacID.Trim()))
                    {
                        // Stops at the first interface whose physical address string is non-empty.
                        // Interfaces with no hardware address, such as loopback, yield "" and are
                        // passed over.
                        foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
                        {
                            if (buildInMacID != string.Empty)
                            {
                                break;
                            }

                            IPInterfaceProperties adapterProperties = adapter.GetIPProperties();
                            buildInMacID = adapter.GetPhysicalAddress().ToString();
                        }
                    }
                }
                return buildInMacID;
        }

        /// <summary>
        /// Will Return Service Name Based on productType
        /// </summary>
        /// <param name="serviceNameType"></param>
        /// <returns></returns>
        public string GetServiceName(ServiceNameEnum serviceNameType)
        {
            // "" when the current edition has no service of this kind.
            if (!ServiceNameMapping.TryGetValue(Tuple.Create(ProductInfo.ProductType, serviceNameType), out string serviceName))
            {
                return "";
            }
            return serviceName;
        }

        /// <summary>
        /// Used to get ServiceNameMapping
        /// </summary>
        public Dictionary<Tuple<ProductTypeEnum, ServiceNameEnum>, string> ServiceNameMapping = new Dictionary<Tuple<ProductTypeEnum, ServiceNameEnum>, string>()
        {
            //RemotePC
            {Tuple.Create(ProductTypeEnum.RemotePC, ServiceNameEnum.RPC), "RPCService"},
            {Tuple.Create(ProductTypeEnum.RemotePC, ServiceNameEnum.Performance),"RPCPerformanceService" },
            {Tuple.Create(ProductTypeEnum.RemoteDesktop, ServiceNameEnum.RPC), "RemoteDesktopService"},
            {Tuple.Create(ProductTypeEnum.RemoteDesktop, ServiceNameEnum.Performance),"RemoteDesktopPerformanceService" },
        };


        /// <summary>
        /// Returns ProductCode to append Url
        /// </summary>
        /// <returns></returns>
        public string AppendProductCode()
        {
            // Any edition other than RemoteDesktop gets the rpc code. The leading "&" assumes the
            // URL already has a query string.
            if (ProductInfo.ProductType == ProductTypeEnum.RemoteDesktop)
            {
                return "&productCode=rdp";
            }
            return "&productCode=rpc";
        }


    }
}
