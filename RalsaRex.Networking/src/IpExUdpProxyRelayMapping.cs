/*
 * Holds a completed pairing of two proxy clients under one SID. The proxy server finds it by
 * endpoint and forwards each datagram to the side that did not send it.
 */
namespace RalsaRex.Networking {
    using System;
    using System.Net;

    public class IpExUdpProxyRelayMapping {
        public string SID { get; private set; }

        /// <summary>
        /// The stun server to send and receive data for this client relay mapping.
        /// </summary>
        public IpExUdpProxyServerClient Server { get; private set; }

        /// <summary>
        /// The stun client to send and receive data for this relay mapping.
        /// </summary>
        public IpExUdpProxyServerClient Client { get; private set; }

        public DateTime Created { get; private set; }

        public IpExUdpProxyRelayMapping(string sid, IpExUdpProxyServerClient server, IpExUdpProxyServerClient client) {
            this.Created = DateTime.Now;
            this.SID = sid;
            this.Server = server;
            this.Client = client;
        }

        /// <summary>
        /// Matches on the endpoint's string form, so both address and port must equal the client
        /// side's. The relay loop treats any other endpoint as the server side.
        /// </summary>
        public bool IsClient(EndPoint ep) {
            return ep.ToString() == Client.IpEndPoint.ToString();
        }

        /// <summary>
        /// A relay is usable only while neither side has been dropped or has passed its heartbeat
        /// timeout.
        /// </summary>
        public bool BothConnected() {
            return Server.IsConnected() && Client.IsConnected();
        }
    }
}
