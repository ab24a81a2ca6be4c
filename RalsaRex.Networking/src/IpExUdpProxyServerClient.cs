/*
 * Tracks one remote UDP endpoint seen by IpExUdpProxyServer. Its liveness depends on the time of
 * its last datagram, and it sends through the server's socket.
 */
namespace RalsaRex.Networking {
    using System;
    using System.Net;
    using System.Net.Sockets;

    public class IpExUdpProxyServerClient : IServerClient {
        private bool _connected;

        private IpExUdpProxyServer server;
        private DateTime heartbeat;
        public EndPoint IpEndPoint { get; private set; }

        public IpExUdpProxyServerClient(IpExUdpProxyServer u, Socket s, EndPoint p) {
            _connected = true;
            this.server = u;
            this.IpEndPoint = p;
            this.heartbeat = DateTime.Now;
        }

        public bool Connected {
            get {
                if (_connected) {
                    // True while the last heartbeat is under HEARTBEAT_TIMEOUT seconds old: 14.9 s
                    // gives true and 15 s gives false. After Drop it is false for good.
                    return (DateTime.Now - heartbeat).TotalSeconds < Protocol.HEARTBEAT_TIMEOUT;
                }

                return false;
            }
        }

        public void Heartbeat() {
            heartbeat = DateTime.Now;
        }

        public bool IsConnected() {
            return this.Connected;
        }

        public EndPoint GetIpEndPoint() {
            return IpEndPoint;
        }

        public bool Send(byte[] data, int length) {
            // Sends through the owning server's socket, so false means the server's SendTo failed.
            return server.SendTo(IpEndPoint, data, length);
        }

        public void Drop() {
            _connected = false;
        }
    }
}
