/*
 * Simulates a wattmeter with no hardware behind it. Connect seeds the shared MeterState with an
 * Emu button and FWD, REV and SWR meters, then starts a one-second timer. The timer marks the
 * state ready on its first tick and, while Emu is on, steps the meter values. The button and
 * dropdown setters just store into the state, and Disconnect stops the timer.
 */
using System;
using System.Threading;

namespace RalsaRex.RCF.Drivers.Meter
{
    public class Dummy: IMeterDriver
    {
        private MeterState state;
        private volatile bool isConnected;
        private Timer _pollingTimer;

        public bool IsConnected()
        {
            return isConnected;
        }

        public bool IsDataFlowing()
        {
            // There is no real link, so data is reported as flowing exactly while connected.
            return isConnected;
        }

        /// <summary>
        /// This is never reset, so the state is marked ready only once per instance, even across
        /// reconnects.
        /// </summary>
        private bool firstPoll = true;

        public Dummy(IComPort port, MeterState state)
        {
            this.state = state;
            this.state.SetName("Meter");
            this.state.SetFullName("Dummy Meter Driver");
            this.state.SetVersion("0.1");
            
            _pollingTimer = new Timer(pollingTimerCallback, null, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
        }

        public bool Connect(string port, int baud, out Exception ex)
        {
            ex = null;
            isConnected = true;
            state.SetButton("Emu", "0");
            state.SetMeter("FWD", "0,900,0 W");
            state.SetMeter("REV", "0,900,0 W");
            state.SetMeter("SWR", "1.0,4.0,0 :1");

            _pollingTimer.Change(1000, 1000);

            return true;
        }

        public void Disconnect()
        {
            isConnected = false;
            _pollingTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
        }

        public void SetButton(string name, string value)
        {
            state.SetButton(name, value);
        }

        public void SetDropdown(string name, string value)
        {
            state.SetDropdown(name, value);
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
                // SWR climbs 0.1 per tick and is reset to 1 once it exceeds 4, which matches the
                // 4.0 written in Connect.
                double s = state.GetMeterValue("SWR").ToDouble() + 0.1;
                if (s > 4)
                {
                    s = 1;
                }
                state.SetMeter("SWR", s.ToString() + ",4.0,0 :1");

                // FWD and REV each climb by one per tick and restart at 1 after passing 900; for
                // example, 901 becomes 1.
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
