/*
 * Drives a radio only through its push-to-talk line on a serial port, with no frequency or mode
 * control. Connect opens the port if needed, reads the PTT pin and polarity from the radio config,
 * drives the line unkeyed, and publishes fixed placeholder or configured values before it marks
 * the state ready. After that, only the "TX" and "Test" buttons do anything. Keying goes through
 * SerialPortPTT.Key with the chosen pin and polarity, and the "Test" button holds the line
 * unkeyed. The other setters are ignored.
 */
using System;

namespace RalsaRex.RCF.Drivers.Radio
{
    public class SimplePttRadio : IRadioDriver
    {
        private IComPort port = null;
        private RadioState get_state = null;

        private volatile bool isConnected = false;

        public bool CanSetMemory()
        {
            return false;
        }

        public event EventHandler KillTx;

        /// <summary>
        /// RTS with normal polarity is the default when the config leaves the pin or reversal
        /// empty.
        /// </summary>
        private SerialPortPTT.PinOutput pttPin = SerialPortPTT.PinOutput.RTS;
        private bool pinReversed = false;

        public SimplePttRadio(IComPort comport, RadioState state)
        {
            port = comport;
            get_state = state;
            get_state.SetName("SimplePtt");
            get_state.SetFullName("Serial PTT Driver");
            get_state.SetVersion("1.0");
        }

        public bool IsConnected()
        {
            return isConnected;
        }

        public bool IsDataFlowing()
        {
            // No data ever comes back from this radio, so flowing simply means connected.
            return isConnected;
        }


        public bool Connect(string comport, int baud, out Exception ex)
        {
            ex = null;

            // An already-open port is reused rather than reopened.
            if (!port.IsOpen())
            {
                if (!port.Open(comport, baud, out Exception pex))
                {
                    ex = pex;
                    return false;
                }
            }

            if (port.IsOpen())
            {
                RadioConfig cfg = get_state.GetConfig();
                if (!cfg.PttPin.IsEmpty())
                {
                    // Only the exact text "DTR" selects DTR; any other non-empty value falls back
                    // to RTS.
                    pttPin = ((cfg.PttPin == "DTR") ? SerialPortPTT.PinOutput.DTR : SerialPortPTT.PinOutput.RTS);
                }
                if (!cfg.PttPinReversed.IsEmpty())
                {
                    pinReversed = cfg.PttPinReversed.ToBool();
                }
                // The line is driven unkeyed before the state is published, so the radio does not
                // start transmitting on connect.
                SerialPortPTT.Key(port, pttPin, false, pinReversed);

                // A fixed label takes the frequency slot, and a configured FixedRXFreq replaces it
                // just below.
                get_state.SetFrequencyA("RPTPTTLNK");

                get_state.SetButton("TX", "0");
                get_state.SetButton("Test", "0");

                if (!cfg.FixedRXFreq.IsEmpty())
                {
                    get_state.SetFrequencyA(cfg.FixedRXFreq);
                }

                if (!cfg.FixedMode.IsEmpty())
                {
                    // The mode list holds just the configured mode, and SetDropdown ignores
                    // changes, so it stays fixed.
                    get_state.SetList("Mode", cfg.FixedMode);
                    get_state.SetDropdown("Mode", cfg.FixedMode);
                }

                // The state is marked ready before isConnected goes true.
                get_state.SetStateReady();
                isConnected = true;

                return true;
            }

            return false;
        }

        public void Disconnect()
        {
            if (port.IsOpen())
            {
                port.Close();
            }
            isConnected = false;
        }

        public void SendRaw(string data)
        {
            // Not supported
        }

        public void SetBand(string band)
        {
            // Not supported
        }

        public void SetFrequencyA(string value)
        {
            // Not supported
        }

        public void SetFrequencyB(string value)
        {
            // Not supported
        }

        public void SetButton(string name, string value)
        {
            switch (name)
            {
                case "TX":
                    {
                        // Unkeying always reaches the line, but keying while "Test" is on only
                        // updates the button state. For example, with Test = "1", SetButton("TX",
                        // "1") stores "1" and leaves the line unkeyed.
                        if (!value.ToBool() || !get_state.GetButton("Test").ToBool())
                        {
                            SerialPortPTT.Key(port, pttPin, value.ToBool(), pinReversed);
                        }
                        // The stored value is normalised to "0" or "1" whatever text the caller
                        // passed.
                        get_state.SetButton(name, value.ToBool().ToInt().ToString());
                        break;
                    }
                case "Test":
                    {
                        get_state.SetButton(name, value.ToBool().ToInt().ToString());
                        break;
                    }
            }
        }

        public void SetDropdown(string name, string value)
        {
            return;
        }

        public void SetSlider(string name, string value)
        {
            return;
        }

        public void SetStatus(string name, string value)
        {
            // Not supported
        }

        public void SetMessage(string name, string value)
        {
            // Not supported
        }

        public void SetMemory(RadioState.Memory mem)
        {
            // Not supported
        }
    }
}
