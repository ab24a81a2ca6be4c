/*
 * Bridges an amplifier control channel carried over an IClient and the AmpState passed to the
 * constructor. Outgoing calls send "amp::<kind>::<name>::<value>" command strings, and incoming
 * command strings are parsed into state updates. The constructor subscribes to
 * CommandStringReceived and Disconnect unsubscribes, so the state is updated only between those
 * two calls. Incoming plural messages register names with placeholder values and later singular
 * messages set the real values. The two name tables redirect some sliders to meters and some
 * messages to the single fault, and slider-to-meter conversion needs a range for that slider
 * already in the state.
 */
using RalsaRex.Networking;
using RalsaRex.RCF;
using System;
using System.Globalization;
using System.Linq;

namespace RalsaRex.SCF
{
    public class AmpClient : IAmp
    {
        private IClient _client;
        private AmpState _state;
        /// <summary>
        /// True from construction until the first Disconnect, so a second Disconnect does not
        /// detach the handler again.
        /// </summary>
        private bool _init;
        public AmpClient(IClient client, AmpState state)
        {
            _client = client;
            _state = state;
            // The placeholder name "Amp" keeps the handler from marking the state ready until
            // amp::name:: supplies a different name.
            _state.SetName("Amp");
            _init = true;
            AmpEnabled = false;
            _client.CommandStringReceived +=  _client_CommandStringReceived;
        }

        public bool IsConnected()
        {
            // Connection here means data is flowing on the client; with no client the result is
            // false.
            return _client?.IsDataFlowing() ?? false;
        }

        public bool IsDataFlowing()
        {
            return IsConnected();
        }

        // amp software (eg, UrcHid.exe) opens the HID connection for us.
        // just checks if connection to the physical amp is established and returns.
        public bool Connect(string port, int baud, out Exception ex)
        {
            ex = null;
            if (_client == null)
                return false;
            // Port and baud are ignored; the result is the client's IsConnected, whereas
            // IsConnected above reports IsDataFlowing.
            return _client.IsConnected();
        }

        public void Disconnect()
        {
            if (_init)
            {
                _init = false;
                AmpEnabled = false;
                if (_client != null) _client.CommandStringReceived -= _client_CommandStringReceived;
            }
        }

        /// <summary>
        /// Becomes true on any message starting with amp::enabled and goes back to false only in
        /// Disconnect.
        /// </summary>
        public bool AmpEnabled { get; private set; }

        /// <summary>
        /// Names in this table that arrive as sliders are stored as meters, both when listed and
        /// when valued; matching is exact and case-sensitive.
        /// </summary>
        public string[] SlidersThatShouldBeMeters = {"PowerOut", "VSWR", "Current", 
                                                     "Voltage", "Temp", "Temp(l)", 
                                                     "Temp(c)", "VSWR(t)", "PowerIn",
                                                     "GridCurrent", "PlateCurrent",
                                                     "Reflected"
                                                    };  // Expert 1.3Fa sends sliders vs meters

        /// <summary>
        /// Message names in this table all feed the one fault slot instead of a named message.
        /// </summary>
        public string[] MessagesThatShouldBeFaults = { "Fault", "Faults" };    // Expert 1.3Fa sends messages vs faults

        public IAmpState AmpState()
        {
            return _state;
        }

        public void SetButton(string name, string value)
        {
            // For example, SetButton("Operate", "1") sends "amp::button::Operate::1"; with no
            // client nothing is sent.
            _client?.SendCommandString("amp::button::" + name + "::" + value);
        }

        public void SetDropdown(string name, string value)
        {
            _client?.SendCommandString("amp::dropdown::" + name + "::" + value);
        }

        public void SetSlider(string name, string value)
        {
            _client?.SendCommandString("amp::slider::" + name + "::" + value);
        }

