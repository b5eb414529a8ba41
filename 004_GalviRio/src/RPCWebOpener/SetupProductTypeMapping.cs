/*
 * Looks up web API addresses, executable names and install folder names for the current product.
 * Each lookup uses a key made of a product type and an item. One shared instance comes from
 * GetInstance. Initializemappings must run before any lookup, since until then the tables are
 * empty and every Get method returns an empty string. Each Get method pairs the item with
 * ProductInfo.ProductType as it stands at call time, so the results follow whatever product the
 * launcher has set.
 */
using System;
using System.Collections.Generic;

namespace RPCWebOpener
{
    /// <summary>
    /// GetExeName turns each of these values into the file name for the current product type.
    /// </summary>
    public enum ExeNameEnum
    {
        Launcher,
        CoreViewer,
        CodecEngine,
        FTViewer,
        Chat
    }

    internal class SetupProductTypeMapping
    {
        /// <summary>
        /// This lock guards only the first creation of the shared instance.
        /// </summary>
        private static object _lockSetupProductTypeMappingObject = new object();

        private static SetupProductTypeMapping instance = null;

        /// <summary>
        /// Tuple keys compare by value, so a Tuple.Create built at lookup time finds the entry
        /// added in Initializemappings.
        /// </summary>
        public Dictionary<Tuple<ProductTypeEnum, ExeNameEnum>, string> ExeNameMapping = new Dictionary<Tuple<ProductTypeEnum, ExeNameEnum>, string>();

        public Dictionary<Tuple<ProductTypeEnum, SetupTypeEnum>, string> FolderFileNameMapping = new Dictionary<Tuple<ProductTypeEnum, SetupTypeEnum>, string>();

        public Dictionary<Tuple<ProductTypeEnum, WebUrlEnum>, string> APIUrlMapping = new Dictionary<Tuple<ProductTypeEnum, WebUrlEnum>, string>();

        public static SetupProductTypeMapping GetInstance
        {
            get
            {
                // The outer check skips the lock once the instance exists. The inner check stops
                // two threads that both saw null from each creating an instance.
                if (instance == null)
                {
                    lock (_lockSetupProductTypeMappingObject)
                    {
                        if (instance == null)
                            instance = new SetupProductTypeMapping();
                    }
                }
                return instance;
            }
        }

        public void Initializemappings()
        {
            // Each table is replaced whole, not added to, so calling this again resets it to
            // exactly these entries. Both product types get the same five URL kinds.
            APIUrlMapping = new Dictionary<Tuple<ProductTypeEnum, WebUrlEnum>, string>()
            {
                {Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.GetHostInfoUrl), "https://web1.launchhub.example/rpcnew/api/v1/weblauncher/hostinfo"},
                {Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.GetUserInfoUrl), "https://web1.launchhub.example/rpcnew/api/v1/weblauncher/userinfo"},
                {Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.GetRemoteIPUrl), "https://ip.launchhub.example/rpcnew/getRemoteIP"},
                {Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.Faq), "https://www.launchhub.example/faq.htm"},
                {Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.GetSchedulerUrl), "https://web1.launchhub.example/rpcnew/api/scheduleaccess/scheduler/get"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.GetHostInfoUrl), "https://web1.connecthub.example/rpcnew/api/v1/weblauncher/hostinfo"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.GetUserInfoUrl), "https://web1.connecthub.example/rpcnew/api/v1/weblauncher/userinfo"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.GetRemoteIPUrl), "https://ip.connecthub.example/rpcnew/getRemoteIP"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.Faq), "https://www.connecthub.example/faq.htm"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.GetSchedulerUrl), "https://web1.connecthub.example/rpcnew/api/scheduleaccess/scheduler/get"},
            };

            // Each of the two product types has one name for each of the five ExeNameEnum values,
            // so GetExeName finds an entry for either type.
            ExeNameMapping = new Dictionary<Tuple<ProductTypeEnum, ExeNameEnum>, string>()
            {
                {Tuple.Create(ProductTypeEnum.RemotePC, ExeNameEnum.Launcher), "ZaldaRio.exe"},
                {Tuple.Create(ProductTypeEnum.RemotePC, ExeNameEnum.CoreViewer), "RPCCoreViewer.exe"},
                {Tuple.Create(ProductTypeEnum.RemotePC, ExeNameEnum.CodecEngine), "RPCCodecEngine.exe"},
                {Tuple.Create(ProductTypeEnum.RemotePC, ExeNameEnum.FTViewer), "ObbeZa.exe"},
                {Tuple.Create(ProductTypeEnum.RemotePC, ExeNameEnum.Chat), "RPCChat.exe"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.Launcher), "RemoteDesktopLauncher.exe"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.CoreViewer), "RemoteDesktopViewer.exe"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.CodecEngine), "RemoteDesktopCodecEngine.exe"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.FTViewer), "RDFTViewer.exe"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.Chat), "RDChat.exe"},
            };

            // Only three setup types are mapped for each product, so any other SetupTypeEnum value
            // gives an empty string from GetFolderFileName.
            FolderFileNameMapping = new Dictionary<Tuple<ProductTypeEnum, SetupTypeEnum>, string>()
            {
                {Tuple.Create(ProductTypeEnum.RemotePC, SetupTypeEnum.FullSuite), PredefinedElements.REMOTEPC},
                {Tuple.Create(ProductTypeEnum.RemotePC, SetupTypeEnum.ViewerOnly), PredefinedElements.REMOTEPCVIWER},
                {Tuple.Create(ProductTypeEnum.RemotePC, SetupTypeEnum.Host), PredefinedElements.REMOTEPCHOST},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, SetupTypeEnum.FullSuite), "RemoteDesktop Client"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, SetupTypeEnum.ViewerOnly), PredefinedElements.REMOTEDESKTOPVIEWER},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, SetupTypeEnum.Host), PredefinedElements.REMOTEDESKTOPHOST},
            };
        }

        /// <summary>
        /// A missing pair gives an empty string.
        /// </summary>
        public string GetWebUrl(WebUrlEnum urlType)
        {
            string url;
            // For example, with ProductType set to RemoteDesktop and urlType set to Faq, the key
            // (RemoteDesktop, Faq) finds that product's FAQ address. A product type with no rows
            // here returns an empty string.
            if (!APIUrlMapping.TryGetValue(Tuple.Create(ProductInfo.ProductType, urlType), out url))
                return "";
            return url;
        }

        public string GetExeName(ExeNameEnum exeNameType)
        {
            string exeName;
            if (!ExeNameMapping.TryGetValue(Tuple.Create(ProductInfo.ProductType, exeNameType), out exeName))
                return "";
            return exeName;
        }

        public string GetFolderFileName(SetupTypeEnum fileNameType)
        {
            string fileName;
            if (!FolderFileNameMapping.TryGetValue(Tuple.Create(ProductInfo.ProductType, fileNameType), out fileName))
                return "";
            return fileName;
        }

        public string GetApplicationProtocol(ProtocolEnum protocol)
        {
            // The result depends only on ProductInfo.ProductType. RemoteDesktop gets one protocol
            // name and every other product type gets the other.
            return ProductInfo.ProductType == ProductTypeEnum.RemoteDesktop ? "REMOTEDESKTOP7691" : "RemotePC7653";
        }

        public string AppendProductCode()
        {
            // The fragment starts with '&', so it must be appended to a query string that already
            // has at least one parameter. Any product type other than RemoteDesktop gets the rpc
            // code.
            if (ProductInfo.ProductType == ProductTypeEnum.RemoteDesktop)
                return "&productCode=rdp";
            return "&productCode=rpc";
        }
    }
}
