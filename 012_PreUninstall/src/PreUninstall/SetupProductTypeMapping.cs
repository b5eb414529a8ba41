/*
 * A lazily created singleton that holds two lookup tables: one from product type and executable
 * kind to an executable base name, and one from product type and setup type to a folder name. Both
 * tables are empty until Initializemappings runs. Each lookup reads ProductInfo.ProductType at the
 * moment it is called, and returns "" when no entry matches.
 */
using System;
using System.Collections.Generic;

namespace PreUninstall
{
    class SetupProductTypeMapping
    {
        /// <summary>
        /// This lock guards only the creation of the instance, not the later filling or reading of
        /// the dictionaries.
        /// </summary>
        private static object _lockSetupProductTypeMappingObject = new object();
        /// <summary>
        /// A public field, so callers can replace the dictionary. It stays empty until
        /// Initializemappings is called.
        /// </summary>
        public Dictionary<Tuple<ProductTypeEnum, ExeNameEnum>, string> ExeNameMapping = new Dictionary<Tuple<ProductTypeEnum, ExeNameEnum>, string>();
        public Dictionary<Tuple<ProductTypeEnum, SetupTypeEnum>, string> FolderFileNameMapping = new Dictionary<Tuple<ProductTypeEnum, SetupTypeEnum>, string>();
        /// <summary>
        /// Set only once, when the instance is first created, and ordered (setup, product), the
        /// reverse of the FolderFileNameMapping key.
        /// </summary>
        public static Tuple<SetupTypeEnum, ProductTypeEnum> SetupProductKey;
        private static SetupProductTypeMapping instance = null;
        public static SetupProductTypeMapping GetInstance
        {
            get
            {
                // The outer check skips the lock once the instance exists. The inner check stops a
                // thread that was waiting on the lock from creating a second instance.
                if (instance == null)
                {
                    lock (_lockSetupProductTypeMappingObject)
                    {
                        if (instance == null)
                        {
                            // ProductInfo is read here, so its values must be set before the first
                            // call to GetInstance.
                            SetupProductKey = Tuple.Create(ProductInfo.SetupType, ProductInfo.ProductType);
                            // The constructor does not fill the tables, so callers must call
                            // Initializemappings before any lookup.
                            instance = new SetupProductTypeMapping();

                        }
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// Each call replaces both dictionaries with new ones, discarding any entries added to them
        /// earlier. The method takes no lock.
        /// </summary>
        public void Initializemappings()
        {
            // Printer maps to "RemotePCPrinter" for both RemotePC and RemoteDesktop.
            ExeNameMapping = new Dictionary<Tuple<ProductTypeEnum, ExeNameEnum>, string>()
            {

                 {Tuple.Create(ProductTypeEnum.RemotePC,ExeNameEnum.CodecEngine),"RPCCodecEngine"},
                 {Tuple.Create(ProductTypeEnum.RemotePC,ExeNameEnum.CoreViewer),"RPCCoreViewer"},
                 {Tuple.Create(ProductTypeEnum.RemotePC,ExeNameEnum.FileTransfer),"ObbeZa"},
                 {Tuple.Create(ProductTypeEnum.RemotePC,ExeNameEnum.CommandLine),"RPCCmdViewer"},
                 {Tuple.Create(ProductTypeEnum.RemotePC,ExeNameEnum.DesktopShortcut),"RemotePCShortcut"},
                 {Tuple.Create(ProductTypeEnum.RemotePC,ExeNameEnum.CodecChat),"Chat"},
                 {Tuple.Create(ProductTypeEnum.RemotePC,ExeNameEnum.Printer),"RemotePCPrinter"},
                 {Tuple.Create(ProductTypeEnum.RemotePC,ExeNameEnum.FullUI),"RemotePCUI"},
                 {Tuple.Create(ProductTypeEnum.RemotePC,ExeNameEnum.ViewerUI),"RemotePCViewerUI"},
                 {Tuple.Create(ProductTypeEnum.RemotePC,ExeNameEnum.RegularHostUI),"RemotePCHostUI"},
                 {Tuple.Create(ProductTypeEnum.RemotePC,ExeNameEnum.HostUI),"RemotePCUIU"},


                 {Tuple.Create(ProductTypeEnum.RemoteDesktop,ExeNameEnum.CodecEngine),"RemoteDesktopCodecEngine"},
                 {Tuple.Create(ProductTypeEnum.RemoteDesktop,ExeNameEnum.CoreViewer),"RemoteDesktopClient"},
                 {Tuple.Create(ProductTypeEnum.RemoteDesktop,ExeNameEnum.FileTransfer),"RDFTViewer"},
                 {Tuple.Create(ProductTypeEnum.RemoteDesktop,ExeNameEnum.CommandLine),"RDCmdViewer"},
                 {Tuple.Create(ProductTypeEnum.RemoteDesktop,ExeNameEnum.DesktopShortcut),"RDShortcut"},
                 {Tuple.Create(ProductTypeEnum.RemoteDesktop,ExeNameEnum.CodecChat),"RDChat"},
                 {Tuple.Create(ProductTypeEnum.RemoteDesktop,ExeNameEnum.Printer),"RemotePCPrinter"},
                 {Tuple.Create(ProductTypeEnum.RemoteDesktop,ExeNameEnum.FullUI),"RemoteDesktopUI"},
                 {Tuple.Create(ProductTypeEnum.RemoteDesktop,ExeNameEnum.ViewerUI),"RemoteDesktopViewerUI"},
                 {Tuple.Create(ProductTypeEnum.RemoteDesktop,ExeNameEnum.RegularHostUI),"RemoteDesktopHostUI"},
                 {Tuple.Create(ProductTypeEnum.RemoteDesktop,ExeNameEnum.HostUI),"RemoteDesktopUIU"}
            };

            FolderFileNameMapping = new Dictionary<Tuple<ProductTypeEnum, SetupTypeEnum>, string>()
            {
                {Tuple.Create(ProductTypeEnum.RemotePC,SetupTypeEnum.FullSuite),"RemotePC"},
                {Tuple.Create(ProductTypeEnum.RemotePC,SetupTypeEnum.ViewerOnly),"RemotePC Viewer"},
                {Tuple.Create(ProductTypeEnum.RemotePC,SetupTypeEnum.Host) ,"RemotePC Host"},

                {Tuple.Create(ProductTypeEnum.RemoteDesktop,SetupTypeEnum.FullSuite),"RemoteDesktop Client"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop,SetupTypeEnum.ViewerOnly),"RemoteDesktop Viewer"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop,SetupTypeEnum.Host),"RemoteDesktop Host"},

                {Tuple.Create(ProductTypeEnum.Mirror,SetupTypeEnum.Host),"Mirror Remote Access"},
            };

        }


        /// <summary>
        /// Builds the key from the current ProductInfo.ProductType. For example, RemoteDesktop with
        /// CoreViewer returns "RemoteDesktopClient".
        /// </summary>
        public string GetExeName(ExeNameEnum exeNameType)
        {
            string exeName;
            if (!ExeNameMapping.TryGetValue(Tuple.Create(ProductInfo.ProductType, exeNameType), out exeName))
            {
                // Returns an empty string rather than null or an exception, for instance when the
                // product is Mirror or Initializemappings has not run.
                return "";
            }
            return exeName;
        }

        /// <summary>
        /// For example, Mirror with Host returns "Mirror Remote Access", while Mirror with
        /// ViewerOnly finds no entry and returns "".
        /// </summary>
        public string GetFolderFileName(SetupTypeEnum fileNameType)
        {
            string fileName;
            if (!FolderFileNameMapping.TryGetValue(Tuple.Create(ProductInfo.ProductType, fileNameType), out fileName))
            {
                return "";
            }
            return fileName;
        }
    }
}