        private void _client_CommandStringReceived(object sender, EventArgs e)
        {
            // Event args of any other type carry no buffer and are ignored.
            var args = e as IClientDataAvailableEventArgs;
            if (args == null) return;
            var str = args.BufferToString(false);
            if (!_state.IsStateReady())
            {
                // A chat or state-posted message only marks the state ready once a real amp name
                // has replaced "Amp", so one arriving earlier leaves the state not ready.
                if (str.StartsWith("chat::") || str.StartsWith("radio::state-posted"))
                {
                    if (_state.GetName() != "Amp")  // a posted state may come along before the amp name is set. don't let it set the state ready until we know we're not an Amp
                        _state.SetStateReady();
                }
            }

            // update Amp state
            // name
            if (str.StartsWith("amp::"))
            {
                // Each branch returns after its update, so a message changes at most one kind of
                // state; plural and singular prefixes never match each other, since
                // "amp::buttons::" does not start with "amp::button::".
                if (str.StartsWith("amp::enabled"))
                {
                    AmpEnabled = true;
                    return;
                }
                if (str.StartsWith("amp::name::"))
                {
                    _state.SetName(str.Substring("amp::name::".Length));
                    return;
                }
                if (str.StartsWith("amp::buttons::")) // *::buttons::<button1>,<button2>,...<buttonN>
                {
                    // The comma list after the prefix is split, so "amp::buttons::A,B" registers A
                    // and B with "0"; an empty list yields one empty name.
                    var bttns = str.Substring("amp::buttons::".Length).Split(',');
                    foreach (var b in bttns)
                        _state.SetButton(b, "0");
                    return;
                }
                if (str.StartsWith("amp::dropdowns::")) // *::dropdowns::<dropdown1>,<dropdown2>,...<dropdownN>
                {
                    var dds = str.Substring("amp::dropdowns::".Length).Split(',');
                    foreach (var d in dds)
                        _state.SetDropdown(d, "0");
                    return;
                }
                if (str.StartsWith("amp::meters::")) // *::meters::<meter1>,<meter2>,...<meterN>
                {
                    var ms = str.Substring("amp::meters::".Length).Split(',');
                    foreach (var m in ms)
                        _state.SetMeter(m, "0");
                    return;
                }
                if (str.StartsWith("amp::sliders::")) // *::sliders::<slider1>,<slider2>,...<sliderN>
                {
                    var sldrs = str.Substring("amp::sliders::".Length).Split(',');
                    foreach (var s in sldrs)  // Expert sends sliders vs meters
                    {
                        // Listed sliders found in the meter table are registered as meters so
                        // later singular updates land on an existing meter.
                        if (!SlidersThatShouldBeMeters.Contains(s))
                            _state.SetSlider(s, "0");
                        else
                            _state.SetMeter(s, "0");
                    }
                    return;
                }
                if (str.StartsWith("amp::messages::")) // *::messages::<message1>,<message2>,...<messageN>
                {
                    var msgs = str.Substring("amp::messages::".Length).Split(',');
                    foreach (var m in msgs)  // Expert sends messages vs faults
                    {
                        // Every fault-table name resets the same fault text to "", so listing both
                        // names leaves one empty fault.
                        if (!MessagesThatShouldBeFaults.Contains(m))
                            _state.SetMessage(m, "");
                        else
                            _state.SetFault("");
                    }
                    return;
                }
                if (str.StartsWith("amp::statuses::")) // *::statuses::<status1>,<status2>,...<statusN>
                {
                    var sts = str.Substring("amp::statuses::".Length).Split(',');
                    foreach (var s in sts)
                        _state.SetStatus(s, "0");
                    return;
                }
                if (str.StartsWith("amp::button::"))
                {
                    // Singular messages carry a name and a value after the prefix; both are read
                    // from the same remainder through RadioServerProtocol.
                    _state.SetButton(RadioServerProtocol.GetKey(str.Substring("amp::button::".Length)),
                                     RadioServerProtocol.GetValue(str.Substring("amp::button::".Length)));
                    return;
                }
                if (str.StartsWith("amp::dropdown::"))
                {
                    _state.SetDropdown(RadioServerProtocol.GetKey(str.Substring("amp::dropdown::".Length)),
                                       RadioServerProtocol.GetValue(str.Substring("amp::dropdown::".Length)));
                    return;
                }
                if (str.StartsWith("amp::list::"))
                {
                    _state.SetDropdownList(RadioServerProtocol.GetKey(str.Substring("amp::list::".Length)),
                                           RadioServerProtocol.GetValue(str.Substring("amp::list::".Length)));
                    return;
                }
                if (str.StartsWith("amp::meter::"))
                {
                    _state.SetMeter(RadioServerProtocol.GetKey(str.Substring("amp::meter::".Length)),
                                    RadioServerProtocol.GetValue(str.Substring("amp::meter::".Length)));
                    return;
                }
                if (str.StartsWith("amp::range::"))
                {
                    var k = RadioServerProtocol.GetKey(str.Substring("amp::range::".Length));
                    // 1.3Fa sends the range of sliders that should be meters before sending the slider itself
                    _state.SetRange(RadioServerProtocol.GetKey(str.Substring("amp::range::".Length)),
                                    RadioServerProtocol.GetValue(str.Substring("amp::range::".Length)));
                    return;
                }
                if (str.StartsWith("amp::slider::"))
                {
                    var slider = RadioServerProtocol.GetKey(str.Substring("amp::slider::".Length));
                    // Sliders outside the meter table are stored with their raw value.
                    if (!SlidersThatShouldBeMeters.Contains(slider))
                    {
                        var sldrValue = RadioServerProtocol.GetValue(str.Substring("amp::slider::".Length));
                        _state.SetSlider(slider, sldrValue);
                        return;
                    }
                    // Table sliders become meters holding "value,min,max"; when no three-part
                    // range is stored, nothing is stored and control falls through the remaining
                    // checks, none of which match.
                    var mlValue = GenerateMeterValueFromSlider(slider, RadioServerProtocol.GetValue(str.Substring("amp::slider::".Length)));
                    if (mlValue != null)
                    {
                        _state.SetMeter(slider, mlValue);
                        return;
                    }
                }
                if (str.StartsWith("amp::message::"))
                {
                    var msg = RadioServerProtocol.GetKey(str.Substring("amp::message::".Length));
                    if (!MessagesThatShouldBeFaults.Contains(msg))
                    {
                        _state.SetMessage(msg, 
                                          RadioServerProtocol.GetValue(str.Substring("amp::message::".Length)));
                        return;
                    }
                    // The fault text is the message value; the message name itself is not kept.
                    _state.SetFault(RadioServerProtocol.GetValue(str.Substring("amp::message::".Length)));
                    return;
                }
                if (str.StartsWith("amp::status::"))
                {
                    var post_key = RadioServerProtocol.GetKey(str.Substring("amp::status::".Length));
                    _state.SetStatus(RadioServerProtocol.GetKey(str.Substring("amp::status::".Length)), RadioServerProtocol.GetValue(str.Substring("amp::status::".Length)));
                    return;
                }
                if (str.StartsWith("amp::frequency::"))
                {
                    // The whole remainder is stored as the frequency, without a key/value split.
                    _state.SetFrequency(str.Substring("amp::frequency::".Length));
                }
            }
        }

