/*
 * Holds a tuner's live state: name and version strings, the config, and four string maps for
 * buttons, dropdowns, dropdown lists and meters. Writes go into the observable maps. Their change
 * notifications are raised as ButtonChanged, DropdownChanged, ListChanged and MeterChanged, each
 * with the changed key/value pair as sender. Info, Warn and Error pass the message text as sender,
 * and StateReady fires on the first SetStateReady call. Readers get null for any name not present.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Xml;

namespace RalsaRex.RCF
{
    public class TunerState : ITunerState
    {
        /// <summary>
        /// Defaults that remain until the setters below replace them.
        /// </summary>
        private string _name = "Tuner";
        private string _drivername = "Tuner";
        private string _driverver = "0.0";

        public event EventHandler Info;
        public event EventHandler Warn;
        public event EventHandler Error;
        public event EventHandler Fault;
        public event EventHandler StateReady;
        public event EventHandler ButtonChanged;
        public event EventHandler DropdownChanged;
        public event EventHandler ListChanged;
        public event EventHandler MeterChanged;

        public string GetName() => _name;
        public string GetFullName() => _drivername;
        public string GetVersion() => _driverver;

        public void SetName(string name) { _name = name; }
        public void SetFullName(string name) { _drivername = name; }
        public void SetVersion(string ver) { _driverver = ver; }

        public TunerConfig GetConfig()
        {
            return this._config;
        }

        /// <summary>
        /// Wraps the element in a new TunerConfig; GetConfig returns null until this is called.
        /// </summary>
        public void SetConfig(XmlElement config)
        {
            this._config = new TunerConfig(config);
        }

        private ObservableDictionary<string, string> buttons;
        private ObservableDictionary<string, string> dropdowns;
        private ObservableDictionary<string, string> lists;
        private ObservableDictionary<string, string> meters;
        private TunerConfig _config;
        private bool _isStateReady;

        /// <summary>
        /// Each map's handler is attached here, before any write, so later writes go through the
        /// handlers.
        /// </summary>
        public TunerState()
        {
            this.buttons = new ObservableDictionary<string, string>();
            this.buttons.CollectionChanged += new
                NotifyCollectionChangedEventHandler(buttons_CollectionChanged);

            this.dropdowns = new ObservableDictionary<string, string>();
            this.dropdowns.CollectionChanged += new
                NotifyCollectionChangedEventHandler(dropdowns_CollectionChanged);

            this.lists = new ObservableDictionary<string, string>();
            this.lists.CollectionChanged += new
                NotifyCollectionChangedEventHandler(lists_CollectionChanged);

            this.meters = new ObservableDictionary<string, string>();
            this.meters.CollectionChanged += new
                NotifyCollectionChangedEventHandler(meters_CollectionChanged);
        }

        /// <summary>
        /// Raises one ButtonChanged per entry in NewItems, with the KeyValuePair as sender, so
        /// listeners read the name and value from the sender. The other three handlers work the
        /// same way for their own events.
        /// </summary>
        private void buttons_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (KeyValuePair<string, String> item in e.NewItems)
            {
                ButtonChanged?.Invoke(item, EventArgs.Empty);
            }
        }
        private void meters_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (KeyValuePair<string, String> item in e.NewItems)
            {
                MeterChanged?.Invoke(item, EventArgs.Empty);
            }
        }
        private void lists_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (KeyValuePair<string, String> item in e.NewItems)
            {
                ListChanged?.Invoke(item, EventArgs.Empty);
            }
        }
        private void dropdowns_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (KeyValuePair<string, String> item in e.NewItems)
            {
                DropdownChanged?.Invoke(item, EventArgs.Empty);
            }
        }
        /// <summary>
        /// The message string is the event sender, and the args are EventArgs.Empty.
        /// </summary>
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

        public bool IsStateReady()
        {
            return _isStateReady;
        }

        /// <summary>
        /// The _isStateReady check means StateReady is raised at most once; nothing here resets it.
        /// </summary>
        public void SetStateReady()
        {
            if (!_isStateReady)
            {
                _isStateReady = true;
                StateReady?.Invoke(null, EventArgs.Empty);
            }
        }


        /// <summary>
        /// Returns the button names only, joined with commas: names Tune and Bypass give
        /// "Tune,Bypass", and an empty map gives "". The dropdown and meter versions work the same
        /// way; there is none for lists.
        /// </summary>
        public string GetButtons()
        {
            List<String> items = new List<string>();
            foreach (KeyValuePair<string, string> item in buttons)
            {
                items.Add(item.Key);
            }
            return String.Join(",", items);
        }

        public string GetDropdowns()
        {
            List<String> items = new List<string>();
            foreach (KeyValuePair<string, string> item in dropdowns)
            {
                items.Add(item.Key);
            }
            return String.Join(",", items);
        }

        public string GetMeters()
        {
            List<String> items = new List<string>();
            foreach (KeyValuePair<string, string> item in meters)
            {
                items.Add(item.Key);
            }
            return String.Join(",", items);
        }

        /// <summary>
        /// ContainsKey is checked first, so a missing name returns null instead of throwing.
        /// </summary>
        public string GetButton(string name)
        {
            if (buttons.ContainsKey(name))
                return buttons[name];
            return null;
        }

        public string GetDropdown(string name)
        {
            if (dropdowns.ContainsKey(name))
                return dropdowns[name];
            return null;
        }
        public string GetDropdownList(string name)
        {
            if (lists.ContainsKey(name))
                return lists[name];
            return null;
        }

        public string GetMeter(string name)
        {
            if (meters.ContainsKey(name))
                return meters[name];
            return null;
        }

        /// <summary>
        /// Meter text is split on commas and only the first field is returned: "12,0,100" gives
        /// "12", and text without a comma comes back whole.
        /// </summary>
        public string GetMeterValue(string name)
        {
            if (meters.ContainsKey(name))
                return meters[name].Split(',')[0];
            return null;
        }

        /// <summary>
        /// Adds or replaces the entry through the indexer; any change notification comes from the
        /// observable map, not from this method.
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
