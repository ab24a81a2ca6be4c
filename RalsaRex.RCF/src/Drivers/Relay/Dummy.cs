/*
 * Simulates a 16-channel relay board that lives only in RelayState. The constructor names the
 * state, clears SW01 to SW16 and creates a stopped timer. Connect starts the timer at one-second
 * ticks and Disconnect stops it. The first tick marks the state ready. SetButton turns custom
 * names into button names and enforces mutually exclusive groups before it writes to the state.
 * While SW01 is on, each tick flips one random switch from SW08 to SW15.
 */
using System;
using System.Linq;

namespace RalsaRex.RCF.Drivers.Relay
{
    public class Dummy : IRelayDriver
    {
        private RelayState get_state = null;

        /// <summary>
        /// Created stopped (infinite due time and period) and armed only by Connect.
        /// </summary>
        private System.Threading.Timer _pollingTimer;

        private volatile bool isConnected = false;

        public bool IsConnected()
        {
            return isConnected;
        }

        public bool IsDataFlowing()
        {
            return isConnected;
        }

        /// <summary>
        /// Read and cleared only in the timer callback, so SetStateReady runs on the first tick
        /// only.
        /// </summary>
        private bool firstPoll = true;

        /// <summary>
        /// The port argument is not used; the board exists only in the state.
        /// </summary>
        public Dummy(IComPort port, RelayState state)
        {
            get_state = state;
            get_state.SetName("Relay");
            get_state.SetFullName("Dummy Relay Driver");
            get_state.SetVersion("0.9");

            get_state.SetButton("SW01", "0");
            get_state.SetButton("SW02", "0");
            get_state.SetButton("SW03", "0");
            get_state.SetButton("SW04", "0");
            get_state.SetButton("SW05", "0");
            get_state.SetButton("SW06", "0");
            get_state.SetButton("SW07", "0");
            get_state.SetButton("SW08", "0");
            get_state.SetButton("SW09", "0");
            get_state.SetButton("SW10", "0");
            get_state.SetButton("SW11", "0");
            get_state.SetButton("SW12", "0");
            get_state.SetButton("SW13", "0");
            get_state.SetButton("SW14", "0");
            get_state.SetButton("SW15", "0");
            get_state.SetButton("SW16", "0");

            _pollingTimer = new System.Threading.Timer(pollingTimerCallback, null, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
        }

        public bool Connect(string port, int baud, out Exception ex)
        {
            ex = null;

            isConnected = true;

            // The first tick comes one second after Connect and the rest follow every second.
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
            // If the name is a custom name, get it's corresponding button name
            string buttonName = get_state.CustomNameToButtonName(name);
            if (buttonName != null)
            {
                name = buttonName;
            }

            // If it's a "mutually exclusive" button, turn off any other match
            string[] me = get_state.GetMutuallyExclusive();
            // In a mutually exclusive group, turning one button on first turns off every member
            // that is on, then sets the requested one. A request to turn a group member off
            // changes nothing.
            if (me.Contains(name))
            {
                if (value.ToBool()) // And make sure value is true first
                {
                    foreach(string chkNm in me)
                    {
                        if(get_state.GetButton(chkNm).ToBool())
                        {
                            get_state.SetButton(chkNm, "0");
                        }
                    }
                    get_state.SetButton(name, value);
                }
            }
            else // Else it can be set normally
            {
                get_state.SetButton(name, value);
            }
        }

        private void pollingTimerCallback(object o)
        {
            if (firstPoll)
            {
                firstPoll = false;
                get_state.SetStateReady();
            }

            // SW01 works as the emulation switch for the simulated activity.
            if (get_state.GetButton("SW01").ToBool())
            {
                // Next(8, 16) gives 8..15, so SW01 through SW07 and SW16 are never flipped here.
                int index = new Random().Next(8, 16);
                // Pads to two digits to match the button names, e.g. 9 becomes "SW09".
                string name = "SW" + index.ToString().PadLeft(2, '0');

                get_state.SetButton(name, (!get_state.GetButton(name).ToBool()).ToInt().ToString());
            }
        }
    }
}
