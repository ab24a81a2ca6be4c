/*
 * Simulates an amplifier with no hardware behind it. Connect fills the shared AmpState with OPER
 * and Emu buttons, a Mode dropdown and three meters, then starts a one-second timer. Each tick
 * marks the state ready on its first run and, while the Emu button is on, steps the meter values
 * so the display moves. The control setters only write into the state, and Disconnect stops the
 * timer.
 */
using System;
using System.Threading;

namespace RalsaRex.RCF.Drivers.Amp
{
    public class Dummy: IAmpDriver
    {
        AmpState state;
        private volatile bool isConnected;
        Timer _pollingTimer;

        public bool IsConnected()
        {
            return isConnected;
        }

        /// <summary>
        /// There is no real link, so data counts as flowing exactly while connected.
        /// </summary>
        public bool IsDataFlowing()
        {
            return isConnected;
        }

        /// <summary>
        /// Disconnect never resets this, so SetStateReady runs only on the first tick after
        /// construction and not again after a reconnect.
        /// </summary>
        private bool firstPoll = true;

        public Dummy(IComPort port, AmpState state)
        {
            this.state = state;
            this.state.SetName("Amp");
            this.state.SetFullName("Dummy Amp Driver");
            this.state.SetVersion("0.2");

            // The timer is created stopped, with both times set to Infinite; Connect arms it and
            // Disconnect disarms it.
            _pollingTimer = new Timer(pollingTimerCallback, null, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
        }

        public bool Connect(string port, int baud, out Exception ex)
        {
            ex = null;
            isConnected = true;
            state.SetButton("OPER", "0");
            state.SetButton("Emu", "0");
            state.SetDropdownList("Mode", "H,M,L");
            state.SetDropdown("Mode", "H");
            state.SetMeter("FWD", "0,900,0 W");
            state.SetMeter("REV", "0,900,0 W");
            state.SetMeter("SWR", "1.0,3.0,0 :1");

            // The first tick comes after one second, then one tick every second.
            _pollingTimer.Change(1000, 1000);

            return true;
        }

        public void Disconnect()
        {
            isConnected = false;
            _pollingTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
        }

        public void SetFrequency(string freq)
        {
        }

        public void SetButton(string name, string value)
        {
            state.SetButton(name, value);
        }

        public void SetDropdown(string name, string value)
        {
            state.SetDropdown(name, value);
        }

        public void SetSlider(string name, string value)
        {
            state.SetSlider(name, value);
        }

        private void pollingTimerCallback(object o)
        {
            if (firstPoll)
            {
                firstPoll = false;
                state.SetStateReady();
            }

            if (state.GetButton("Emu").ToBool())
            {
                // SWR rises by 0.1 per tick and is reset to 1 once it passes 4; for example, 3.95
                // becomes 4.05 and is then set to 1.
                double s = state.GetMeterValue("SWR").ToDouble() + 0.1;
                if (s > 4)
                {
                    s = 1;
                }
                state.SetMeter("SWR", s.ToString() + ",4.0,0 :1");

                // FWD and REV each count up by one per tick and wrap to 1 after 900; for example,
                // 900 becomes 901 and is then reset to 1.
                int f = state.GetMeterValue("FWD").ToInt() + 1;
                if (f > 900)
                {
                    f = 1;
                }
                state.SetMeter("FWD", f.ToString() + ",900,0 W");

                int r = state.GetMeterValue("REV").ToInt() + 1;
                if (r > 900)
                {
                    r = 1;
                }
                state.SetMeter("REV", r.ToString() + ",900,0 W");
            }
        }
    }
}
