/*
 * Records one remote endpoint seen by UdpServer and sends to it through the server's shared
 * socket, so it owns no socket itself. It counts as connected while it has not been dropped and
 * its last heartbeat is under 15 seconds old; UdpServer refreshes it on each datagram.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace RalsaRex.Networking
{
    public class UdpServerClient : IServerClient
    {
        public EndPoint IpEndPoint { get; private set; }

        public UdpServerClient(UdpServer u, Socket s, EndPoint p)
        {
            _connected = true;
            server = u;
            IpEndPoint = p;
            heartbeat = DateTime.Now;
        }
        public bool Connected
        {
            get
            {
                // Example: a heartbeat 14.9 s ago counts as connected. At 15 s it does not, and
                // the next Cleanup removes the entry.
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
            return server.SendTo(IpEndPoint, data, length);
        }
        public void Drop()
        {
            _connected = false;
        }

        private UdpServer server;
        private DateTime heartbeat;
        private bool _connected;
    }
}
