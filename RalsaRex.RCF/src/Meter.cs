/*
 * Meter wraps a serial-port device behind a driver that can be swapped, and MeterState holds what
 * that driver reports. Callers read values from the state, while commands pass through the Meter
 * to the driver. LoadDriver must run before Connect. Until it does, the connection queries return
 * false and button or dropdown commands are dropped. MeterConfig reads the device's name, driver
 * type, port and baud rate from child elements of an XML element that the state keeps. MeterState
 * keeps four string dictionaries (buttons, dropdowns, lists, meters) and raises a matching event
 * for each new item a dictionary reports.
 */
using RalsaRex.RCF.Drivers.Meter;
using System;
using System.IO.Ports;
using System.Reflection.Emit;
using System.Runtime.Remoting.Contexts;
using System.Windows;
using System.Xml;

namespace RalsaRex.RCF
{
	public class Meter : IMeter
	{
		/// <summary>
		/// Handed to whichever driver LoadDriver creates; the Meter itself never reads or writes
		/// it.
		/// </summary>
		IComPort _port;
		/// <summary>
		/// Null until LoadDriver installs a driver; every method that forwards to the driver checks
		/// it first.
		/// </summary>
		IMeterDriver _driver;
		/// <summary>
		/// Passed to the driver created in LoadDriver and also holds the configuration, which
		/// GetConfig and SetConfig only pass through to.
		/// </summary>
		MeterState _state;

		/// <summary>
		/// Returns null until SetConfig has been called, because the state starts with no
		/// configuration.
		/// </summary>
		public MeterConfig GetConfig()
		{
			return _state.GetConfig();
		}
		public void SetConfig(XmlElement config)
		{
			_state.SetConfig(config);
		}

		public Meter(IComPort port, MeterState state)
		{
			_port = port;
			_state = state;
		}

		/// <summary>
		/// False whenever no driver is loaded, so the driver is only asked after LoadDriver has
		/// installed one.
		/// </summary>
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
		/// Reports failure through the out parameter instead of throwing: the driver's own
		/// exception when its Connect fails, a new exception when no driver is loaded, and null on
		/// success.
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
					"Meter driver was not loaded before calling connect."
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
		/// <summary>
		/// Returns the same state object given to the constructor, typed as its interface.
		/// </summary>
		public IMeterState MeterState()
		{
			return _state;
		}

		/// <summary>
		/// Ignored when no driver is loaded; otherwise the driver decides what the button does.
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

		/// <summary>
		/// GetDriverFromId(int) accepts only these numbers, so the values must stay in step with
		/// any stored numeric ids.
		/// </summary>
		public enum Drivers
		{
			Dummy = 0,
			W2 = 1,
			LP100A = 2
		}

		/// <summary>
		/// Enum.Parse is case-sensitive here. "W2" gives W2, while "w2", an empty string or null
		/// throws inside and falls back to Dummy.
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

		/// <summary>
		/// Example: 2 gives LP100A, while 3 or -1 is not defined and gives Dummy.
		/// </summary>
		public static Drivers GetDriverFromId(int id)
		{
			if (Enum.IsDefined(typeof(Drivers), id))
			{
				return (Drivers)id;
			}
			return Drivers.Dummy;
		}

		/// <summary>
		/// Rebuilt from the enum through the extension helper on every read.
		/// </summary>
		public static string[] DriverList
		{
			get
			{
				return Extensions.EnumToStringArray(typeof(Drivers));
			}
		}


		/// <summary>
		/// Only Dummy and undefined values create a driver and return true. W2 and LP100A return
		/// false without assigning _driver, so whatever was loaded before stays in place.
		/// </summary>
		public bool LoadDriver(Drivers driver)
		{
			switch (driver)
			{
				case Drivers.LP100A:
					return false;
				case Drivers.W2:
					return false;
				case Drivers.Dummy:
				default:
					_driver = new Dummy(_port, _state);
					return true;
			}
		}
	}

	/// <summary>
	/// Each property reads the wrapped XML element afresh on access. The object therefore reflects
	/// the element as it is when read, not when wrapped.
	/// </summary>
	public class MeterConfig
	{
		XmlElement _config;

		public MeterConfig(XmlElement config)
		{
			_config = config;
		}

		public string DeviceName
		{
			get {
				// When the Name element passes the IsEmpty extension check, an empty string is
				// returned instead of its text.
				if (!((XmlNode)_config["Name"]).IsEmpty())
				{
					return _config["Name"]?.InnerText;
				}
				return "";
			}
		}

		public Meter.Drivers Driver
		{
			// A missing Type element short-circuits the chain to null, which GetDriverFromId turns
			// into Dummy.
			get { return Meter.GetDriverFromId(_config["Type"]?.InnerText.ToString()); }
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
	}

	/// <summary>
	/// Holds the meter's display identity, its configuration and four observable name/value
	/// dictionaries, and relays messages and changes to subscribers as events.
	/// </summary>
	public class MeterState : IMeterState
	{
		public event EventHandler Info;
		public event EventHandler Warn;
		public event EventHandler Error;
		public event EventHandler Fault;
		public event EventHandler StateReady;
		public event EventHandler ButtonChanged;
		public event EventHandler DropdownChanged;
		public event EventHandler ListChanged;
		public event EventHandler MeterChanged;

