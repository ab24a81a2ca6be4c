/*
 * Simulates a radio without hardware by writing every control straight into the shared RadioState.
 * Connect seeds the frequencies, meters, buttons, lists, sliders, messages and status flags, then
 * starts a background thread. That thread marks the state ready once and keeps calling Poll at
 * random intervals until Disconnect clears the connected flag and joins it. While the "Emulation"
 * dropdown reads "On", Poll randomly changes values so that the UI has something to show. The
 * public setters only copy the caller's value into the state, so any change appears at once.
 */
using System;
using System.Linq;

namespace RalsaRex.RCF.Drivers.Radio
{
    public class Dummy : IRadioDriver
    {
        /// <summary>
        /// Shared state object that both the caller's setters and the polling thread read and
        /// write.
        /// </summary>
        private RadioState get_state = null;

        /// <summary>
        /// Volatile because the polling thread reads it as its loop condition while Disconnect
        /// clears it from another thread.
        /// </summary>
        private volatile bool isConnected = false;

        /// <summary>
        /// Non-null exactly while a simulation thread exists, which is how Connect rejects a second
        /// start and IsDataFlowing reports activity.
        /// </summary>
        private System.Threading.Thread pollingThread = null;

        public bool CanSetMemory()
        {
            return false;
        }

        public event EventHandler KillTx;

        /// <summary>
        /// Random is not thread-safe, but it is only touched by the polling thread (Poll and the
        /// sleep in RunPollingThread).
        /// </summary>
        private Random random = new Random();

        private string[] Modes = new string[] { "AM", "USB", "LSB", "FM", "CW" };

        /// <summary>
        /// The port argument is not used; only the state is set up here, and the controls are
        /// seeded later in Connect.
        /// </summary>
        public Dummy(IComPort port, RadioState state)
        {
            pollingThread = null;
            get_state = state;
            get_state.SetName("Dummy");
            get_state.SetFullName("Dummy Driver");
            get_state.SetVersion("0.3");
        }

        public bool IsConnected()
        {
            return isConnected;
        }

        public bool IsDataFlowing()
        {
            // Reports data as flowing from Connect until Disconnect clears the thread, whether or
            // not emulation is switched on.
            return (pollingThread != null) ? true : false;
        }

        public bool FindRadio()
        {
            return false;
        }

        /// <summary>
        /// Port and baud are ignored; a second call while the thread is alive fails through the
        /// exception path.
        /// </summary>
        public bool Connect(string port, int baud, out Exception ex)
        {
            ex = null;

            if (pollingThread == null)
            {
                // The flag must be set before the thread starts, otherwise RunPollingThread would
                // test false and exit at once.
                isConnected = true;

                // Init 
                get_state.SetFrequencyA("50125000");
                get_state.SetFrequencyB("52525000");

                get_state.SetMeter("smeter", "S0,100,255");
                get_state.SetMeter("smeterB", "S0,100,255");

                get_state.SetButton("TX", "0");
                get_state.SetButton("ATT", "0");
                get_state.SetButton("PRE", "0");
                get_state.SetButton("NB", "0");
                get_state.SetButton("NR", "0");
                get_state.SetButton("Lock", "0");

                get_state.SetList("Emulation", "On,Off");
                get_state.SetList("Mode", "USB,LSB,AM,FM,CW");
                get_state.SetList("ModeB", "USB,LSB,AM,FM,CW");

                // Emulation starts "Off", so Poll changes nothing until a caller sets this
                // dropdown to "On" through SetDropdown.
                get_state.SetDropdown("Emulation", "Off");
                get_state.SetDropdown("Mode", "USB");
                get_state.SetDropdown("ModeB", "FM");

                get_state.SetSlider("CPU Speed", "100,400,0 %");
                get_state.SetSlider("RF Power", "15,100,0 W");

                get_state.SetMessage("CW", "");

                get_state.SetStatus("BAT LOW", "0");
                get_state.SetStatus("HI RFI", "0");
                get_state.SetStatus("HI SWR", "0");

                // Start simulated polling thread
                pollingThread = new System.Threading.Thread(RunPollingThread);
                // As a background thread it does not keep the process alive if Disconnect is never
                // called.
                pollingThread.IsBackground = true;
                pollingThread.Start();

                return true;
            }

            ex = new Exception("Already created doh!");
            return false;
        }

        public void Disconnect()
        {
            // Clearing the flag first lets the loop end; Join then waits for the current sleep (up
            // to 999 ms) and Poll to finish, and nulling the field allows a later Connect.
            isConnected = false;
            pollingThread.Join();
            pollingThread = null;
        }

