/*
 * Stands in UdpServer's client list for a peer reached through a UdpClient rather than the server
 * socket, so sends use that client's own connected socket. Its liveness is a flag plus a 15-second
 * heartbeat window, which the server refreshes whenever the proxied client delivers traffic.
 */
using System;
using System.Net;

namespace RalsaRex.Networking
{
    public class UdpProxyServerClient : IServerClient
    {
        public EndPoint IpEndPoint { get; private set; }

        public UdpProxyServerClient(UdpClient s, EndPoint p)
        {
            _connected = true;
            client = s;
            IpEndPoint = p;
            heartbeat = DateTime.Now;
        }
        public bool Connected
        {
            get
            {
                if (_connected)
                    return (DateTime.Now - heartbeat).TotalSeconds < 15;
                else
                    return false;
            }
        }
        public void Heartbeat()
        {
            heartbeat = DateTime.Now;
        }
        public bool IsConnected()
        {
            return Connected;
        }
        public EndPoint GetIpEndPoint()
        {
            return IpEndPoint;
        }
        public bool Send(byte[] data, int length)
        {
            // Any positive byte count means success, and the client's -1 error value becomes
            // false.
            return client.Send(data, length) > 0;
        }
        public void Drop()
        {
            _connected = false;
        }

        private UdpClient client;
        private DateTime heartbeat;
        private bool _connected;
    }
}