		/// <summary>
		/// Each dictionary gets its own CollectionChanged handler in the constructor, which
		/// forwards new entries to the matching event.
		/// </summary>
		ObservableDictionary<string, string> buttons;
		ObservableDictionary<string, string> dropdowns;
		ObservableDictionary<string, string> lists;
		ObservableDictionary<string, string> meters;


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

		private MeterConfig _config;
		public MeterConfig GetConfig()
		{
			return _config;
		}
		public void SetConfig(XmlElement config)
		{
			_config = new MeterConfig(config);
		}
		/// <summary>
		/// Defaults stay in effect until SetName, SetFullName or SetVersion replace them.
		/// </summary>
		string _name = "Meter";
		string _drivername = "Meter";
		string _driverver = "0.0";


		/// <summary>
		/// Set once by SetStateReady and never cleared, so StateReady fires at most once per
		/// instance.
		/// </summary>
		bool _isStateReady;

		public MeterState()
		{
			buttons = new ObservableDictionary<string, string>();
			buttons.CollectionChanged += buttons_CollectionChanged;

			dropdowns = new ObservableDictionary<string, string>();
			dropdowns.CollectionChanged += dropdowns_CollectionChanged;

			lists = new ObservableDictionary<string, string>();
			lists.CollectionChanged += lists_CollectionChanged;
		
			meters = new ObservableDictionary<string, string>();
			meters.CollectionChanged += meters_CollectionChanged;
		}

		/// <summary>
		/// Each new key/value pair is passed as the event sender with empty args, so subscribers
		/// must cast the sender to KeyValuePair&lt;string, string&gt;.
		/// </summary>
		void buttons_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			foreach (System.Collections.Generic.KeyValuePair<string, string> item in e.NewItems)
			{
				if (ButtonChanged != null)
				{
					ButtonChanged(item, EventArgs.Empty);
				}
			}
		}

		void meters_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			foreach (System.Collections.Generic.KeyValuePair<string, string> item in e.NewItems)
			{
				if (MeterChanged != null)
				{
					MeterChanged(item, EventArgs.Empty);
				}
			}
		}

		void lists_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			foreach (System.Collections.Generic.KeyValuePair<string, string> item in e.NewItems)
			{
				if (ListChanged != null)
				{
					ListChanged(item, EventArgs.Empty);
				}
			}
		}

		void dropdowns_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			foreach (System.Collections.Generic.KeyValuePair<string, string> item in e.NewItems)
			{
				if (DropdownChanged != null)
				{
					DropdownChanged(item, EventArgs.Empty);
				}
			}
		}
		/// <summary>
		/// Info, Warn and Error pass the message text as the sender and do nothing without
		/// subscribers.
		/// </summary>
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

		public bool IsStateReady()
		{
			return _isStateReady;
		}

		/// <summary>
		/// The guard makes repeated calls do nothing after the first.
		/// </summary>
		public void SetStateReady()
		{
			if (!_isStateReady)
			{
				_isStateReady = true;
				if (StateReady != null) StateReady(null, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Joins button names with commas, for example "Mode,Power", or returns an empty string
		/// when there are no buttons.
		/// </summary>
		public string GetButtons()
		{
			System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
			foreach (var pair in buttons)
			{
				list.Add(pair.Key);
			}
			return string.Join(",", list);
		}


		public string GetDropdowns()
		{
			System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
			foreach (var pair in dropdowns)
			{
				list.Add(pair.Key);
			}
			return string.Join(",", list);
		}

		public string GetMeters()
		{
			System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
			foreach (var pair in meters)
			{
				list.Add(pair.Key);
			}
			return string.Join(",", list);
		}

		/// <summary>
		/// Unknown names give null rather than throwing.
		/// </summary>
		public string GetButton(string name)
		{
			if (buttons.ContainsKey(name))
			{
				return buttons[name];
			}
			else
			{
				return null;
			}
		}

		public string GetDropdown(string name)
		{
			if (dropdowns.ContainsKey(name))
			{
				return dropdowns[name];
			}
			else
			{
				return null;
			}
		}

		public string GetDropdownList(string name)
		{
			if (lists.ContainsKey(name))
			{
				return lists[name];
			}
			else
			{
				return null;
			}
		}

		public string GetMeter(string name)
		{
			if (meters.ContainsKey(name))
			{
				return meters[name];
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Takes the text before the first comma of the stored string, so "12.5,W" gives "12.5" and
		/// a value without a comma is returned whole.
		/// </summary>
		public string GetMeterValue(string name)
		{
			if (meters.ContainsKey(name))
			{
				return meters[name].Split(',')[0];
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// The indexer assignment replaces any existing value for the name instead of adding a
		/// second entry.
		/// </summary>
		public void SetButton(string name, string value)
		{
			buttons[name] = value;
		}

		public void SetDropdown(string name, string value)
		{
			dropdowns[name] = value;
		}

		public void SetList(string name, string value)
		{
			lists[name] = value;
		}

		public void SetMeter(string name, string value)
		{
			meters[name] = value;
		}
	}
}
