namespace ViewerHostKeyPopup
{
    /// <summary>
    /// The popup's command line, read into the members that App hands to MainWindow:
    ///   ViewerHostKeyPopup.exe &lt;command&gt; [HostDesc] [-user name] [-hostmac id] [-perfmac id] [-topic viewer_pt] [-instant] [-alwayson] [-web]
    ///   ViewerHostKeyPopup.exe &lt;session logger command&gt; &lt;session JSON&gt;
    /// Commands: 1, 2, 3, applaunch_vhk (personal key), 11 (host asks for authentication), 7, 8, 9 (log off, restart,
    /// safe-mode restart after a countdown), 12 (proxy ping), 13 (Windows credentials), 14 (safe-boot key),
    /// and App's MACHINE_RESTART, MACHINE_RESTART_SAFE_MODE and session logger names.
    /// </summary>
    public class CommandLine
    {
        public string cmdvalue = string.Empty;
        public string HostDesc = string.Empty;
        public string user = string.Empty;
        public string hostMacID = string.Empty;
        public string MacIdForPerformanceCodec = string.Empty;
        public string log_proxy_topic = string.Empty;
        public string strUnattendedSessionStartInfo = string.Empty;
        public string strHelpdeskSessionStartInfo = string.Empty;
        public string strAttendedSessionStartInfo = string.Empty;
        public string strSessionEndInfo = string.Empty;
        public bool bInstant, bAlwaysOn, bLaunchForWeb, bWriteInJson;

        public static CommandLine Parse(string[] args)
        {
            CommandLine cmd = new CommandLine();
            if (args.Length == 0)
                return cmd;
            cmd.cmdvalue = args[0].Trim();
            for (int i = 1; i < args.Length; i++)
            {
                string next = i + 1 < args.Length ? args[i + 1] : string.Empty;
                switch (args[i].ToLowerInvariant())
                {
                    case "-instant": cmd.bInstant = true; break;
                    case "-alwayson": cmd.bAlwaysOn = true; break;
                    case "-web": cmd.bLaunchForWeb = true; break;
                    case "-user": cmd.user = next; i++; break;
                    case "-hostmac": cmd.hostMacID = next; i++; break;
                    case "-perfmac": cmd.MacIdForPerformanceCodec = next; cmd.bWriteInJson = next.Length > 0; i++; break;
                    case "-topic": cmd.log_proxy_topic = next; i++; break;
                    default:
                        if (i == 1)
                            cmd.SetValue(args[i]);
                        break;
                }
            }
            return cmd;
        }

        void SetValue(string value)
        {
            switch (cmdvalue)
            {
                case App.SESSION_LOGGER: strUnattendedSessionStartInfo = value; break;
                case App.HD_SESSION_LOGGER: strHelpdeskSessionStartInfo = value; break;
                case App.OTA_SESSION_LOGGER: strAttendedSessionStartInfo = value; break;
                case App.END_SESSION_LOGGER:
                case App.HD_SESSIONEND_LOGGER:
                case App.OTA_SESSIONEND_LOGGER: strSessionEndInfo = value; break;
                default: HostDesc = value; break;
            }
        }
    }
}
