using RPCViewerDnDUtility.CommonClasses;

namespace BranoVo
{
    /// <summary>
    /// The host's own unicode settings (resume paths of partial transfers), FTHostConfig.ini.
    /// </summary>
    public class ConfigurationIniFileForUnicode : IniFileForUnicode
    {
        private static readonly ConfigurationIniFileForUnicode instance = new ConfigurationIniFileForUnicode();

        private ConfigurationIniFileForUnicode() : base("FTHostConfig.ini")
        {
        }

        public static ConfigurationIniFileForUnicode GetInstance
        {
            get { return instance; }
        }
    }
}
