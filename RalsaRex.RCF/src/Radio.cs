/*
 * Wraps one radio for callers. LoadDriver builds a concrete driver chosen by enum, and most
 * control calls are then forwarded to that driver. Three flags decide whether TX, the CW message
 * and the CW Speed and CW Weight sliders are handled here through SerialPortCW or SerialPortPTT
 * instead of by the driver. SetConfig sets these flags from the XML, and SetupSerialCW or
 * SetupSerialPTT can overwrite them, so the last call wins. The shared RadioState holds the
 * control values that both paths write. A driver fault stops CW, unkeys the radio and raises
 * UnkeyOnFault.
 */
using System;
using System.Xml;
using System.Windows.Forms;

using System.IO.Ports;

using RalsaRex.RCF.Drivers.Radio;
using RalsaRex.RCF.Drivers.Radio.Elecraft;
using System.Threading;

namespace RalsaRex.RCF
{
    public class Radio : IRadio
    {
        public RadioConfig GetConfig()
        {
            return _radioState.GetConfig();
        }

        /// <summary>
        /// Stores the XML in the shared state, then reads it back as a RadioConfig to set the
        /// keying flags. For example, a PttMode element of "vox" sets useVOXPTT and clears
        /// useSerialPTT. A later SetupSerialCW or SetupSerialPTT call overwrites these flags.
        /// </summary>
        public void SetConfig(XmlDocument config)
        {
            _radioState.SetConfig(config);
            RadioConfig settings = _radioState.GetConfig();

            useVOXPTT = settings.PttMode == RalsaRex.RCF.RadioState.PTTMode.VOX;
            useSerialPTT = settings.PttMode == RalsaRex.RCF.RadioState.PTTMode.Serial;
            useSerialCW = (settings.CwMode == RalsaRex.RCF.RadioState.CWMode.Serial);
        }

        public string GetName()
        {
            return _radioState.GetName();
        }

        public string GetFullName()
        {
            return _radioState.GetFullName();
        }

        public string GetVersion()
        {
            return _radioState.GetVersion();
        }

        IComPort _port;
        IRadioDriver _driver;
        RadioState _radioState;

        /// <summary>
        /// The PTT port starts as the radio's own port, so serial PTT has a target before
        /// SetupSerialPTT is called. No driver exists until LoadDriver runs.
        /// </summary>
        public Radio(IComPort port, RadioState state)
        {
            this._port = port;
            this.serialPttPort = _port;
            this._radioState = state;
        }

        /// <summary>
        /// With no driver loaded this returns false instead of throwing; IsDataFlowing does the
        /// same.
        /// </summary>
        public bool IsConnected()
        {
            if (_driver != null) return _driver.IsConnected();
            return false;
        }

        public bool IsDataFlowing()
        {
            if (_driver != null) return _driver.IsDataFlowing();
            return false;
        }

        private bool IsDriverReady()
        {
            return _driver != null;
        }

        public IRadioDriver GetDriver()
        {
            return this._driver;
        }

        /// <summary>
        /// LoadDriver must run first. Without a driver this returns false and hands back a new
        /// Exception instead of throwing. Otherwise the driver's result and error are passed
        /// through, and ex is null on success.
        /// </summary>
        public bool Connect(string port, int baud, out Exception ex)
        {
            if (IsDriverReady())
            {
                Exception err;
                if (_driver.Connect(port, baud, out err) == false)
                {
                    ex = err;
                    return false;
                }
                else
                {
                    ex = null;
                    return true;
                }
            }
            else
            {
                ex = new Exception("Radio driver was not loaded before calling connect.");
                return false;
            }
        }

        public void Disconnect()
        {
            if (IsDriverReady())
            {
                _driver.Disconnect();
            }
        }

        public IRadioState RadioState()
        {
            return _radioState;
        }

