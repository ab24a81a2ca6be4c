/*
 * Rotator sits between callers and a rotator driver. It forwards bearing, elevation and button
 * commands, while RotatorState keeps the last reported angles, offsets and buttons. LoadDriver can
 * install DCU1 or Dummy, and Connect plus the status queries need a loaded driver. RotatorState
 * turns angle strings into integers and raises BearingChanged or ElevationChanged only when a
 * value actually changes. It also tracks movement with a timestamp that drives IsMoving, Started
 * and Stopped. RotatorConfig reads name, type, port, baud rate, offset and delay settings from
 * XML.
 */
using RalsaRex.RCF.Drivers.Rotator;
using System;
using System.IO.Ports;
using System.Reflection.Emit;
using System.Runtime.Remoting.Contexts;
using System.Windows;
using System.Xml;

namespace RalsaRex.RCF
{
	public class Rotator : IRotator
	{
		IComPort _port;
		/// <summary>
		/// Null until LoadDriver assigns DCU1 or Dummy.
		/// </summary>
		IRotatorDriver _driver;
		RotatorState _state;

		public RotatorConfig GetConfig()
		{
			return _state.GetConfig();
		}
		public void SetConfig(XmlElement config)
		{
			_state.SetConfig(config);
		}

		public Rotator(IComPort port, RotatorState state)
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
		/// Reports failure through the out parameter: the driver's exception, a new one when no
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
					"Rotator driver was not loaded before calling connect."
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
		public IRotatorState RotatorState()
		{
			return _state;
		}

		/// <summary>
		/// Unlike Connect, these three call the driver without a null check, so LoadDriver must
		/// have installed a driver first.
		/// </summary>
		public void SetElevation(string value)
		{
			_driver.SetElevation(value);
		}

		public void SetBearing(string value)
		{
			_driver.SetBearing(value);
		}

		public void SetButton(string name, string value)
		{
			_driver.SetButton(name, value);
		}

		/// <summary>
		/// GetDriverFromId(int) accepts only 0, 100, 110, 120 and 130; 105, for example, gives
		/// Dummy.
		/// </summary>
		public enum Drivers
		{
			Dummy = 0,
			DCU1 = 100,
			GS232AB = 110,
			AlphaSpidRAK = 120,
			RC2800 = 130
		}

		/// <summary>
		/// Case-sensitive name parse; null, empty or unknown names fall back to Dummy.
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
		/// DCU1, Dummy and undefined values create a driver and return true. The other types return
		/// false without replacing the current driver.
		/// </summary>
		public bool LoadDriver(Drivers driver)
		{
			switch (driver)
			{
				case Drivers.DCU1:
					_driver = new DCU1(_port, _state);
					return true;
				case Drivers.GS232AB:
					return false;
				case Drivers.AlphaSpidRAK:
					return false;
				case Drivers.RC2800:
					return false;
				case Drivers.Dummy:
				default:
					_driver = new Dummy(_port, _state);
					return true;
			}
		}
	}

	public class RotatorConfig
	{
		XmlElement _config;

		public RotatorConfig(XmlElement config)
		{
			_config = config;
		}

		public string DeviceName
		{
			get {
				if (!((XmlNode)_config["Name"]).IsEmpty())
				{
					return _config["Name"]?.InnerText;
				}
				return "";
			}
		}

		public Rotator.Drivers Driver
		{
			get { return Rotator.GetDriverFromId(_config["Type"]?.InnerText.ToString()); }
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

		public string Offset
		{
			get { return _config["Offset"]?.InnerText; }
		}

		/// <summary>
		/// Exposed as SetIntervalDelay but read from the Delay element.
		/// </summary>
		public string SetIntervalDelay
		{
			get { return _config["Delay"]?.InnerText; }
		}
	}

	public class RotatorState : IRotatorState
	{
		public event EventHandler Info;
		public event EventHandler Warn;
		public event EventHandler Error;
		public event EventHandler Fault;
		public event EventHandler StateReady;
		public event EventHandler Started;
		public event EventHandler ElevationChanged;
		public event EventHandler BearingChanged;
		public event EventHandler Stopped;
		public event EventHandler ButtonChanged;

		/// <summary>
		/// Offsets are stored apart from the reported bearing and elevation; nothing in this class
		/// combines them.
		/// </summary>
		private int _offsetBearing;
		private int _offsetElevation;
		private int _bearing;
		private int _elevation;

		ObservableDictionary<string, string> buttons;

