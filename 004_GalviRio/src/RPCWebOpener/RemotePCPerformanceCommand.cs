using System.Linq;

namespace RPCWebOpener
{
    /// <summary>
    /// Values are fixed numbers starting at 1017, so renumbering or inserting a member shifts every
    /// later command and breaks callers that send the raw number.
    /// </summary>
    public enum RemotePCPerformanceCommand
    {
        
        // WPF Launcher enumerations start from 1017
        ConnectToHost = 1017,       /*In_xmlLaunchUrl Example: Websocket,[IP address],[uuid],[deviceName] */
        /// <summary>
        /// ExitApp takes no launch arguments, unlike the connect commands around it.
        /// </summary>
        ExitApp = 1018,             /*Exit launcher application*/
        ConnectToChat = 1019,       /*In_xmlLaunchUrl Example: Websocket,[IP address],[uuid],[deviceName] */
        ConnectToFTU = 1020,        /*In_xmlLaunchUrl Example: Websocket,[IP address],[uuid],[deviceName]*/
        Restart = 1021,             /*Restart the launcher application*/

        /*Restart the launcher application with codec running in safemode*/
        /*In_xmlLaunchUrl Example: Codec1.cpcf='<UNIQUE_USER_ID_HERE>'*/
        RestartSafeMode = 1022,     
        
        //cancel connection, stop IOService
        CancelConnection = 1023,

        /*Send error log to CPWeb server, which will forward the error to developer's email*/
        /*In_xmlLaunchUrl Example: Codec1.logType = [error]CPMVW-0011,[error]CPMVW-0013*/
        /*In_xmlLaunchUrl format: Codec<ID>.logType = [<valid error code>], ...*/
        SendErrorReport = 1024,

        /// <summary>
        /// Appended last so existing values keep their numbers; new commands should continue from
        /// 1026.
        /// </summary>
        CancelFTConnection = 1025, //cancel file transfer connection, stop IOService
    };
}
