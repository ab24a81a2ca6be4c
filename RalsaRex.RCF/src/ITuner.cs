/*
 * Declares three tuner contracts. ITuner connects, sends button and dropdown values, and exposes
 * ITunerState. ITunerState reports changes through events and returns names and values as strings.
 * ITunerDriver repeats the device operations without state. The members match the meter interfaces
 * one for one, so code can treat tuners and meters alike.
 */
using System;

namespace RalsaRex.RCF
{
    public interface ITuner
    {
        bool IsConnected();
        bool IsDataFlowing();
        bool Connect(string port, int baud, out Exception ex);
        void Disconnect();
        ITunerState TunerState();
        void SetButton(string name, string value);
        void SetDropdown(string name, string value);
    }

    public interface ITunerState
    {
        event EventHandler Info;
        event EventHandler Warn;
        event EventHandler Error;
        event EventHandler StateReady;
        event EventHandler ButtonChanged;
        event EventHandler DropdownChanged;
        event EventHandler ListChanged;
        event EventHandler MeterChanged;

        string GetName();
        bool IsStateReady();
        string GetButtons();
        string GetDropdowns();
        string GetMeters();
        string GetButton(string name);
        string GetDropdown(string name);
        string GetDropdownList(string name);
        string GetMeter(string name);
        string GetMeterValue(string name);
    }

    public interface ITunerDriver
    {
        bool IsConnected();
        bool IsDataFlowing();
        bool Connect(string port, int baud, out Exception ex);
        void Disconnect();
        void SetButton(string name, string value);
        void SetDropdown(string name, string value);
    }
}
