/*
 * Collects the two halves of a relay as they arrive. IpExUdpProxyServer creates one builder per
 * new SID and fills Server or Client as each side announces itself. It turns the builder into an
 * IpExUdpProxyRelayMapping once both are set.
 */
namespace RalsaRex.Networking {
    /// <summary>
    /// The RelayMapBuilder uses SID to store a mapping for building a 1x1 UDP relay mapping between to and from clients.
    /// The STUN connections are made as usual the map with be build for the STUN mapping process for the UdpClients, then alls communication is handled by the UdpProxyServer
    /// until the relay mapping times out.
    /// </summary>
    public class IpExUdpProxyRelayMapBuilder {
        /// <summary>
        /// The lower-cased SID text with its role prefix removed; lookups compare it by exact
        /// string equality.
        /// </summary>
        public string SID { get; private set; }

        /// <summary>
        /// The stun server to send and receive data for this client build.
        /// </summary>
        public IpExUdpProxyServerClient Server { get; set; }

        /// <summary>
        /// The stun client to send and receive data for this relay build.
        /// </summary>
        public IpExUdpProxyServerClient Client { get; set; }

        public IpExUdpProxyRelayMapBuilder(string sid) {
            SID = sid;
        }
    }
}
