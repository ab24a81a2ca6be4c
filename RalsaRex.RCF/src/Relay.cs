/*
 * Relay follows the same pattern for a relay board. A driver chosen by LoadDriver is given the
 * port and a shared RelayState, and callers read state and send button commands through the Relay.
 * RelayConfig reads name, type, port, baud rate, relay count, custom names and mutual-exclusion
 * settings as raw text from an XML element. RelayState adds a naming layer on top. Buttons are
 * stored under their driver names, but they can be looked up, set and reported under custom names
 * registered with SetCustomButtonName.
 */
using RalsaRex.RCF.Drivers.Relay;
using System;
using System.IO.Ports;
using System.Reflection.Emit;
using System.Runtime.Remoting.Contexts;
using System.Windows;
using System.Xml;

namespace RalsaRex.RCF
{
	public class Relay : IRelay
	{
		IComPort _port;
		/// <summary>
		/// Null until LoadDriver assigns a driver; Connect, Disconnect, SetButton and the status
		/// queries check it first.
		/// </summary>
		IRelayDriver _driver;
		RelayState _state;

		public RelayConfig GetConfig()
		{
			return _state.GetConfig();
		}
		public void SetConfig(XmlElement config)
		{
			_state.SetConfig(config);
		}

		public Relay(IComPort port, RelayState state)
		{
			_port = port;
			_state = state;
		}

		public bool IsConnected()
		{
			return (_driver != null) && _driver.IsConnected();
		}

		public bool IsDataFlowing()
		{
			return (_driver != null) && _driver.IsDataFlowing();
		}

		bool IsDriverReady()
		{
			return ((_driver != null));
		}

