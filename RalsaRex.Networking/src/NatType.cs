/*
 * Declares NatType, whose only member is Unknown.
 */
namespace RalsaRex.Networking
{
    public enum NatType
    {
        Unknown
    }
}
