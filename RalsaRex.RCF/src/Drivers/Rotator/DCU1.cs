/*
 * Drives a DCU1-protocol antenna rotator over a serial port. Connect opens the port and probes it
 * with "AI1;". If any probe gets a reply, a timer starts that polls the bearing about once a
 * second. Each reply is parsed, shifted by the configured bearing offset and published, and it
 * also ends a move once the target is within tolerance or a minute passes with no observed
 * movement. A target set through SetBearing only takes effect when the "Start" button sends it,
 * and "Stop" sends the stop sequence. The target held between Start and the polls is shared state,
 * and the data-flowing flag tracks whether replies arrive.
 */
using System;
using System.Text;

namespace RalsaRex.RCF.Drivers.Rotator
{
    public class DCU1 : IRotatorDriver
    {
        private IComPort port = null;
        private RotatorState get_state = null;

        private volatile bool isConnected = false;
        /// <summary>
        /// Set by any successful probe or poll and cleared by an empty poll reply; it decides
        /// whether Connect starts polling.
        /// </summary>
        private volatile bool isDataFlowing = false;

        private System.Threading.Timer _pollingTimer;

        /// <summary>
        /// Target in offset-adjusted degrees, so it can be compared directly with the bearings
        /// published by ParseReadData.
        /// </summary>
        private int _gotoBearing = 0;
        /// <summary>
        /// A pending target that only holds between SetBearing and the next Start press; null means
        /// Start sends no new target.
        /// </summary>
        private string _setBearing = null;

        public bool IsConnected()
        {
            return isConnected;
        }

        public bool IsDataFlowing()
        {
            return isDataFlowing;
        }

        public DCU1(IComPort comport, RotatorState state)
        {
            port = comport;
            get_state = state;
            get_state.SetName("DCU1");
            get_state.SetFullName("DCU1 Rotator Protocol Driver");
            get_state.SetVersion("0.9");

            // The timer is created stopped; Connect arms it and the callback rearms it.
            _pollingTimer = new System.Threading.Timer(PollingTimerCallback, null, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
        }

        public bool Connect(string comport, int baud, out Exception ex)
        {
            ex = null;

            if (!port.IsOpen())
            {
                if (!port.Open(comport, baud, out Exception pex))
                {
                    ex = pex;
                    return false;
                }
            }

            // The result is always true, so a successful port open always connects; only
            // isDataFlowing reflects whether the rotator answered.
            if (CheckCommunications())
            {
                isConnected = true;

                get_state.SetBearing("0");
                get_state.SetButton("Start", "0");
                get_state.SetButton("Stop", "0");
                // With no reply to any probe, the timer is not started and no polling happens
                // until a later Connect.
                if (isDataFlowing)
                {
                    _pollingTimer.Change(1000, 1000);
                }
            }

            return isConnected;
        }

        private bool CheckCommunications()
        {
            // Stale bytes are discarded first so that the probe reads a fresh reply.
            if (port.IsDataAvailable())
            {
                port.Read();
            }

            // All three probes are sent even after one succeeds; any non-empty reply sets the
            // flag.
            for (int checkRetry = 0; checkRetry < 3; checkRetry++)
            {
                if (port.Send("AI1;") && !port.Read(16, 300).IsEmpty())
                {
                    isDataFlowing = true;
                }
            }

            return true;
        }

        public void Disconnect()
        {
            isConnected = false;

            if (_pollingTimer != null)
            {
                _pollingTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
            }

            // The port and the timer are kept, so Connect can open and poll again.
            if (port != null && port.IsOpen())
            {
                port.Close();
            }
        }

        public void SetElevation(string value)
        {
            // Not supported
        }

        public void SetBearing(string value)
        {
            // The value is normalised to 0..359 and stored; nothing is sent until Start.
            int bearing = value.To360Degree();
            _setBearing = bearing.ToString();
        }

        public void SetButton(string name, string value)
        {
            switch (name)
            {
                case "Start":
                    {
                        // A Start while a move is under way only produces a warning and sends
                        // nothing.
                        if (!get_state.IsMoving())
                        {
                            get_state.SetMoving();
                            if (_setBearing != null)
                            {
                                _gotoBearing = _setBearing.To360Degree();
                                _setBearing = null;
                                // The target goes out without the bearing offset that polled
                                // bearings get, zero-padded to three digits, e.g. 45 is sent as
                                // "AP1045;" when there is no offset.
                                port.Send("AP1" + (_gotoBearing - get_state.GetBearingOffset()).ToString().To360Degree().ToString().PadLeft(3, '0') + ";");
                                // The 50 ms pause separates the target command from the move
                                // command that follows.
                                System.Threading.Thread.Sleep(50);
                            }
                            // AM1 is sent even without a new target, which repeats the move toward
                            // the target the rotator already holds.
                            port.Send("AM1;");
                            // Start and Stop act as momentary buttons and are reset to "0" after
                            // use.
                            get_state.SetButton("Start", "0");
                        }
                        else
                        {
                            get_state.SetWarn($"DCU1 is currently moving, ignoring set bearing.");
                        }
                    }
                    break;
                case "Stop":
                    {
                        // The stop sequence is two single ";" sends.
                        port.Send(";");
                        port.Send(";");
                        get_state.SetButton("Stop", "0");
                    }
                    break;
                default:
                    {
                        get_state.SetWarn($"DCU1, invalid set button {name}.");
                    }
                    break;
            }
        }

        private void PollingTimerCallback(object o)
        {
            // The timer is stopped at once so that callbacks cannot overlap while a read waits for
            // up to 500 ms.
            _pollingTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);

            if (port != null && port.IsOpen())
            {
                if (port.IsDataAvailable())
                {
                    port.Read();
                }

                if (port.Send("AI1;"))
                {
                    ParseReadData(port.Read(16, 500));
                }
            }

            // It is rearmed only while connected, so after Disconnect the callback in progress
            // does not restart polling.
            if (isConnected)
            {
                _pollingTimer.Change(1000, 1000);
            }
        }

