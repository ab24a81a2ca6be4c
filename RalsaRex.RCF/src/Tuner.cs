/*
 * Wraps one antenna tuner the same way Radio wraps a radio, with fewer operations. LoadDriver
 * picks a driver by enum, Connect and Disconnect go through that driver, and button and dropdown
 * changes are forwarded to it. The TunerState passed in is also given to the driver and holds the
 * config and the control values.
 */
using RalsaRex.RCF.Drivers.Tuner;
using System;
using System.Windows.Forms;
using System.Xml;

namespace RalsaRex.RCF
{
    public class Tuner : ITuner
    {
        public TunerConfig GetConfig()
        {
            return _state.GetConfig();
        }
        /// <summary>
        /// Replaces the state's config with a new TunerConfig; nothing is re-read here, unlike
        /// Radio.SetConfig.
        /// </summary>
        public void SetConfig(XmlElement config)
        {
            _state.SetConfig(config);
        }
        public Tuner(ComPort port, TunerState state)
        {
            this._port = port;
            this._state = state;
        }

        public bool IsConnected()
        {
            if (_driver != null)
                return _driver.IsConnected();
            else return false;
        }

        public bool IsDataFlowing()
        {
            if (_driver != null)
                return _driver.IsDataFlowing();
            else return false;
        }

        private bool IsDriverReady()
        {
            return _driver != null;
        }

        /// <summary>
        /// LoadDriver must run first. Without a driver this returns false and hands back a new
        /// Exception instead of throwing.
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
                ex = new Exception("Tuner driver was not loaded before calling connect.");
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

        public ITunerState TunerState()
        {

            return _state;
        }

        /// <summary>
        /// Unlike Radio, SetButton and SetDropdown do nothing when no driver is loaded.
        /// </summary>
        public void SetButton(string name, string value)
        {
            if (_driver != null)
                _driver.SetButton(name, value);
        }

        public void SetDropdown(string name, string value)
        {
            if (_driver != null)
                _driver.SetDropdown(name, value);
        }

        ComPort _port;
        ITunerDriver _driver;
        TunerState _state;

        public enum Drivers { Dummy = 0, KAT500 = 1 };
        /// <summary>
        /// Follows the same rules as Radio.GetDriverFromId: a null or unknown name gives Dummy,
        /// while a numeric string parses even if it is not declared.
        /// </summary>
        public static Drivers GetDriverFromId(string id)
        {
            try
            {
                return (Drivers)Enum.Parse(typeof(Drivers), id);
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
        /// Dummy and any undeclared value build a Dummy driver and return true. KAT500 returns
        /// false and leaves _driver unchanged, so any previously loaded driver stays in place, or
        /// none on a first call.
        /// </summary>
        public bool LoadDriver(Drivers driver)
        {
            switch (driver)
            {
                case Drivers.Dummy:
                default:
                    _driver = new RalsaRex.RCF.Drivers.Tuner.Dummy(_port, _state);
                    break;
                case Drivers.KAT500:
                    return false;
            }
            return true;
        }
    }
}
