/*
 * Wraps a selectable amplifier driver behind IAmp. Callers pick a Drivers value, LoadDriver builds
 * the driver over the shared port and AmpState, and Connect, Disconnect and the Set methods
 * forward to it. Until a driver is loaded, status queries report false and control calls do
 * nothing. Configuration reads and writes go straight to the AmpState, whether or not a driver is
 * loaded.
 */
using System;

namespace RalsaRex.RCF
{
    public class Amp : IAmp
    {
        private IComPort _port;
        private IAmpDriver _driver; // the active driver instance
        private AmpState _state;

        public AmpConfig GetConfig()
        {
            return _state.GetConfig();
        }

        public void SetConfig(System.Xml.XmlElement config)
        {
            _state.SetConfig(config);
        }

        public Amp(IComPort port, AmpState state)
        {
            _port = port;
            _state = state;
        }

        /// <summary>
        /// Both status checks report false rather than throwing when no driver has been loaded.
        /// </summary>
        public bool IsConnected() => _driver != null && _driver.IsConnected();

        public bool IsDataFlowing() => _driver != null && _driver.IsDataFlowing();

        private bool IsDriverReady()
        {
            return _driver != null ? true : false;
        }

        /// <summary>
        /// LoadDriver must run first, or this returns false with a newly created exception. When
        /// the driver connects, ex is cleared; when it fails, ex keeps whatever the driver
        /// returned.
        /// </summary>
        public bool Connect(string port, int baud, out Exception ex)
        {
            if (IsDriverReady())
            {
                if (_driver.Connect(port, baud, out ex))
                {
                    ex = null;
                    return true;
                }
                return false;
            }
            ex = new Exception("Amp driver was not loaded before calling connect.");
            return false;
        }

        public void Disconnect()
        {
            if (IsDriverReady())
            {
                _driver.Disconnect();
            }
        }

        public IAmpState AmpState()
        {
            return (IAmpState)_state;
        }

        /// <summary>
        /// SetButton, SetDropdown and SetSlider drop the request when no driver is loaded.
        /// </summary>
        public void SetButton(string name, string value)
        {
            if (_driver != null)
            {
                _driver.SetButton(name, value);
            }
        }

        public void SetDropdown(string name, string value)
        {
            if (_driver != null)
            {
                _driver.SetDropdown(name, value);
            }
        }

        public void SetSlider(string name, string value)
        {
            if (_driver != null)
            {
                _driver.SetSlider(name, value);
            }
        }

        public enum Drivers
        {
            Dummy, // 0
            ALPHA87, // 1
            ACOM2000, // 2
            EXPERT2K, // 3
            KPA500, // 4
        }

        /// <summary>
        /// Accepts a member name, matched case-sensitively, or a numeric string. Null, empty or
        /// unknown names fall back to Dummy, so "KPA500" gives KPA500 while "kpa500" gives Dummy.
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
            // Undefined numbers fall back to Dummy: 4 gives KPA500, while 7 gives Dummy.
            return Enum.IsDefined(typeof(Drivers), id) ? (Drivers)id : Drivers.Dummy;
        }

        public static string[] DriverList
        {
            get
            {
                return Extensions.EnumToStringArray(typeof(Drivers));
            }
        }

        public bool LoadDriver(Drivers driver)
        {
            switch (driver)
            {
                case Drivers.ALPHA87:
                    return false;
                case Drivers.ACOM2000:
                    return false;
                case Drivers.EXPERT2K:
                    return false;
                case Drivers.KPA500:
                    return false;
                case Drivers.Dummy:
                // Dummy and any unlisted value build a Dummy driver over this amp's port and
                // state, replacing the current driver.
                default:
                    _driver = new RalsaRex.RCF.Drivers.Amp.Dummy(_port, _state);
                    return true;
            }
        }
    }
}
