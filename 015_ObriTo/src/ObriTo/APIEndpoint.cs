/*
 * Declares 59 named endpoint constants with no explicit values, so the compiler numbers them by
 * position, starting from zero.
 */
namespace ObriTo
{
    public enum APIEndpoint
    {
        /// <summary>
        /// UserType is 0 and each later member adds one, ending with BuyNow at 58; inserting,
        /// removing or reordering members renumbers every member after that point, which matters
        /// wherever these values are stored or compared as integers.
        /// </summary>
        UserType,
        GetRemotePublicIP,
        ConfigureClients,
        SendErrorReport,
        UpdateHostInfo,
        GetPublicIP,
        ValidateBackupCloudID,
        RenameHost,
        AddComputer,
        RemoveComputer,
        RenameComputer,
        DisabledComputer,
        UninstallComputer,
        RestartComputer,
        MoveComputer,
        GetPlicyInfo,
        AccountUpgrade,
        LoginURL,
        HelpWindow,
        GetToken,
        AuthenticateUrlPostV1,
        GetUserDetails,
        Faq,
        Login2FAAPI,
        ForgetPassword,
        SignUp,
        MoreInfo,
        Authentication2FAPost,
        HelpToolLink,
        /// <summary>
        /// Faq34 is a separate member from Faq, with the value 29 against Faq's 22.
        /// </summary>
        Faq34,
        FetchUserDetails,
        GetAllowedHostDetails,
        GetOsVersion,
        DeleteGroup,
        Upgrade,
        RemoveLastAccessInfo,
        CommentsDelete, 
        PostComments,
        RegisterHostPost,
        GetInstantAccessDetailsPost,
        OtaRegisterMachine,
        OtaCreateRpcAccount,
        AttendedAccessDetails,
        GetHostList,
        GetP2PServerAddr,
        GroupNameIdList,
        CreationDatePost,
        LoginAPI,
        GetAuthenticateTokenCgi,
        DeleteHostInfoPost,
        GetUserEmailPost,
        CaptureAppErrorsJsp,
        Support,
        DeactivatePreviousToken,
        SSOLogin,
        SSOIDP,
        GetSSOToken,
        StartFreeTrail,
        BuyNow

    }
}
