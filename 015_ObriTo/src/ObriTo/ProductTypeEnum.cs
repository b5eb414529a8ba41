/*
 * Lists two product types, numbered 0 and 1 in declaration order.
 */
namespace ObriTo
{
    public enum ProductTypeEnum
    {
        RemotePC,
        RemoteDesktop
    };
}
