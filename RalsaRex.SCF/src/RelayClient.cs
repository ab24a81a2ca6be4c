/*
 * Presents a network client as a relay device. Button changes go out as
 * "switch::button::name::value" strings, and incoming "switch::" lines update the shared
 * RelayState. RelayEnabled turns on only when the server sends "switch::enabled". Disconnect
 * clears it and unsubscribes from the client.
 */
using System;

namespace RalsaRex.SCF
{
    public class RelayClient : RCF.IRelay
    {
        RalsaRex.Networking.IClient _client;
        RCF.RelayState _state;
        /// <summary>
        /// Set in the constructor and cleared by the first Disconnect, so later Disconnect calls do
        /// nothing.
        /// </summary>
        bool _init;

        public RelayClient(RalsaRex.Networking.IClient client, RCF.RelayState state)
        {
            this._client = client;
            this._state = state;
            this._state.SetName("Relay");
            this._init = true;
            this.RelayEnabled = false;
            this._client.CommandStringReceived += _client_CommandStringReceived;
        }

        public bool IsConnected()
        {
            // Counts as connected only while data is flowing, not merely when a socket is open.
            if (this._client != null && this._client.IsDataFlowing()) return true;
            return false;
        }

        public bool IsDataFlowing()
        {
            return IsConnected();
        }

        /// <summary>
        /// Opens nothing: port and baud are not used, ex is always null, and the result only
        /// reports whether the client is already connected.
        /// </summary>
        public bool Connect(string port, int baud, out Exception ex)
        {
            ex = null;
            if (this._client != null && this._client.IsConnected()) return true;
            return false;
        }

        public void Disconnect()
        {
            if (this._init)
            {
                this._init = false;
                this.RelayEnabled = false;
                if (this._client != null)
                {
                    this._client.CommandStringReceived -= _client_CommandStringReceived;
                }
            }
        }

        public bool RelayEnabled { get; private set; }

        public RCF.IRelayState RelayState()
        {
            return this._state;
        }

        public void SetButton(string name, string value)
        {
            if (this._client != null)
            {
                this._client.SendCommandString("switch::button::" + name + "::" + value);
            }
        }


        private void _client_CommandStringReceived(object sender, EventArgs e)
        {
            var ed = e as RalsaRex.Networking.IClientDataAvailableEventArgs;
            if (ed != null)
            {
                string data = ed.BufferToString(false);
                // Until the state is ready, a chat or state-posted line marks it ready. That
                // happens only once the name has changed from the constructor's "Relay", that is,
                // after a "switch::name::" line has arrived.
                if (!this._state.IsStateReady())
                {
                    if (data.StartsWith("chat::") || data.StartsWith("radio::state-posted"))
                    {
                        if (this._state.GetName() != "Relay") this._state.SetStateReady();
                    }
                }

                if (data.StartsWith("switch::"))
                {
                    if (data.StartsWith("switch::enabled"))
                    {
                        this.RelayEnabled = true;
                        return;
                    }
                    if (data.StartsWith("switch::name::"))
                    {
                        this._state.SetName(data.Substring("switch::name::".Length));
                        return;
                    }
                    if (data.StartsWith("switch::buttons::"))
                    {
                        // The payload is a comma-separated list of button names, and each one is
                        // registered with the value "0".
                        string[] D = data.Substring("switch::buttons::".Length).Split(',');
                        foreach (string d in D)
                        {
                            this._state.SetButton(d, "0");
                        }
                        return;
                    }
                    if (data.StartsWith("switch::button::"))
                    {
                        // The remainder splits into a name and a value; for example
                        // "switch::button::Ant1::1" calls SetButton("Ant1", "1").
                        this._state.SetButton(RadioServerProtocol.GetKey(data.Substring("switch::button::".Length)), RadioServerProtocol.GetValue(data.Substring("switch::button::".Length)));
                        return;
                    }
                }

            }


        }


    }

}
