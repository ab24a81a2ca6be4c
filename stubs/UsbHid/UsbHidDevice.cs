// Stand-in for the UsbHid library (UsbHidDevice, CommandMessage) used by the KPOD driver;
// the USB HID work is handed on to the HidSharp package.
using System;
using System.Threading;
using HidSharp;
using UsbHid.USB.Classes.Messaging;

namespace UsbHid.USB.Classes
{
    public delegate void DataReceivedDelegate(byte[] data);
    public delegate void DisConnectedDelegate();
}

namespace UsbHid.USB.Classes.Messaging
{
    /// <summary>
    /// One output report: the command byte followed by length bytes of payload.
    /// </summary>
    public class CommandMessage
    {
        public byte[] MessageData { get; }

        public CommandMessage(byte command, byte[] payload, int length)
        {
            MessageData = new byte[length + 1];
            MessageData[0] = command;
            Array.Copy(payload, 0, MessageData, 1, length);
        }
    }
}

namespace UsbHid
{
    /// <summary>
    /// A HID device found by vendor and product id. Input reports (report id first) arrive through
    /// DataReceived from a reader thread; OnDisConnected is raised when the device goes away.
    /// </summary>
    public class UsbHidDevice
    {
        private readonly int _vid;
        private readonly int _pid;
        private readonly int _reportLength;
        private HidStream _stream;
        private Thread _reader;

        public event USB.Classes.DataReceivedDelegate DataReceived;
        public event USB.Classes.DisConnectedDelegate OnDisConnected;

        public UsbHidDevice(int vid, int pid, int reportLength)
        {
            _vid = vid;
            _pid = pid;
            _reportLength = reportLength;
        }

        public bool IsDeviceConnected => _stream != null;

        public bool Connect()
        {
            if (_stream != null)
                return true;
            HidDevice device = DeviceList.Local.GetHidDeviceOrNull(_vid, _pid);
            if (device == null || !device.TryOpen(out HidStream stream))
                return false;
            stream.ReadTimeout = Timeout.Infinite;
            _stream = stream;
            _reader = new Thread(() => ReadReports(stream)) { IsBackground = true };
            _reader.Start();
            return true;
        }

        public void Disconnect()
        {
            HidStream stream = _stream;
            _stream = null;
            stream?.Dispose();
        }

        public bool SendMessage(CommandMessage message)
        {
            HidStream stream = _stream;
            if (stream == null)
                return false;
            try
            {
                int length = Math.Max(stream.Device.GetMaxOutputReportLength(), _reportLength + 1);
                byte[] report = new byte[length];
                Array.Copy(message.MessageData, 0, report, 1, Math.Min(message.MessageData.Length, length - 1));
                stream.Write(report);
                return true;
            }
            catch (Exception)
            {
                Lost(stream);
                return false;
            }
        }

        private void ReadReports(HidStream stream)
        {
            try
            {
                while (_stream == stream)
                {
                    byte[] report = stream.Read();
                    DataReceived?.Invoke(report);
                }
            }
            catch (Exception)
            {
                Lost(stream);
            }
        }

        private void Lost(HidStream stream)
        {
            if (_stream == stream)
            {
                Disconnect();
                OnDisConnected?.Invoke();
            }
        }
    }
}