		/// <summary>
		/// Failures come back through the out parameter: the driver's exception, a new one when no
		/// driver is loaded, or null on success.
		/// </summary>
		public bool Connect(string port, int baud, out Exception ex)
		{
			if (IsDriverReady())
			{
				Exception anEx;
				if (!_driver.Connect(port, baud, out anEx))
				{
					ex = anEx;
					return false;
				}
				ex = null;
				return true;
			}
			else
			{
				ex = new Exception(
					"Relay driver was not loaded before calling connect."
				);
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
		public IRelayState RelayState()
		{
			return _state;
		}

		/// <summary>
		/// Dropped silently when no driver has been loaded.
		/// </summary>
		public void SetButton(string name, string value)
		{
			if (_driver != null)
			{
				_driver.SetButton(name, value);
			}
		}

		/// <summary>
		/// GetDriverFromId(int) accepts exactly these values, 0 to 6, and maps anything else to
		/// Dummy.
		/// </summary>
		public enum Drivers
		{
			Dummy = 0,
			ADR2200 = 1,
			KMTRONIC = 2,
			KMTRONIC_IND = 3,
			COMSWITCH = 4,
			COMSWITCH_B = 5,
			EDC_SC2R = 6
		}

		/// <summary>
		/// Case-sensitive name parse. "KMTRONIC" gives KMTRONIC, while null, empty or unknown names
		/// fall back to Dummy.
		/// </summary>
		public static Drivers GetDriverFromId(string id)
		{
			try
			{
				return (Drivers)Enum.Parse(typeof(Drivers), id);
			}
			catch (ArgumentNullException ane)
			{
				return Drivers.Dummy;
			}
			catch (ArgumentException ane)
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
			return Drivers.Dummy;
		}

		public static string[] DriverList
		{
			get
			{
				return Extensions.EnumToStringArray(typeof(Drivers));
			}
		}


		/// <summary>
		/// Only the Dummy branch, which also catches undefined values, assigns a driver. The return
		/// value tells the caller whether the chosen type was accepted.
		/// </summary>
		public bool LoadDriver(Drivers driver)
		{
			switch (driver)
			{
				case Drivers.ADR2200:
					return false;
				case Drivers.KMTRONIC:
				case Drivers.KMTRONIC_IND:
					return true;
				case Drivers.COMSWITCH:
				case Drivers.COMSWITCH_B:
					return false;
				case Drivers.EDC_SC2R:
					return false;
				case Drivers.Dummy:
				default:
					_driver = new Dummy(_port, _state);
					return true;
			}
		}
	}

	public class RelayConfig
	{
		XmlElement _config;

		public RelayConfig(XmlElement config)
		{
			_config = config;
		}

		public string DeviceName
		{
			get
			{
				if (!((XmlNode)_config["Name"]).IsEmpty())
				{
					return _config["Name"]?.InnerText;
				}
				return "";
			}
		}

		/// <summary>
		/// A missing Type element passes null and so yields Dummy.
		/// </summary>
		public Relay.Drivers Driver
		{
			get { return Relay.GetDriverFromId(_config["Type"]?.InnerText.ToString()); }
		}

		public string Type
		{
			get { return _config["Type"]?.InnerText; }
		}

		public string Port
		{
			get { return _config["Port"]?.InnerText; }
		}

		public string Baudrate
		{
			get { return _config["Baudrate"]?.InnerText; }
		}

		/// <summary>
		/// These three settings are returned as raw text; splitting or parsing them is left to the
		/// caller.
		/// </summary>
		public string RelayCount
		{
			get { return _config["RelayCount"]?.InnerText; }
		}

		public string CustomNames
		{
			get { return _config["CustomNames"]?.InnerText; }
		}

		public string MutuallyExclusive
		{
			get { return _config["MutuallyExclusive"]?.InnerText; }
		}
	}

	/// <summary>
	/// Besides the button dictionary, keeps a custom-name map and a list of mutually exclusive
	/// buttons, and translates names in both directions when buttons are read, set or reported.
	/// </summary>
	public class RelayState : IRelayState
	{
		public event EventHandler Info;
		public event EventHandler Warn;
		public event EventHandler Error;
		public event EventHandler Fault;
		public event EventHandler StateReady;
		public event EventHandler ButtonChanged;

		ObservableDictionary<string, string> buttons;

		public string GetName()
		{
			return _name;
		}

		public string GetFullName()
		{
			return _drivername;
		}

		public string GetVersion()
		{
			return _driverver;
		}

		public void SetName(string name)
		{
			_name = name;
		}

		public void SetFullName(string name)
		{
			_drivername = name;
		}

		public void SetVersion(string ver)
		{
			_driverver = ver;
		}

		private RelayConfig _config;
		public RelayConfig GetConfig()
		{
			return _config;
		}
		public void SetConfig(XmlElement config)
		{
			_config = new RelayConfig(config);
		}
		string _name = "Relay";
		string _drivername = "Relay";
		string _driverver = "0.0";

		/// <summary>
		/// Maps driver button name to display name. SetCustomButtonName writes to it, and
		/// CustomNameToButtonName searches it by value.
		/// </summary>
		System.Collections.Generic.Dictionary<string, string> customNameMap = new System.Collections.Generic.Dictionary<string, string>();
		/// <summary>
		/// Entries are appended by SetMutuallyExclusive and never removed, so repeated calls
		/// accumulate.
		/// </summary>
		System.Collections.Generic.List<string> exclusive = new System.Collections.Generic.List<string>();

		bool _isStateReady;

		public RelayState()
		{
			buttons = new ObservableDictionary<string, string>();
			buttons.CollectionChanged += buttons_CollectionChanged;
		}

		/// <summary>
		/// Rewrites each new pair's key to its custom name before raising ButtonChanged, so
		/// subscribers see "Antenna A" rather than "R1" when that mapping exists.
		/// </summary>
		void buttons_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			foreach (System.Collections.Generic.KeyValuePair<string, string> item in e.NewItems)
			{
				System.Collections.Generic.KeyValuePair<string, string> customItem = new System.Collections.Generic.KeyValuePair<string, string>(GetCustomButtonName(item.Key), item.Value);
				ButtonChanged?.Invoke(customItem, EventArgs.Empty);
			}
		}
		public void SetInfo(string value)
		{
			if (Info != null)
			{
				Info(value, EventArgs.Empty);
			}
		}

		public void SetWarn(string value)
		{
			if (Warn != null)
			{
				Warn(value, EventArgs.Empty);
			}
		}

		public void SetError(string value)
		{
			if (Error != null)
			{
				Error(value, EventArgs.Empty);
			}
		}

		public void ShowMessage(string data, int seconds)
		{
		}

		public bool IsStateReady()
		{
			return _isStateReady;
		}

		public void SetStateReady()
		{
			if (!_isStateReady)
			{
				_isStateReady = true;
				if (StateReady != null) StateReady(null, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Splits a comma list, skips items rejected by IsEmpty, and translates each custom name
		/// back to its button name before appending it. For example, "Antenna A,,Antenna B" with
		/// both names registered adds their two button names.
		/// </summary>
		public void SetMutuallyExclusive(string csv)
		{
			foreach (string item in csv.Split(','))
			{
				if (!item.IsEmpty())
				{
					string button = CustomNameToButtonName(item);
					if (button.IsEmpty())
					{
						button = item;
					}
					exclusive.Add(button);
				}
			}
		}

		public string[] GetMutuallyExclusive()
		{
			return exclusive.ToArray();
		}

		public void SetCustomButtonName(string button, string name)
		{
			customNameMap[button] = name;
		}

		/// <summary>
		/// Falls back to the raw button name, so unmapped buttons report under their own names.
		/// </summary>
		public string GetCustomButtonName(string button)
		{
			if (customNameMap.ContainsKey(button))
			{
				return customNameMap[button];
			}
			else
			{
				return button;
			}
		}

		/// <summary>
		/// Reverse lookup that walks every mapping. If two buttons share a display name, the first
		/// one enumerated wins; null means no match.
		/// </summary>
		public string CustomNameToButtonName(string customName)
		{
			foreach (System.Collections.Generic.KeyValuePair<string, string> kv in customNameMap)
			{
				if (kv.Value == customName)
				{
					return kv.Key;
				}
			}
			return null;
		}

		/// <summary>
		/// Reports custom names where they exist, for example "Antenna A,R2" when only R1 is
		/// mapped.
		/// </summary>
		public string GetButtons()
		{
			System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
			foreach (var pair in buttons)
			{
				list.Add(GetCustomButtonName(pair.Key));
			}
			return string.Join(",", list);
		}

		/// <summary>
		/// Accepts either a custom name or a raw button name. A custom name is translated first, so
		/// "Antenna A" finds the value stored under R1.
		/// </summary>
		public string GetButton(string name)
		{
			string buttonName = CustomNameToButtonName(name);
			if (buttonName != null)
			{
				name = buttonName;
			}
			if (buttons.ContainsKey(name))
			{
				return buttons[name];
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Stores under the raw button name, so the change handler can translate it back for
		/// ButtonChanged.
		/// </summary>
		public void SetButton(string name, string value)
		{
			string buttonName = CustomNameToButtonName(name);
			if (buttonName != null)
			{
				name = buttonName;
			}
			buttons[name] = value;
		}
	}
}