        /// <summary>
        /// Serial CW is on when either pin is chosen. With neither pin, useSerialCW becomes false
        /// even if SetConfig had set it. When on, the keyer is set up on the given port and its
        /// KeyingEnd event is hooked. The CW and Elements messages and the CW Speed and CW Weight
        /// sliders are seeded only where the state has no entry, so existing values are kept.
        /// </summary>
        public void SetupSerialCW(IComPort port, bool useRTS, bool useDTR, bool reverse = false)
        {
            this.useSerialCW = useRTS || useDTR;
            if (this.useSerialCW)
            {
                SerialPortCW.Setup(port, useRTS, useDTR, reverse);
                SerialPortCW.KeyingEnd += OnKeyingEnd;
                if (_radioState.GetMessage("CW") == null)
                {
                    _radioState.SetMessage("CW", "");
                }

                if (_radioState.GetSlider("CW Speed") == null)
                {
                    _radioState.SetSlider("CW Speed", "24");
                    _radioState.SetRange("CW Speed", "8,60,0 WPM");
                }
                if (_radioState.GetSlider("CW Weight") == null)
                {
                    _radioState.SetSlider("CW Weight", "125");
                    _radioState.SetRange("CW Weight", "50,150,D100 :1");
                }
                if (_radioState.GetMessage("Elements") == null)
                {
                    _radioState.SetMessage("Elements", "");
                }
            }
        }

        /// <summary>
        /// Runs when the serial keyer finishes sending. It returns TX to "0", which SetMessage had
        /// set to "1" when the text was queued.
        /// </summary>
        private void OnKeyingEnd(object o, EventArgs e)
        {
            if (_radioState != null)
            {
                _radioState.SetButton("TX", "0");
            }
        }

        /// <summary>
        /// Set from PttMode Serial in SetConfig or by SetupSerialPTT. It makes SetButton("TX")
        /// drive a serial pin instead of the driver.
        /// </summary>
        private bool useSerialPTT = false;

        /// <summary>
        /// Set only by SetConfig for PttMode VOX. TX then changes only the state, with no pin or
        /// driver call.
        /// </summary>
        private bool useVOXPTT = false;

        /// <summary>
        /// Chosen in SetupSerialPTT; RTS wins when both pins are requested.
        /// </summary>
        private SerialPortPTT.PinOutput serialPttPin;

        private bool serialPttReverse = false;

        /// <summary>
        /// Routes CW text, raw elements, key up/down and the CW Speed and CW Weight sliders to
        /// SerialPortCW.
        /// </summary>
        private bool useSerialCW = false;

        private IComPort serialPttPort;

        /// <summary>
        /// Keying goes to the given port, or to the radio's own port when none is given.
        /// </summary>
        public void SetupSerialPTT(IComPort port, bool useRTS, bool useDTR, bool reverse = false)
        {           
            // The port is stored even when no pin is chosen and serial PTT ends up off.
            serialPttPort = port ?? _port;
            this.useSerialPTT = useRTS || useDTR;
            if (this.useSerialPTT)
            {
                if (useDTR)
                {
                    serialPttPin = SerialPortPTT.PinOutput.DTR;
                }

                // Checked after DTR, so with useRTS=true and useDTR=true the pin ends as RTS.
                if (useRTS)
                {
                    serialPttPin = SerialPortPTT.PinOutput.RTS;
                }

                serialPttReverse = reverse;

                // Adds a TX entry of "0" only when none exists; an existing value is left as it
                // is.
                if (_radioState.GetButton("TX") == null)
                {
                    _radioState.SetButton("TX", "0");
                }
            }
        }

        /// <summary>
        /// SendRaw, SetBand, both frequency setters, SetDropdown and SetMemory call the driver
        /// without a null check, so LoadDriver must have run first.
        /// </summary>
        public void SendRaw(String data)
        {
            _driver.SendRaw(data);
        }

        /// <summary>
        /// Does nothing unless serial CW is on; SupportsRawCW lets callers check this first.
        /// </summary>
        public void SendRawCW(String elementsStr)
        {
            if (useSerialCW)
            {
                SerialPortCW.SendElements(elementsStr);
            }
        }

        /// <summary>
        /// diff is passed unchanged to KeyOn or KeyOff. With serial CW off the call is ignored.
        /// </summary>
        public void SendRawKEY(bool on, double diff)
        {
            if (useSerialCW)
            {
                if (on)
                {
                    SerialPortCW.KeyOn(diff);
                }
                else
                {
                    SerialPortCW.KeyOff(diff);
                }
            }
        }

        public bool SupportsRawCW()
        {
            return useSerialCW;
        }

        public void SetBand(String band)
        {
            _driver.SetBand(band);
        }

        public void SetFrequencyA(String value)
        {
            _driver.SetFrequencyA(value);
        }

