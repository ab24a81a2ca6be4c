/*
 * Simulates a rotator in memory. Connect picks a random bearing and elevation as both current and
 * target, publishes them and starts a timer. Each tick moves the current bearing, then the
 * elevation, 5 degrees toward the target, and marks the state stopped once both match. While "Emu"
 * is on and no move is running, a tick picks random targets and starts a move. SetBearing and
 * SetElevation only change the targets, and the "Start" button starts the simulated motion.
 */
using System;
using System.Linq;

namespace RalsaRex.RCF.Drivers.Rotator
{
    public class Dummy : IRotatorDriver
    {
        private RotatorState get_state = null;

        /// <summary>
        /// Static, so every instance shares one generator.
        /// </summary>
        private static Random random = new Random();

        private volatile bool _isConnected = false;

   
        private System.Threading.Timer _pollingTimer;

        /// <summary>
        /// True while a move runs; set by Start or emulation and cleared by Stop or when both
        /// targets are reached.
        /// </summary>
        private bool _simulateMovement = false;

        public bool IsConnected()
        {
            return _isConnected;
        }

        /// <summary>
        /// Always reports data as flowing, even before Connect.
        /// </summary>
        public bool IsDataFlowing()
        {
            return true;
        }

        private bool firstPoll = true;

        public Dummy(IComPort comport, RotatorState state)
        {
            get_state = state;
            get_state.SetName("Rotator");
            get_state.SetFullName("Dummy Rotator Driver");
            get_state.SetVersion("0.1");

            _pollingTimer = new System.Threading.Timer(pollingTimerCallback, null, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
        }

        public bool Connect(string port, int baud, out Exception ex)
        {
            ex = null;

            _isConnected = true;

            // Current and target start equal, so nothing moves until a target changes and a move
            // starts.
            currBearing = gotoBearing = random.Next(0, 359);
            currElevation = gotoElevation = random.Next(0, 90);

            get_state.SetBearing(currBearing.ToString());
            get_state.SetElevation(currElevation.ToString());
            get_state.SetButton("Start", "0");
            get_state.SetButton("Stop", "0");
            get_state.SetButton("Emu", "0");

            // The first tick comes after one second; the callback then sets its own interval.
            _pollingTimer.Change(1000, 200);

            return true;
        }

        public void Disconnect()
        {
            _isConnected = false;
        }

        /// <summary>
        /// Targets are set by the setters and emulation, and current values are stepped by the
        /// callback.
        /// </summary>
        private int gotoElevation;
        private int currElevation;
        private int gotoBearing;
        private int currBearing;

        public void SetElevation(string value)
        {
            // Only the target changes; motion needs a Start press or emulation.
            gotoElevation = value.To90Degree();
        }

        public void SetBearing(string value)
        {
            gotoBearing = value.To360Degree();
        }

        public void SetButton(string name, string value)
        {
            switch (name)
            {
                case "Start":
                    get_state.SetButton("Start", "0");
                    _simulateMovement = true;
                    // The next tick comes after 100 ms so that a move starts promptly; that tick
                    // sets the interval back to 500 ms.
                    _pollingTimer.Change(100, 100);
                    break;
                case "Stop":
                    get_state.SetButton("Stop", "0");
                    _simulateMovement = false;
                    break;
                case "Emu":
                    get_state.SetButton("Emu", value.ToBool().ToInt().ToString());
                    break;
            }
        }

        private void pollingTimerCallback(object o)
        {
            if (firstPoll)
            {
                firstPoll = false;
                get_state.SetStateReady();
            }

            // Every tick resets the schedule to 500 ms, overriding the 200 ms period set by
            // Connect and the 100 ms one set by Start.
            _pollingTimer.Change(500, 500);

            if (_simulateMovement)
            {
                // Bearing is moved fully before elevation starts.
                if (gotoBearing != currBearing)
                {
                    get_state.SetBearing(currBearing.ToString());

                    // Steps are 5 degrees, clamped so the target is never passed, e.g. from 10
                    // toward 22 the bearing goes 15, 20, 22.
                    if (currBearing > gotoBearing)
                        currBearing = Math.Max(currBearing - 5, gotoBearing);
                    else if (currBearing < gotoBearing)
                        currBearing = Math.Min(currBearing + 5, gotoBearing);
                }
                else if (gotoElevation != currElevation)
                {
                    get_state.SetElevation(currElevation.ToString());

                    if (currElevation > gotoElevation)
                        currElevation = Math.Max(currElevation - 5, gotoElevation);
                    else if (currElevation < gotoElevation)
                        currElevation = Math.Min(currElevation + 5, gotoElevation);
                }
                else
                {
                    // Reached only once both axes equal their targets.
                    get_state.SetStopped();
                    _simulateMovement = false;
                }
            }
            else if (get_state.GetButton("Emu").ToBool())
            {
                _simulateMovement = true;
                gotoBearing = random.Next(0, 359);
                gotoElevation = random.Next(0, 90);
                get_state.SetMoving();
            }
        }
    }
}
