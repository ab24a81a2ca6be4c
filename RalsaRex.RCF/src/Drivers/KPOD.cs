/*
 * Drives a USB HID device with vendor id 0x4D8 and product id 0xF12D, entirely through static
 * state guarded by _kpodLock. Open creates the device object and a timer. On each tick,
 * DevicePollKPOD sends a 0x75 command while the device is connected, or otherwise falls back to a
 * one-second retry that reconnects and raises Connected. Replies arrive through
 * DeviceDataReceived, which decodes the 9-byte report and raises EncoderChanged, ButtonChanged and
 * RockerChanged, passing the decoded value as the sender. Close and disconnect notifications tear
 * the device object down, but the timer keeps running, so the next tick calls Open again and
 * rebuilds it.
 */
using System;
using System.Threading;
using UsbHid;
using UsbHid.USB.Classes;
using UsbHid.USB.Classes.Messaging;


namespace RalsaRex.RCF.Drivers
{
    public class KPOD
    {
        public static readonly Int32 vid = 0x4D8;
        public static readonly Int32 pid = 0xF12D;
        static UsbHidDevice _kpod;
        private static int _kpodPollInterval = 20;     // ms
        private static object _kpodLock = new object();
        private static Timer _kpodTimer = null;
        static CommandMessage _pollCommand;
        /// <summary>
        /// Starts at 255 and is reset to 0xFF on every teardown, so the first report after a
        /// connect raises RockerChanged unless the rocker byte itself is 0xFF.
        /// </summary>
        static byte _lastRockerState = 255;

        public static event EventHandler Connected;
        public static event EventHandler Disconnected;
        public static event EventHandler EncoderChanged;
        public static event EventHandler ButtonChanged;
        public static event EventHandler RockerChanged;

        public static void Open()
        {
            lock (_kpodLock)
            {
                if (_kpod == null)
                {
                    _kpod = new UsbHidDevice(vid, pid, 8);
                    _kpod.OnDisConnected += DeviceOnDisConnected;
                    _kpod.DataReceived += DeviceDataReceived;

                    // The timer is built once and reused after any Close: its first tick comes
                    // after 1000 ms, then one every _kpodPollInterval (20) ms.
                    if (_kpodTimer == null)
                    {
                        byte[] payload = new byte[7];
                        for (int i = 0; i < payload.Length; i++) payload[i] = 0;
                        _pollCommand = new CommandMessage(0x75, payload, payload.Length);
                        _kpodTimer = new Timer(DevicePollKPOD, null, 1000, _kpodPollInterval);
                    }
                }
            }
        }

        public static void Close()
        {
            lock (_kpodLock)
            {
                if (_kpod != null)
                {
                    _lastRockerState = 0xFF;
                    // Handlers are detached before Disconnect so no further reports or disconnect
                    // callbacks from the discarded object reach this class.
                    _kpod.OnDisConnected -= DeviceOnDisConnected;
                    _kpod.DataReceived -= DeviceDataReceived;
                    _kpod.Disconnect();
                    _kpod = null;
                }
            }
        }

        static void DeviceOnDisConnected()
        {
            lock (_kpodLock)
            {
                if (_kpod != null)
                {
                    _lastRockerState = 0xFF;
                    _kpod.DataReceived -= DeviceDataReceived;
                    _kpod.OnDisConnected -= DeviceOnDisConnected;
                    _kpod.Disconnect();
                    _kpod = null;

                    // Raised inside the lock with sender false, while Connected passes true.
                    if (Disconnected != null)
                        Disconnected(false, EventArgs.Empty);
                }
            }
        }

        static bool Connect()
        {
            if (_kpod != null)
                return _kpod.Connect();

            return false;
        }

        static bool IsKpodConnected()
        {
            // When called from the timer this re-enters _kpodLock, which C# allows on the same
            // thread; Open does nothing if a device object already exists.
            Open();

            if (_kpod == null)
                return false;

            return _kpod.IsDeviceConnected;
        }

        public static void SetLED()
        {
        }

        public static void SetAUX()
        {

        }

        private static void DeviceDataReceived(byte[] data)
        {
            // Reports of any other length are ignored. Byte 1 selects the reply type, yet the
            // rocker byte is compared for every 9-byte report, not only 0x75 replies.
            if (data.Length == 9)
            {
                byte id = data[1];
                byte rocker = data[6];

                if (id == 0x75)
                {
                    // Little-endian: bytes 0xFE, 0xFF give 0xFFFE, which the short cast turns into
                    // -2.
                    short encoderTurn = (short)((data[2]) | (data[3] << 8));                              // 16 bit signed encoder "delta"
                    ushort buttonBits = (ushort)((data[4]) | (data[5] << 8));                             // 16 bits - active LOW - ordered by press
                    byte buttonEdges = data[7];                                                         // 8 bits - "edge" of active bits only - active HIGH
                    byte unusedBits = data[8];                                                         // 8 bits - active LOW - ordered by press -  none are used as of 2017-06-16

                    if (EncoderChanged != null && encoderTurn != 0)
                        EncoderChanged(encoderTurn, EventArgs.Empty);

                    // Raised only when the 16-bit word is nonzero; the sender is the boxed ushort.
                    if (ButtonChanged != null && buttonBits != 0)
                        ButtonChanged(buttonBits, EventArgs.Empty);
                }

                if (_lastRockerState != rocker)
                {
                    _lastRockerState = rocker;

                    if (RockerChanged != null)
                        RockerChanged(rocker, EventArgs.Empty);
                }
            }
        }

        private static void DevicePollKPOD(Object p)
        {
            lock (_kpodLock)
            {
                if (IsKpodConnected()) // if we've got a device and it is still connected
                    _kpod.SendMessage(_pollCommand);
                else
                {
                    // While the device is missing, retries happen once a second instead of every
                    // 20 ms.
                    _kpodTimer.Change(1000, 1000);
                    if (_kpod != null)
                    {
                        if (!_kpod.Connect())
                        {
                            // On failure the device object is discarded; the next tick's Open
                            // creates a fresh one and tries again.
                            KPOD.Close();
                            return;
                        }
                        // Fast polling resumes only after a successful connect.
                        _kpodTimer.Change(1000, _kpodPollInterval);

                        if (Connected != null)
                            Connected(true, EventArgs.Empty);
                    }
                }
            }
        }
    }
}
