using System;

namespace RalsaRex.RCF
{
    /// <summary>
    /// The radio as the application sees it: a local one (Radio) or a remote one.
    /// </summary>
    public interface IRadio
    {
        string GetName();
        string GetFullName();
        string GetVersion();
        bool IsConnected();
        bool IsDataFlowing();
        bool Connect(string port, int baud, out Exception ex);
        void Disconnect();
        IRadioState RadioState();
        bool SupportsRawCW();
        void SendRaw(string data);
        void SendRawCW(string elementsStr);
        void SendRawKEY(bool on, double diff);
        void SetFrequencyA(string value);
        void SetFrequencyB(string value);
        void SetButton(string name, string value);
        void SetDropdown(string name, string value);
        void SetSlider(string name, string value);
        void SetMessage(string name, string value);
        void SetMemory(RadioState.Memory mem);
    }

    /// <summary>
    /// The radio's state. Change events carry the changed item as sender: a KeyValuePair for named
    /// controls, the Hz text for frequencies, the label for the band.
    /// </summary>
    public interface IRadioState
    {
        event EventHandler Info;
        event EventHandler Warn;
        event EventHandler Error;
        event EventHandler StateReady;
        event EventHandler RawData;
        event EventHandler BandChanged;
        event EventHandler FrequencyAChanged;
        event EventHandler FrequencyBChanged;
        event EventHandler MeterChanged;
        event EventHandler ButtonChanged;
        event EventHandler DropdownChanged;
        event EventHandler ListChanged;
        event EventHandler SliderChanged;
        event EventHandler RangeChanged;
        event EventHandler StatusChanged;
        event EventHandler MessageChanged;

        string GetBand();
        string GetTXButton();
        bool IsCwMode();
        bool IsStateReady();
        string GetButtons();
        string GetDropdowns();
        string GetMessages();
        string GetMeters();
        string GetSliders();
        string GetStatuses();
        string GetFrequencyA();
        string GetFrequencyB();
        string GetMeter(string name);
        string GetButton(string name);
        string GetDropdown(string name);
        string GetList(string name);
        string GetSlider(string name);
        string GetRange(string name);
        string GetStatus(string name);
        string GetMessage(string name);
    }

    /// <summary>
    /// Each radio driver; it writes what it reads from the rig into the RadioState it was given.
    /// </summary>
    public interface IRadioDriver
    {
        event EventHandler KillTx;
        bool IsConnected();
        bool IsDataFlowing();
        bool Connect(string port, int baud, out Exception ex);
        void Disconnect();
        void SendRaw(string data);
        void SetBand(string band);
        void SetFrequencyA(string value);
        void SetFrequencyB(string value);
        void SetButton(string name, string value);
        void SetDropdown(string name, string value);
        void SetSlider(string name, string value);
        void SetMessage(string name, string value);
        bool CanSetMemory();
        void SetMemory(RadioState.Memory mem);
    }
}
