/*
 * Wraps an accepted TcpClient with its stream, remote endpoint, the server endpoint it reached and
 * a NAT type, timing the connection from construction. Stream and IpEndPoint become null instead
 * of throwing when the socket cannot supply them.
 */
using System;
using System.Net.Sockets;
using System.Net;

namespace RalsaRex.Networking
{
    public class IpExServer_Server
    {
        private DateTime started;
        public TcpClient Client { get; private set; }
        public NetworkStream Stream { get; private set; }
        public EndPoint Server_IpEndPoint { get; private set; }
        public IPEndPoint IpEndPoint { get; private set; }
        /// <summary>
        /// Computed on every read from the local clock, so the value keeps growing while the object
        /// lives.
        /// </summary>
        public TimeSpan ConnectedTime { get { return DateTime.Now - started; } }
        public NatType NatType;

        public IpExServer_Server(TcpClient client, EndPoint serverIpEndPoint)
        {
            started = DateTime.Now;
            Server_IpEndPoint = serverIpEndPoint;
            Client = client;
            try { Stream = client.GetStream(); }
            catch (Exception) { Stream = null; }
            try { IpEndPoint = (IPEndPoint)client.Client.RemoteEndPoint; }
            catch (Exception) { IpEndPoint = null; }
        }
    }
}