        private void ParseReadData(byte[] ba)
        {
            if (!ba.IsEmpty())
            {
                // The first non-empty reply after a gap sets the flag again and warns once.
                string sourceStr = Encoding.UTF8.GetString(ba);

                if (!isDataFlowing)
                {
                    isDataFlowing = true;
                    get_state.SetWarn($"DCU1, data is flowing again.");
                }

                // Strips line ends, outer semicolons and leading zeros, e.g. "\r;045;" becomes
                // "45".
                sourceStr = sourceStr.TrimStart('\r', '\n').TrimEnd('\r', '\n').TrimStart(';').TrimEnd(';').TrimStart('0');
                int findIndex = sourceStr.IndexOf(';');
                // Keeps only the text before an inner ';', e.g. "123;456" becomes "123"; a ';' at
                // index 0 or 1 leaves the string unchanged.
                if (findIndex > 1)
                {
                    sourceStr = sourceStr.Substring(0, findIndex);
                }

                // The offset is added and the sum normalised again, so the published bearing is in
                // the same frame as _gotoBearing.
                int bearing = sourceStr.To360Degree();
                bearing += get_state.GetBearingOffset();
                bearing = bearing.ToString().To360Degree();
                get_state.SetBearing(bearing.ToString());

                if (get_state.IsMoving())
                {
                    int bearingDiff = bearing.Diff360Degree(_gotoBearing);
                    // Being within tolerance of the target ends the move.
                    if (bearingDiff < get_state.GetBearingMovementTolerance())
                    {
                        get_state.SetStopped();
                    }
                }

                if (get_state.IsMoving())
                {
                    // A move with no observed movement for over a minute is stopped, the stop byte
                    // is sent and a warning is raised.
                    if ((System.DateTime.Now - get_state.MovementLastObserved).TotalMinutes > 1)
                    {
                        get_state.SetStopped();
                        port.Send(";");
                        get_state.SetWarn($"DCU1, rotator missed target bearing.");
                    }
                }
            }
            else
            {
                // An empty reply clears the flag and warns only on the change from flowing to not
                // flowing.
                if (isDataFlowing)
                {
                    isDataFlowing = false;
                    get_state.SetWarn($"DCU1, data stopped flowing.");
                }
            }
        }

    }
}
