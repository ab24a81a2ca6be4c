/*
 * Listens for server status lines beginning "post::", "mem::" and "log::" on a network client,
 * stores some payloads in properties, and raises one event per kind. Each event passes the payload
 * string as its sender, with EventArgs.Empty as its arguments. It can also ask the server for
 * stored memories and for RCS protocol mode. Disconnect unsubscribes, and only the first call has
 * any effect.
 */
using System;
using RalsaRex.Networking;
using RalsaRex.RCF;

namespace RalsaRex.SCF
{
    public class ServerInfoClient
    {
        private IClient _client;

        /// <summary>
        /// Cleared by the first Disconnect so the handler is removed only once.
        /// </summary>
        private volatile bool _init;

        public ServerInfoClient(IClient client)
        {
            this._client = client;
            this._client.CommandStringReceived += _client_CommandStringReceived;
            this._init = true;
        }

        // Properties
        public string Id { get; private set; }
        public string Version { get; private set; }
        public string AlphaText { get; private set; }
        public string LastUser { get; private set; }
        public string Time { get; private set; }
        public string Uptime { get; private set; }


        public void Disconnect()
        {
            if (this._init)
            {
                this._init = false;
                if (this._client != null)
                {
                    this._client.CommandStringReceived -= _client_CommandStringReceived;
                }
            }
        }

        public void RequestMemories()
        {
            if (this._client != null)
            {
                // Requests memories 0 to 200. Replies arrive as "mem::" lines and are passed on
                // through ServerMem.
                this._client.SendCommandString("get memories 0 200");
            }
        }

        /// <summary>
        /// Compares the exact runtime type, so a subclass of UdpClient gives false. A null client
        /// throws here.
        /// </summary>
        public bool IsNewServer()
        {
            if (this._client.GetType() == typeof(RalsaRex.Networking.UdpClient)) return true;
            return false;

        }

        /// <summary>
        /// Subscribers receive the payload text as the sender argument and must cast it to string,
        /// since the arguments are always EventArgs.Empty.
        /// </summary>
        public event EventHandler ServerId;
        public event EventHandler ServerVersion;
        public event EventHandler ServerHeartbeat;
        public event EventHandler ServerTime;
        public event EventHandler ServerTOT;
        public event EventHandler ServerAlpha;
        public event EventHandler ServerOpen;
        public event EventHandler ServerInUse;
        public event EventHandler ServerClosed;
        public event EventHandler ServerLastUser;
        public event EventHandler ServerMem;
        public event EventHandler ServerLog;

        private void _client_CommandStringReceived(object sender, EventArgs e)
        {
            var ed = e as RalsaRex.Networking.IClientDataAvailableEventArgs;
            if (ed != null)
            {
                string data = ed.BufferToString(false);

                if (data.StartsWith("post::id::"))
                {
                    Id = data.Substring("post::id::".Length);
                    ServerId?.Invoke(Id, EventArgs.Empty);
                    return;
                }
                if (data.StartsWith("post::version::"))
                {
                    Version = data.Substring("post::version::".Length);
                    ServerVersion?.Invoke(Version, EventArgs.Empty);
                    return;
                }

                if (data.StartsWith("post::heartbeat::"))
                {
                    // The heartbeat payload is stored as the server uptime.
                    Uptime = data.Substring("post::heartbeat::".Length);
                    ServerHeartbeat?.Invoke(Uptime, EventArgs.Empty);
                    return;
                }
                // The time-out payload is passed on but not stored in any property.
                if (data.StartsWith("post::tot::"))
                {
                    ServerTOT?.Invoke(data.Substring("post::tot::".Length), EventArgs.Empty);
                    return;
                }
                if (data.StartsWith("post::time::"))
                {
                    Time = data.Substring("post::time::".Length);
                    ServerTime?.Invoke(Time, EventArgs.Empty);
                    return;
                }
                if (data.StartsWith("post::alpha::"))
                {
                    AlphaText = data.Substring("post::alpha::".Length);
                    ServerAlpha?.Invoke(AlphaText, EventArgs.Empty);
                    return;
                }
                if (data.StartsWith("post::lasttuner::"))
                {
                    LastUser = data.Substring("post::lasttuner::".Length);
                    ServerLastUser?.Invoke(LastUser, EventArgs.Empty);
                    return;
                }

                // Transition notices are consumed without raising any event.
                if (data.StartsWith("post::transition::"))
                {
                    return;
                }

                // Any "post::radio-" line not matched below is swallowed here.
                if (data.StartsWith("post::radio-"))
                {
                    if (data.StartsWith("post::radio-open::"))
                    {
                        ServerOpen?.Invoke(data.Substring("post::radio-open::".Length), EventArgs.Empty);
                        return;
                    }
                    // The prefix is tested without "::", but the substring skips
                    // "post::radio-in-use::", so "post::radio-in-use::K1" passes "K1".
                    if (data.StartsWith("post::radio-in-use"))
                    {
                        ServerInUse?.Invoke(data.Substring("post::radio-in-use::".Length), EventArgs.Empty);
                        return;
                    }
                    if (data.StartsWith("post::radio-closed"))
                    {
                        ServerClosed?.Invoke(data.Substring("post::radio-closed::".Length), EventArgs.Empty);
                        return;
                    }

                    return;
                }


                if (data.StartsWith("mem::"))
                {
                    ServerMem?.Invoke(data.Substring("mem::".Length), EventArgs.Empty);
                    return;
                }
                if (data.StartsWith("log::"))
                {
                    ServerLog?.Invoke(data.Substring("log::".Length), EventArgs.Empty);
                    return;
                }
            }
        }


        /// <summary>
        /// GetAction maps this string to the protocol action, and GetType classes it as allow.
        /// </summary>
        public void SetProtocolRCS()
        {
            if (this._client != null)
            {
                // Give custom remote server an opportunity to turn on RCS verbose mode
                this._client.SendCommandString("set protocol rcs");
            }
        }

    }
}
