/*
 * Keys for the web pages and service endpoints the app reaches. They run from login, signup and
 * help pages to data calls for host info, computer email alerts, policies, tokens, deployments and
 * error-report uploads.
 */
namespace ObriTo
{
  public enum WebUrlEnum
  { WebLoginPage, AccountUpgradePage, SignUpPage, TwoFAAHelpPage, ContactSupportPage, HelpSupportPage, ForgotPasswordPage, PersonaleKeyHelpPage,
    AttenedPage, ProductCode,UserTypeData,ConfigureClients, SendErrorReportPage,UpdateHostInfoData,GetPublicIPData, GetRemotePublicIPData,
    ValidateBackupCloudIDData,RenameBackupHostData,AddComputerEmailAlertsData,RemoveComputerEmailAlertsData,RenameComputerEmailAlertsData,DisabledComputerEmailAlertsData,
    MoveComputerEmailAlertsData,GetPolicyInfoData,ValidateUnlockSettings,GetTokenData,AuthenticateURL_post,AuthenticateURLAll_post,UpdateHostInfoSanitizeUrl_post,
    CaptureAppErrorsJSP, GetDeployementDetailsData, GetDeployementOldDetailsData, GetUserDetailsData,GetProductVersionDetailsData,E2url,ErrorReportStorageAuthtoken,ErrorReportPreSignedURL}
}
