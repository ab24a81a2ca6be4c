/*
 * Declares three rotator contracts. IRotator connects, sends bearing, elevation and button values,
 * and exposes IRotatorState. IRotatorState raises Started, Stopped and BearingChanged and returns
 * the bearing. IRotatorDriver has the device operations without state. Bearing and elevation go
 * out as strings, but the bearing is read back as an int.
 */
using System;

namespace RalsaRex.RCF
{
    public interface IRotator
    {
        bool IsConnected();
        bool IsDataFlowing();
        bool Connect(string port, int baud, out Exception ex);
        void Disconnect();
        IRotatorState RotatorState();
        void SetBearing(string value);
        void SetElevation(string value);
        void SetButton(string name, string value);
    }

    /// <summary>
    /// BearingChanged carries the bearing as a boxed int.
    /// </summary>
    public interface IRotatorState
    {
        event EventHandler Info;
        event EventHandler Warn;
        event EventHandler Error;
        event EventHandler StateReady;
        event EventHandler Started;
        event EventHandler Stopped;
        event EventHandler BearingChanged;

        string GetName();
        bool IsStateReady();
        int GetBearing();
    }

    public interface IRotatorDriver
    {
        bool IsConnected();
        bool IsDataFlowing();
        bool Connect(string port, int baud, out Exception ex);
        void Disconnect();
        void SetBearing(string value);
        void SetElevation(string value);
        void SetButton(string name, string value);
    }
}
