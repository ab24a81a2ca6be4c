/*
 * Declares three relay contracts. IRelay connects, sets buttons and exposes IRelayState.
 * IRelayState reports button values and their changes. IRelayDriver has the device operations
 * alone. Relays only have buttons, and unlike the meter and tuner states, IRelayState has no
 * IsStateReady.
 */
using System;

namespace RalsaRex.RCF
{
    public interface IRelay
    {
        bool IsConnected();
        bool IsDataFlowing();
        bool Connect(string port, int baud, out Exception ex);
        void Disconnect();
        IRelayState RelayState();
        void SetButton(string name, string value);
    }

    /// <summary>
    /// ButtonChanged carries a KeyValuePair of the button's custom name and its value.
    /// </summary>
    public interface IRelayState
    {
        event EventHandler Info;
        event EventHandler Warn;
        event EventHandler Error;
        event EventHandler StateReady;
        event EventHandler ButtonChanged;

        string GetName();
        string GetButtons();
        string GetButton(string name);
    }

    public interface IRelayDriver
    {
        bool IsConnected();
        bool IsDataFlowing();
        bool Connect(string port, int baud, out Exception ex);
        void Disconnect();
        void SetButton(string name, string value);
    }
}
