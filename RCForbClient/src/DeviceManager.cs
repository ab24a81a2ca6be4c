/*
 * Bridges a remote radio and rotator client to local devices while a remote connection is up:
 * serial CAT, PTT and CW ports, virtual COM ports, a virtual HRD IP server, and a locally attached
 * radio used as a remote head. Settings live in public static fields that ReadSettings and
 * SaveSettings move to and from HKCU string values. The Setup methods then create port objects,
 * reusing an already created one when the port names match, so the order of setup calls decides
 * which features share a port. Init stores the clients, OnRemoteConnected opens and wires the
 * configured devices through OpenDevices, and OnRemoteDisconnected unhooks events, closes them
 * through CloseDevices and drops the clients. Pin handlers turn serial line levels into a
 * debounced TX button or CwPaddleDecoder inputs, and two one-second timestamps keep changes
 * between the remote head and RadioClient from echoing back and forth.
 */
using Microsoft.Win32;
using RalsaRex.RCF;
using RalsaRex.VSP;
using RalsaRex.VoIP;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Timers;
using static RalsaRex.VSP.VirtualHrdIpServer;

namespace RCForbClient
{
    public static class DeviceManager
    {
        /// <summary>
        /// Each port field pairs with the wrapper built on it in OpenDevices, and CloseDevices
        /// disposes the wrapper before it closes the port.
        /// </summary>
        private static IComPort _vradport = null;
        private static VirtualRadio _vrad = null;


        private static IComPort _vradport_two = null;
        private static VirtualRadio _vrad_two = null;

        private static IComPort _vrotport = null;
        private static VirtualRotator _vrot = null;

        private static IComPort _vwkeyport = null;
        private static VirtualWinKey _vwkey = null;

        /// <summary>
        /// May be the same object as _cw, _ptt or _k3port when the configured port names match, so
        /// one physical port is opened once and serves several features.
        /// </summary>
        private static IComPort _catport = null;
        private static VirtualRadio _cat = null;

        /// <summary>
        /// Created on the first OpenDevices call with the HRD option on; CloseDevices stops and
        /// drops it.
        /// </summary>
        private static VirtualHrdIpServer _hrd = null;

        private static IComPort _ptt = null;
        private static IComPort _cw = null;

        /// <summary>
        /// Port and driver-backed radio for the remote head; _k3 is non-null only after its driver
        /// has loaded in SetupK3Remote.
        /// </summary>
        private static IComPort _k3port = null;
        private static Radio _k3 = null;

        public static ConnectionManager Network { get; private set; }
        public static IRadio RadioClient { get; private set; }

        /// <summary>
        /// False when Init has not supplied a client or OnRemoteDisconnected has cleared it.
        /// </summary>
        public static bool IsRadioConnected { get { if (RadioClient != null && RadioClient.IsConnected()) return true; else return false; } }
        public static IRotator Rotator { get; private set; }

        /// <summary>
        /// The Setup methods and OpenDevices read these settings when they run, so a change takes
        /// effect only at the next setup and connect; ReadSettings and SaveSettings store each one
        /// under a registry value with the same name.
        /// </summary>
        public static bool SerialPTTDetect_Enabled = false;
        public static bool SerialCWDetect_Enabled = false;
        /// <summary>
        /// Defaults to true, and on its own this is enough for OpenDevices to start the paddle
        /// decode thread.
        /// </summary>
        public static bool KeyboardCWDetect_Enabled = true;
        public static bool SerialK3_Enabled = false;
        public static bool SerialCAT_Enabled = false;
        public static bool VirtualRadio_Enabled = false;
        public static bool VirtualRotator_Enabled = false;
        public static bool VirtualWinkey_Enabled = false;
        public static bool VirtualHRD_Enabled = false;
        /// <summary>
        /// A value of 0 or less stops OpenDevices from starting the server, even though the server
        /// object is still created.
        /// </summary>
        public static int VirtualHRD_Port = 7809;
        public static EmulateVersion VirtualHRD_Version = EmulateVersion.v6;
        /// <summary>
        /// An empty port name keeps OpenDevices from building the matching virtual wrapper, even
        /// when its port object is open.
        /// </summary>
        public static string VirtualRadio_Port = "";
		public static string VirtualRotator_Port = "";
		public static string VirtualWinkey_Port = "";
		public static string SerialCAT_Port = "";
		public static int SerialCAT_Baud = 38400;
		public static string SerialPTTDetect_Port = "";
        /// <summary>
        /// Compared as text against SerialPin names; any value other than DSR or DCD hooks CTS.
        /// </summary>
        public static string SerialPTTDetect_PIN = "CTS";
        /// <summary>
        /// When true, OpenDevices raises RTS after the port is open; false leaves RTS untouched.
        /// </summary>
        public static bool SerialPTTDetect_RTSPOWER = false;
        public static string SerialCWDetect_Port = "";
        /// <summary>
        /// Each of the DIT, DAH and KEY pins is hooked only when its text equals CTS, DSR or DCD;
        /// any other text leaves that signal unhooked.
        /// </summary>
        public static string SerialCWDetect_DIT_PIN = "DSR";
        public static string SerialCWDetect_DAH_PIN = "DCD";
        public static string SerialCWDetect_KEY_PIN = "CTS";
        public static bool SerialCWDetect_RTSPOWER = false;
        public static string SerialK3_Port = "";
        public static int SerialK3_Baud = 38400;
        public static bool SerialK3_IsK3Mini = false;
        public static bool OrbDeviceEnabled = false;
        public static string OrbDevicePort = "";

        /// <summary>
        /// Guards OnRemoteConnected against opening twice and OnRemoteDisconnected against removing
        /// the handlers twice; volatile makes a write from one thread visible to the others.
        /// </summary>
        private static volatile bool _remote_connected = false;
        /// <summary>
        /// True only while OpenDevices has attached the RadioClient state handlers that mirror
        /// state to the remote head, so OnRemoteDisconnected removes them once.
        /// </summary>
        private static volatile bool remotehead_sync_radioclient_events_attached = false;

        /// <summary>
        /// Opens HKCU SOFTWARE\RalsaRex\DeviceManager, creating the parent and the subkey if
        /// missing. Returns null if any registry call throws, and the caller must Close the
        /// returned key.
        /// </summary>
        public static RegistryKey GetRegistryKey(bool writable = false)
        {
            RegistryKey key;
            try
            {
                // SOFTWARE\RalsaRex\DeviceManager

                key = Registry.CurrentUser.OpenSubKey(
                    "SOFTWARE\\\\RalsaRex", writable);

                if (key == null)
                {
                    // CreateSubKey opens the new key with write access, whatever the writable
                    // argument requested.
                    key = Registry.CurrentUser.CreateSubKey("SOFTWARE\\RalsaRex");
                }
                if (key != null)
                {
                    // The parent key is only needed so that it exists, so it is closed before the
                    // DeviceManager subkey takes its place in key.
                    key.Close();
                    key = Registry.CurrentUser.OpenSubKey(
                    "SOFTWARE\\\\RalsaRex\\\\DeviceManager", writable);
                    if (key == null)
                    {
                        key = Registry.CurrentUser.CreateSubKey("SOFTWARE\\RalsaRex\\DeviceManager");
                    }
                }
            }
            catch (Exception)
            {
                key = null;
            }
            return key;
        }