        /// <summary>
        /// Builds a meter value "value,min,max" from a slider reading and the slider's stored
        /// range, whose second and third comma-separated parts are taken as min and max; any other
        /// part count or a missing range gives null.
        /// </summary>
        private string GenerateMeterValueFromSlider(string sldr, string value)
        {
            var rng = _state.GetSliderRange(sldr);
            if (rng != null)
            {
                var rngs = rng.Split(',');
                if (rngs.Length == 3)
                {
                    var min = rngs[1];
                    var max = rngs[2];
                    // With range "r,0,1000", value "523" exceeds min 0 and becomes "52.3,0,1000"
                    // using invariant-culture formatting.
                    if (value.ToDouble() > min.ToDouble())
                        return Math.Round(value.ToDouble() / 10.0, 1).ToString(CultureInfo.InvariantCulture) + "," + min + "," + max;
                    // At or below min, Current and Voltage still scale value and min by ten: value
                    // "40" with range "r,50,1000" gives "4,5,1000".
                    if (sldr.ToLower() == "current" || sldr.ToLower() == "voltage")
                        return Math.Round(value.ToDouble() / 10.0, 1).ToString(CultureInfo.InvariantCulture) + "," + Math.Round(min.ToDouble() / 10.0, 1).ToString(CultureInfo.InvariantCulture) + "," + max;
                    // Other sliders at or below min keep their raw numbers: "40,50,1000".
                    return value + "," + min + "," + max;
                }
                return null;
            }
            return null;
        }
    }
}
