/*
 * Maps each pair of a product kind and a web endpoint kind to the URL text that pair uses, in one
 * static lookup table. The table is built once by the class's static initializer, before its first
 * use, and callers then read the URL for their pair. Because the key is a Tuple, lookups compare
 * the two enum values rather than the tuple instance, so a fresh Tuple.Create(product, endpoint)
 * finds the stored entry. Some values end in a separator such as "?", "=", "/" or "&", so text a
 * caller appends becomes the query or last path segment.
 */
using System;
using System.Collections.Generic;

namespace GalviRio
{
    /// <summary>
    /// Holds no instance state; all use goes through the static table below, so nothing here needs
    /// to be constructed.
    /// </summary>
    public class APIURLS
    {
        /// <summary>
        /// The collection initializer adds each pair through Dictionary.Add, so a repeated pair
        /// throws ArgumentException while the type initializes, and every later access to the class
        /// then fails with TypeInitializationException; a new pair must be unique across all three
        /// products. Not every product has every endpoint: Mirror has only
        /// GetDeployementDetailsData and AutoConfigureHost, so reading (Mirror, Login) with the
        /// indexer throws KeyNotFoundException, while TryGetValue returns false. Values are stored
        /// per pair, so PublicIP and OldPublicIP, or the same endpoint under two products, can hold
        /// equal text yet must be edited one by one. The Attended entries are a bare host name with
        /// no scheme. The field is neither readonly nor a read-only collection, so any code can
        /// replace or alter it, and Dictionary allows concurrent reads but not a read during a
        /// write.
        /// </summary>
        public static Dictionary<Tuple<ProductTypeEnum, WebUrlEnum>, string> APIUrlMapping = new Dictionary<Tuple<ProductTypeEnum, WebUrlEnum>, string>()
        {
             { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.Login), "https://web1.launchhub.example/rpcnew/api/login/v3/validateLogin" },
             { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.GetSSOToken), "https://web1.launchhub.example/rpcnew/api/sso/token?email=" },
             { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.SSOIDP), "https://www.launchhub.example/rpcnew/sso/token/" },
             { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.SSOLogin), "https://sso.launchhub.example/rpcnew/api/sso/token/" },
             { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.ThirdPartyLogin), "https://web1.launchhub.example/rpcnew/api/sso/client/build/sso-login-url/" },
             { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.VerifyThirdPartyLogin), "https://sso.launchhub.example/rpcnew/api/sso/client/login/status/" },
             { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.ThirdPartyLoginAbort), "https://sso.launchhub.example/rpcnew/api/sso/client/login/cancel/" },
             { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.TwoFAVerification), "https://web1.launchhub.example/rpcnew/api/login/v1/twofa" },
             { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.TwoFAAHelpPage), "https://www.launchhub.example/faq_security.htm#2fa1" },
             { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.WebLoginPage), "https://www.launchhub.example/rpcnew/login" },
             { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.SignUpPage), "https://www.launchhub.example/rpcnew/signup" },
             { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.AccountUpgradePage), "https://login.launchhub.example/rpcnew/auto?" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.TrustedBanner), "https://www.launchhub.example/faq_security#sec8" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.FreeUserTrail), "https://login.launchhub.example/rpcnew/rdpsignup_app/ft"  },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.BuyNow), "https://login.launchhub.example/rpcnew/auto?"  },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.ResendVerificationEmail), "https://web1.launchhub.example/rpcnew/api/login/v1/resendVerifyEmailLink" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.UserType), "https://web1.launchhub.example/rpcnew/api/v3/userType" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.Groups), "https://web1.launchhub.example/rpcnew/api/v1/computer/groups" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.ScheduleAccess), "https://web1.launchhub.example/rpcnew/api/scheduleaccess/list" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.ScheduleAccessWebLauncher), "https://web1.launchhub.example/rpcnew/api/scheduleaccess/scheduler/get" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.FreeTrialDays), "https://web1.launchhub.example/rpcnew/api/fetchuserDetails" },

            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.AttendedPage), "https://attended.launchhub.example" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.Attended), "attended.launchhub.example" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.AttendedAccess), "https://web1.launchhub.example/rpcnew/api/ota/v2/details" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.PublicIP), "https://ip.launchhub.example/rpcnew/getRemoteIP" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.OldPublicIP), "https://ip.launchhub.example/rpcnew/getRemoteIP" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.GetAllowedIps), "https://web1.launchhub.example/rpcnew/api/ipcontrol/getAllowedIps" },

            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.ContactSupportPage), "https://www.launchhub.example/support" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.HelpSupportPage), "https://www.launchhub.example/help/windows/default.htm" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.ForgotPasswordPage), "https://www.launchhub.example/rpcnew/forgotPassword" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.PersonalKeyHelpPage), "https://www.launchhub.example/faq.htm#34" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.SendErrorReport), "https://webdav.notifyhub.example/cgi-bin/Notify_unicode" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.ConfigureHost), "https://web1.launchhub.example/rpcnew/api/config/v1/configureClients" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.AutoConfigureHost), "https://web1.launchhub.example/rpcnew/api/config/v1/autoConfigureClients" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.DeactivateHostToken), "https://web1.launchhub.example/cgi-bin/rpc/v1/deactivate_machine.cgi" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.UpdateHostInfo), "https://web1.launchhub.example/rpcnew/api/v1/update_host_info" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.RemoveHost), "https://web1.launchhub.example/rpcnew/api/host/remove" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.RemoveHostLastAccessInfo), "https://web1.launchhub.example/rpcnew/api/removeLastAccessInfo" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.ShareHost), "https://web1.launchhub.example/rpcnew/api/computer/share/users" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.UnShareHost), "https://web1.launchhub.example/rpcnew/api/computer/unShare/user" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.UnSharedUsers), "https://web1.launchhub.example/rpcnew/api/computer/shareUnShare/userList" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.MoveComputer), "https://web1.launchhub.example/rpcnew/api/v1/computer/move" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.GetComments), "https://web1.launchhub.example/rpcnew/api/computer/getComments" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.PostComments), "https://web1.launchhub.example/rpcnew/api/computer/addComments" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.PostCommentsDescription), "https://web1.launchhub.example/rpcnew/api/computer/description" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.GetPolicyInfo), "https://web1.launchhub.example/rpcnew/api/policy/comp/get/" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.VideoChat), "https://web1.launchhub.example/rpcnew/api/video/meeting/url" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.CaptureAppErrors), "https://web1.launchhub.example/rpcnew/api/captureAppErrors?" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.ValidateUnlockSettings), "https://web1.launchhub.example/rpcnew/api/login/v2/validate/account" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.AddGroup), "https://web1.launchhub.example/rpcnew/api/v1/computer/addGroup" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.RenameGroup), "https://web1.launchhub.example/rpcnew/api/v1/computer/renameGroup" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.DeleteGroup), "https://web1.launchhub.example/rpcnew/api/v1/computer/deleteGroup" },

            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.AddComputerEmailAlerts), "https://web1.launchhub.example/rpcnew/api/emailAlerts/computer/added" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.RemoveComputerEmailAlerts), "https://web1.launchhub.example/rpcnew/api/emailAlerts/computer/removed" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.RenameComputerEmailAlerts), "https://web1.launchhub.example/rpcnew/api/emailAlerts/computer/renamed" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.DisabledComputerEmailAlerts), "https://web1.launchhub.example/rpcnew/api/emailAlerts/computer/disabled" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.MoveComputerEmailAlerts), "https://web1.launchhub.example/rpcnew/api/emailAlerts/computer/moved" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.UninstallComputerEmailAlerts), "https://web1.launchhub.example/rpcnew/api/emailAlerts/computer/uninstalled" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.RestartComputerEmailAlerts), "https://web1.launchhub.example/rpcnew/api/emailAlerts/computer/restarted" },

            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.BackupPage), "https://login.launchhub.example/rpcnew/login?page=backup&" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.ValidateBackupCloudId), "https://web1.launchhub.example/rpcnew/api/360backup/backup/device" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.RenameBackupHost), "https://web1.launchhub.example/rpcnew/api/v1/computer/rename" },

            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.ErrorReportStorageAuthtoken), "https://web1.launchhub.example/rpcnew/api/storage/token" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.ErrorReportPreSignedURL), "https://web1.launchhub.example/rpcnew/api/storage/presigned-url" },

            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.ShareMyDesktopIDCreation), "https://web1.launchhub.example/rpcnew/api/ota/share/device/v1/generate" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.ShareMyDesktopIDDeletion), "https://web1.launchhub.example/rpcnew/api/ota/share/device/v1/delete" },


             { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.GetDeployementDetailsData), "https://web1.connecthub.example/rpcnew/api/v2/msiUserInfo" },
             { Tuple.Create(ProductTypeEnum.Mirror, WebUrlEnum.GetDeployementDetailsData), "https://web1.launchhub.example/rpcnew/mirror/api/v2/msiUserInfo" },
             { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.GetDeployementDetailsData), "https://web1.launchhub.example/rpcnew/api/v2/msiUserInfo" },


              { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.Login), "https://web1.connecthub.example/rpcnew/api/login/v3/validateLogin" },
              { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.GetSSOToken), "https://web1.connecthub.example/rpcnew/api/sso/token?email=" },
              { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.SSOIDP), "https://web1.connecthub.example/rpcnew/sso/token/" },
              { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.SSOLogin), "https://sso.connecthub.example/rpcnew/api/sso/token/" },
              { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.ThirdPartyLogin), "https://web1.connecthub.example/rpcnew/api/sso/client/build/sso-login-url/" },
              { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.VerifyThirdPartyLogin), "https://sso.connecthub.example/rpcnew/api/sso/client/login/status/" },
              { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.ThirdPartyLoginAbort), "https://sso.connecthub.example/rpcnew/api/sso/client/login/cancel/" },
              { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.TwoFAVerification), "https://web1.connecthub.example/rpcnew/api/login/v1/twofa" },
              { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.TwoFAAHelpPage), "https://www.connecthub.example/faq_security.htm#2fa1" },
              { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.WebLoginPage), "https://web.connecthub.example/rpcnew/login" },
              { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.SignUpPage), "https://web.connecthub.example/rpcnew/rdpsignup" },
              { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.AccountUpgradePage), "https://web1.connecthub.example/rpcnew/auto?" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.TrustedBanner), "https://www.connecthub.example/security-faq#sec8" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.FreeUserTrail), "https://login.connecthub.example/rpcnew/rdpsignup_app/ft"  },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.BuyNow), "https://login.connecthub.example/rpcnew/rdpsignup_app"  },

            { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.ResendVerificationEmail), "https://web1.connecthub.example/rpcnew/api/login/v1/resendVerifyEmailLink" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.UserType), "https://web1.connecthub.example/rpcnew/api/v3/userType" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.Groups), "https://web1.connecthub.example/rpcnew/api/v1/computer/groups" },
             { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.ScheduleAccess), "https://web1.connecthub.example/rpcnew/api/scheduleaccess/list" },
              { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.ScheduleAccessWebLauncher), "https://web1.connecthub.example/rpcnew/api/scheduleaccess/scheduler/get" },
              { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.FreeTrialDays), "https://web1.connecthub.example/rpcnew/api/fetchuserDetails" },

            { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.AttendedPage), "https://attended.launchhub.example" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.Attended), "attended.launchhub.example" },
             { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.AttendedAccess), "https://web1.connecthub.example/rpcnew/api/ota/v2/details" },
              { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.PublicIP), "https://ip.connecthub.example/rpcnew/getRemoteIP" },
              { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.OldPublicIP), "https://ip.connecthub.example/rpcnew/getRemoteIP" },
              { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.GetAllowedIps), "https://web1.connecthub.example/rpcnew/api/ipcontrol/getAllowedIps" },

              { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.ContactSupportPage), "https://www.connecthub.example/support" },
              { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.HelpSupportPage), "https://www.connecthub.example/help/windows/default.htm" },
              { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.ForgotPasswordPage), "https://web1.connecthub.example/rpcnew/forgotPassword" },
              { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.PersonalKeyHelpPage), "https://www.connecthub.example/faq.htm#34" },
              { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.SendErrorReport), "https://webdav.notifyhub.example/cgi-bin/Notify_unicode" },
              { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.ConfigureHost), "https://web1.connecthub.example/rpcnew/api/config/v1/configureClients" },
              { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.AutoConfigureHost), "https://web1.connecthub.example/rpcnew/api/config/v1/autoConfigureClients" },
              { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.DeactivateHostToken), "https://web1.connecthub.example/cgi-bin/rpc/v1/deactivate_machine.cgi" },
              { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.UpdateHostInfo), "https://web1.connecthub.example/rpcnew/api/v1/update_host_info" },
              { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.RemoveHost), "https://web1.connecthub.example/rpcnew/api/host/remove" },
              { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.RemoveHostLastAccessInfo), "https://web1.connecthub.example/rpcnew/api/removeLastAccessInfo" },
              { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.ShareHost), "https://web1.connecthub.example/rpcnew/api/computer/share/users" },
              { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.UnShareHost), "https://web1.connecthub.example/rpcnew/api/computer/unShare/user" },
              { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.UnSharedUsers), "https://web1.connecthub.example/rpcnew/api/computer/shareUnShare/userList" },
              { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.MoveComputer), "https://web1.connecthub.example/rpcnew/api/v1/computer/move" },
              { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.GetComments), "https://web1.connecthub.example/rpcnew/api/computer/getComments" },
              { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.PostComments), "https://web1.connecthub.example/rpcnew/api/computer/addComments" },
              { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.PostCommentsDescription), "https://web1.connecthub.example/rpcnew/api/computer/description" },
              { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.GetPolicyInfo), "https://web1.connecthub.example/rpcnew/api/policy/comp/get/" },
              { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.VideoChat), "https://web1.connecthub.example/rpcnew/api/video/meeting/url" },
              { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.CaptureAppErrors), "https://web1.launchhub.example/rpcnew/api/captureAppErrors?" },
              { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.ValidateUnlockSettings), "https://web1.launchhub.example/rpcnew/api/login/v2/validate/account" },
             { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.AddGroup), "https://web1.connecthub.example/rpcnew/api/v1/computer/addGroup" },
             { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.RenameGroup), "https://web1.connecthub.example/rpcnew/api/v1/computer/renameGroup" },
             { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.DeleteGroup), "https://web1.connecthub.example/rpcnew/api/v1/computer/deleteGroup" },

             { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.AddComputerEmailAlerts), "https://web1.connecthub.example/rpcnew/api/emailAlerts/computer/added" },
             { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.RemoveComputerEmailAlerts), "https://web1.connecthub.example/rpcnew/api/emailAlerts/computer/removed" },
             { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.RenameComputerEmailAlerts), "https://web1.connecthub.example/rpcnew/api/emailAlerts/computer/renamed" },
              { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.DisabledComputerEmailAlerts), "https://web1.connecthub.example/rpcnew/api/emailAlerts/computer/disabled" },
              { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.MoveComputerEmailAlerts), "https://web1.connecthub.example/rpcnew/api/emailAlerts/computer/moved" },
              { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.UninstallComputerEmailAlerts), "https://web1.connecthub.example/rpcnew/api/emailAlerts/computer/uninstalled" },
              { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.RestartComputerEmailAlerts), "https://web1.connecthub.example/rpcnew/api/emailAlerts/computer/restarted" },

              { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.BackupPage), "https://login.connecthub.example/rpcnew/login?page=backup&" },
              { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.ValidateBackupCloudId), "https://web1.connecthub.example/rpcnew/api/360backup/backup/device" },
              { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.RenameBackupHost), "https://web1.connecthub.example/rpcnew/api/v1/computer/rename" },

             { Tuple.Create(ProductTypeEnum.Mirror, WebUrlEnum.AutoConfigureHost), "https://web1.launchhub.example/rpcnew/mirror/api/v1/autoConfigure" },
        };
    }
}
