/*
 * Supplies the product's display name and short code prefix through two static read-only
 * properties. Name follows App.IsRemoteDesktopApp, while Prefix follows the ProductType field. The
 * two agree only if ProductType is set to match that flag before Prefix is read.
 */
namespace ObriTo
{
    public static class ProductInfo
    {
        public static ProductTypeEnum ProductType;
        public static bool IsUpdateJsonFile = false;

        public static string Name
        {
            get
            {
                if (App.IsRemoteDesktopApp)
                {
                    return "RemoteDesktop";
                }
                else
                {
                    return "RemotePC";
                }
            }
        }

        public static string Prefix
        {
            get
            {
                return GetPrefix();
            }
        }

        private static string GetPrefix()
        {
            if (ProductType == ProductTypeEnum.RemotePC)
            {
                return "RPC";
            }
            else if (ProductType == ProductTypeEnum.RemoteDesktop)
            {
                return "RD";
            }
            else
            {
                // Any value other than the two named types falls back to "RPC".
                return "RPC";
            }
        }

    }


}
