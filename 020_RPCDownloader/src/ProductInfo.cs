/*
 * Holds the process-wide product and setup type as static fields, and derives the product display
 * name from ProductType. ProductType reads as RemotePC, the enum's zero value, if it is never
 * assigned, so Name is then "RemotePC".
 */
using System.Windows;

namespace RPCDownloader
{
    public static class ProductInfo
    {
        public static ProductTypeEnum ProductType;
        public static SetupTypeEnum SetupType;
        public static string Name
        {
            get
            {
                return GetProductname();
            }
        }

        private static string GetProductname()
        {
            switch (ProductType)
            {
                case ProductTypeEnum.RemotePC:
                    return PredefinedElements.REMOTEPC;
                case ProductTypeEnum.RemoteDesktop:
                    return PredefinedElements.REMOTEDESKTOP;
                // Reached only for a value cast into ProductTypeEnum outside its two members; such
                // values fall back to the RemotePC name.
                default:
                    return PredefinedElements.REMOTEPC;
            }
        }
    }
}
