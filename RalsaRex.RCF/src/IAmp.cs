/*
 * Defines two amplifier contracts. IAmp exposes state through AmpState(), while IAmpDriver, which
 * the dummy amp implements, adds SetFrequency and has no state accessor.
 */
using System;

namespace RalsaRex.RCF
{
	public interface IAmp
	{
        bool IsConnected();
		bool IsDataFlowing();
		bool Connect(string port, int baud, out Exception ex);
    	void Disconnect();
	    IAmpState AmpState();
		void SetButton(string name, string value);
        void SetDropdown(string name, string value);
        void SetSlider(string name, string value);
    }

	public interface IAmpDriver
	{
        bool IsConnected();
        bool IsDataFlowing();
		bool Connect(string port, int baud, out Exception ex);
    	void Disconnect();
        void SetFrequency(string freq);
        void SetButton(string name, string value);
        void SetDropdown(string name, string value);
        void SetSlider(string name, string value);
    }
}
