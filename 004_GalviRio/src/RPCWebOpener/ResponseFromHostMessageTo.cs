/*
 * Feature tags numbered 0 to 9, with Default as 0 and scheduler variants as 5 to 8.
 */
namespace RPCWebOpener
{
    public enum ResponseFromHostMessageTo
    {
        Default = 0,
        PerformanceConnection = 1,
        FileTransfer = 2,
        WhiteBoard = 3,
        Chat = 4,
        SchedulerConnection = 5,
        SchedulerFileTransfer = 6,
        SchedulerCommandLine = 7,
        SchedulerVideoChat = 8,
        SendTo = 9
    }
}
