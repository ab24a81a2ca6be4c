/*
 * Wraps one block of bytes received from a server-side client. Handlers can read the raw buffer
 * and its length, or decode it once as UTF-8 text.
 */
namespace RalsaRex.Networking {
	using System;

	/// <summary>
	/// Event args emmited when a IServerClient has data available for reading.
	/// </summary>
	public class IServerClientDataAvailableEventArgs : EventArgs {
		private string _bufferUTF8str;
		public IServerProtocol SocketProtocol { get; private set; }

		public IServerClient Client { get; private set; }

		public byte[] Buffer { get; private set; }

		public int Length { get; private set; }

		/// <summary>
		/// Parse the remote clients buffer as UTF8 string, skipping the UTF8 header if it is present.
		/// </summary>
		/// <returns></returns>
		public string BufferToString(bool returnNullOnFailure = true) {
			// The first result, including an empty string, is cached for later calls. A null
			// result from a failed decode is not kept, so the next call tries again.
			if (_bufferUTF8str != null) return _bufferUTF8str;
			string ret = "";
			try {
				// A buffer of CONTROL_CMD_SIZE bytes or fewer gives an empty string. Otherwise a
				// leading 255 byte is skipped, so 255,'h','i' with Length 3 decodes to "hi".
				if (Length > Protocol.CONTROL_CMD_SIZE) {
					if (Buffer[0] == Protocol._UTF8STRING) {
						ret = System.Text.Encoding.UTF8.GetString(Buffer, 1, Length - 1);
					}
					else {
						ret = System.Text.Encoding.UTF8.GetString(Buffer, 0, Length);
					}
				}
			}
			catch (Exception) {
				if (returnNullOnFailure) ret = null;
			}

			_bufferUTF8str = ret;
			return _bufferUTF8str;
		}

		public IServerClientDataAvailableEventArgs(IServerClient c, byte[] b, int l) {
			// Only UdpServerClient and UdpProxyServerClient instances are labelled UDP; every
			// other client type is labelled TCP.
			SocketProtocol = (c is UdpServerClient || c is UdpProxyServerClient ? IServerProtocol.UDP : IServerProtocol.TCP);
			Client = c;
			Buffer = b;
			Length = l;
		}
	}
}
