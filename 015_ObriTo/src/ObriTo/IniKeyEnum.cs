/*
 * Lists two INI key names, with VersionNumberBelowLogo at 0 and VersionAbout at 1.
 */
namespace ObriTo
{
    public enum IniKeyEnum
    {
        VersionNumberBelowLogo,
        VersionAbout,
    };
}