        public void SetFrequencyB(String value)
        {
            _driver.SetFrequencyB(value);
        }

        /// <summary>
        /// TX is handled here only when serial or VOX PTT is active. Serial PTT first drives the
        /// pin. Both modes then store "1" or "0" from value.ToBool() and return without calling the
        /// driver. Any other button, or TX with neither mode active, goes to the driver.
        /// </summary>
        public void SetButton(string name, string value)
        {
            if (name == "TX")
            {
                if (useSerialPTT || useVOXPTT)
                {
                    if (useSerialPTT)
                    {
                        SerialPortPTT.Key(serialPttPort, serialPttPin, value.ToBool(), serialPttReverse);
                    }
                    _radioState.SetButton(name, value.ToBool() ? "1" : "0");
                    return;
                }
            }
            _driver.SetButton(name, value);
        }

        public void SetDropdown(string name, string value)
        {
            _driver.SetDropdown(name, value);
        }

        /// <summary>
        /// With serial CW on, the two CW sliders set the local keyer and store the raw text in the
        /// state, and the driver never sees them. Weight is divided by 100, so "125" becomes a
        /// CwWeight of 1.25. Other sliders, or these two when serial CW is off, go to the driver.
        /// </summary>
        public void SetSlider(string name, string value)
        {
            if ((name == "CW Speed") && useSerialCW)
            {
                SerialPortCW.WordsPerMinute = value.ToInt((System.Globalization.CultureInfo)null);
                _radioState.SetSlider(name, value);
                return;
            }

            if ((name == "CW Weight") && useSerialCW)
            {
                SerialPortCW.CwWeight = (value.ToDouble(null) / 100.0);
                _radioState.SetSlider(name, value);
                return;
            }

            _driver.SetSlider(name, value);
        }

        /// <summary>
        /// With serial CW on, "{KILL}" stops sending and "}" backspaces; neither changes TX. Any
        /// other text is queued and marks TX as "1" until OnKeyingEnd clears it. Other messages, or
        /// CW with serial CW off, go to the driver.
        /// </summary>
        public void SetMessage(string name, string value)
        {
            if ((name == "CW") && useSerialCW)
            {
                switch (value)
                {
                    case "{KILL}":
                        SerialPortCW.StopSendingCW();
                        break;
                    case "}":
                        SerialPortCW.Backspace();
                        break;
                    default:
                        SerialPortCW.SendString(value);
                        _radioState.SetButton("TX", "1");
                        break;
                }
                return;
            }
            _driver.SetMessage(name, value);
        }

        /// <summary>
        /// A driver that can set a whole memory gets it in one call. Otherwise each field is sent
        /// separately. Empty fields are skipped, as is any control for which the state returns null
        /// from GetDropdown or GetFrequencyB.
        /// </summary>
        public void SetMemory(RadioState.Memory mem)
        {
            if (_driver.CanSetMemory())
            {
                _driver.SetMemory(mem);
            }
            else
            {
                if (!mem.freq.IsEmpty(true))
                {
                    _driver.SetFrequencyA(mem.freq);
                }
                if (!mem.mode.IsEmpty(true) && _radioState.GetDropdown("Mode") != null)
                {
                    _driver.SetDropdown("Mode", mem.mode);
                }
                // This second write of frequency A comes after the Mode dropdown, so the last
                // frequency sent is the memory's own.
                if (!mem.freq.IsEmpty(true))
                {
                    _driver.SetFrequencyA(mem.freq);
                }
                if (!mem.freqb.IsEmpty(true) && _radioState.GetFrequencyB() != null)
                {
                    _driver.SetFrequencyB(mem.freqb);
                }
                if (!mem.filter.IsEmpty(true) && _radioState.GetDropdown("Filter") != null)
                {
                    _driver.SetDropdown("Filter", mem.filter);
                }
                if (!mem.ten.IsEmpty(true) && _radioState.GetDropdown("TEN") != null)
                {
                    _driver.SetDropdown("TEN", mem.ten);
                }
                if (!mem.tsql.IsEmpty(true) && _radioState.GetDropdown("TSQL") != null)
                {
                    _driver.SetDropdown("TSQL", mem.tsql);
                }
                if (!mem.den.IsEmpty(true) && _radioState.GetDropdown("DEN") != null)
                {
                    _driver.SetDropdown("DEN", mem.den);
                }
                if (!mem.den.IsEmpty(true) && _radioState.GetDropdown("DCS") != null)
                {
                    _driver.SetDropdown("DCS", mem.den);
                }
                // Shift and offset try the "RPT" control name first and fall back to the
                // "Repeater" name. Each value goes to only one of the two.
                if (!mem.shift.IsEmpty(true) && _radioState.GetDropdown("RPT Shift") != null)
                {
                    _driver.SetDropdown("RPT Shift", mem.shift);
                }
                else if (!mem.shift.IsEmpty(true) && _radioState.GetDropdown("Repeater Shift") != null)
                {
                    _driver.SetDropdown("Repeater Shift", mem.shift);
                }
                if (!mem.offset.IsEmpty(true) && _radioState.GetDropdown("RPT Offset") != null)
                {
                    _driver.SetDropdown("RPT Offset", mem.offset);
                }
                else if (!mem.offset.IsEmpty(true) && _radioState.GetDropdown("Repeater Offset") != null)
                {
                    _driver.SetDropdown("Repeater Offset", mem.offset);
                }
            }
        }

