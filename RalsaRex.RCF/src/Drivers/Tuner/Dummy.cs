/*
 * Simulates an antenna tuner in TunerState. Connect seeds the buttons, an antenna dropdown of
 * 1..3, an emulation dropdown and an SWR meter, then starts a one-second timer. The first tick
 * marks the state ready. While the "Emu" dropdown is "On", each tick moves to the next antenna and
 * raises the SWR reading. The button and dropdown setters copy values straight into the state, and
 * frequency changes are ignored.
 */
using System;

namespace RalsaRex.RCF.Drivers.Tuner
{
    public class Dummy : ITunerDriver
    {
        private TunerState get_state;

        private System.Threading.Timer _pollingTimer;

        private bool isConnected = false;

        public bool IsConnected()
        {
            return isConnected;
        }

        public bool IsDataFlowing()
        {
            return isConnected;
        }

        private bool firstPoll = true;

        public Dummy(ComPort port, TunerState state)
        {
            get_state = state;
            get_state.SetName("Tuner");
            get_state.SetFullName("Dummy Tuner Driver");
            get_state.SetVersion("0.1");

            // Created stopped; Connect starts it and Disconnect stops it.
            _pollingTimer = new System.Threading.Timer(pollingTimerCallback, null, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
        }

        public bool Connect(string port, int baud, out Exception ex)
        {
            ex = null;

            isConnected = true;

            get_state.SetButton("Auto", "1");
            get_state.SetButton("Man", "0");
            get_state.SetButton("Byp", "0");

            get_state.SetList("Ant", "1,2,3");
            get_state.SetDropdown("Ant", "1");

            get_state.SetList("Emu", "On,Off");
            get_state.SetDropdown("Emu", "Off");

            // SWR starts at 1.0, the value the emulation ramp falls back to.
            get_state.SetMeter("SWR", "1.0");

            _pollingTimer.Change(1000, 1000);

            return true;
        }

        public void Disconnect()
        {
            isConnected = false;
            _pollingTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
        }

        /// <summary>
        /// Frequency is ignored; the simulation does not depend on it.
        /// </summary>
        public void SetFrequency(string freq)
        {
        }


        public void SetButton(string name, string value)
        {
            get_state.SetButton(name, value);
        }

        public void SetDropdown(string name, string value)
        {
            get_state.SetDropdown(name, value);
        }


        private void pollingTimerCallback(object o)
        {
            if (firstPoll)
            {
                firstPoll = false;
                get_state.SetStateReady();
            }

            if (get_state.GetDropdown("Emu") == "On")
            {
                // The antenna cycles 1, 2, 3, 1, and any value above 3 wraps to 1.
                int antenna = get_state.GetDropdown("Ant").ToInt() + 1;
                if (antenna > 3)
                {
                    antenna = 1;
                }
                get_state.SetDropdown("Ant", antenna.ToString());

                // SWR rises 0.1 per tick and falls back to 1.0 after it passes 4.0, e.g. 1.0, 1.1,
                // and so on up past 4.0 and back to 1.0.
                double SWR = get_state.GetMeter("SWR").ToDouble() + 0.1;
                if (SWR > 4.0)
                {
                    SWR = 1.0;
                }
                get_state.SetMeter("SWR", SWR.ToString());
            }
        }
    }
}
