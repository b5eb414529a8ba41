/*
 * Shared string constants: ini section and key names, and product, host and viewer display names
 * with their short prefixes. It also holds value names for product versions, support mail
 * addresses, a storage archive file name and an account-creation cutoff.
 */
namespace ObriTo
{
  internal static class PredefinedElements
  {
    public const string RPC_INI_SEC_REGSETTING = @"RegSettings";
    public const string RPC_HOSTDESC = @"Host Description";
    public const string RPC_INI_SEC_GEN = @"General Settings";
    public const string RPC_INI_SEAPERFORMANCE = @"SeaPerformance";
    public const string PERFORMANCE_ZIP_FILE_NAME_IN_S3 = @"remotepc-performance-host-log.zip";
    public const string PERFORMANCE_HostText="Host";
    public const string PERFORMANCE_ViewerText="Viewer";
    public const string REMOTEPC = "RemotePC";
    public const string REMOTEPCVIEWER = "RemotePC Viewer";
    public const string REMOTEPCHOST = "RemotePC Host";
    public const string REMOTEPCREGULARHOST = "RemotePC RegularHost";
    public const string REMOTEPCPREFIX = "RPC";
    public const string REMOTEDESKTOP = "RemoteDesktop";
    public const string REMOTEDESKTOPHOST = "RemoteDesktop Host";
    public const string REMOTEDESKTOPPREFIX = "RD";
    public const string RPC_ACCOUNT_CREATION_DATE = "AccountCreatedDate";
    /// <summary>
    /// Held as yyyy-MM-dd text, so an ordinal comparison with another date string orders correctly
    /// only if that string uses the same format.
    /// </summary>
    public const string RPC_ACCOUNT_CREATION_CUTOFF_DATE = "2025-12-20";
    public const string MIRRORREMOTEACCESS = "Mirror Remote Access";
    /// <summary>
    /// The two products read their version from differently named values.
    /// </summary>
    public const string RPC_PRODUCTION = "ProductVersion";
    public const string RD_PRODUCTION = "ProductDisplayVersion";
    public const string SUPPORT_MAIL_ID = "support@product-one.example";
    public const string RD_SUPPORT_MAIL_ID = "support@product-two.example";
    public const string ID = @"ID";
    public const string RPC_YEK_SEA = @"yeksea";
  }
}
