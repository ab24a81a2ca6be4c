/*
 * Connects a radio control channel on an IClient to the shared RadioState. The handler turns
 * incoming command strings into state updates, and the public Set and Send methods format outgoing
 * "radio::..." and keying strings. Subscription starts in the constructor and ends in Disconnect,
 * which the finalizer also calls. Older prefixes are rewritten to radio:: before parsing, a chat
 * or state-posted message marks the state ready, and a dropdown whose name mentions CW METHOD
 * turns on raw CW support.
 */
using RalsaRex.Networking;
using RalsaRex.RCF;
using System;
using System.Linq;
using System.Xml;

namespace RalsaRex.SCF
{
    public class RadioClient : IRadio
    {
        private IClient _client;
        private RadioState _state;
        /// <summary>
        /// Set in the constructor and cleared by the first Disconnect, so the handler is detached
        /// once.
        /// </summary>
        private volatile bool _init;
        /// <summary>
        /// Latched true by the first matching dropdown and never reset; read by SupportsRawCW.
        /// </summary>
        private volatile bool _supportsRawCw;
        public RadioConfig GetConfig()
        {
            return null;
        }

        public void SetConfig(XmlDocument config)
        {
            
        }

        public string GetName()
        {
            return _state.GetName();
        }

        public string GetFullName()
        {
            return _state.GetFullName();
        }
        public string GetVersion()
        {
            return _state.GetVersion();
        }

        public RadioClient(IClient client, RadioState state)
        {
            _client = client;
            _state = state;
            // Default identity, replaced when radio::radio:: and radio::driver:: messages arrive.
            _state.SetName("Radio");
            _state.SetFullName("Radio Client");
            _state.SetVersion("1.0");
            _init = true;
            _client.CommandStringReceived += _client_CommandStringReceived;
        }

        ~RadioClient()
        {
            // Detaches the handler if Disconnect was not called before collection; the _init guard
            // makes a repeat call do nothing.
            Disconnect();
        }

        public void RequestRadioState()
        {
            _client?.SendCommandString("radio::request-state");
        }

        private void _client_CommandStringReceived(object sender, EventArgs e)
        {
            var args = e as IClientDataAvailableEventArgs;
            // Args already flagged IsHandled and args of other types are skipped.
            if (args == null || args.IsHandled) return;
            var str = args.BufferToString(false);
            // Replace rewrites every occurrence, not only a leading one:
            // "post::frequency::7000000" becomes "radio::frequency::7000000".
            str = str.Replace("k3remote::", "radio::raw::");    // just to be backwards compatible
            str = str.Replace("post::", "radio::");             // just to be backwards compatible
            if (!_state.IsStateReady())
            {
                // Unlike the amp handler, there is no name check before marking the state ready.
                if (str.StartsWith("chat::") || str.StartsWith("radio::state-posted")) // state-posted from K3 Remote or RemoteRig
                {
                    _state.SetStateReady();
                }
            }

            // update Radio state
            // name
            if (!str.StartsWith("radio::")) return;
            // Raw and virtual payloads are passed on whole, without a key/value split.
            if (str.StartsWith("radio::raw::"))
            {
                _state.SetRawData(str.Substring("radio::raw::".Length));
                return;
            }

            if (str.StartsWith("radio::vt::"))
            {
                _state.SetVirtualData(str.Substring("radio::vt::".Length));
                return;
            }

            if (str.StartsWith("radio::radio::")) // radio::radio::Kenwood K3
            {
                _state.SetName(str.Substring("radio::radio::".Length));
                return;
            }

            if (str.StartsWith("radio::driver::")) // radio::driver::Elecraft K3 (KIO3B) (0.86)
            {
                // With a trailing parenthesis, "Name (1.2)" splits on '(' into "Name " and "1.2)",
                // giving full name "Name" and version "1.2".
                str = str.Substring("radio::driver::".Length);
                if (str.EndsWith(")"))
                {
                    var cnt = 0;
                    var strs = str.Split('(');
                    // cnt and i advance together, so only the first two pieces are used and any
                    // later parenthesised parts are ignored.
                    for (var i = 0; i < strs.Length; ++cnt, i++)
                    {
                        var s = strs[i];
                        switch (cnt)
                        {
                            case 0:
                                _state.SetFullName(s.Trim());
                                break;
                            case 1:
                                _state.SetVersion(s.Trim('(').Trim(')'));
                                break;
                        }
                    }
                    return;
                }
                // Without a closing parenthesis the whole text becomes the full name and the
                // version is left unchanged.
                _state.SetFullName(str.Trim());
                return;
            }

            if (str.StartsWith("radio::frequency::")) // radio::frequency::14250000
            {
                _state.SetFrequencyA(str.Substring("radio::frequency::".Length));
                return;
            }

            // The test ignores case, and the prefix removed has the same length as the one tested.
            // The same length holds for smeterB below.
            if (str.StartsWith("radio::frequencyB::", StringComparison.OrdinalIgnoreCase)) // radio::frequencyb::144000000
            {
                _state.SetFrequencyB(str.Substring("radio::frequencyb::".Length));
                return;
            }

            if (str.StartsWith("radio::smeter::")) // radio::smeter::
            {
                // The remainder is stored as the value of a meter fixed to the name "smeter".
                _state.SetMeter("smeter", str.Substring("radio::smeter::".Length));
                return;
            }

            if (str.StartsWith("radio::smeterB::")) // radio::smeterb::
            {
                _state.SetMeter("smeterb", str.Substring("radio::smeterb::".Length));
                return;
            }

            if (str.StartsWith("radio::meter::"))
            {
                _state.SetMeter(RadioServerProtocol.GetKey(str.Substring("radio::meter::".Length)),
                                RadioServerProtocol.GetValue(str.Substring("radio::meter::".Length)));
                return;
            }

            if (str.StartsWith("radio::button::"))
            {
                _state.SetButton(RadioServerProtocol.GetKey(str.Substring("radio::button::".Length)),
                                 RadioServerProtocol.GetValue(str.Substring("radio::button::".Length)));
                return;
            }

            if (str.StartsWith("radio::list::"))
            {
                _state.SetList(RadioServerProtocol.GetKey(str.Substring("radio::list::".Length)),
                               RadioServerProtocol.GetValue(str.Substring("radio::list::".Length)));
                return;
            }

            if (str.StartsWith("radio::dropdown::"))
            {
                var dd = RadioServerProtocol.GetKey(str.Substring("radio::dropdown::".Length));
                // The ToUpper check makes the match case-insensitive; once set, the flag stays
                // true for the life of this client.
                if (!_supportsRawCw && dd.ToUpper().Contains("CW METHOD"))
                {
                    _supportsRawCw = true;
                }
                _state.SetDropdown(dd, RadioServerProtocol.GetValue(str.Substring("radio::dropdown::".Length)));
                return;
            }

            if (str.StartsWith("radio::range::"))
            {
                _state.SetRange(RadioServerProtocol.GetKey(str.Substring("radio::range::".Length)),
                                RadioServerProtocol.GetValue(str.Substring("radio::range::".Length)));
                return;
            }

            if (str.StartsWith("radio::slider::"))
            {
                _state.SetSlider(RadioServerProtocol.GetKey(str.Substring("radio::slider::".Length)),
                                 RadioServerProtocol.GetValue(str.Substring("radio::slider::".Length)));
                return;
            }

            if (str.StartsWith("radio::message::"))
            {
                _state.SetMessage(RadioServerProtocol.GetKey(str.Substring("radio::message::".Length)),
                                  RadioServerProtocol.GetValue(str.Substring("radio::message::".Length)));
                return;
            }

            if (str.StartsWith("radio::status::"))
            {
                _state.SetStatus(RadioServerProtocol.GetKey(str.Substring("radio::status::".Length)),
                                 RadioServerProtocol.GetValue(str.Substring("radio::status::".Length)));
                return;
            }

            if (str.StartsWith("radio::info::"))
            {
                // Info, warn and error texts are stored whole.
                _state.SetInfo(str.Substring("radio::info::".Length));
                return;
            }

            if (str.StartsWith("radio::warn::"))
            {
                _state.SetWarn(str.Substring("radio::warn::".Length));
                return;
            }

            if (str.StartsWith("radio::error::"))
            {
                _state.SetError(str.Substring("radio::error::".Length));
            }
        }