        /// <summary>
        /// Deletes the DeviceManager key together with all its values. The result is false when the
        /// key does not exist, because DeleteSubKeyTree throws in that case, and also on any other
        /// registry error; the static fields keep their current values.
        /// </summary>
        public static bool ClearSettings()
        {
            try
            {
                Registry.CurrentUser.DeleteSubKeyTree(
                    "SOFTWARE\\\\RalsaRex\\\\DeviceManager");
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Numbers and enums go through ToString, and the two RTSPOWER bools passed as objects are
        /// also stored as strings by SetValue, so ReadSettings can parse each value from text.
        /// RegSetValue swallows a failed write, so a true result only means the key could be
        /// opened.
        /// </summary>
        public static bool SaveSettings()
        {
            RegistryKey dm = GetRegistryKey(true);
            if (dm != null)
            {
                RegSetValue(dm, "VirtualHRD_Enabled", VirtualHRD_Enabled.ToString());
                RegSetValue(dm, "VirtualHRD_Port", VirtualHRD_Port.ToString());
                RegSetValue(dm, "VirtualHRD_Version", VirtualHRD_Version.ToString());
                RegSetValue(dm, "VirtualRadio_Enabled", VirtualRadio_Enabled.ToString());
                RegSetValue(dm, "VirtualRadio_Port", VirtualRadio_Port);
                RegSetValue(dm, "VirtualRotator_Enabled", VirtualRotator_Enabled.ToString());
                RegSetValue(dm, "VirtualRotator_Port", VirtualRotator_Port);
                RegSetValue(dm, "VirtualWinkey_Enabled", VirtualWinkey_Enabled.ToString());
                RegSetValue(dm, "VirtualWinkey_Port", VirtualWinkey_Port);
                RegSetValue(dm, "SerialCAT_Enabled", SerialCAT_Enabled.ToString());
                RegSetValue(dm, "SerialCAT_Port", SerialCAT_Port);
                RegSetValue(dm, "SerialCAT_Baud", SerialCAT_Baud.ToString());
                RegSetValue(dm, "SerialPTTDetect_Enabled", SerialPTTDetect_Enabled.ToString());
                RegSetValue(dm, "SerialPTTDetect_Port", SerialPTTDetect_Port);
                RegSetValue(dm, "SerialPTTDetect_PIN", SerialPTTDetect_PIN);
                RegSetValue(dm, "SerialPTTDetect_RTSPOWER", SerialPTTDetect_RTSPOWER);
                RegSetValue(dm, "KeyboardCWDetect_Enabled", KeyboardCWDetect_Enabled.ToString());
                RegSetValue(dm, "SerialCWDetect_Enabled", SerialCWDetect_Enabled.ToString());
                RegSetValue(dm, "SerialCWDetect_Port", SerialCWDetect_Port);
                RegSetValue(dm, "SerialCWDetect_DIT_PIN", SerialCWDetect_DIT_PIN);
                RegSetValue(dm, "SerialCWDetect_DAH_PIN", SerialCWDetect_DAH_PIN);
                RegSetValue(dm, "SerialCWDetect_KEY_PIN", SerialCWDetect_KEY_PIN);
                RegSetValue(dm, "SerialCWDetect_RTSPOWER", SerialCWDetect_RTSPOWER);
                RegSetValue(dm, "SerialK3_Enabled", SerialK3_Enabled.ToString());
                RegSetValue(dm, "SerialK3_Port", SerialK3_Port);
                RegSetValue(dm, "SerialK3_Baud", SerialK3_Baud.ToString());
                RegSetValue(dm, "SerialK3_IsK3Mini", SerialK3_IsK3Mini.ToString());
                RegSetValue(dm, "OrbDeviceEnabled", OrbDeviceEnabled.ToString());
                RegSetValue(dm, "OrbDevicePort", OrbDevicePort.ToString());
                dm.Close();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns false instead of throwing, so a failed write cannot stop a batch of writes; a
        /// null key also throws inside the try and gives false.
        /// </summary>
        public static bool RegSetValue(RegistryKey key, string name, object value)
        {
            try
            {
                key.SetValue(name, value);
                return true;
            }
            catch (Exception)
            { return false; }
        }

        /// <summary>
        /// Null means either that the value name is absent or that the read failed; callers treat
        /// both as keeping the field's current value.
        /// </summary>
        public static object RegGetValue(RegistryKey key, string name)
        {
            try
            {
                return key.GetValue(name);
            }
            catch (Exception)
            { return null; }
        }

        /// <summary>
        /// Pre-creates the three virtual port objects. The SetupVirtual methods also create them
        /// when they are null, and CloseDevices nulls them, so after a disconnect the Setup methods
        /// supply new objects.
        /// </summary>
        public static void InitVSP()
        {
            _vradport = new VirtualComPort();
            _vrotport = new VirtualComPort();
            _vwkeyport = new VirtualComPort();
        }

        /// <summary>
        /// A field is overwritten only when its registry value exists, so a missing key or value
        /// keeps the built-in default or the last value set. PttAlsoCwKey is cleared first because
        /// it is derived from port and pin settings and must be recomputed by SetupSerialCW.
        /// </summary>
        public static bool ReadSettings()
        {
            PttAlsoCwKey = false;
            RegistryKey dm = GetRegistryKey(false);
            if (dm != null)
            {
                object tmp;
                if ((tmp = RegGetValue(dm, "VirtualHRD_Enabled")) != null)
                {
                    VirtualHRD_Enabled = tmp.ToString().ToBool();
                }
                if ((tmp = RegGetValue(dm, "VirtualHRD_Port")) != null)
                {
                    VirtualHRD_Port = tmp.ToString().ToInt();
                }
                if ((tmp = RegGetValue(dm, "VirtualHRD_Version")) != null)
                {
                    // If the text does not parse, Enum.TryParse writes the enum's default value
                    // (underlying zero) into the field rather than keeping the previous value.
                    Enum.TryParse(tmp.ToString(), out VirtualHRD_Version);
                }
                if ((tmp = RegGetValue(dm, "VirtualRadio_Enabled")) != null)
                {
                    VirtualRadio_Enabled = tmp.ToString().ToBool();
                }
                if ((tmp = RegGetValue(dm, "VirtualRadio_Port")) != null)
                {
                    VirtualRadio_Port = tmp.ToString();
                }
                if ((tmp = RegGetValue(dm, "VirtualRotator_Enabled")) != null)
                {
                    VirtualRotator_Enabled = tmp.ToString().ToBool();
                }
                if ((tmp = RegGetValue(dm, "VirtualRotator_Port")) != null)
                {
                    VirtualRotator_Port = tmp.ToString();
                }
                if ((tmp = RegGetValue(dm, "VirtualWinkey_Enabled")) != null)
                {
                    VirtualWinkey_Enabled = tmp.ToString().ToBool();
                }
                if ((tmp = RegGetValue(dm, "VirtualWinkey_Port")) != null)
                {
                    VirtualWinkey_Port = tmp.ToString();
                }
                if ((tmp = RegGetValue(dm, "SerialCAT_Enabled")) != null)
                {
                    SerialCAT_Enabled = tmp.ToString().ToBool();
                }
                if ((tmp = RegGetValue(dm, "SerialCAT_Port")) != null)
                {
                    SerialCAT_Port = tmp.ToString();
                }
                if ((tmp = RegGetValue(dm, "SerialCAT_Baud")) != null)
                {
                    SerialCAT_Baud = tmp.ToString().ToInt();
                }
                if ((tmp = RegGetValue(dm, "SerialPTTDetect_Enabled")) != null)
                {
                    SerialPTTDetect_Enabled = tmp.ToString().ToBool();
                }
                if ((tmp = RegGetValue(dm, "SerialPTTDetect_Port")) != null)
                {
                    SerialPTTDetect_Port = tmp.ToString();
                }
                if ((tmp = RegGetValue(dm, "SerialPTTDetect_PIN")) != null)
                {
                    SerialPTTDetect_PIN = tmp.ToString();
                }
                if ((tmp = RegGetValue(dm, "SerialPTTDetect_RTSPOWER")) != null)
                {
                    SerialPTTDetect_RTSPOWER = tmp.ToString().ToBool();
                }
                if ((tmp = RegGetValue(dm, "SerialCWDetect_Enabled")) != null)
                {
                    SerialCWDetect_Enabled = tmp.ToString().ToBool();
                }
                if ((tmp = RegGetValue(dm, "SerialCWDetect_Port")) != null)
                {
                    SerialCWDetect_Port = tmp.ToString();
                }
                if ((tmp = RegGetValue(dm, "SerialCWDetect_DIT_PIN")) != null)
                {
                    SerialCWDetect_DIT_PIN = tmp.ToString();
                }
                if ((tmp = RegGetValue(dm, "SerialCWDetect_DAH_PIN")) != null)
                {
                    SerialCWDetect_DAH_PIN = tmp.ToString();
                }
                if ((tmp = RegGetValue(dm, "SerialCWDetect_KEY_PIN")) != null)
                {
                    SerialCWDetect_KEY_PIN = tmp.ToString();
                }
                if ((tmp = RegGetValue(dm, "SerialCWDetect_RTSPOWER")) != null)
                {
                    SerialCWDetect_RTSPOWER = tmp.ToString().ToBool();
                }
                if ((tmp = RegGetValue(dm, "SerialK3_Enabled")) != null)
                {
                    SerialK3_Enabled = tmp.ToString().ToBool();
                }
                if ((tmp = RegGetValue(dm, "SerialK3_Port")) != null)
                {
                    SerialK3_Port = tmp.ToString();
                }
                if ((tmp = RegGetValue(dm, "SerialK3_Baud")) != null)
                {
                    SerialK3_Baud = tmp.ToString().ToInt();
                }
                if ((tmp = RegGetValue(dm, "SerialK3_IsK3Mini")) != null)
                {
                    SerialK3_IsK3Mini = tmp.ToString().ToBool();
                }
                if ((tmp = RegGetValue(dm, "OrbDeviceEnabled")) != null)
                {
                    OrbDeviceEnabled = tmp.ToString().ToBool();
                }
                if ((tmp = RegGetValue(dm, "OrbDevicePort")) != null)
                {
                    OrbDevicePort = tmp.ToString();
                }
                if ((tmp = RegGetValue(dm, "KeyboardCWDetect_Enabled")) != null)
                {
                    // An empty string is skipped so that the true default survives; the other
                    // settings are parsed even when empty.
                    if(tmp.ToString().Length > 0)
                        KeyboardCWDetect_Enabled = tmp.ToString().ToBool();
                }
                dm.Close();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Must run before OnRemoteConnected. OpenDevices skips the HRD server and the virtual
        /// radio, rotator and winkey wrappers when these clients are null, and OnRemoteDisconnected
        /// clears the radio and rotator again.
        /// </summary>
        public static void Init(ConnectionManager netManager, IRadio radioClient, IRotator rotClient)
        {
            Network = netManager;
            RadioClient = radioClient;
            Rotator = rotClient;
        }

        /// <summary>
        /// The connected flag is set before devices open, so even a failed open must be followed by
        /// OnRemoteDisconnected before another attempt. Errors reach the caller only with a false
        /// result; when OpenDevices returns true, any collected messages, such as a failed HRD
        /// server start, are dropped and ex is null.
        /// </summary>
        public static bool OnRemoteConnected(out Exception[] ex)
        {
            if (!_remote_connected)
            {
                _remote_connected = true;
                if (OpenDevices(out Exception[] exc))
                {
                    ex = null;
                    return true;
                }
                else
                {
                    ex = exc;
                    return false;
                }
            }
            else ex = new Exception[] { new Exception("Remote already connected while calling DeviceManager.OnRemoteConnected()") };
            return false;
        }
        /// <summary>
        /// Relays raw text from the remote radio's state to the remote head; sender carries the
        /// text itself.
        /// </summary>
        private static void RadioClient_RawData(object sender, EventArgs e)
        {
            SendDataToK3Terminal(sender.ToString());
        }

        /// <summary>
        /// Removing the handlers relies on RadioClient still being the client that OpenDevices
        /// subscribed to. CloseDevices and the clearing of both clients run even when no connection
        /// was recorded.
        /// </summary>
        public static void OnRemoteDisconnected()
        {
            if (_remote_connected)
            {
                _remote_connected = false;
                if (remotehead_sync_radioclient_events_attached)
                {
                    remotehead_sync_radioclient_events_attached = false;
                    try
                    {
                        // If the radio client throws here, the exception is rethrown wrapped, and
                        // CloseDevices below does not run.
                        RadioClient.RadioState().RawData -= RadioClient_RawData;
                        RadioClient.RadioState().FrequencyAChanged -= RadioClient_FrequencyAChanged;
                        RadioClient.RadioState().FrequencyBChanged -= RadioClient_FrequencyBChanged;
                        RadioClient.RadioState().ButtonChanged -= RadioClient_ButtonChanged;
                        RadioClient.RadioState().DropdownChanged -= RadioClient_DropdownChanged;
                        RadioClient.RadioState().SliderChanged -= RadioClient_SliderChanged;
                    }
                    catch(Exception ex)
                    {
                        throw new Exception("Unable to remove event handler in function DeviceManager.OnRemoteDisconnected()",ex);
                    }
                }
            }
            CloseDevices();
            RadioClient = null;
            Rotator = null;
        }


        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        public static bool SetupVirtualRadio(List<Exception> es)
        {
            // Opens the virtual port now at 38400 baud; OpenDevices later builds the VirtualRadio
            // only if the port is open. The result is true only when the port opens; a failure
            // adds a message to es and drops the port object, so the next call creates a fresh
            // one.
            if (VirtualRadio_Enabled)
            {
                if (_vradport == null) _vradport = new VirtualComPort();
                if (_vradport != null)
                {
                    if (!_vradport.Open(VirtualRadio_Port, 38400, out Exception ex))
                    {
                        if (ex == null)
                            es.Add(new Exception("Unable to open virtual radio on " + VirtualRadio_Port + "."));
                        else
                            es.Add(new Exception("Unable to open virtual radio on " + VirtualRadio_Port + ". ", ex));
                        _vradport = null;
                        return false;
                    }
                    else return true;
                }
            }
            return false;
        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        public static void SetupVirtualRotator(List<Exception> es)
        {
            // Same pattern as SetupVirtualRadio at 4800 baud, without a return value.
            if (VirtualRotator_Enabled)
            {
                if (_vrotport == null) _vrotport = new VirtualComPort();
                if (_vrotport != null)
                {
                    if (!_vrotport.Open(VirtualRotator_Port, 4800, out Exception ex))
                    {
                        if (ex == null)
                            es.Add(new Exception("Unable to open virtual rotator on " + VirtualRotator_Port + "."));
                        else
                            es.Add(new Exception("Unable to open virtual rotator on " + VirtualRotator_Port + ". ", ex));
                        _vrotport = null;
                    }
                }
            }
        }
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        public static void SetupVirtualWinKey(List<Exception> es)
        {
            // Same pattern at 9600 baud; here a port object that failed to open is kept.
            if (VirtualWinkey_Enabled)
            {
                if (_vwkeyport == null) _vwkeyport = new VirtualComPort();
                if (_vwkeyport != null)
                {
                    if (!_vwkeyport.Open(VirtualWinkey_Port, 9600, out Exception ex))
                    {
                        if (ex == null)
                            es.Add(new Exception("Unable to open virtual winkey on " + VirtualWinkey_Port + "."));
                        else
                            es.Add(new Exception("Unable to open virtual winkey on " + VirtualWinkey_Port + ". ", ex));
                    }
                }
            }
        }
        /// <summary>
        /// Reuses an existing CW, PTT or K3 port object when the port names match, checked in that
        /// order; otherwise it creates a port with no handshake, no parity, 8 data bits and one
        /// stop bit. The port is only configured here, and OpenDevices opens it. This setup does
        /// not check whether _catport already exists, so each call replaces it.
        /// </summary>
        public static void SetupSerialCAT()
        {
            if (SerialCAT_Enabled)
            {
                if (SerialCAT_Port == SerialCWDetect_Port && _cw != null)
                {
                    _catport = _cw;
                }
                else if (SerialCAT_Port == SerialPTTDetect_Port && _ptt != null)
                {
                    _catport = _ptt;
                }
                else if (SerialCAT_Port == SerialK3_Port && _k3port != null)
                {
                    _catport = _k3port;
                }
                else
                {
                    // OpenDevices calls SetupComport on this port again, with an extra argument,
                    // before opening it.
                    _catport = new ComPort();
                    _catport.SetupComport(Handshake.None, Parity.None, 8, StopBits.One);
                }
            }
        }


        /// <summary>
        /// Clears PttAlsoCwKey, so when PTT and the CW key share a port and pin, SetupSerialCW must
        /// run after this call for the sharing to be detected. A non-null _ptt skips the whole
        /// setup, so handlers are added once per connection until CloseDevices nulls the field.
        /// </summary>
        public static void SetupSerialPTT()
        {
            PttAlsoCwKey = false;
            if (SerialPTTDetect_Enabled && _ptt == null)
            {
                if (SerialPTTDetect_Port == SerialCWDetect_Port && _cw != null)
                {
                    _ptt = _cw;
                }
                else if (SerialPTTDetect_Port == SerialK3_Port && _k3port != null)
                {
                    _ptt = _k3port;
                }
                else if (SerialPTTDetect_Port == SerialCAT_Port && _catport != null)
                {
                    _ptt = _catport;
                }
                else
                {
                    _ptt = new ComPort();
                    _ptt.SetupComport(Handshake.None, Parity.None, 8, StopBits.One);
                    // A PTT port of its own is used only for its line levels, so received bytes
                    // are read and discarded rather than left to accumulate.
                    _ptt.DataAvailable += (o, e) => { while (_ptt.IsDataAvailable()) { _ptt.Read(); } };
                }
                // A shared port keeps its existing data handling, and only the pin handler is
                // added. Any pin text other than DSR or DCD, including RTS, DTR or None, hooks
                // CTS.
                if (SerialPTTDetect_PIN == SerialPin.DSR.ToString())
                {
                    _ptt.DSR_Changed += Ptt_PIN_Changed;
                }
                else if (SerialPTTDetect_PIN == SerialPin.DCD.ToString())
                {
                    _ptt.DCD_Changed += Ptt_PIN_Changed;
                }
                else
                {
                    _ptt.CTS_Changed += Ptt_PIN_Changed;
                }
            }
        }

        /// <summary>
        /// Measures the time since the last accepted PTT level change. It is not running before the
        /// first change, so ElapsedMilliseconds is 0 and that first change is applied at once.
        /// </summary>
        static readonly System.Diagnostics.Stopwatch _pttPinSW = new System.Diagnostics.Stopwatch();
        /// <summary>
        /// Created on the first pin change; AutoReset false makes it fire once per Start, to apply
        /// a change that arrived inside the debounce window.
        /// </summary>
        static System.Timers.Timer _pttPinTM = null;
        /// <summary>
        /// Last level seen; the timer handler sends this value, so a burst of changes ends with the
        /// final level at the radio.
        /// </summary>
        static bool _pttPinState = false;
        static readonly int _pttDebounceMs = 300;
        /// <summary>
        /// sender carries the new pin level as a bool, and other senders are ignored; a level equal
        /// to _pttPinState is also ignored. With the 300 ms window: a rise at 0 ms sends TX on at
        /// once and restarts the stopwatch; a fall at 120 ms is inside the window, so only the
        /// timer starts and TX off is sent when it fires near 420 ms; a rise at 900 ms is outside
        /// the window, stops the timer and is sent at once.
        /// </summary>
        private static void Ptt_PIN_Changed(object sender, EventArgs e)
        {
            if (_pttPinTM == null)
            {
                _pttPinTM = new System.Timers.Timer(_pttDebounceMs);
                _pttPinTM.Elapsed += _pttPinTM_Elapsed;
                _pttPinTM.AutoReset = false;
            }
            if (sender is bool)
            {
                bool b = (bool)sender;
                if (RadioClient != null)
                {
                    string tx_button = RadioClient.RadioState().GetTXButton();
                    if (tx_button != null) // TX supported
                    {
                        // When the PTT port and pin also serve as the CW key and the radio's Mode
                        // dropdown contains CW, the level keys the paddle decoder instead of the
                        // TX button, and the debounce state is left untouched.
                        if(PttAlsoCwKey)
                        {
                            string modeRig = RadioClient.RadioState().GetDropdown("Mode");
                            if(modeRig != null)
                            {
                                if (modeRig.ToUpper().Contains("CW"))
                                {
                                    CwPaddleDecoder.KEY = b;
                                    return;
                                }
                            }
                        }

                        if (RadioClient != null && RadioClient.IsConnected() && _pttPinState != b)
                        {
                            _pttPinState = b;
                            // Stopping a pending timer keeps it from sending a second time after
                            // this immediate send.
                            if (_pttPinSW.ElapsedMilliseconds == 0 || _pttPinSW.ElapsedMilliseconds > _pttDebounceMs)
                            {
                                _pttPinTM.Stop();
                                RadioClient.SetButton(tx_button, b ? "1" : "0");
                            }
                            else _pttPinTM.Start();

                            _pttPinSW.Restart();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs on a timer thread and sends the level held in _pttPinState when it fires, not the
        /// level held when the timer started.
        /// </summary>
        private static void _pttPinTM_Elapsed(object sender, ElapsedEventArgs e)
        {
            string tx_button = RadioClient.RadioState().GetTXButton();
            if (tx_button != null) RadioClient.SetButton(tx_button, _pttPinState ? "1" : "0");
            _pttPinTM.Stop();
        }

        /// <summary>
        /// True when the PTT port object exists and PTT and the CW key use the same port name and
        /// pin. Ptt_PIN_Changed then drives the CW key in CW mode, and SetupSerialCW adds no
        /// separate key handler. CloseDevices reads the flag to decide whether to remove that
        /// handler, so it must not change between setup and close.
        /// </summary>
        public static bool PttAlsoCwKey { get; private set; } = false;

        /// <summary>
        /// Shares an existing PTT, K3 or CAT port object when the names match, otherwise creates
        /// and configures its own. Each pin is hooked by name; the key pin is hooked only when
        /// PttAlsoCwKey is false, so one line does not feed both Ptt_PIN_Changed and
        /// Cw_KEY_PIN_Changed.
        /// </summary>
        public static void SetupSerialCW()
        {
            PttAlsoCwKey = false;
            if (SerialCWDetect_Enabled && _cw == null)
            {
                if (SerialCWDetect_Port == SerialPTTDetect_Port && _ptt != null)
                {
                    _cw = _ptt;
                }
                else if (SerialCWDetect_Port == SerialK3_Port && _k3port != null)
                {
                    _cw = _k3port;
                }
                else if (SerialCWDetect_Port == SerialCAT_Port && _catport != null)
                {
                    _cw = _catport;
                }
                else
                {
                    _cw = new ComPort();
                    _cw.SetupComport(Handshake.None, Parity.None, 8, StopBits.One);
                    // As for PTT, bytes on a CW port of its own are drained so that only line
                    // changes matter.
                    _cw.DataAvailable += (o, e) => { while (_cw.IsDataAvailable()) { _cw.Read(); } };
                }
                if (SerialCWDetect_DIT_PIN == SerialPin.CTS.ToString())
                {
                    _cw.CTS_Changed += Cw_DIT_PIN_Changed;
                }
                else if (SerialCWDetect_DIT_PIN == SerialPin.DCD.ToString())
                {
                    _cw.DCD_Changed += Cw_DIT_PIN_Changed;
                }
                else if (SerialCWDetect_DIT_PIN == SerialPin.DSR.ToString())
                {
                    _cw.DSR_Changed += Cw_DIT_PIN_Changed;
                }
                if (SerialCWDetect_DAH_PIN == SerialPin.CTS.ToString())
                {
                    _cw.CTS_Changed += Cw_DAH_PIN_Changed;
                }
                else if (SerialCWDetect_DAH_PIN == SerialPin.DSR.ToString())
                {
                    _cw.DSR_Changed += Cw_DAH_PIN_Changed;
                }
                else if (SerialCWDetect_DAH_PIN == SerialPin.DCD.ToString())
                {
                    _cw.DCD_Changed += Cw_DAH_PIN_Changed;
                }
                // For example, with _ptt already set up, PTT on COM3 pin CTS and the CW key on
                // COM3 pin CTS give true; the same port with key pin DSR gives false, and DSR gets
                // its own key handler below.
                PttAlsoCwKey = _ptt != null && SerialPTTDetect_Port == SerialCWDetect_Port && SerialPTTDetect_PIN == SerialCWDetect_KEY_PIN;
                if (!PttAlsoCwKey)
                {
                    if (SerialCWDetect_KEY_PIN == SerialPin.CTS.ToString())
                    {
                        _cw.CTS_Changed += Cw_KEY_PIN_Changed;
                    }
                    else if (SerialCWDetect_KEY_PIN == SerialPin.DCD.ToString())
                    {
                        _cw.DCD_Changed += Cw_KEY_PIN_Changed;
                    }
                    else if (SerialCWDetect_KEY_PIN == SerialPin.DSR.ToString())
                    {
                        _cw.DSR_Changed += Cw_KEY_PIN_Changed;
                    }
                }
            }
        }

        /// <summary>
        /// This handler and the two below copy a pin level straight into the matching
        /// CwPaddleDecoder input with no debounce; only bool senders are accepted.
        /// </summary>
        private static void Cw_KEY_PIN_Changed(object sender, EventArgs e)
        {
            if (sender is bool) CwPaddleDecoder.KEY = (bool)sender;
        }

        private static void Cw_DAH_PIN_Changed(object sender, EventArgs e)
        {
            if (sender is bool) CwPaddleDecoder.DAH = (bool)sender;
        }

        private static void Cw_DIT_PIN_Changed(object sender, EventArgs e)
        {
            if (sender is bool) CwPaddleDecoder.DIT = (bool)sender;
        }

        /// <summary>
        /// Holds one self-removing handler for each successful SetupK3Remote; raising it detaches
        /// the remote-head handlers from the RadioState each of those calls created.
        /// </summary>
        private static event EventHandler RemoveK3RemoteStateEvents;

        /// <summary>
        /// Builds the remote-head radio on a shared or new port and loads its driver; the port is
        /// opened later by _k3.Connect in OpenDevices. If the driver fails to load, both fields are
        /// reset so OpenDevices skips the remote head, while a shared port object stays in its
        /// other field.
        /// </summary>
        public static void SetupK3Remote()
        {
            if (SerialK3_Enabled && _k3port == null)
            {
                if (SerialK3_Port == SerialPTTDetect_Port && _ptt != null)
                {
                    _k3port = _ptt;
                }
                else if (SerialK3_Port == SerialCWDetect_Port && _cw != null)
                {
                    _k3port = _cw;
                }
                else if (SerialK3_Port == SerialCAT_Port && _catport != null)
                {
                    _k3port = _catport;
                }
                else
                {
                    // A new port here is created without a SetupComport call.
                    _k3port = new ComPort();
                }

                RadioState state = new RadioState();
                _k3 = new Radio(_k3port, state);
                if (!_k3.LoadDriver(Radio.Drivers.Elecraft_K3Term))
                {
                    _k3port = null;
                    _k3 = null;
                }
                else
                {
                    // These handlers forward operator changes on the remote head to RadioClient.
                    // They sit on the local state object, so the closure below captures it for
                    // later removal.
                    state.RawData += RemoteHead_RawData;
                    state.FrequencyAChanged += RemoteHead_FrequencyAChanged;
                    state.FrequencyBChanged += RemoteHead_FrequencyBChanged;
                    state.ButtonChanged += RemoteHead_ButtonChanged;
                    state.DropdownChanged += RemoteHead_DropdownChanged;
                    state.SliderChanged += RemoteHead_SliderChanged;
                    // Declared before assignment so the lambda can unsubscribe itself, which
                    // leaves the event empty after one raise.
                    EventHandler removeHandler = null;
                    removeHandler = (o, e) =>
                    {
                        RemoveK3RemoteStateEvents -= removeHandler;
                        try
                        {
                            state.RawData -= RemoteHead_RawData;
                            state.FrequencyAChanged -= RemoteHead_FrequencyAChanged;
                            state.FrequencyBChanged -= RemoteHead_FrequencyBChanged;
                            state.ButtonChanged -= RemoteHead_ButtonChanged;
                            state.DropdownChanged -= RemoteHead_DropdownChanged;
                            state.SliderChanged -= RemoteHead_SliderChanged;
                        }
                        catch(Exception ex)
                        {
                            throw new Exception("Unable to remove K3-Terminal event handlers", ex);
                        }
                    };
                    RemoveK3RemoteStateEvents += removeHandler;
                }
            }
        }

        /// <summary>
        /// Starts devices in a fixed order: the HRD server, the virtual radio, rotator and winkey
        /// wrappers over ports opened by the SetupVirtual methods, the remote head with an initial
        /// state copy, then the CAT, PTT and CW ports, and last the paddle decode thread. Each
        /// problem adds an exception to es, but only remote-head, CAT, PTT or CW failures make the
        /// result false, so a true result can still come with messages.
        /// </summary>
        private static bool OpenDevices(out Exception[] ex)
        {
            List<Exception> es = new List<Exception>();
            bool ret = true;
            // The paddle decoder is needed for keyboard CW, for keying from the virtual radio, or
            // for an open CW port.
            bool cwKeyNeeded = KeyboardCWDetect_Enabled;
            ex = null;

            if (VirtualHRD_Enabled)
            {
                // The server is bound to the RadioClient present when it is first created and is
                // reused until CloseDevices drops it.
                if (_hrd == null) _hrd = new VirtualHrdIpServer(RadioClient, VirtualHRD_Version);
                if (_hrd != null && RadioClient != null && VirtualHRD_Port > 0)
                {
                    if (!_hrd.Start(VirtualHRD_Port))
                        es.Add(new Exception("Unable to start Virtual HRD IP Server on port " + VirtualHRD_Port + "."));
                    System.Threading.Thread.Sleep(100);
                }
            }

            // The port must already be open from SetupVirtualRadio; only the wrapper is built
            // here, and its key events drive the CW key.
            if (_vradport != null && RadioClient != null
                && VirtualRadio_Port.Length > 0 && _vradport.IsOpen())
            {
                // CloseDevices removes KeyOn and KeyOff before it disposes this wrapper.
                _vrad = new VirtualRadio(_vradport, RadioClient);
                _vrad.KeyOn += _vrad_KeyOn;
                _vrad.KeyOff += _vrad_KeyOff;
                _vrad.Start();
                cwKeyNeeded = true;
            }
            if (_vrotport != null && Rotator != null
                && VirtualRotator_Port.Length > 0 && _vrotport.IsOpen())
            {
                _vrot = new VirtualRotator(_vrotport, Rotator);
            }
            if (_vwkeyport != null && RadioClient != null
                && VirtualWinkey_Port.Length > 0 && _vwkeyport.IsOpen())
            {
                _vwkey = new VirtualWinKey(_vwkeyport, RadioClient);
            }

            if (_k3 != null)
            {
                // Stamping remoteHeadLastSetAt before and after Connect makes the RemoteHead
                // handlers ignore, for one second, what the remote head reports while connecting
                // and while the initial state below is pushed, so that state is not sent back to
                // RadioClient.
                remoteHeadLastSetAt = DateTime.Now;
                if (!_k3.Connect(SerialK3_Port, SerialK3_Baud, out Exception ex2))
                {
                    if (ex2 == null)
                        es.Add(new Exception("Error connecting to K3-Terminal on " + SerialK3_Port + "."));
                    else
                        es.Add(new Exception("Error connecting to K3-Terminal on " + SerialK3_Port + ". ", ex2));
                    ret = false;
                }
                else
                {
                    remoteHeadLastSetAt = DateTime.Now;
                    if (RadioClient != null)
                    {
                        // Frequency B is copied only when it is not empty; frequency A, and the
                        // NB, Pre, ATT and Mode controls when present, are copied so the remote
                        // head starts in step with the remote radio.
                        if(!RadioClient.RadioState().GetFrequencyB().IsEmpty())
                            _k3.SetFrequencyB(RadioClient.RadioState().GetFrequencyB());
                        _k3.SetFrequencyA(RadioClient.RadioState().GetFrequencyA());
                        if (RadioClient.RadioState().GetButton("NB") != null)
                            _k3.SetButton("NB", RadioClient.RadioState().GetButton("NB"));
                        if (RadioClient.RadioState().GetButton("Pre") != null)
                            _k3.SetButton("Pre", RadioClient.RadioState().GetButton("Pre"));
                        if (RadioClient.RadioState().GetButton("ATT") != null)
                            _k3.SetButton("ATT", RadioClient.RadioState().GetButton("ATT"));
                        if (RadioClient.RadioState().GetDropdown("Mode") != null)
                            _k3.SetDropdown("Mode", RadioClient.RadioState().GetDropdown("Mode"));
                        // From here on RadioClient changes are mirrored to the remote head;
                        // OnRemoteDisconnected removes these handlers, guided by the flag set
                        // below.
                        RadioClient.RadioState().FrequencyAChanged += RadioClient_FrequencyAChanged;
                        RadioClient.RadioState().FrequencyBChanged += RadioClient_FrequencyBChanged;
                        RadioClient.RadioState().ButtonChanged += RadioClient_ButtonChanged;
                        RadioClient.RadioState().DropdownChanged += RadioClient_DropdownChanged;
                        RadioClient.RadioState().SliderChanged += RadioClient_SliderChanged;
                        RadioClient.RadioState().RawData += RadioClient_RawData;
                        remotehead_sync_radioclient_events_attached = true;
                    }
                }
                System.Threading.Thread.Sleep(100);
            }

            // A shared port that is already open skips this setup and open and is only wrapped;
            // otherwise it is reconfigured and opened at SerialCAT_Baud.
            if (_catport != null)
            {
                if (!_catport.IsOpen())
                {
                    _catport.SetupComport(Handshake.None, Parity.None, 8, StopBits.One, true);
                    if (!_catport.Open(SerialCAT_Port, SerialCAT_Baud, out Exception ex2))
                    {
                        if (ex2 == null)
                            es.Add(new Exception("Error Serial CAT on " + SerialCAT_Port + "."));
                        else
                            es.Add(new Exception("Error Serial CAT on " + SerialCAT_Port + ". ", ex2));
                        ret = false;
                    }
                    System.Threading.Thread.Sleep(100);
                }
                if (_catport.IsOpen())
                {
                    _cat = new VirtualRadio(_catport, RadioClient);
                    _cat.Start();
                }
            }

            if (_ptt != null)
            {
                if (!_ptt.IsOpen())
                {
                    // PTT and CW ports are opened at a fixed 38400 baud; a port already opened for
                    // CAT or the remote head is not reopened and keeps its own rate.
                    if (!_ptt.Open(SerialPTTDetect_Port, 38400, out Exception ex2))
                    {
                        if (ex2 == null)
                            es.Add(new Exception("Error starting PTT detection on " + SerialPTTDetect_Port + "."));
                        else
                            es.Add(new Exception("Error starting PTT detection on " + SerialPTTDetect_Port + ". ", ex2));
                        ret = false;
                    }
                    System.Threading.Thread.Sleep(100);
                }
                // RTS is set only when the option is on.
                if (_ptt.IsOpen() && SerialPTTDetect_RTSPOWER)
                {
                    _ptt.SetRTS(SerialPTTDetect_RTSPOWER);
                }
            }

            if (_cw != null)
            {
                if (!_cw.IsOpen())
                {
                    if (!_cw.Open(SerialCWDetect_Port, 38400, out Exception ex2))
                    {
                        if (ex2 == null)
                            es.Add(new Exception("Error starting CW detection on " + SerialCWDetect_Port + "."));
                        else
                            es.Add(new Exception("Error starting CW detection on " + SerialCWDetect_Port + ". ", ex2));
                        ret = false;
                    }
                    System.Threading.Thread.Sleep(100);
                }
                if (_cw.IsOpen())
                {
                    if (SerialCWDetect_RTSPOWER)
                    {
                        _cw.SetRTS(SerialCWDetect_RTSPOWER);
                    }
                    cwKeyNeeded = true;
                }
            }
            
            if(cwKeyNeeded) 
                CwPaddleDecoder.BeginPaddleDecodeThread();

            // ex stays null when nothing failed.
            if (es.Count > 0)
            {
                ex = es.ToArray();
            }

            return ret;
        }
        /// <summary>
        /// RadioClient changes are ignored for one second after the remote head last changed
        /// RadioClient, so the echo of the operator's own action is not mirrored back. Here a
        /// slider known to the remote head only refreshes remoteHeadLastSetAt; no value is sent to
        /// it.
        /// </summary>
        private static void RadioClient_SliderChanged(object sender, EventArgs e)
        {
            if ((DateTime.Now - remoteHeadLastChangeAt).TotalSeconds > 1)
            {
                if (sender is KeyValuePair<string, string> kvp)
                {
                    if (_k3 != null && _k3.IsConnected() && _k3.RadioState().GetSlider(kvp.Key) != null)
                    {
                        remoteHeadLastSetAt = DateTime.Now;
                    }
                }
            }
        }
        /// <summary>
        /// Same as the slider handler: a dropdown known to the remote head only refreshes
        /// remoteHeadLastSetAt.
        /// </summary>
        private static void RadioClient_DropdownChanged(object sender, EventArgs e)
        {
            if ((DateTime.Now - remoteHeadLastChangeAt).TotalSeconds > 1)
            {
                if (sender is KeyValuePair<string, string> kvp)
                {
                    if (_k3 != null && _k3.IsConnected() && _k3.RadioState().GetDropdown(kvp.Key) != null)
                    {
                        remoteHeadLastSetAt = DateTime.Now;
                    }
                }
            }
        }

        /// <summary>
        /// Buttons known to the remote head's state are mirrored, and remoteHeadLastSetAt is
        /// stamped first so that the remote head's resulting ButtonChanged is ignored for one
        /// second.
        /// </summary>
        private static void RadioClient_ButtonChanged(object sender, EventArgs e)
        {
            if (sender is KeyValuePair<string, string> kvp)
            {
                if ((DateTime.Now - remoteHeadLastChangeAt).TotalSeconds > 1)
                {
                    if (_k3 != null && _k3.IsConnected() && _k3.RadioState().GetButton(kvp.Key) != null)
                    {
                        remoteHeadLastSetAt = DateTime.Now;
                        _k3.SetButton(kvp.Key, kvp.Value);
                    }
                }
            }
        }

        private static void RadioClient_FrequencyBChanged(object sender, EventArgs e)
        {
            double t = (DateTime.Now - remoteHeadLastChangeAt).TotalSeconds;
        }

        /// <summary>
        /// For example, if RadioClient reports a new frequency 2 s after the last remote-head
        /// change, it is sent to the remote head and the stamp blocks the echo; at 0.5 s it is
        /// dropped.
        /// </summary>
        private static void RadioClient_FrequencyAChanged(object sender, EventArgs e)
        {
            if ((DateTime.Now - remoteHeadLastChangeAt).TotalSeconds > 1)
            {
                if (_k3 != null && _k3.IsConnected())
                {
                    remoteHeadLastSetAt = DateTime.Now;
                    _k3.SetFrequencyA(sender.ToString());
                }
            }
        }

        /// <summary>
        /// Virtual radio keying maps directly to the paddle decoder's KEY input, here and in the
        /// handler below.
        /// </summary>
        private static void _vrad_KeyOff(object sender, EventArgs e)
        {
            CwPaddleDecoder.KEY = false;
        }

        private static void _vrad_KeyOn(object sender, EventArgs e)
        {
            CwPaddleDecoder.KEY = true;
        }

        /// <summary>
        /// Wrappers are disposed before their ports close, handlers are removed before a port
        /// closes, and each closed port gets a 100 ms pause. Shared port objects are closed once
        /// because the later blocks check IsOpen, each device field handled here ends null, and the
        /// paddle decode thread is stopped last. A failed handler removal rethrows and leaves the
        /// later devices open.
        /// </summary>
        private static void CloseDevices()
        {
            if(_hrd != null)
            {
                _hrd.Stop();
                _hrd = null;
            }

            if (_vrad != null)
            {
                try
                {
                    _vrad.KeyOn -= _vrad_KeyOn;
                }
                catch (Exception) { }
                try
                {
                    _vrad.KeyOff -= _vrad_KeyOff;
                }
                catch (Exception) { }
                _vrad.Dispose();
                _vrad = null;
            }
            if (_vradport != null)
            {
                _vradport.Close();
                _vradport = null;
                System.Threading.Thread.Sleep(100);
            }
            if (_vrot != null)
            {
                _vrot.Dispose();
                _vrot = null;
            }
            if (_vrotport != null)
            {
                _vrotport.Close();
                _vrotport = null;
                System.Threading.Thread.Sleep(100);
            }
            if (_vwkey != null)
            {
                _vwkey.Dispose();
                _vwkey = null;
            }
            if (_vwkeyport != null)
            {
                _vwkeyport.Close();
                _vwkeyport = null;
                System.Threading.Thread.Sleep(100);
            }
            if (_k3 != null)
            {
                if (_k3.IsConnected())
                {
                    // Raised only while the remote head is connected, so its state handlers are
                    // detached before Disconnect.
                    RemoveK3RemoteStateEvents?.Invoke(_k3, EventArgs.Empty);
                    _k3.Disconnect();
                    System.Threading.Thread.Sleep(100);
                }
                // _k3port is not closed here beyond _k3.Disconnect; a port object shared with CAT,
                // PTT or CW is closed by their blocks below.
                _k3port = null;
                _k3 = null;
            }
            if (_cat != null)
            {
                _cat.Dispose();
                _cat = null;
            }
            if (_catport != null)
            {
                if (_catport.IsOpen())
                {
                    _catport.Close();
                    System.Threading.Thread.Sleep(100);
                }
                _catport = null;
            }
            if (_ptt != null)
            {
                try
                {
                    // The same pin-name test as in SetupSerialPTT picks the event to unhook, so
                    // SerialPTTDetect_PIN must not change while connected.
                    if (SerialPTTDetect_PIN == SerialPin.DSR.ToString())
                    {
                        _ptt.DSR_Changed -= Ptt_PIN_Changed;
                    }
                    else if (SerialPTTDetect_PIN == SerialPin.DCD.ToString())
                    {
                        _ptt.DCD_Changed -= Ptt_PIN_Changed;
                    }
                    else
                    {
                        _ptt.CTS_Changed -= Ptt_PIN_Changed;
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("Unable to remove Ptt_PIN_Changed event handler",ex);
                }
                // A PTT port shared with CAT was already closed above, so the IsOpen check avoids
                // a second Close.
                if (_ptt.IsOpen())
                {
                    _ptt.Close();
                    System.Threading.Thread.Sleep(100);
                }
                _ptt = null;
            }
            if (_cw != null)
            {
                try
                {
                    // These pin-name tests follow SetupSerialCW, so the CW pin settings must not
                    // change while connected.
                    if (SerialCWDetect_DIT_PIN == SerialPin.CTS.ToString())
                    {
                        _cw.CTS_Changed -= Cw_DIT_PIN_Changed;
                    }
                    else if (SerialCWDetect_DIT_PIN == SerialPin.DCD.ToString())
                    {
                        _cw.DCD_Changed -= Cw_DIT_PIN_Changed;
                    }
                    else
                    {
                        _cw.DSR_Changed -= Cw_DIT_PIN_Changed;
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("Unable to remove Cw_DIT_PIN_Changed event handler", ex);
                }
                try
                {
                    if (SerialCWDetect_DAH_PIN == SerialPin.CTS.ToString())
                    {
                        _cw.CTS_Changed -= Cw_DAH_PIN_Changed;
                    }
                    else if (SerialCWDetect_DAH_PIN == SerialPin.DSR.ToString())
                    {
                        _cw.DSR_Changed -= Cw_DAH_PIN_Changed;
                    }
                    else
                    {
                        _cw.DCD_Changed -= Cw_DAH_PIN_Changed;
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("Unable to remove Cw_DAH_PIN_Changed event handler", ex);
                }
                // Matches the skip in SetupSerialCW: with a shared PTT and key line, no separate
                // key handler was added.
                if (!PttAlsoCwKey)
                {
                    try
                    {
                        if (SerialCWDetect_KEY_PIN == SerialPin.CTS.ToString())
                        {
                            _cw.CTS_Changed -= Cw_KEY_PIN_Changed;
                        }
                        else if (SerialCWDetect_KEY_PIN == SerialPin.DSR.ToString())
                        {
                            _cw.DSR_Changed -= Cw_KEY_PIN_Changed;
                        }
                        else
                        {
                            _cw.DCD_Changed -= Cw_KEY_PIN_Changed;
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Unable to remove Cw_KEY_PIN_Changed event handler", ex);
                    }
                }
                if (_cw.IsOpen())
                {
                    _cw.Close();
                    System.Threading.Thread.Sleep(100);
                }
                _cw = null;
            }


            CwPaddleDecoder.StopPaddleDecodeThread();
        }


        /// <summary>
        /// Rocker position: 0 and 1 add a letter to encoder commands, while the initial 2 or any
        /// other value leaves them unchanged.
        /// </summary>
        private static int KPOD_RockerState = 2;

        private static void KPOD_RockerChanged(object sender, EventArgs e)
        {
            // sender's text, converted with ToInt, becomes the new rocker position.
            KPOD_RockerState = sender.ToString().ToInt();
        }


        /// <summary>
        /// Turns an encoder step count into a radio command: positive counts use Z, zero or
        /// negative counts use Y, a magnitude above 1 is appended capped at 9, and a rocker of 0 or
        /// 1 inserts B or R after the letter. For example, 3 gives Z3;, -12 gives Y9;, 1 gives Z;,
        /// 0 gives Y;, and 3 with rocker 0 gives ZB3;.
        /// </summary>
        private static void KPOD_EncoderChanged(object sender, EventArgs e)
        {
            if (IsRadioConnected)
            {
                string radioData;
                int i = sender.ToString().ToInt();
                if (i > 0)
                {
                    if (i > 1)
                    {
                        radioData = "Z" + Math.Min(9, i).ToString() + ";";
                    }
                    else
                    {
                        radioData = "Z;";
                    }
                }
                else
                {
                    i = Math.Abs(i);
                    if (i > 1)
                    {
                        radioData = "Y" + Math.Min(9, i).ToString() + ";";
                    }
                    else
                    {
                        radioData = "Y;";
                    }
                }
                if (KPOD_RockerState == 0)
                {
                    radioData = radioData.Insert(1, "B");
                }
                if (KPOD_RockerState == 1)
                {
                    radioData = radioData.Insert(1, "R");
                }
                RadioClient.SendRaw(radioData);
            }
        }
        /// <summary>
        /// Only writes the button value to the console.
        /// </summary>
        private static void KPOD_ButtonChanged(object sender, EventArgs e)
        {
            Console.WriteLine(sender.ToString());
        }

        /// <summary>
        /// A remote-head change is forwarded only when more than one second has passed since the
        /// last push to the remote head, and only for sliders RadioClient knows.
        /// remoteHeadLastChangeAt is stamped before the send so that RadioClient's resulting change
        /// is not mirrored back.
        /// </summary>
        private static void RemoteHead_SliderChanged(object sender, EventArgs e)
        {
            if ((DateTime.Now - remoteHeadLastSetAt).TotalSeconds > 1)
            {
                if (sender is KeyValuePair<string, string> kvp)
                {
                    if (RadioClient != null && RadioClient.IsConnected() && RadioClient.RadioState().GetSlider(kvp.Key) != null)
                    {
                        remoteHeadLastChangeAt = DateTime.Now;
                        RadioClient.SetSlider(kvp.Key, kvp.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Same gating as the slider handler, applied to dropdowns.
        /// </summary>
        private static void RemoteHead_DropdownChanged(object sender, EventArgs e)
        {
            if ((DateTime.Now - remoteHeadLastSetAt).TotalSeconds > 1)
            {
                if (sender is KeyValuePair<string, string> kvp)
                {
                    if (RadioClient != null && RadioClient.IsConnected() && RadioClient.RadioState().GetDropdown(kvp.Key) != null)
                    {
                        remoteHeadLastChangeAt = DateTime.Now;
                        RadioClient.SetDropdown(kvp.Key, kvp.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Buttons whose names start with TX are not forwarded, so TX button changes on the remote
        /// head do not reach RadioClient by this path; other known buttons follow the slider rules.
        /// </summary>
        private static void RemoteHead_ButtonChanged(object sender, EventArgs e)
        {
            if ((DateTime.Now - remoteHeadLastSetAt).TotalSeconds > 1)
            {
                if (sender is KeyValuePair<string, string> kvp)
                {
                    if (RadioClient != null && RadioClient.IsConnected() && RadioClient.RadioState().GetButton(kvp.Key) != null)
                    {
                        if (!kvp.Key.StartsWith("TX"))
                        {
                            remoteHeadLastChangeAt = DateTime.Now;
                            RadioClient.SetButton(kvp.Key, kvp.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Forwards only when RadioClient reports a non-null frequency B, whereas the A handler
        /// only needs a connected client.
        /// </summary>
        private static void RemoteHead_FrequencyBChanged(object sender, EventArgs e)
        {
            double t = (DateTime.Now - remoteHeadLastSetAt).TotalSeconds;
            if (t > 1)
            {
                if (RadioClient != null && RadioClient.IsConnected() && RadioClient.RadioState().GetFrequencyB() != null)
                {
                    remoteHeadLastChangeAt = DateTime.Now;
                    RadioClient.SetFrequencyB(sender.ToString());
                }
            }
        }

        private static void RemoteHead_FrequencyAChanged(object sender, EventArgs e)
        {
            double t = (DateTime.Now - remoteHeadLastSetAt).TotalSeconds;
            if (t > 1)
            {
                if (RadioClient != null && RadioClient.IsConnected())
                {
                    remoteHeadLastChangeAt = DateTime.Now;
                    var s = sender.ToString();
                    // sender's text is passed to RadioClient unchanged as the new frequency.
                    RadioClient.SetFrequencyA(s);
                }
            }
        }

        /// <summary>
        /// Together these form the echo guard. LastSetAt marks the last push to the remote head and
        /// blocks the RemoteHead handlers; LastChangeAt marks the last forward to RadioClient and
        /// blocks the RadioClient handlers, each for one second. Both start at type initialization,
        /// so changes in that first second are also ignored.
        /// </summary>
        private static DateTime remoteHeadLastSetAt = DateTime.Now;
        private static DateTime remoteHeadLastChangeAt = DateTime.Now;

        /// <summary>
        /// Requests raised from remote-head raw data carry their value in sender: a float volume
        /// from 0 to 1, an int step for mic level and CW speed, or 0 for the VOX toggle.
        /// </summary>
        public static event EventHandler DeviceRequestVolumeChange;
        public static event EventHandler DeviceRequestMicLevelUp;
        public static event EventHandler DeviceRequestMicLevelDn;
        public static event EventHandler DeviceRequestCwSpeedUp;
        public static event EventHandler DeviceRequestCwSpeedDn;
        public static event EventHandler DeviceRequestVoxToggle;

        /// <summary>
        /// Acts only while RadioClient is connected. WG becomes a volume request, YK and ZK become
        /// CW speed or mic level requests depending on CW mode, JH09 toggles VOX, WH is dropped,
        /// and any other text goes to RadioClient unchanged.
        /// </summary>
        private static void RemoteHead_RawData(object sender, EventArgs e)
        {
            if(RadioClient != null && RadioClient.IsConnected())
            {
                string data = sender.ToString();
                if (data.StartsWith("WG"))
                {                   
                    // Volume is the first byte HexStringToByteArray returns for the text between
                    // WG and the semicolon, divided by 230 and capped at 1. For example, byte 115
                    // gives 0.5 and 250 gives 1, while 2 gives about 0.0087, which the next line
                    // forces to 0.
                    float f = Convert.ToSingle(Math.Min(Convert.ToDouble(data.Substring(2).TrimEnd(';').HexStringToByteArray()[0]) / 230, 1));
                    if (f < 0.01f) f = 0f;
                    DeviceRequestVolumeChange?.Invoke(f, EventArgs.Empty);
                }
                else if (data.StartsWith("WH"))
                {
                }
                else if (data.StartsWith("YK")) // YK00
                {
                    if(RadioClient.RadioState().IsCwMode())
                        DeviceRequestCwSpeedDn?.Invoke(-1, EventArgs.Empty);
                    else
                        DeviceRequestMicLevelDn?.Invoke(-1, EventArgs.Empty);
                }
                else if (data.StartsWith("ZK")) // ZK00
                {
                    if(RadioClient.RadioState().IsCwMode())
                        DeviceRequestCwSpeedUp?.Invoke(-1, EventArgs.Empty);
                    else
                        DeviceRequestMicLevelUp?.Invoke(1, EventArgs.Empty);
                }
                else if (data.StartsWith("JH09"))
                {
                    DeviceRequestVoxToggle?.Invoke(0, EventArgs.Empty);
                }
                else // everything else is sent to k3
                {
                    RadioClient.SendRaw(data);
                }
            }
        }

        /// <summary>
        /// Data is silently dropped when the remote head is absent or disconnected.
        /// </summary>
        public static void SendDataToK3Terminal(string data)
        {
            if (_k3 != null && _k3.IsConnected())
            {
                _k3.SendRaw(data);
            }
        }

        /// <summary>
        /// Settings store pins by these names; only CTS, DSR and DCD are matched when input lines
        /// are hooked.
        /// </summary>
        public enum SerialPin
        {
            None = 0,
            CTS = 1,
            DSR = 2,
            DCD = 3,
            RTS = 4,
            DTR = 5
        }

    }
}