        /// <summary>
        /// Values fall in blocks of a hundred per maker. GetDriverFromId(int) accepts these numbers
        /// and turns any other number into Dummy.
        /// </summary>
        public enum Drivers
        {
            Dummy = 0,
            XmlDriver = 1,
            PttRadio = 2,
            Elecraft_K3 = 100,
            Elecraft_K3Term = 101,
            Elecraft_KX3 = 102,
            Elecraft_KX2 = 103,
            Elecraft_K2 = 104,
            Icom = 200,
            Icom_706_58 = 201,
            Icom_706MKII_48 = 202,
            Icom_706MKIIG_4E = 203,
            Icom_718_5E = 204,
            Icom_735_04 = 205,
            Icom_737_3C = 206,
            Icom_738_44 = 207,
            Icom_746_56 = 208,
            Icom_746PRO_66 = 209,
            Icom_7400_66 = 210,
            Icom_7410_80 = 211,
            Icom_751A_1C = 212,
            Icom_756_50 = 213,
            Icom_756PRO_5C = 214,
            Icom_756PROII_64 = 215,
            Icom_756PROIII_6E = 216,
            Icom_761_1E = 217,
            Icom_765_2C = 218,
            Icom_775_46 = 219,
            Icom_781_26 = 220,
            Icom_7000_70 = 221,
            Icom_7100_88 = 222,
            Icom_7200_76 = 223,
            Icom_7300_94 = 224,
            Icom_7600_7A = 225,
            Icom_7700_74 = 226,
            Icom_7800_6A = 227,
            Icom_7850_8E = 228,
            Icom_910_60 = 229,
            Icom_9100_7C = 230,
            Kenwood = 300,
            Yaesu = 600,
            Flex_PowerSdr = 700,
            Flex_SmartSdr = 701,
        };

        /// <summary>
        /// Enum.Parse takes a case-sensitive member name or a number as text. Null and unknown
        /// names give Dummy: "Icom_7300_94" gives that member, while "K3" gives Dummy. A numeric
        /// string outside the enum does not throw and returns an undefined value, which
        /// LoadDriver's default case turns into a Dummy driver.
        /// </summary>
        public static Drivers GetDriverFromId(string id)
        {
            try
            {
                Drivers driver = (Drivers)Enum.Parse(typeof(Drivers), id);
                return driver;
            }
            catch (ArgumentNullException)
            {
                return Drivers.Dummy;
            }
            catch (ArgumentException)
            {
                return Drivers.Dummy;
            }
        }

        /// <summary>
        /// Unlike the string overload, numbers not declared in the enum are caught here: 224 gives
        /// Icom_7300_94, and 5 gives Dummy.
        /// </summary>
        public static Drivers GetDriverFromId(int id)
        {

            if (Enum.IsDefined(typeof(Drivers), id))
            {
                return (Drivers)id;
            }
            else
            {
                return Drivers.Dummy;
            }
        }

        public static string[] DriverList
        {
            get
            {
                return Extensions.EnumToStringArray(typeof(Drivers));
            }
        }

