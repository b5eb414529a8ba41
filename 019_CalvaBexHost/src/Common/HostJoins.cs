namespace CalvaBex.Common
{
    /// <summary>018's LogWriter (Performance Host logs: %ProgramData%\...\Logs\&lt;exe name&gt;.log) under the name the host calls.</summary>
    public class LogWriter : RPCPerformanceDownloader.LogWriter
    {
    }

    /// <summary>The viewer's CredentialManager under the name the host calls (Instance, encode).</summary>
    public class CredentialManager : GalviRio.CredentialManager
    {
    }
}
