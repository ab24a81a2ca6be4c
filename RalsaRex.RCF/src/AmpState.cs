/*
 * Keeps what is known about an amplifier as eight string maps, plus a name, a fault text and a
 * config. The setters are how values come in, and the getters are how the application reads them
 * back. NewMap links each map to its own change event, so a write to a map goes straight out to
 * subscribers. The event's sender is the name/value pair. Frequency is never stored and is only
 * passed on through FrequencyChanged. StateReady is raised on the first SetStateReady call only.
 * The plural getters return the known names as one comma-joined string.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Xml;

namespace RalsaRex.RCF
{
    /// <summary>
    /// The amplifier's state as the application sees it. Change events carry a KeyValuePair of
    /// name and value; Fault carries the fault text and FrequencyChanged the Hz text.
    /// </summary>
    public interface IAmpState
    {
        event EventHandler Info;
        event EventHandler Warn;
        event EventHandler Error;
        event EventHandler Fault;
        event EventHandler StateReady;
        event EventHandler FrequencyChanged;
        event EventHandler ButtonChanged;
        event EventHandler DropdownChanged;
        event EventHandler ListChanged;
        event EventHandler SliderChanged;
        event EventHandler RangeChanged;
        event EventHandler MeterChanged;
        event EventHandler MessageChanged;
        event EventHandler StatusChanged;

        string GetName();
        string GetFault();
        string GetButtons();
        string GetButton(string name);
        string GetDropdowns();
        string GetDropdown(string name);
        string GetDropdownList(string name);
        string GetSliders();
        string GetSlider(string name);
        string GetSliderRange(string name);
        string GetMeters();
        string GetMeter(string name);
        string GetStatuses();
        string GetStatus(string name);
    }

    /// <summary>
    /// Holds the amplifier's named controls as string maps, like TunerState, and raises an event
    /// on every set.
    /// </summary>
    public class AmpState : IAmpState
    {
        private string _name = "Amp";
        private string _drivername = "Amp";
        private string _driverver = "0.0";
        private string _fault = "";
        /// <summary>
        /// Null until SetConfig is called; GetConfig returns it as it is, so callers must handle
        /// null before the config arrives.
        /// </summary>
        private AmpConfig _config;
        private bool _isStateReady;

        public event EventHandler Info;
        public event EventHandler Warn;
        public event EventHandler Error;
        public event EventHandler Fault;
        public event EventHandler StateReady;
        public event EventHandler FrequencyChanged;
        public event EventHandler ButtonChanged;
        public event EventHandler DropdownChanged;
        public event EventHandler ListChanged;
        public event EventHandler SliderChanged;
        public event EventHandler RangeChanged;
        public event EventHandler MeterChanged;
        public event EventHandler MessageChanged;
        public event EventHandler StatusChanged;

        /// <summary>
        /// Each map raises its own event. lists holds a dropdown's choices and ranges holds a
        /// slider's range, read back by GetDropdownList and GetSliderRange.
        /// </summary>
        private ObservableDictionary<string, string> buttons;
        private ObservableDictionary<string, string> dropdowns;
        private ObservableDictionary<string, string> lists;
        private ObservableDictionary<string, string> sliders;
        private ObservableDictionary<string, string> ranges;
        private ObservableDictionary<string, string> meters;
        private ObservableDictionary<string, string> messages;
        private ObservableDictionary<string, string> statuses;

        public AmpState()
        {
            // NewMap is static and cannot reach the events itself, so each lambda reads the event
            // field when a change happens. Handlers subscribed after construction are therefore
            // still called.
            buttons = NewMap(() => ButtonChanged);
            dropdowns = NewMap(() => DropdownChanged);
            lists = NewMap(() => ListChanged);
            sliders = NewMap(() => SliderChanged);
            ranges = NewMap(() => RangeChanged);
            meters = NewMap(() => MeterChanged);
            messages = NewMap(() => MessageChanged);
            statuses = NewMap(() => StatusChanged);
        }

        /// <summary>
        /// Each change of the map raises the event that the getter returns at that moment, with
        /// the key/value pair as sender.
        /// </summary>
        private static ObservableDictionary<string, string> NewMap(Func<EventHandler> handler)
        {
            var map = new ObservableDictionary<string, string>();
            map.CollectionChanged += new NotifyCollectionChangedEventHandler((s, e) =>
            {
                foreach (KeyValuePair<string, string> item in e.NewItems)
                {
                    // handler() is called for each item, so the subscriber list current at that
                    // moment is used. When nobody is subscribed the event is null and ?. skips it.
                    handler()?.Invoke(item, EventArgs.Empty);
                }
            });
            return map;
        }

        public AmpConfig GetConfig()
        {
            return _config;
        }

        public void SetConfig(XmlElement config)
        {
            _config = new AmpConfig(config);
        }

        public string GetName() => _name;
        public void SetName(string name) { _name = name; }
        public void SetFullName(string name) { _drivername = name; }
        public void SetVersion(string ver) { _driverver = ver; }

        public bool IsStateReady()
        {
            return _isStateReady;
        }

        /// <summary>
        /// Raises StateReady once only.
        /// </summary>
        public void SetStateReady()
        {
            if (!_isStateReady)
            {
                // Nothing in this class clears the flag, so IsStateReady stays true and later
                // calls do nothing.
                _isStateReady = true;
                // The sender is null; subscribers get no state object with it.
                StateReady?.Invoke(null, EventArgs.Empty);
            }
        }

        public string GetFault() => _fault;

        public void SetFault(string value)
        {
            _fault = value;
            // The value is stored before the event is raised, so a handler that calls GetFault
            // already sees the new text.
            Fault?.Invoke(value, EventArgs.Empty);
        }

        public void SetFrequency(string value)
        {
            // The Hz text is not kept, so a subscriber that arrives later cannot read the current
            // frequency back.
            FrequencyChanged?.Invoke(value, EventArgs.Empty);
        }

        private static string Names(ObservableDictionary<string, string> map)
        {
            // Keys A and B give "A,B", in the map's key order; an empty map gives an empty string.
            return String.Join(",", map.Keys);
        }

        private static string Get(ObservableDictionary<string, string> map, string name)
        {
            // An unknown name gives null rather than throwing, so every caller of the singular
            // getters must expect null.
            if (map.ContainsKey(name))
                return map[name];
            return null;
        }

        public string GetButtons() => Names(buttons);
        public string GetDropdowns() => Names(dropdowns);
        public string GetSliders() => Names(sliders);
        public string GetMeters() => Names(meters);
        public string GetStatuses() => Names(statuses);

        public string GetButton(string name) => Get(buttons, name);
        public string GetDropdown(string name) => Get(dropdowns, name);
        public string GetDropdownList(string name) => Get(lists, name);
        public string GetSlider(string name) => Get(sliders, name);
        public string GetSliderRange(string name) => Get(ranges, name);
        public string GetMeter(string name) => Get(meters, name);
        public string GetStatus(string name) => Get(statuses, name);

        /// <summary>
        /// The reading is the first comma field: "12,900,0 W" gives "12".
        /// </summary>
        public string GetMeterValue(string name) => Get(meters, name)?.Split(',')[0];

        /// <summary>
        /// Assigning through the indexer adds a new name or overwrites an old one. This class never
        /// removes names, so the set of names only grows.
        /// </summary>
        public void SetButton(string name, string value) { buttons[name] = value; }
        public void SetDropdown(string name, string value) { dropdowns[name] = value; }
        public void SetDropdownList(string name, string value) { lists[name] = value; }
        public void SetSlider(string name, string value) { sliders[name] = value; }
        public void SetRange(string name, string value) { ranges[name] = value; }
        public void SetMeter(string name, string value) { meters[name] = value; }
        /// <summary>
        /// Messages have no getter here, so MessageChanged is the only way they reach the
        /// application.
        /// </summary>
        public void SetMessage(string name, string value) { messages[name] = value; }
        public void SetStatus(string name, string value) { statuses[name] = value; }
    }
}
