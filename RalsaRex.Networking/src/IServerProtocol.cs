/*
 * Lists the two transport kinds a server can use, TCP and UDP.
 */
namespace RalsaRex.Networking
{
    public enum IServerProtocol
    {
        TCP,
        UDP
    }
}