		private RotatorConfig _config;
		public RotatorConfig GetConfig()
		{
			return _config;
		}
		public void SetConfig(XmlElement config)
		{
			_config = new RotatorConfig(config);
		}

		string _name = "Rotator";
		string _drivername = "Rotator";
		string _driverver = "0.0";
		/// <summary>
		/// Starts at 15 and is only stored and returned here.
		/// </summary>
		private int _bearingMovementTolerance = 15;

		/// <summary>
		/// MinValue means not moving; any other value is the time of the last SetMoving call.
		/// </summary>
		System.DateTime _movementLastObserved = System.DateTime.MinValue;
		bool _isStateReady;

		public RotatorState()
		{
			buttons = new ObservableDictionary<string, string>();
			buttons.CollectionChanged += buttons_CollectionChanged;
		}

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

		/// <summary>
		/// True for five seconds after the last SetMoving. After SetStopped, the MinValue timestamp
		/// makes the gap enormous, so the result is false.
		/// </summary>
		public bool IsMoving()
		{
			return (System.DateTime.Now - _movementLastObserved).TotalSeconds < 5;
		}

		public System.DateTime MovementLastObserved
		{
			get { return _movementLastObserved; }
		}

		/// <summary>
		/// Started fires only on the change from stopped to moving. Later calls just refresh the
		/// timestamp and keep IsMoving true.
		/// </summary>
		public void SetMoving()
		{
			if (_movementLastObserved == System.DateTime.MinValue)
			{
				_movementLastObserved = System.DateTime.Now;
				Started?.Invoke(true, EventArgs.Empty);
			}
			else
			{
				_movementLastObserved = System.DateTime.Now;
			}
		}

		/// <summary>
		/// Stopped fires only while movement is being tracked, so calling it again raises nothing.
		/// </summary>
		public void SetStopped()
		{
			if (_movementLastObserved != System.DateTime.MinValue)
			{
				_movementLastObserved = System.DateTime.MinValue;
				Stopped?.Invoke(true, EventArgs.Empty);
			}
		}

		public int GetElevation()
		{
			return _elevation;
		}

		public int GetElevationOffset()
		{
			return _offsetElevation;
		}

		public int GetBearing()
		{
			return _bearing;
		}

		public int GetBearingOffset()
		{
			return _offsetBearing;
		}

		/// <summary>
		/// Comma-joined button names, or an empty string when no buttons are stored.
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

		public int GetBearingMovementTolerance()
		{
			return _bearingMovementTolerance;
		}

		public void SetBearingMovementTolerance(int t)
		{
			_bearingMovementTolerance = t;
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

		public void SetInfo(string value)
		{
			Info?.Invoke(value, EventArgs.Empty);
		}

		public void SetWarn(string value)
		{
			Warn?.Invoke(value, EventArgs.Empty);
		}

		public void SetError(string value)
		{
			Error?.Invoke(value, EventArgs.Empty);
		}

		public bool IsStateReady() { return _isStateReady; }
		public void SetStateReady()
		{
			if (!_isStateReady)
			{
				_isStateReady = true;
				StateReady?.Invoke(null, EventArgs.Empty);
			}
		}
		/// <summary>
		/// Parsed with the ToInt extension; offset changes raise no event.
		/// </summary>
		public void SetElevationOffset(string value)
		{
			int angle = value.ToInt();
			if (angle != _offsetElevation)
			{
				_offsetElevation = angle;
			}
		}

		public void SetBearingOffset(string value)
		{
			int angle = value.ToInt();
			if (angle != _offsetBearing)
			{
				_offsetBearing = angle;
			}
		}

		/// <summary>
		/// Example: "90" after 45 stores 90 and raises BearingChanged with 90 as the sender, while
		/// a second "90" raises nothing.
		/// </summary>
		public void SetBearing(string value)
		{
			int angle = value.ToInt();
			if (angle != _bearing)
			{
				_bearing = angle;
				BearingChanged?.Invoke(_bearing, EventArgs.Empty);
			}
		}

		public void SetElevation(string value)
		{
			int angle = value.ToInt();
			if (angle != _elevation)
			{
				_elevation = angle;
				ElevationChanged?.Invoke(_elevation, EventArgs.Empty);
			}
		}

        /// <summary>
        /// The Start and Stop names also drive movement tracking before the value is stored; other
        /// names are only stored.
        /// </summary>
        public void SetButton(string name, string value)
        {
			if (name == "Start")
			{
				SetMoving();
			} else if (name == "Stop")
			{
				SetStopped();
			}
            buttons[name] = value;
        }
    }
}
