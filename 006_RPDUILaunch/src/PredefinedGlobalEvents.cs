/*
 * Supplies shared naming data for the launcher: the names of cross-process Windows events, the
 * product's display name, and per-product executable, scheduled-task description and folder names.
 * PredefinedGlobalEvents and SetupProductTypeMapping are lazily created singletons. ProductInfo
 * holds static ProductType and SetupType values, and both the name getter and every mapping lookup
 * read them at call time. Event names take their prefix from RPCSettings.ini only after
 * ReadGlobalEventPrefix is called on the instance. The mapping dictionaries start empty, so
 * Initializemappings must run before GetExeName, GetDescription or GetFolderFileName can return
 * anything other than an empty string.
 */
using System;
using System.Collections.Generic;

namespace RPDUILaunch
{
    public class PredefinedGlobalEvents
    {
        /// <summary>
        /// Lock object used only to guard the first creation of the PredefinedGlobalEvents
        /// singleton.
        /// </summary>
        static Object _lockPredefinedGlobalEventsObject = new object();
        private static PredefinedGlobalEvents instance = null;
        public static String PrefixForGlobalEvents = "RPC";

        public static PredefinedGlobalEvents GetInstance
        {
            get
            {
                if (instance == null)
                {
                    lock (_lockPredefinedGlobalEventsObject)
                    {
                        // Checked again inside the lock so that two threads that both saw null
                        // outside it cannot each create an instance; the outer check skips the
                        // lock once the instance exists.
                        if (instance == null)
                        {
                            instance = new PredefinedGlobalEvents();
                        }
                    }
                }
                return instance;
            }
        }
        
        /// <summary>
        /// Replaces the static prefix and rebuilds this instance's event names with it.
        /// </summary>
        public void ReadGlobalEventPrefix()
        {
            IniFile rpcSettings = new IniFile("RPCSettings.ini");
            String eventPrefix = rpcSettings.Read("EventPrefix","General Settings");

            // The value is logged before it is checked, so an empty result is logged too.
            RPCSuiteLog.WriteLogFile("eventPrefix : " + eventPrefix);

            // An empty or null setting leaves both the static prefix and the current event names
            // as they were.
            if (!String.IsNullOrEmpty(eventPrefix))
            {
                // The prefix is assigned before the names are rebuilt so each name picks up the
                // new value; for example, a prefix of "ABC" gives
                // "Global\ABCavcodeEventDcompleted".
                PrefixForGlobalEvents = eventPrefix;
                EVENT_AVFILTER_EVENT_DCOMPLETED = @"Global\" + PrefixForGlobalEvents + "avfilterEventDcompleted";
                EVENT_AVFORMAT_EVENT_DCOMPLETED = @"Global\" + PrefixForGlobalEvents + "avformatEventDcompleted";
                EVENT_AVCODE_EVENT_DCOMPLETED = @"Global\" + PrefixForGlobalEvents + "avcodeEventDcompleted";
                EVENT_RPC_ZIP_DOWNLOAD_AGAIN = @"Global\" + PrefixForGlobalEvents + "RPCZipDownloadAgain";
            }
        }

        /// <summary>
        /// These names are built when the instance is constructed, from the prefix at that moment,
        /// and again when ReadGlobalEventPrefix applies a new prefix. Changing PrefixForGlobalEvents
        /// directly does not update an existing instance.
        /// With the default prefix this gives "Global\RPCavfilterEventDcompleted". The Global\
        /// namespace makes the named object visible across Windows sessions, so the service and the
        /// UI processes can share it.
        /// </summary>
        public String EVENT_AVFILTER_EVENT_DCOMPLETED = @"Global\" + PrefixForGlobalEvents + "avfilterEventDcompleted";
        public String EVENT_AVFORMAT_EVENT_DCOMPLETED = @"Global\" + PrefixForGlobalEvents + "avformatEventDcompleted";
        public String EVENT_AVCODE_EVENT_DCOMPLETED = @"Global\" + PrefixForGlobalEvents + "avcodeEventDcompleted";
        public String EVENT_RPC_ZIP_DOWNLOAD_AGAIN = @"Global\" + PrefixForGlobalEvents + "RPCZipDownloadAgain";
    }

    /// <summary>
    /// Process-wide product settings. ProductType is read by every lookup in
    /// SetupProductTypeMapping, so changing it switches which entries those getters return.
    /// </summary>
    public static class ProductInfo
    {
        public static ProductTypeEnum ProductType = ProductTypeEnum.RemotePC;
        public static SetupTypeEnum SetupType = SetupTypeEnum.FullSuite;