        private void RunPollingThread()
        {
            // Ready is signalled from the thread itself, after Connect has already seeded every
            // control.
            get_state.SetStateReady();
            
            while (isConnected)
            {
                Poll();
                // Sleeps a random 100 to 999 ms, because the upper bound of Random.Next is
                // exclusive.
                System.Threading.Thread.Sleep(random.Next(100, 1000));
            }
        }

        private void Poll()
        {
            // Reading the dropdown on every pass lets emulation be switched on and off while
            // connected.
            if (get_state.GetDropdown("Emulation") == "On")
            {
                // Next(0, 100) > 80 is true for 81..99, so each of these independent changes
                // happens on about 19% of polls.
                if (random.Next(0, 100) > 80)
                {
                    // Random frequencies range from 100000 to 55999999, written as plain digit
                    // strings like the seeded values.
                    get_state.SetFrequencyA(random.Next(100000, 56000000).ToString());
                }

                if (random.Next(0, 100) > 80)
                {
                    get_state.SetFrequencyB(random.Next(100000, 56000000).ToString());
                }

                if (random.Next(0, 100) > 80)
                {
                    // The meter value becomes "S,n,15" with n from 0 to 14.
                    get_state.SetMeter("smeter", "S," + random.Next(0, 15) + ",15");
                }

                if (random.Next(0, 100) > 80)
                {
                    get_state.SetMeter("smeterB", "S," + random.Next(0, 15) + ",15");
                }

                if (random.Next(0, 100) > 80)
                {
                    // Each button and status change flips the stored value: "1" becomes "0" and
                    // anything else becomes "1".
                    get_state.SetButton("TX", (get_state.GetButton("TX") == "1") ? "0" : "1");
                }

                if (random.Next(0, 100) > 80)
                {
                    get_state.SetButton("ATT", (get_state.GetButton("ATT") == "1") ? "0" : "1");
                }

                if (random.Next(0, 100) > 80)
                {
                    get_state.SetButton("PRE", (get_state.GetButton("PRE") == "1") ? "0" : "1");
                }

                if (random.Next(0, 100) > 80)
                {
                    get_state.SetButton("NR", (get_state.GetButton("NR") == "1") ? "0" : "1");
                }

                if (random.Next(0, 100) > 80)
                {
                    get_state.SetButton("NB", (get_state.GetButton("NB") == "1") ? "0" : "1");
                }

                if (random.Next(0, 100) > 80)
                {
                    get_state.SetButton("Lock", (get_state.GetButton("Lock") == "1") ? "0" : "1");
                }

                if (random.Next(0, 100) > 80)
                {
                    get_state.SetDropdown("Mode", Modes[random.Next(0, 4)]);
                }

                if (random.Next(0, 100) > 80)
                {
                    get_state.SetDropdown("ModeB", Modes[random.Next(0, 4)]);
                }

                if (random.Next(0, 100) > 80)
                {
                    // RF power is set to 0..99, and the rest of the original slider string is
                    // kept.
                    get_state.SetSlider("RF Power", random.Next(0, 100).ToString() + ",100,0 W");
                }

                if (random.Next(0, 100) > 80)
                {
                    get_state.SetMessage("CW", "CQ ");
                }

                if (random.Next(0, 100) > 80)
                {
                    get_state.SetStatus("BAT LOW", (get_state.GetStatus("BAT LOW") == "1") ? "0" : "1");
                }

                if (random.Next(0, 100) > 80)
                {
                    get_state.SetStatus("HI RFI", (get_state.GetStatus("HI RFI") == "1") ? "0" : "1");
                }

                if (random.Next(0, 100) > 80)
                {
                    get_state.SetStatus("HI SWR", (get_state.GetStatus("HI SWR") == "1") ? "0" : "1");
                }
            }
        }

        public void SendRaw(string data)
        {
            // NOT SUPPORTED
        }

        public void SetBand(string band)
        {
            // NOT SUPPORTED
        }
        
        public void SetFrequencyA(string value)
        {
            // Every setter below writes into the state with no simulated delay, so a read right
            // after returns the new value.
            get_state.SetFrequencyA(value);
        }

        public void SetFrequencyB(string value)
        {
            get_state.SetFrequencyB(value);
        }

        public void SetButton(string name, string value)
        {
            get_state.SetButton(name, value);
        }

        public void SetDropdown(string name, string value)
        {
            get_state.SetDropdown(name, value);
        }

        public void SetSlider(string name, string value)
        {
            get_state.SetSlider(name, value);
        }

        public void SetStatus(string name, string value)
        {
            get_state.SetStatus(name, value);
        }

        public void SetMessage(string name, string value)
        {
            get_state.SetMessage(name, value);
        }

        public void SetMemory(RadioState.Memory mem)
        {
            // NOT SUPPORTED
        }
    }
}
