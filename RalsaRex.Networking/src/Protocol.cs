/*
 * Defines the byte values and buffers shared by the UDP proxy and the TCP client. These are
 * one-byte command codes, aliases for some of them, buffer and heartbeat limits, and ready-made
 * single-byte command packets.
 */
namespace RalsaRex.Networking {
	using System.Linq;

	/// <summary>
	/// This class conatins various static protocol byte defenitions for this implementation of the protocol.
	/// </summary>
    public class Protocol {
		/// <summary>
		/// If the first byte in a packet is this, the rest of the packet is a UTF8 encoded string.
		/// </summary>
		public const byte _UTF8STRING = 255;

		/// <summary>
		/// If this is received by the client/server it means a pong response from a pinged host. For responding to TCP Ping commands.
		/// </summary>
		public const byte _PINGPONG = 5;

		/// <summary>
		/// If you send this to the server it should act as if the client has pressed the PTT (Press To Talk) button and keyed the client radio.
		/// </summary>
		public const byte _PTT = 3;

		/// <summary>
		/// if set to a client, should be a message from the a server that a client has has started.
		/// if set to server, should be a message that a client as formally connected to the server.
		/// </summary>
		public const byte _USERIN = 253;

		/// <summary>
		/// if set to server, should be a message from the a client that a client is disconnecting, if set to client it should be a message from the server of an imminent disconnection of the client
		/// </summary>
		public const byte _USEROUT = 254;

		/// <summary>
		/// If a client or server receives this, they may ignore it, and its mostly used to update the clients connection timeout on the server and the server connection timeout on the client
		/// the connection will be considered as timed out if nothing is received from the remote end-point in x time...
		/// </summary>
		public const byte _HEARTBEAT = 0;

		/// <summary>
		/// This byte will tell the PTT system to unkey the client radio if it is currently keyed by a few means.
		/// </summary>
		public const byte _PTT_OFF = 6;

		/// <summary>
		/// For implementation of CW keying output, this will tell a receiving client to engage the CW IO Port (High or Low voltage)
		/// </summary>
		public const byte _KEY_ON = 252;

		/// <summary>
		/// For implementation of CW keying output, this will tell a receiving client to disengage the CW IO Port (High or Low voltage)
		/// </summary>
		public const byte _KEY_OFF = 251;

		/// <summary>
		/// These aliases reuse the command codes: CMD_HEADER is 255, PING is 5, CLIENT_CMD_HEADER
		/// is 254, UDPSERVER_CMD_HEADER is 0 and DATA_CMD_HEADER is 253. A byte that matches an
		/// alias also matches the original command.
		/// </summary>
		public const byte CMD_HEADER = _UTF8STRING;
		public const byte PING = _PINGPONG;
		public const byte CLIENT_CMD_HEADER = _USEROUT;
		public const byte UDPSERVER_CMD_HEADER = _HEARTBEAT;
		public const byte DATA_CMD_HEADER = _USERIN;

		/// <summary>
		/// Size of the receive buffers used by the UDP listen loop and the TCP receive thread. A
		/// TCP read must be shorter than this or it fails with -1.
		/// </summary>
		public static readonly int MAX_BUFFER_SIZE = 8192;
		/// <summary>
		/// Width of the leading command byte. BufferToString and the TCP receive thread treat a
		/// buffer of this many bytes or fewer as a bare command, not text or data.
		/// </summary>
		public static readonly int CONTROL_CMD_SIZE = 1;
		/// <summary>
		/// Seconds without any received data before a peer counts as gone. The TCP client sends a
		/// heartbeat every HEARTBEAT_SENDOUT seconds, well inside this limit.
		/// </summary>
		public static readonly double HEARTBEAT_TIMEOUT = 15.0;
		public static readonly double HEARTBEAT_SENDOUT = 4.0;

		/// <summary>
		/// Ready-made one-byte packets. When sent through TcpClient's private Send they go out with
		/// no length prefix.
		/// </summary>
		public static readonly byte[] USERIN = { _USERIN };
		public static readonly byte[] USEROUT = { _USEROUT };
		public static readonly byte[] HEARTBEAT = { _HEARTBEAT };
		public static readonly byte[] PINGPONG = { _PINGPONG };
		public static readonly byte[] SYNCMARKER = { 1, 2, 0, 3 };
		public static readonly byte[] PTT = { _PTT };
		public static readonly byte[] PTT_OFF = { _PTT_OFF };
		public static readonly byte[] KEY = { _KEY_ON };
		public static readonly byte[] KEY_OFF = { _KEY_OFF };
	}

}
