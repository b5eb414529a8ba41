using System;
using System.Collections.Generic;

namespace EvleLia
{
    /// <summary>
    /// Folder names of the current ProductInfo.ProductType that the error-report zip collects.
    /// </summary>
    internal class SetupProductTypeMapping
    {
        private static object _lockSetupProductTypeMappingObject = new object();
        private static SetupProductTypeMapping instance = null;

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
                            instance = new SetupProductTypeMapping();
                        }
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// Returns "" when the product has no entry for that name.
        /// </summary>
        public string GetFolderFileName(FolderFileNameEnum folderfileNameType)
        {
            string folderfileName;
            if (!FolderFileNameMapping.TryGetValue(Tuple.Create(ProductInfo.ProductType, folderfileNameType), out folderfileName))
                return "";

            return folderfileName;
        }

        //Use the Product Type mapping as key, the value will be respective file and folder name
        public Dictionary<Tuple<ProductTypeEnum, FolderFileNameEnum>, string> FolderFileNameMapping = new Dictionary<Tuple<ProductTypeEnum, FolderFileNameEnum>, string>()
            {   {Tuple.Create(ProductTypeEnum.RemotePC, FolderFileNameEnum.PerformanceDisplayFolder), "CalvaBex Performance"},
                {Tuple.Create(ProductTypeEnum.RemotePC, FolderFileNameEnum.PerformanceDNDLogFolder), "CalvaBex Performance"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, FolderFileNameEnum.PerformanceDisplayFolder), "Performance"},
                {Tuple.Create(ProductTypeEnum.RemoteDesktop, FolderFileNameEnum.PerformanceDNDLogFolder), "RemoteDesktop Performance Logs"},
                {Tuple.Create(ProductTypeEnum.Mirror, FolderFileNameEnum.PerformanceDisplayFolder), "CalvaBex Performance"},
                {Tuple.Create(ProductTypeEnum.Mirror, FolderFileNameEnum.PerformanceDNDLogFolder), "CalvaBex Performance"}
            };
    }
}
