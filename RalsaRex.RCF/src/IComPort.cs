using System;
using System.IO.Ports;

namespace RalsaRex.RCF
{
    /// <summary>
    /// A serial port as the drivers see it: a real one (ComPort) or a virtual one. The pin events
    /// carry the new line level as a bool sender; DataAvailable carries the byte count.
    /// </summary>
    public interface IComPort
    {
        event EventHandler DataAvailable;
        event EventHandler CTS_Changed;
        event EventHandler DSR_Changed;
        event EventHandler DCD_Changed;

        bool Open(string port, int baud, out Exception ex);
        void Close();
        bool IsOpen();
        bool IsVirtualPort();
        bool IsDataAvailable();
        void SetupComport(Handshake hand, Parity par, int dbits, StopBits sbits);
        void SetupComport(Handshake hand, Parity par, int dbits, StopBits sbits, bool discardNull);
        bool Send(string data);
        bool Send(byte[] data);
        void DiscardBuffers();
        string Read();
        string Read(char to, int timeout);
        byte[] Read(int timeout);
        byte[] Read(int count, int timeout);
        byte[] Read(byte to, int timeout);
        void SetDTR(bool state);
        void SetRTS(bool state);
        bool GetCTS();
        bool GetDSR();
    }
}