        public static String Productname = String.Empty;

        public static String Name
        {
            get
            {
                return GetProductname();
            }
        }

        /// <summary>
        /// Any ProductType other than RemoteDesktop, including any value beyond the two checked
        /// here, yields "RemotePC".
        /// </summary>
        private static String GetProductname()
        {
            if (ProductType == ProductTypeEnum.RemotePC)
            {
                return "RemotePC";
            }
            else if (ProductType == ProductTypeEnum.RemoteDesktop)
            {
                return "RemoteDesktop";
            }
            else
            {
                return "RemotePC";                
            }
        }        
    }
    
    /// <summary>
    /// Singleton that maps a pair of product type and item kind to a product-specific string, such
    /// as an executable name, a scheduled-task description or a folder name.
    /// </summary>
    class SetupProductTypeMapping
    {
        static Object _lockSetupProductTypeMappingObject = new object();
        private static SetupProductTypeMapping instance = null;

        public Dictionary<Tuple<ProductTypeEnum, ExeNameEnum>, String> ExeNameMapping = new Dictionary<Tuple<ProductTypeEnum, ExeNameEnum>, String>();

        public Dictionary<Tuple<ProductTypeEnum, SchDescriptionEnum>, String> SchDescriptionMapping = new Dictionary<Tuple<ProductTypeEnum, SchDescriptionEnum>, String>();

        public Dictionary<Tuple<ProductTypeEnum, SetupTypeEnum>, String> FolderFileNameMapping = new Dictionary<Tuple<ProductTypeEnum, SetupTypeEnum>, String>();
        /// <summary>
        /// Snapshot of ProductInfo's setup and product types, taken once on the first GetInstance
        /// call; later changes to ProductInfo do not update it. Its items are ordered (setup,
        /// product), the reverse of the dictionary keys.
        /// </summary>
        public static Tuple<SetupTypeEnum, ProductTypeEnum> SetupProductKey;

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
                            // Assigned in the same locked block that creates the instance, so it
                            // is set exactly once, together with creation.
                            SetupProductKey = new Tuple<SetupTypeEnum, ProductTypeEnum>(ProductInfo.SetupType, ProductInfo.ProductType);
                            instance = new SetupProductTypeMapping();
                        }
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// Replaces all three dictionaries with freshly filled ones, so a second call discards any
        /// entries added in between. Until it runs, the field initializers leave the dictionaries
        /// empty.
        /// </summary>
        public void Initializemappings()
        {
            // RemotePC maps to "RPCDownloader" and "ServiceMonitor"; RemoteDesktop maps to
            // "RDDownloader" and "RDServiceMonitor".
            ExeNameMapping = new Dictionary<Tuple<ProductTypeEnum, ExeNameEnum>, String>
            {
                { new Tuple<ProductTypeEnum, ExeNameEnum>(ProductTypeEnum.RemotePC,ExeNameEnum.Downloader), "RPCDownloader" },
                { new Tuple<ProductTypeEnum, ExeNameEnum>(ProductTypeEnum.RemotePC,ExeNameEnum.ServiceMonitor), "ServiceMonitor" },
                { new Tuple<ProductTypeEnum, ExeNameEnum>(ProductTypeEnum.RemoteDesktop,ExeNameEnum.Downloader), "RDDownloader" },
                { new Tuple<ProductTypeEnum, ExeNameEnum>(ProductTypeEnum.RemoteDesktop,ExeNameEnum.ServiceMonitor), "RDServiceMonitor" }
            };


            // ServiceMonitor, ServiceHealthCheck and AutoUpdate map to the same text for both
            // products; only the two service-start descriptions name the product.
            SchDescriptionMapping = new Dictionary<Tuple<ProductTypeEnum, SchDescriptionEnum>, String>
            {
                { new Tuple<ProductTypeEnum, SchDescriptionEnum>(ProductTypeEnum.RemotePC, SchDescriptionEnum.ServiceMonitor), "ServiceMonitor" },
                { new Tuple<ProductTypeEnum, SchDescriptionEnum>(ProductTypeEnum.RemotePC, SchDescriptionEnum.StartsServiceWithDelay), "Starts the RemotePC Service with delay" },
                { new Tuple<ProductTypeEnum, SchDescriptionEnum>(ProductTypeEnum.RemotePC, SchDescriptionEnum.ServiceHealthCheck), "RPCServiceHealthCheck" },
                { new Tuple<ProductTypeEnum, SchDescriptionEnum>(ProductTypeEnum.RemotePC, SchDescriptionEnum.StartsService), "Starts the RemotePC Service" },
                { new Tuple<ProductTypeEnum, SchDescriptionEnum>(ProductTypeEnum.RemotePC, SchDescriptionEnum.AutoUpdate), "Auto Update" },

                { new Tuple<ProductTypeEnum, SchDescriptionEnum>(ProductTypeEnum.RemoteDesktop, SchDescriptionEnum.ServiceMonitor), "ServiceMonitor" },
                { new Tuple<ProductTypeEnum, SchDescriptionEnum>(ProductTypeEnum.RemoteDesktop, SchDescriptionEnum.StartsServiceWithDelay), "Starts the RemoteDesktop Service with delay" },
                { new Tuple<ProductTypeEnum, SchDescriptionEnum>(ProductTypeEnum.RemoteDesktop, SchDescriptionEnum.ServiceHealthCheck), "RPCServiceHealthCheck" },
                { new Tuple<ProductTypeEnum, SchDescriptionEnum>(ProductTypeEnum.RemoteDesktop, SchDescriptionEnum.StartsService), "Starts the RemoteDesktop Service" },
                { new Tuple<ProductTypeEnum, SchDescriptionEnum>(ProductTypeEnum.RemoteDesktop, SchDescriptionEnum.AutoUpdate), "Auto Update" }
            };

            FolderFileNameMapping = new Dictionary<Tuple<ProductTypeEnum, SetupTypeEnum>, string>
            {
                { new Tuple<ProductTypeEnum, SetupTypeEnum>(ProductTypeEnum.RemotePC, SetupTypeEnum.FullSuite), "RemotePC" },
                { new Tuple<ProductTypeEnum, SetupTypeEnum>(ProductTypeEnum.RemotePC, SetupTypeEnum.ViewerOnly), "RemotePC Viewer" },
                { new Tuple<ProductTypeEnum, SetupTypeEnum>(ProductTypeEnum.RemotePC, SetupTypeEnum.Host), "RemotePC Host" },

                { new Tuple<ProductTypeEnum, SetupTypeEnum>(ProductTypeEnum.RemoteDesktop, SetupTypeEnum.FullSuite), "RemoteDesktop Client" },
                { new Tuple<ProductTypeEnum, SetupTypeEnum>(ProductTypeEnum.RemoteDesktop, SetupTypeEnum.ViewerOnly), "RemoteDesktop Viewer" },
                { new Tuple<ProductTypeEnum, SetupTypeEnum>(ProductTypeEnum.RemoteDesktop, SetupTypeEnum.Host), "RemoteDesktop Host" }
            };
        }

