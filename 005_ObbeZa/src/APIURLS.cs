/*
 * Maps each pairing of product type and URL kind to a fixed web address, and resolves a URL kind
 * against the product type read from ProductInfo.ProductType on each call.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Runtime.InteropServices.ComTypes;
using System.Security.Policy;
namespace ObbeZa
{
    public class APIURLS
    {
        /// <summary>
        /// Tuple keys compare by their component values, so a freshly created tuple at lookup finds
        /// its entry; each product has four kinds, and only the LogUpload and UpdateStartTime
        /// addresses end in '?'.
        /// </summary>
        public static Dictionary<Tuple<ProductTypeEnum, WebUrlEnum>, string> APIUrlMapping = new Dictionary<Tuple<ProductTypeEnum, WebUrlEnum>, string>
    {
        {Tuple.Create(ProductTypeEnum.CalvaBex, WebUrlEnum.LogUpload), "https://web1.vendor-one.example/rpcnew/api/v2/filetransfer/logs?" },
        {Tuple.Create(ProductTypeEnum.CalvaBex, WebUrlEnum.UpdateStartTime), "https://web1.vendor-one.example/rpcnew/api/v5/updateStartTime?" },
        {Tuple.Create(ProductTypeEnum.CalvaBex, WebUrlEnum.UpdateEndTime), "https://web1.vendor-one.example/rpcnew/api/v3/updateEndTime" },
        {Tuple.Create(ProductTypeEnum.CalvaBex, WebUrlEnum.HelpLink), "https://www.vendor-one.example/faq.htm#34" },

        {Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.LogUpload), "https://web1.vendor-two.example/rpcnew/api/v2/filetransfer/logs?" },
        {Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.UpdateStartTime), "https://web1.vendor-two.example/rpcnew/api/v5/updateStartTime?" },
        {Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.UpdateEndTime), "https://web1.vendor-two.example/rpcnew/api/v3/updateEndTime" },
        {Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.HelpLink), "https://www.vendor-two.example/faq.htm#34" },
    };

        public static String GetWebUrl(WebUrlEnum urlType)
        {
            string apiUrl;
            // The key is rebuilt from ProductInfo.ProductType on every call, so the result follows
            // that value at call time rather than being cached.
            if (!APIUrlMapping.TryGetValue(Tuple.Create(ProductInfo.ProductType, urlType), out apiUrl))
            {
                // An unmapped product and kind pair yields an empty string, not null or an
                // exception.
                return "";
            }

            return apiUrl;
        }
    }
}
