/*
 * Defines one named constant, VersionNumberBelowLogo, whose integer value is 0.
 */
namespace RPCDownloader
{
    public enum IniKeyEnum
    {
        VersionNumberBelowLogo = 0,
    }
}
