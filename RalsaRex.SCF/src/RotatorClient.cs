/*
 * Presents a network client as an antenna rotator, sending bearing, elevation and button commands
 * and updating the shared RotatorState from incoming "rotator::" lines. For servers that never
 * report "rotator::started" or "rotator::stopped", SetBearing arms a one-second timer. The timer
 * callback marks the rotator stopped once the reported bearing is within tolerance of the target,
 * or once no movement has been observed for over a minute. The first started or stopped message
 * turns that fallback off for good. The timer callback runs on another thread, which is why the
 * fields it shares are volatile.
 */
using System;
using System.Threading;
using RalsaRex.Networking;
using RalsaRex.RCF;

namespace RalsaRex.SCF
{
    public class RotatorClient : RCF.IRotator
    {
        IClient _client;
        RCF.RotatorState _state;
        bool _init;
        /// <summary>
        /// Created disabled with an infinite due time and period. It is armed by SetBearing, paused
        /// by the callback, and disposed by Disconnect.
        /// </summary>
        Timer _timer;

        /// <summary>
        /// Target bearing written by SetBearing and read by the timer callback.
        /// </summary>
        volatile int _backwordCompatibleGotoBearing;
        /// <summary>
        /// Stays true until the server sends a started or stopped message.
        /// </summary>
        volatile bool _requiresBackwordsCompatibleRotatorMovementCheck = true;

        public RotatorClient(IClient client, RotatorState state)
        {
            this._client = client;
            this._state = state;
            this._state.SetName("Rotator");
            this._init = true;
            this.RotatorEnabled = false;
            this._client.CommandStringReceived += _client_CommandStringReceived;
            this._timer = new Timer(new TimerCallback(checkBackwordCompatibleRotatorMovement), null, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
        }

        public bool IsConnected()
        {
            if (this._client != null && this._client.IsDataFlowing()) return true;
            return false;
        }

        public bool IsDataFlowing()
        {
            return IsConnected();
        }

        public bool Connect(string port, int baud, out Exception ex)
        {
            ex = null;

            if (this._client != null && this._client.IsConnected()) return true;
            return false;
        }

        public void Disconnect()
        {
            if (this._init)
            {
                this._init = false;
                // The timer is paused before disposal. A callback already running can still touch
                // it afterwards, and the resulting ObjectDisposedException is caught in the
                // callback.
                this._timer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                this._timer.Dispose();
                this.RotatorEnabled = false;
                if (this._client != null)
                {
                    this._client.CommandStringReceived -= _client_CommandStringReceived;
                }
            }
        }

        // Property
        public bool RotatorEnabled { get; private set; }

        public RCF.IRotatorState RotatorState()
        {
            return this._state;
        }

        /// <summary>
        /// Elevation changes are followed by a start command but do not arm the movement check.
        /// </summary>
        public void SetElevation(string value)
        {
            if (this._client != null)
            {
                this._client.SendCommandString("rotator::elevation::" + value);
                this._client.SendCommandString("rotator::start");
            }
        }

        public void SetBearing(string value)
        {
            if (this._client != null)
            {
                this._client.SendCommandString("rotator::bearing::" + value);
                this._client.SendCommandString("rotator::start");

                // Check if movement observed
                if (_requiresBackwordsCompatibleRotatorMovementCheck)
                {
                    // Records the target, starts the timer after 1000 ms with a 1000 ms period,
                    // and marks the state as moving at once.
                    _backwordCompatibleGotoBearing = value.ToInt();
                    _timer.Change(1000, 1000);
                    _state.SetMoving();
                }
            }
        }

        public void SetButton(string name, string value)
        {
            if (this._client != null)
            {
                this._client.SendCommandString("rotator::" + name.ToLower());
                // The name is lowercased, so "Stop" sends "rotator::stop". While the fallback is
                // active, stopping is recorded locally at once, because no "rotator::stopped"
                // reply is relied on.
                if (_requiresBackwordsCompatibleRotatorMovementCheck && name.ToLower() == "stop") this._state.SetStopped();
            }
        }

        private void checkBackwordCompatibleRotatorMovement(Object o)
        {
            try
            {
                // Once the difference between the reported bearing and the target, as given by
                // Diff360Degree, drops below the state's tolerance, polling stops and the rotator
                // counts as stopped.
                if (_state.GetBearing().Diff360Degree(_backwordCompatibleGotoBearing) < _state.GetBearingMovementTolerance())
                {
                    _timer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                    _state.SetStopped();

                }
                // Safety stop: if MovementLastObserved is more than one minute old, polling ends
                // even if the target was not reached.
                if ((DateTime.Now - _state.MovementLastObserved).TotalMinutes > 1)
                {
                    _timer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                    _state.SetStopped();
                }
            }
            catch (ObjectDisposedException)
            {
                // The timer was disposed by Disconnect while this callback was running.
            }

        }

        private void _client_CommandStringReceived(object sender, EventArgs e)
        {
            var ed = e as RalsaRex.Networking.IClientDataAvailableEventArgs;
            if (ed != null)
            {
                string data = ed.BufferToString(false);

                if (!this._state.IsStateReady())
                {
                    if (data.StartsWith("chat::") || data.StartsWith("radio::state-posted"))
                    {
                        // Same readiness rule as the relay: it takes effect only after a
                        // "rotator::name::" line has replaced the default name "Rotator".
                        if (this._state.GetName() != "Rotator") this._state.SetStateReady();
                    }
                }

                if (data.StartsWith("rotator::"))
                {
                    if (data.StartsWith("rotator::enabled"))
                    {
                        this.RotatorEnabled = true;
                        return;
                    }

                    if (data.StartsWith("rotator::name::"))
                    {
                        this._state.SetName(data.Substring("rotator::name::".Length));
                        return;
                    }
                    if (data.StartsWith("rotator::bearing::"))
                    {
                        this._state.SetBearing(data.Substring("rotator::bearing::".Length));
                        return;
                    }
                    if (data.StartsWith("rotator::elevation::"))
                    {
                        this._state.SetElevation(data.Substring("rotator::elevation::".Length));
                        return;
                    }

                    // Either explicit report shows the server tracks movement itself, so the
                    // timer-based check is not armed again.
                    if (data.StartsWith("rotator::started"))
                    {
                        _requiresBackwordsCompatibleRotatorMovementCheck = false;
                        this._state.SetMoving();
                        return;
                    }
                    if (data.StartsWith("rotator::stopped"))
                    {
                        _requiresBackwordsCompatibleRotatorMovementCheck = false;
                        this._state.SetStopped();
                        return;
                    }
                    if (data.StartsWith("rotator::button::"))
                    {
                        this._state.SetButton(RadioServerProtocol.GetKey(data.Substring("rotator::button::".Length)), RadioServerProtocol.GetValue(data.Substring("rotator::button::".Length)));
                        return;
                    }
                    if (data.StartsWith("rotator::message::"))
                    {
                        // Rotator messages are consumed here without effect.
                        return;
                    }
                }
            }


        }


    }

}
