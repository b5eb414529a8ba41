/*
 * Maps each pair of product type and helper call to the web address for that call, and GetUrl
 * picks the entry for the product type that App set at startup.
 */
using System;
using System.Collections.Generic;

namespace ViewerHostKeyPopup
{
    public enum WebUrlEnum { RestartComputerEmailAlerts, ProxyList }

    /// <summary>
    /// The web addresses of the popup's helper calls, per product.
    /// </summary>
    public static class APIURLS
    {
        /// <summary>
        /// Tuple compares by value, so the new Tuple that GetUrl builds finds its entry. Both
        /// product types carry both calls.
        /// </summary>
        public static Dictionary<Tuple<ProductTypeEnum, WebUrlEnum>, string> APIUrlMapping = new Dictionary<Tuple<ProductTypeEnum, WebUrlEnum>, string>()
        {
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.RestartComputerEmailAlerts), "https://web1.calvabex.example/rpcnew/api/emailAlerts/computer/restarted" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.ProxyList), "https://web1.calvabex.example/rpcnew/api/proxy/list" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.RestartComputerEmailAlerts), "https://web1.connecthub.example/rpcnew/api/emailAlerts/computer/restarted" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.ProxyList), "https://web1.connecthub.example/rpcnew/api/proxy/list" },
        };

        public static string GetUrl(WebUrlEnum url)
        {
            // A pair with no entry throws KeyNotFoundException. GetUrl(ProxyList) under the
            // default product type returns the second address above.
            return APIUrlMapping[Tuple.Create(ProductInfo.ProductType, url)];
        }
    }
}
