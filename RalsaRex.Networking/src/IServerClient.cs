/*
 * Contract for a connected peer: liveness checks, its remote endpoint, raw sends and forced
 * disconnect.
 */
using System.Net;

namespace RalsaRex.Networking
{
    public interface IServerClient
    {
        bool Connected { get; }
        void Heartbeat();
        bool IsConnected();
        EndPoint GetIpEndPoint();
        bool Send(byte[] data, int length);
        void Drop();
    }
}
