/*
 * Records one incoming TCP connection request: the socket client, the local endpoints on both
 * ends, the remote endpoint and the network stream, plus the time the request was created.
 */
namespace RalsaRex.Networking {
    using System;
    using System.Net;
    using System.Net.Sockets;

    public class IpExServer_ClientConnectRequest {
        public NatType NatType;

        public EndPoint Client_IpEndPoint { get; private set; }

        public EndPoint Server_IpEndPoint { get; private set; }

        public IPEndPoint IpEndPoint { get; private set; }

        public System.Net.Sockets.TcpClient Client { get; private set; }

        public NetworkStream Stream { get;  private set; }

        private DateTime started;

        public TimeSpan RequestDuration => DateTime.Now - started;
        
        /// <summary>
        /// Requests can be stored for diagnostics, or to manually handle the requests in your code.
        /// </summary>
        /// <param name="client">The TcpClient that has requested a connection to this server port</param>
        /// <param name="ipepClient">The ipEndPoint of the local interface used by the TcpClient to send the TCP connection request</param>
        /// <param name="ipepServer">the ipEndPoint of the local interface used by the intressive port that received the TCP connection request</param>
        public IpExServer_ClientConnectRequest(System.Net.Sockets.TcpClient client, IPEndPoint ipepClient, IPEndPoint ipepServer) {
            // RequestDuration is measured from this moment, so it keeps growing for as long as the
            // object is kept.
            started = DateTime.Now;
            Client_IpEndPoint = ipepClient;
            Server_IpEndPoint = ipepServer;
            Client = client;
            // If the stream cannot be obtained, for example because the client is no longer
            // connected, the request is still recorded with a null Stream instead of throwing.
            try {
                Stream = client.GetStream();
            }
            catch (Exception) {
                Stream = null;
            }
            try {
                // IpEndPoint is the remote peer's address. It stays null when the socket is
                // unavailable or its endpoint is not an IPEndPoint.
                IpEndPoint = client.Client.RemoteEndPoint as IPEndPoint;
            }
            catch (Exception) {
                IpEndPoint = null;
            }
        }
    }
}