        public String GetExeName(ExeNameEnum exeNameType)
        {
            // Tuple compares by its items, so a freshly built key finds the stored entry. For
            // example, with ProductType set to RemoteDesktop, GetExeName(Downloader) builds
            // (RemoteDesktop, Downloader) and returns "RDDownloader". Before Initializemappings
            // runs, or for a product type with no entries, it returns "".
            if(!ExeNameMapping.TryGetValue(new Tuple<ProductTypeEnum, ExeNameEnum>(ProductInfo.ProductType,exeNameType),out String value))
            {
                return "";
            }

            return value;
        }
        
        public String GetDescription(SchDescriptionEnum schDescriptionType)
        {
            // Uses the same lookup pattern as GetExeName. For example, (RemotePC, StartsService)
            // gives "Starts the RemotePC Service"; a missing key gives "".
            if (!SchDescriptionMapping.TryGetValue(new Tuple<ProductTypeEnum, SchDescriptionEnum>(ProductInfo.ProductType, schDescriptionType), out String value))
            {
                return "";
            }

            return value;
        }
        
        public String GetFolderFileName(SetupTypeEnum fileNameType)
        {
            // The key is built from the current ProductType and the given setup type, not from
            // SetupProductKey. For example, RemotePC with ViewerOnly gives "RemotePC Viewer".
            if (!FolderFileNameMapping.TryGetValue(new Tuple<ProductTypeEnum, SetupTypeEnum>(ProductInfo.ProductType, fileNameType), out String value))
            {
                return "";
            }

            return value;
        }
    }
}
