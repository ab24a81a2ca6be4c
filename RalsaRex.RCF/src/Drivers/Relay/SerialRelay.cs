/*
 * Controls a serial port's DTR and RTS lines as two relay buttons. Connect opens the port if
 * needed and drives both lines low. SetButton uses the same name translation and mutual exclusion
 * as the other relay drivers, then passes each change to _setButton. _setButton updates the state
 * and the matching line, but only while connected with the port open.
 */
using System;
using System.Linq;

namespace RalsaRex.RCF.Drivers.Relay
{
    public class SerialRelay : IRelayDriver
    {
        /// <summary>
        /// Uses the concrete ComPort type, which provides SetDTR and SetRTS.
        /// </summary>
        private ComPort port;
        private RelayState get_state = null;

        private volatile bool isConnected = false;

        public bool IsConnected()
        {
            return isConnected;
        }

        public bool IsDataFlowing()
        {
            return isConnected;
        }

        public SerialRelay(ComPort comport, RelayState state)
        {
            port = comport;
            get_state = state;
            get_state.SetName("ComRelay");
            get_state.SetFullName("COM Port Relay Driver");
            get_state.SetVersion("0.9");

            // The only two buttons this driver exposes, and they match the names handled in
            // _setButton.
            get_state.SetButton("DTR", "0");
            get_state.SetButton("RTS", "0");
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

            // Both lines start low on every connect, matching the "0" state set in the
            // constructor.
            port.SetDTR(false);
            port.SetRTS(false);

            isConnected = true;

            return true;
        }

        public void Disconnect()
        {
            isConnected = false;

            if (port != null && port.IsOpen())
            {
                port.Close();
            }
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
            // A mutually exclusive button is only acted on when turned on; it clears any other
            // group member that is on, then sets itself.
            if (me.Contains(name))
            {
                if (value.ToBool()) // And make sure value is true first
                {
                    foreach (string chkNm in me)
                    {
                        if (get_state.GetButton(chkNm).ToBool())
                        {
                            _setButton(chkNm, "0");
                        }
                    }
                    _setButton(name, value);
                }
            }
            else // Else it can be set normally
            {
                _setButton(name, value);
            }
        }

        private void _setButton(string name, string value)
        {
            // When disconnected or the port is closed the request is dropped entirely, so the
            // stored button state does not change.
            if (isConnected && port.IsOpen())
            {
                get_state.SetButton(name, value);
                // Names other than DTR and RTS update the state but touch no line.
                switch (name)
                {
                    case "DTR":
                        port.SetDTR(value.ToBool());
                        break;
                    case "RTS":
                        port.SetRTS(value.ToBool());
                        break;
                }
            }
        }

    }
}
