/*
 * Holds a fixed lookup table that turns a product type plus an API endpoint into the full address
 * string used for that endpoint. The table is one public static dictionary, filled once by a
 * collection initializer before its first use, with no methods around it. Callers index it
 * directly with a key built by Tuple.Create. Both product types shown list the same 48 endpoints
 * in the same order, so the second half mirrors the first, with the other product's hosts and some
 * differing paths.
 */
using System;
using System.Collections.Generic;

namespace ObriTo
{
    /// <summary>
    /// Only a holder for the mapping below, and internal by default, so it is visible only inside
    /// this assembly. Values need not be unique: GetRemotePublicIP and GetPublicIP share one
    /// address, as do LoginAPI and Authentication2FAPost. SendErrorReport, Support, BuyNow and
    /// StartFreeTrail have the same value for both product types, yet they are separate entries, so
    /// editing one never changes another. Several values end in '?', '=' or '/', so text
    /// concatenated onto them lands in the query string or the path.
    /// </summary>
    class APIURLS
    {
        /// <summary>
        /// Keys compare by value because Tuple&lt;T1,T2&gt; overrides Equals and GetHashCode, so a
        /// freshly built Tuple.Create(type, endpoint) finds the stored entry. Each key appears once
        /// here. A repeated key in this initializer would make Add throw, and the type's
        /// initializer would then fail on first access. Reading a pair that has no entry through
        /// the indexer throws KeyNotFoundException. So an endpoint added for one product type needs
        /// a matching entry for the other, and any product type beyond these two has no entries at
        /// all.
        /// </summary>
        public static Dictionary<Tuple<ProductTypeEnum, APIEndpoint>, string> APIUrlMapping = new Dictionary<Tuple<ProductTypeEnum, APIEndpoint>, string>
        {
            
            { Tuple.Create(ProductTypeEnum.RemotePC, APIEndpoint.UserType), "https://web1.primary-service.example/rpcnew/api/v2/userType" },
            { Tuple.Create(ProductTypeEnum.RemotePC, APIEndpoint.GetRemotePublicIP), "https://ip.primary-service.example/rpcnew/getRemoteIP" },
            { Tuple.Create(ProductTypeEnum.RemotePC, APIEndpoint.ConfigureClients), "https://web1.primary-service.example/rpcnew/api/config/v1/configureClients" },
            { Tuple.Create(ProductTypeEnum.RemotePC, APIEndpoint.SendErrorReport), "https://webdav.notify-service.example/cgi-bin/Notify_unicode" },
            { Tuple.Create(ProductTypeEnum.RemotePC, APIEndpoint.UpdateHostInfo), "https://web1.primary-service.example/rpcnew/api/v1/update_host_info" }, 
            { Tuple.Create(ProductTypeEnum.RemotePC, APIEndpoint.GetPublicIP), "https://ip.primary-service.example/rpcnew/getRemoteIP" },
            { Tuple.Create(ProductTypeEnum.RemotePC, APIEndpoint.ValidateBackupCloudID), "https://web1.primary-service.example/rpcnew/api/360backup/backup/device" }, 
            { Tuple.Create(ProductTypeEnum.RemotePC, APIEndpoint.RenameHost), "https://web1.primary-service.example/rpcnew/api/v1/computer/rename" }, 
            { Tuple.Create(ProductTypeEnum.RemotePC, APIEndpoint.AddComputer), "https://web1.primary-service.example/rpcnew/api/emailAlerts/computer/added" }, 
            { Tuple.Create(ProductTypeEnum.RemotePC, APIEndpoint.RemoveComputer), "https://web1.primary-service.example/rpcnew/api/emailAlerts/computer/removed" }, 
            { Tuple.Create(ProductTypeEnum.RemotePC, APIEndpoint.RenameComputer), "https://web1.primary-service.example/rpcnew/api/emailAlerts/computer/renamed" }, 
            { Tuple.Create(ProductTypeEnum.RemotePC, APIEndpoint.DisabledComputer), "https://web1.primary-service.example/rpcnew/api/emailAlerts/computer/disabled" }, 
            { Tuple.Create(ProductTypeEnum.RemotePC, APIEndpoint.UninstallComputer), "https://web1.primary-service.example/rpcnew/api/emailAlerts/computer/uninstalled" }, 
            { Tuple.Create(ProductTypeEnum.RemotePC, APIEndpoint.RestartComputer), "https://web1.primary-service.example/rpcnew/api/emailAlerts/computer/restarted" }, 
            { Tuple.Create(ProductTypeEnum.RemotePC, APIEndpoint.MoveComputer), "https://web1.primary-service.example/rpcnew/api/emailAlerts/computer/moved" }, 
            { Tuple.Create(ProductTypeEnum.RemotePC, APIEndpoint.GetPlicyInfo), "https://web1.primary-service.example/rpcnew/api/policy/comp/get/" }, 
            { Tuple.Create(ProductTypeEnum.RemotePC, APIEndpoint.AccountUpgrade), "https://login.primary-service.example/rpcnew/auto?" }, 
            { Tuple.Create(ProductTypeEnum.RemotePC, APIEndpoint.StartFreeTrail), "https://login.secondary-service.example/rpcnew/rdpsignup_app/ft" }, 
            { Tuple.Create(ProductTypeEnum.RemotePC, APIEndpoint.BuyNow), "https://login.secondary-service.example/rpcnew/rdpsignup_app" }, 
            { Tuple.Create(ProductTypeEnum.RemotePC, APIEndpoint.LoginURL), "https://www.primary-service.example/rpcnew/login" }, 
            { Tuple.Create(ProductTypeEnum.RemotePC, APIEndpoint.HelpWindow), "https://www.primary-service.example/help/windows/default.htm" }, 
            { Tuple.Create(ProductTypeEnum.RemotePC, APIEndpoint.GetToken), "https://www.primary-service.example/rpcnew/gettoken" }, 
            { Tuple.Create(ProductTypeEnum.RemotePC, APIEndpoint.GetUserDetails), "https://web1.primary-service.example/rpcnew/api/userType" }, 
            { Tuple.Create(ProductTypeEnum.RemotePC, APIEndpoint.Faq), "https://www.primary-service.example/faq_security.htm#2fa1" }, 
            { Tuple.Create(ProductTypeEnum.RemotePC, APIEndpoint.Login2FAAPI), "https://web1.primary-service.example/rpcnew/api/login/v1/twofa" }, 
            { Tuple.Create(ProductTypeEnum.RemotePC, APIEndpoint.ForgetPassword), "https://www.primary-service.example/rpcnew/forgotPassword" }, 
            { Tuple.Create(ProductTypeEnum.RemotePC, APIEndpoint.SignUp), "https://www.primary-service.example/rpcnew/signup" }, 
            { Tuple.Create(ProductTypeEnum.RemotePC, APIEndpoint.MoreInfo), "https://www.primary-service.example/faq_security#sec8" }, 
            { Tuple.Create(ProductTypeEnum.RemotePC, APIEndpoint.Authentication2FAPost), "https://web1.primary-service.example/rpcnew/api/login/v3/validateLogin" }, 
            { Tuple.Create(ProductTypeEnum.RemotePC, APIEndpoint.HelpToolLink), "https://www.primary-service.example/faq_security.htm#2fa1" }, 
            { Tuple.Create(ProductTypeEnum.RemotePC, APIEndpoint.Faq34), "https://www.primary-service.example/faq.htm#34" }, 
            { Tuple.Create(ProductTypeEnum.RemotePC, APIEndpoint.FetchUserDetails), "https://web1.primary-service.example/rpcnew/api/fetchuserDetails" }, 
            { Tuple.Create(ProductTypeEnum.RemotePC, APIEndpoint.GetOsVersion), "https://web1.primary-service.example/rpcnew/getOSVersion?os=win-new" }, 
            { Tuple.Create(ProductTypeEnum.RemotePC, APIEndpoint.DeleteGroup), "https://www.primary-service.example/rpcnew/api/v1/computer/deleteGroup" }, 
            { Tuple.Create(ProductTypeEnum.RemotePC, APIEndpoint.Upgrade), "https://login.primary-service.example/rpcnew/account?page=upgrade" }, 
            { Tuple.Create(ProductTypeEnum.RemotePC, APIEndpoint.RemoveLastAccessInfo), "https://web1.primary-service.example/rpcnew/api/removeLastAccessInfo" }, 
            { Tuple.Create(ProductTypeEnum.RemotePC, APIEndpoint.CommentsDelete), "https://web1.primary-service.example/rpcnew/api/computer/comment/delete" }, 
            { Tuple.Create(ProductTypeEnum.RemotePC, APIEndpoint.PostComments), "https://web1.primary-service.example/rpcnew/api/computer/addComments" }, 
            { Tuple.Create(ProductTypeEnum.RemotePC, APIEndpoint.OtaRegisterMachine), "https://web1.primary-service.example/rpcnew/api/ota/v1/register" }, 
            { Tuple.Create(ProductTypeEnum.RemotePC, APIEndpoint.OtaCreateRpcAccount), "https://web1.primary-service.example/rpcnew/api/ota/v1/generate" }, 
            { Tuple.Create(ProductTypeEnum.RemotePC, APIEndpoint.AttendedAccessDetails), "https://web1.primary-service.example/rpcnew/api/ota/v2/details" }, 
            { Tuple.Create(ProductTypeEnum.RemotePC, APIEndpoint.GroupNameIdList), "https://web1.primary-service.example/rpcnew/api/v1/computer/groups" }, 
            { Tuple.Create(ProductTypeEnum.RemotePC, APIEndpoint.LoginAPI), "https://web1.primary-service.example/rpcnew/api/login/v3/validateLogin" }, 
            { Tuple.Create(ProductTypeEnum.RemotePC, APIEndpoint.CaptureAppErrorsJsp), "https://web1.primary-service.example/rpcnew/api/captureAppErrors" }, 
            { Tuple.Create(ProductTypeEnum.RemotePC, APIEndpoint.Support), "https://www.secondary-service.example/support" }, 
            { Tuple.Create(ProductTypeEnum.RemotePC, APIEndpoint.GetSSOToken), "https://web1.primary-service.example/rpcnew/api/sso/token?email=" },
            { Tuple.Create(ProductTypeEnum.RemotePC, APIEndpoint.SSOLogin), "https://sso.primary-service.example/rpcnew/api/sso/token/" }, 
            { Tuple.Create(ProductTypeEnum.RemotePC, APIEndpoint.SSOIDP), "https://www.primary-service.example/rpcnew/sso/token/" },
            
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, APIEndpoint.UserType), "https://web1.secondary-service.example/rpcnew/api/v2/userType" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, APIEndpoint.GetRemotePublicIP), "https://ip.secondary-service.example/rpcnew/getRemoteIP" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, APIEndpoint.ConfigureClients), "https://web1.secondary-service.example/rpcnew/api/config/v1/configureClients" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, APIEndpoint.SendErrorReport), "https://webdav.notify-service.example/cgi-bin/Notify_unicode" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, APIEndpoint.UpdateHostInfo), "https://web1.secondary-service.example/rpcnew/api/v1/update_host_info" }, 
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, APIEndpoint.GetPublicIP), "https://ip.secondary-service.example/rpcnew/getRemoteIP" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, APIEndpoint.ValidateBackupCloudID), "https://web1.secondary-service.example/rpcnew/api/360backup/backup/device" }, 
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, APIEndpoint.RenameHost), "https://web1.secondary-service.example/rpcnew/api/v1/computer/rename" }, 
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, APIEndpoint.AddComputer), "https://web1.secondary-service.example/rpcnew/api/emailAlerts/computer/added" }, 
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, APIEndpoint.RemoveComputer), "https://web1.secondary-service.example/rpcnew/api/emailAlerts/computer/removed" }, 
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, APIEndpoint.RenameComputer), "https://web1.secondary-service.example/rpcnew/api/emailAlerts/computer/renamed" }, 
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, APIEndpoint.DisabledComputer), "https://web1.secondary-service.example/rpcnew/api/emailAlerts/computer/disabled" }, 
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, APIEndpoint.UninstallComputer), "https://web1.secondary-service.example/rpcnew/api/emailAlerts/computer/uninstalled" }, 
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, APIEndpoint.RestartComputer), "https://web1.secondary-service.example/rpcnew/api/emailAlerts/computer/restarted" }, 
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, APIEndpoint.MoveComputer), "https://web1.secondary-service.example/rpcnew/api/emailAlerts/computer/moved" }, 
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, APIEndpoint.GetPlicyInfo), "https://web1.secondary-service.example/rpcnew/api/policy/comp/get/" }, 
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, APIEndpoint.AccountUpgrade), "https://login.secondary-service.example/rpcnew/account?page=upgrade" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, APIEndpoint.StartFreeTrail), "https://login.secondary-service.example/rpcnew/rdpsignup_app/ft" }, 
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, APIEndpoint.BuyNow), "https://login.secondary-service.example/rpcnew/rdpsignup_app" }, 
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, APIEndpoint.LoginURL), "https://web.secondary-service.example/rpcnew/login" }, 
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, APIEndpoint.HelpWindow), "https://www.secondary-service.example/help/windows/default.htm" }, 
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, APIEndpoint.GetToken), "https://www.secondary-service.example/rpcnew/gettoken" }, 
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, APIEndpoint.GetUserDetails), "https://web1.secondary-service.example/rpcnew/api/userType" }, 
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, APIEndpoint.Faq), "https://www.secondary-service.example/faq_security.htm#2fa1" }, 
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, APIEndpoint.Login2FAAPI), "https://web1.secondary-service.example/rpcnew/api/login/v1/twofa" }, 
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, APIEndpoint.ForgetPassword), "https://web1.secondary-service.example/rpcnew/forgotPassword" }, 
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, APIEndpoint.SignUp), "https://web.secondary-service.example/rpcnew/rdpsignup" }, 
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, APIEndpoint.MoreInfo), "https://www.secondary-service.example/security-faq#sec8" }, 
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, APIEndpoint.Authentication2FAPost), "https://web1.secondary-service.example/rpcnew/api/login/v3/validateLogin" }, 
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, APIEndpoint.HelpToolLink), "https://www.secondary-service.example/faq_security.htm#2fa1" }, 
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, APIEndpoint.Faq34), "https://www.secondary-service.example/faq.htm#34" }, 
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, APIEndpoint.FetchUserDetails), "https://web1.secondary-service.example/rpcnew/api/fetchuserDetails" }, 
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, APIEndpoint.GetOsVersion), "https://web1.secondary-service.example/rpcnew/getOSVersion?os=win-new" }, 
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, APIEndpoint.DeleteGroup), "https://www.secondary-service.example/rpcnew/api/v1/computer/deleteGroup" }, 
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, APIEndpoint.Upgrade), "https://login.secondary-service.example/rpcnew/account?page=upgrade" }, 
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, APIEndpoint.RemoveLastAccessInfo), "https://web1.secondary-service.example/rpcnew/api/removeLastAccessInfo" }, 
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, APIEndpoint.CommentsDelete), "https://web1.secondary-service.example/rpcnew/api/computer/comment/delete" }, 
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, APIEndpoint.PostComments), "https://web1.secondary-service.example/rpcnew/api/computer/addComments" }, 
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, APIEndpoint.OtaRegisterMachine), "https://web1.secondary-service.example/rpcnew/api/ota/v1/register" }, 
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, APIEndpoint.OtaCreateRpcAccount), "https://web1.secondary-service.example/rpcnew/api/ota/v1/generate" }, 
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, APIEndpoint.AttendedAccessDetails), "https://web1.secondary-service.example/rpcnew/api/ota/v2/details" }, 
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, APIEndpoint.GroupNameIdList), "https://web1.secondary-service.example/rpcnew/api/v1/computer/groups" }, 
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, APIEndpoint.LoginAPI), "https://web1.secondary-service.example/rpcnew/api/login/v3/validateLogin" }, 
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, APIEndpoint.CaptureAppErrorsJsp), "https://web1.secondary-service.example/rpcnew/api/captureAppErrors" }, 
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, APIEndpoint.Support), "https://www.secondary-service.example/support" }, 
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, APIEndpoint.GetSSOToken), "https://web1.secondary-service.example/rpcnew/api/sso/token?email=" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, APIEndpoint.SSOLogin), "https://sso.secondary-service.example/rpcnew/api/sso/token/" }, 
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, APIEndpoint.SSOIDP), "https://web1.secondary-service.example/rpcnew/sso/token/" }

        };
    }
}
