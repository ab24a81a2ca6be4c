/*
 * Exercises the RCF device classes with their Dummy drivers, plus the frequency and Morse helpers.
 * Each device test loads a driver and connects, then drives the device through its interface and
 * checks the state object and its events, using WaitFor for timed behaviour. The serial CW and PTT
 * tests swap in PinPort, which records only DTR and RTS levels, so the keying order can be
 * asserted.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using RalsaRex.RCF;
using Xunit;

namespace RalsaRex.Tests
{
    public class RcfTests
    {
        /// <summary>
        /// A port that only records the line levels it is asked to drive.
        /// </summary>
        private class PinPort : IComPort
        {
            /// <summary>
            /// SetDTR and SetRTS add under a lock because keying may add entries from another
            /// thread while a test reads the list under the same lock.
            /// </summary>
            public readonly List<string> Pins = new List<string>();
            public event EventHandler DataAvailable;
            public event EventHandler CTS_Changed;
            public event EventHandler DSR_Changed;
            public event EventHandler DCD_Changed;
            public bool Open(string port, int baud, out Exception ex) { ex = null; return true; }
            public void Close() { }
            public bool IsOpen() => true;
            public bool IsVirtualPort() => true;
            public bool IsDataAvailable() => false;
            public void SetupComport(Handshake hand, Parity par, int dbits, StopBits sbits) { }
            public void SetupComport(Handshake hand, Parity par, int dbits, StopBits sbits, bool discardNull) { }
            public bool Send(string data) => true;
            public bool Send(byte[] data) => true;
            public void DiscardBuffers() { }
            /// <summary>
            /// Every read gives null and IsDataAvailable is false, so nothing ever arrives from
            /// this port and only outgoing line changes are observed.
            /// </summary>
            public string Read() => null;
            public string Read(char to, int timeout) => null;
            public byte[] Read(int timeout) => null;
            public byte[] Read(int count, int timeout) => null;
            public byte[] Read(byte to, int timeout) => null;
            public void SetDTR(bool state) { lock (Pins) Pins.Add("DTR" + (state ? 1 : 0)); }
            public void SetRTS(bool state) { lock (Pins) Pins.Add("RTS" + (state ? 1 : 0)); }
            public bool GetCTS() => false;
            public bool GetDSR() => false;
        }

        /// <summary>
        /// Polls done every 20 ms until it holds or ms milliseconds pass, and returns false on
        /// timeout so Assert.True can report it.
        /// </summary>
        private static bool WaitFor(Func<bool> done, int ms = 5000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (!done())
            {
                if (DateTime.Now > end)
                    return false;
                Thread.Sleep(20);
            }
            return true;
        }

        [Fact]
        public void Radio_DummyDriver_PublishesStateAndAppliesSets()
        {
            var state = new RadioState();
            var radio = new Radio(null, state);
            Assert.False(radio.Connect("", 0, out Exception noDriver));
            Assert.NotNull(noDriver);

            var ready = new ManualResetEventSlim();
            var freqs = new List<object>();
            var bands = new List<object>();
            // The handlers are attached before LoadDriver and Connect so that the values the
            // driver publishes on connecting are captured too; each event passes the new value as
            // its sender.
            state.StateReady += (s, e) => ready.Set();
            state.FrequencyAChanged += (s, e) => freqs.Add(s);
            state.BandChanged += (s, e) => bands.Add(s);
            Assert.True(radio.LoadDriver(Radio.Drivers.Dummy));
            Assert.True(radio.Connect("COM1", 9600, out Exception ex));
            Assert.True(ready.Wait(5000));
            IRadio iradio = radio;
            Assert.Equal("50125000", iradio.RadioState().GetFrequencyA());
            Assert.Equal("6", iradio.RadioState().GetBand());
            Assert.Equal("TX", iradio.RadioState().GetTXButton());

            iradio.SetFrequencyA("14074000");
            iradio.SetDropdown("Mode", "CW");
            iradio.SetButton("TX", "1");
            // The first entries come from connecting and the second from the set calls; the band
            // follows the frequency, 50125000 Hz giving band 6 and 14074000 Hz giving band 20.
            Assert.Equal(new object[] { "50125000", "14074000" }, freqs.ToArray());
            Assert.Equal(new object[] { "6", "20" }, bands.ToArray());
            Assert.True(state.IsCwMode());
            Assert.True(state.IsTX());
            Assert.Contains("RF Power", state.GetSliders().Split(','));
            radio.Disconnect();
            Assert.False(radio.IsConnected());
        }

        [Fact]
        public void RadioState_Rules()
        {
            var state = new RadioState();
            var changes = new List<KeyValuePair<string, string>>();
            state.ButtonChanged += (s, e) => changes.Add((KeyValuePair<string, string>)s);
            state.SetButton("TX", "0");
            state.SetButton("TX", "0");
            // Setting the same value twice still raises two events.
            Assert.Equal(2, changes.Count);
            // No TX button is chosen before the state is ready; after SetStateReady the test
            // expects TXd to be picked even though TX also exists.
            Assert.Null(state.GetTXButton());
            state.SetButton("TXd", "0");
            state.SetStateReady();
            Assert.Equal("TXd", state.GetTXButton());
            state.SetButton("TXd", "1");
            Assert.True(state.IsTX());

            Assert.False(state.IsCwMode());
            // The CW check ignores case and matches cw-r as well.
            state.SetDropdown("Mode", "cw-r");
            Assert.True(state.IsCwMode());

            // A meter's value is its second comma field, so S9,200,255 gives 200, and a meter that
            // was never set gives null.
            state.SetMeter("smeter", "S9,200,255");
            Assert.Equal("200", state.GetMeterValue("smeter"));
            Assert.Null(state.GetMeterValue("none"));

            state.SetFrequencyA("100000000");
            Assert.Equal("3", state.GetBand());
        }

        [Fact]
        public void Frequency_Conversion()
        {
            // With a single format, the expected values show the source unit inferred from the
            // size of the number: 7074 is read as kHz, 144.3 as MHz and 7074500 as Hz.
            Assert.Equal(7074000, Frequency.Convert(7074, Frequency.FreqFormat.Hz));
            Assert.Equal(144300000, Frequency.Convert(144.3, Frequency.FreqFormat.Hz));
            Assert.Equal(14074000, Frequency.Convert(14.074, Frequency.FreqFormat.MHz, Frequency.FreqFormat.Hz));
            Assert.Equal(7.074, Frequency.Convert(7074000, Frequency.FreqFormat.Hz, Frequency.FreqFormat.MHz));
            Assert.Equal(7074.5, Frequency.Convert(7074500, Frequency.FreqFormat.kHz));
            Assert.Equal("118000000", Frequency.Convert("118000", Frequency.FreqFormat.kHz, Frequency.FreqFormat.Hz));
        }

        [Fact]
        public void SerialPortCW_TranslatesTextAndElements()
        {
            // Each letter's elements end with one space and a gap between words adds one more, so
            // E E gives a dot, two spaces, a dot and a space.
            Assert.Equal("... --- ... ", SerialPortCW.TranslateCW("sos"));
            Assert.Equal(".  . ", SerialPortCW.TranslateCW("E E"));
            Assert.Equal(".   ", SerialPortCW.TranslateCW("E~"));
            Assert.Equal("SOS", SerialPortCW.TranslateElements("... --- ... "));
            Assert.True(SerialPortCW.IsValidCwChar("cq de"));
            Assert.False(SerialPortCW.IsValidCwChar("~"));
            // Validation is stricter than translation: the tilde is rejected here though
            // TranslateCW accepts it, and empty text is invalid.
            Assert.False(SerialPortCW.IsValidCwChar(""));
        }

        [Fact]
        public void Radio_SerialCw_KeysLineAndClearsTx()
        {
            var port = new PinPort();
            var state = new RadioState();
            var radio = new Radio(port, state);
            radio.LoadDriver(Radio.Drivers.Dummy);
            radio.SetupSerialCW(port, false, true);
            Assert.True(radio.SupportsRawCW());
            Assert.Equal("8,60,0 WPM", state.GetRange("CW Speed"));

            radio.SetSlider("CW Speed", "60");
            radio.SetSlider("CW Weight", "100");
            // The CW Speed slider lands in the static SerialPortCW.WordsPerMinute, which every
            // radio and test shares.
            Assert.Equal(60, SerialPortCW.WordsPerMinute);
            // E is one dot and T one dash, so the DTR line goes high and low twice; TX reads 1
            // straight away and returns to 0 once sending ends, which the test waits for.
            radio.SetMessage("CW", "ET");
            Assert.Equal("1", state.GetButton("TX"));
            Assert.True(WaitFor(() => state.GetButton("TX") == "0", 6000));
            // Resets the shared static speed so that the 60 WPM set here does not carry into other
            // tests.
            SerialPortCW.WordsPerMinute = 24;
            lock (port.Pins)
            {
                Assert.Equal(new[] { "DTR1", "DTR0", "DTR1", "DTR0" }, port.Pins.GetRange(0, 4).ToArray());
            }
        }

        [Fact]
        public void Radio_SerialPtt_KeysOwnPortAndState()
        {
            var port = new PinPort();
            var state = new RadioState();
            var radio = new Radio(port, state);
            radio.LoadDriver(Radio.Drivers.Dummy);
            // No PTT port is passed, and the recorded RTS changes show that the radio keys the
            // port it was constructed with.
            radio.SetupSerialPTT(null, true, false);
            Assert.Equal("0", state.GetButton("TX"));
            radio.SetButton("TX", "1");
            Assert.Equal("1", state.GetButton("TX"));
            radio.SetButton("TX", "0");
            Assert.Equal("0", state.GetButton("TX"));
            Assert.Equal(new[] { "RTS1", "RTS0" }, port.Pins.ToArray());
        }

        [Fact]
        public void Rotator_Dummy_TurnsTowardsBearing()
        {
            var state = new RotatorState();
            var rotator = new Rotator(null, state);
            Assert.True(rotator.LoadDriver(Rotator.Drivers.Dummy));
            Assert.True(rotator.Connect("", 0, out Exception ex));
            bool started = false, stopped = false;
            state.Started += (s, e) => started = true;
            state.Stopped += (s, e) => stopped = true;
            IRotator irot = rotator;
            int from = irot.RotatorState().GetBearing();
            // The target stays 10 degrees from the start and inside 0 to 359, and adding 360
            // checks that an over-range bearing wraps: a start of 5 sends 375 and expects to end
            // within 5 degrees of 15.
            int to = from >= 10 ? from - 10 : from + 10;
            irot.SetBearing((to + 360).ToString());
            irot.SetButton("Start", "1");
            Assert.True(WaitFor(() => stopped, 8000));
            Assert.True(started);
            Assert.InRange(irot.RotatorState().GetBearing(), to - 5, to + 5);
            rotator.Disconnect();
        }

        [Fact]
        public void Relay_Dummy_CustomNamesAndMutualExclusion()
        {
            var state = new RelayState();
            var relay = new Relay(null, state);
            Assert.True(relay.LoadDriver(Relay.Drivers.Dummy));
            // The custom name and the exclusion are set before Connect and refer to the switch by
            // that name, so Beam stands for SW02 both in the button list and in the exclusive
            // pair.
            state.SetCustomButtonName("SW02", "Beam");
            state.SetMutuallyExclusive("Beam,SW03");
            var changes = new List<KeyValuePair<string, string>>();
            state.ButtonChanged += (s, e) => changes.Add((KeyValuePair<string, string>)s);
            Assert.True(relay.Connect("", 0, out Exception ex));
            IRelay irelay = relay;
            Assert.StartsWith("SW01,Beam,SW03", irelay.RelayState().GetButtons());
            irelay.SetButton("Beam", "1");
            irelay.SetButton("SW03", "1");
            Assert.Equal("0", irelay.RelayState().GetButton("Beam"));
            Assert.Equal("1", irelay.RelayState().GetButton("SW03"));
            // The handler was attached before Connect, yet the first recorded change is Beam, so
            // Connect is expected to raise no ButtonChanged; switching SW03 on has turned Beam
            // off.
            Assert.Equal(new KeyValuePair<string, string>("Beam", "1"), changes[0]);
            irelay.SetButton("SW03", "0");
            // The request to turn SW03 off is not expected to show in the state straight away; the
            // test then waits for the state to become ready.
            Assert.Equal("1", state.GetButton("SW03"));
            Assert.True(WaitFor(() => state.IsStateReady(), 3000));
            relay.Disconnect();
        }

        [Fact]
        public void Amp_Dummy_StateAndEmulatedMeters()
        {
            var state = new AmpState();
            var amp = new Amp(null, state);
            IAmp iamp = amp;
            Assert.False(iamp.Connect("", 0, out Exception noDriver));
            Assert.True(amp.LoadDriver(Amp.Drivers.Dummy));
            var dropdowns = new List<object>();
            iamp.AmpState().DropdownChanged += (s, e) => dropdowns.Add(s);
            Assert.True(iamp.Connect("", 0, out Exception ex));
            Assert.Equal("H,M,L", iamp.AmpState().GetDropdownList("Mode"));
            Assert.Equal("OPER,Emu", iamp.AmpState().GetButtons());
            iamp.SetDropdown("Mode", "L");
            // Index 1 is checked because the handler was attached before Connect, and the test
            // expects one DropdownChanged from connecting first.
            Assert.Equal(new KeyValuePair<string, string>("Mode", "L"), dropdowns[1]);
            iamp.SetButton("Emu", "1");
            // The Emu button starts emulated readings, so the test waits until FWD leaves 0.
            Assert.True(WaitFor(() => state.IsStateReady() && state.GetMeterValue("FWD") != "0", 4000));
            Assert.Equal("1,900,0 W", iamp.AmpState().GetMeter("FWD"));
            state.SetRange("Current", "x,0,100");
            Assert.Equal("x,0,100", iamp.AmpState().GetSliderRange("Current"));
            amp.Disconnect();
        }

        [Fact]
        public void Tuner_Dummy_EmulationStepsAntennaAndSwr()
        {
            var state = new TunerState();
            var tuner = new Tuner(null, state);
            Assert.True(tuner.LoadDriver(Tuner.Drivers.Dummy));
            Assert.False(tuner.LoadDriver(Tuner.Drivers.KAT500));
            Assert.True(tuner.Connect("", 0, out Exception ex));
            ITuner ituner = tuner;
            ituner.SetDropdown("Emu", "On");
            // Emulation is expected to step to antenna 2 with an SWR of 1.1, compared to three
            // decimal places.
            Assert.True(WaitFor(() => ituner.TunerState().GetDropdown("Ant") == "2", 4000));
            Assert.Equal(1.1, ituner.TunerState().GetMeter("SWR").ToDouble(), 3);
            tuner.Disconnect();
        }

        [Fact]
        public void Meter_Dummy_EmulationStepsReadings()
        {
            var state = new MeterState();
            var meter = new Meter(null, state);
            Assert.True(meter.LoadDriver(Meter.Drivers.Dummy));
            Assert.True(meter.Connect("", 0, out Exception ex));
            IMeter imeter = meter;
            Assert.Equal("1.0", imeter.MeterState().GetMeterValue("SWR"));
            imeter.SetButton("Emu", "1");
            Assert.True(WaitFor(() => imeter.MeterState().GetMeterValue("REV") == "1", 4000));
            Assert.True(imeter.MeterState().IsStateReady());
            meter.Disconnect();
        }

        [Fact]
        public void ComPort_OpenOfMissingPortFails()
        {
            // Opening a path that names no port fails with an exception, leaves the port closed
            // and makes Send return false; using disposes the port either way.
            using (var port = new ComPort())
            {
                Assert.False(port.Open("/dev/rcforb-no-such-port", 9600, out Exception ex));
                Assert.NotNull(ex);
                Assert.False(port.IsOpen());
                Assert.False(port.Send("x"));
            }
        }
    }
}