        public bool IsConnected()
        {
            // Connected and data-flowing are separate client checks here; both report false with
            // no client.
            return _client?.IsConnected() ?? false;
        }

        public bool IsDataFlowing()
        {
            return _client?.IsDataFlowing() ?? false;
        }

        // receiver software (eg, K3RemoteIO.exe or KIO2U) opens the HID connection for us.
        // just checks if connection to the physical device is established and returns.
        public bool Connect(string port, int baud, out Exception ex)
        {
            ex = null;
            if (_client == null)
                return false;
            // Port and baud are ignored; the result only reflects the client's existing
            // connection.
            return _client.IsConnected();
        }

        public void Disconnect()
        {
            if (_init)
            {
                _init = false;
                if (_client != null) 
                    _client.CommandStringReceived -= _client_CommandStringReceived;
            }
        }

        public IRadioState RadioState()
        {
            return _state;
        }

        public bool SupportsRawCW()
        {
            return _supportsRawCw;
        }

        public void SendRawCW(string elementsStr)
        {
            // The element string follows "cw::" unchanged.
            _client.SendCommandString("cw::" + elementsStr);
        }

        public void SendRawKEY(bool on, double diff)
        {
            if (on)
                _client.SendCommandString("keyon::" + Math.Round(diff,0));
            else
                _client.SendCommandString("keyoff::" + Math.Round(diff, 0));
        }
        public void SendRaw(string data)
        {
            _client.SendCommandString("radio::raw::" + data);
        }
        public void SetBand(string data)
        {
            _client.SendCommandString("radio::band::" + data);
        }
        public void SetFrequencyA(string value)
        {
            _client.SendCommandString("radio::frequency::" + value);
        }
        public void SetFrequencyB(string value)
        {
            // The lowercase "frequencyb" prefix matches the case-insensitive check the handler
            // uses for incoming B frequencies.
            _client.SendCommandString("radio::frequencyb::" + value);
        }
        public void SetButton(string name, string value)
        {
            _client.SendCommandString("radio::button::" + name + "::" + value);
        }
        public void SetDropdown(string name, string value)
        {
            _client.SendCommandString("radio::dropdown::" + name + "::" + value);
        }
        public void SetSlider(string name, string value)
        {
            _client.SendCommandString("radio::slider::" + name + "::" + value);
        }
        public void SetMessage(string name, string value)
        {
            _client.SendCommandString("radio::message::" + name + "::" + value);
        }
        public void SetMemory(RadioState.Memory mem)
        {
            // The ten memory fields are joined by "::" in this fixed order, starting with freq and
            // freqb and ending with shift and offset.
            _client.SendCommandString("radio::memory::" + mem.freq + "::" + mem.freqb + "::" + mem.mode + "::" + mem.filter + "::" + mem.ten + "::" + mem.tsql + "::" + mem.den + "::" + mem.dcs + "::" + mem.shift + "::" + mem.offset);
        }
    }
}
