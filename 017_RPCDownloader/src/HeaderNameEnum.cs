/*
 * Defines a single named constant, Performance, whose integer value is 0.
 */
namespace RPCDownloader
{
    public enum HeaderNameEnum
    {
        Performance = 0,
    }
}