        /// <summary>
        /// Replaces the current driver with a new one built on the shared port and state. The four
        /// Elecraft entries other than K3Term share K3, and every Icom entry uses IcomUniversal.
        /// Kenwood, Yaesu, Flex_SmartSdr and any undefined value fall to default and get Dummy.
        /// Every branch constructs an object, so the result is true unless a constructor or the XML
        /// load throws.
        /// </summary>
        public bool LoadDriver(Drivers driver)
        {
            switch (driver)
            {
                case Drivers.XmlDriver:          //generic ASCII driver using xml 
                    XmlDocument config = new XmlDocument();
                    // The file name is relative, so XmlDocument.Load resolves it against the
                    // process's current directory. It throws if the file is missing or is not
                    // valid XML.
                    config.Load("ExampleXmlASCIIDriver.xml");
                    _driver = new RalsaRex.RCF.Drivers.XmlASCIIDriver(_port, _radioState, config);
                    break;
                case Drivers.PttRadio:
                    _driver = new RalsaRex.RCF.Drivers.Radio.SimplePttRadio(_port, _radioState);
                    break;
                case Drivers.Elecraft_K3:
                case Drivers.Elecraft_KX3:
                case Drivers.Elecraft_KX2:
                case Drivers.Elecraft_K2:
                    _driver = new RalsaRex.RCF.Drivers.Radio.Elecraft.K3(_port, _radioState);
                    break;
                case Drivers.Elecraft_K3Term:
                    _driver = new RalsaRex.RCF.Drivers.Radio.Elecraft.K3Terminal(_port, _radioState);
                    break;
                case Drivers.Flex_PowerSdr:
                    _driver = new RalsaRex.RCF.Drivers.Radio.Flex.PowerSdr(_port, _radioState);
                    break;
                case Drivers.Icom:
                case Drivers.Icom_706_58:
                case Drivers.Icom_706MKII_48:
                case Drivers.Icom_706MKIIG_4E:
                case Drivers.Icom_718_5E:
                case Drivers.Icom_735_04:
                case Drivers.Icom_737_3C:
                case Drivers.Icom_746_56:
                case Drivers.Icom_751A_1C:
                case Drivers.Icom_756_50:
                case Drivers.Icom_756PRO_5C:
                case Drivers.Icom_756PROII_64:
                case Drivers.Icom_756PROIII_6E:
                case Drivers.Icom_761_1E:
                case Drivers.Icom_765_2C:
                case Drivers.Icom_7000_70:
                case Drivers.Icom_7100_88:
                case Drivers.Icom_7200_76:
                case Drivers.Icom_7300_94:
                case Drivers.Icom_7400_66:
                case Drivers.Icom_746PRO_66:
                case Drivers.Icom_7600_7A:
                case Drivers.Icom_7700_74:
                case Drivers.Icom_7800_6A:
                case Drivers.Icom_7850_8E:
                case Drivers.Icom_910_60:
                case Drivers.Icom_9100_7C:
                case Drivers.Icom_738_44:
                case Drivers.Icom_7410_80:
                case Drivers.Icom_775_46:
                case Drivers.Icom_781_26:
                    _driver = new RalsaRex.RCF.Drivers.Radio.Icom.IcomUniversal(_port, _radioState);
                    break;
                case Drivers.Dummy:
                default:
                    _driver = new RalsaRex.RCF.Drivers.Radio.Dummy(_port, _radioState);
                    break;
            }

            if (_driver != null)
            {
                // Hooks the new driver's KillTx so that a fault the driver reports unkeys the
                // radio through this class.
                _driver.KillTx += KillTx;
            }

            return _driver != null;
        }

        public event EventHandler UnkeyOnFault;

        /// <summary>
        /// Runs on a thread-pool thread, so the driver call that raised KillTx returns at once. It
        /// stops CW, drops TX and then raises UnkeyOnFault with the driver's sender. Both calls use
        /// the normal routing, so with serial CW off "{KILL}" is passed to the driver as a CW
        /// message.
        /// </summary>
        private void KillTx(object o, EventArgs e)
        {
            ThreadPool.QueueUserWorkItem(a =>
            {
                this.SetMessage("CW", "{KILL}");
                this.SetButton("TX", "0");
                UnkeyOnFault?.Invoke(o, EventArgs.Empty);
            });
        }
    }
}
