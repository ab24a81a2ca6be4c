/*
 * Keeps a radio's last-known state as string key/value pairs in nine observable dictionaries, one
 * per kind of value (basic, meters, buttons, dropdowns, lists, sliders, ranges, statuses,
 * messages). Setters write under one shared lock. Each dictionary's CollectionChanged handler
 * turns the new entries into the matching public event. Writes to frequency A also work out a band
 * label and raise BandChanged only when that label differs from the previous one. Getters read
 * without the lock and return null or a fixed default for absent keys. SetStateReady fires once
 * and records the button names that GetTXButton later searches, so buttons should be set before it
 * is called.
 */
using RalsaRex.RCF;
using System;
using System.Collections.Generic;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Specialized;
using System.Xml;

namespace RalsaRex.RCF
{
    public class RadioState : IRadioState
    {
        /// <summary>
        /// Every Set* method that writes a dictionary takes this lock, so writes from different
        /// threads are serialized. The getters and the event-only Set* methods (info, warn, error,
        /// fault, raw and virtual data) do not take it.
        /// </summary>
        object radioStateLock = new object();
        /// <summary>
        /// Info, Warn, Error and Fault are raised by the matching Set* methods with the message
        /// string as sender and EventArgs.Empty. Nothing is stored.
        /// </summary>
        public event EventHandler Info;
        public event EventHandler Warn;
        public event EventHandler Error;
        public event EventHandler Fault;
        /// <summary>
        /// Raised at most once per instance, with a null sender, by SetStateReady.
        /// </summary>
        public event EventHandler StateReady;
        public event EventHandler RawData;
        public event EventHandler VirtualData;
        /// <summary>
        /// Sender is the band label string produced by GetBandFromFreq, for example "20".
        /// </summary>
        public event EventHandler BandChanged;
        /// <summary>
        /// Sender is the new frequency string itself, not a key/value pair.
        /// </summary>
        public event EventHandler FrequencyAChanged;
        public event EventHandler FrequencyBChanged;
        /// <summary>
        /// For MeterChanged through MessageChanged the sender is the boxed KeyValuePair&lt;string,
        /// string&gt; that changed, so subscribers cast it back to read Key and Value.
        /// </summary>
        public event EventHandler MeterChanged;
        public event EventHandler ButtonChanged;
        public event EventHandler DropdownChanged;
        public event EventHandler ListChanged;
        public event EventHandler SliderChanged;
        public event EventHandler RangeChanged;
        public event EventHandler StatusChanged;
        public event EventHandler MessageChanged;
        public enum CWMode
        {
            Normal,
            Serial,
            WinKey
        }

        public enum PTTMode
        {
            Normal,
            UsbData,
            Serial,
            VOX
        }

        /// <summary>
        /// Plain holder for one memory channel's settings. Every field is a string that starts
        /// empty rather than null.
        /// </summary>
        public class Memory
        {
            public string freq = "";
            public string freqb = "";
            public string mode = "";
            public string filter = "";
            public string shift = "";
            public string offset = "";
            public string ten = "";
            public string tsql = "";
            public string den = "";
            public string dcs = "";
        }

        /// <summary>
        /// Holds the keys "radio", "driver", "version", "frequency" and "frequencyB". Only the two
        /// frequency keys produce events.
        /// </summary>
        ObservableDictionary<string, string> basic;
        ObservableDictionary<string, string> meters;
        ObservableDictionary<string, string> buttons;
        ObservableDictionary<string, string> dropdowns;
        ObservableDictionary<string, string> lists;
        ObservableDictionary<string, string> sliders;
        ObservableDictionary<string, string> ranges;
        ObservableDictionary<string, string> statuses;
        ObservableDictionary<string, string> messages;
        RadioConfig _config;
        /// <summary>
        /// Volatile so that a thread polling IsStateReady sees the flag once another thread sets
        /// it. It only ever goes from false to true.
        /// </summary>
        volatile bool _isStateReady;
        public volatile bool DriverAppliesMemory;

        public RadioConfig GetConfig()
        {
            return _config;
        }

        /// <summary>
        /// config["Radio"] picks the first child element of the document named Radio. If there is
        /// none, null is what RadioConfig receives.
        /// </summary>
        public void SetConfig(XmlDocument config)
        {
            _config = new RadioConfig(config["Radio"]);
        }

        /// <summary>
        /// Each dictionary is wired to its own handler, and each handler maps to exactly one event
        /// family, except basic, which feeds the band and frequency events.
        /// </summary>
        public RadioState()
        {
            basic = new ObservableDictionary<string, string>();
            meters = new ObservableDictionary<string, string>();
            buttons = new ObservableDictionary<string, string>();
            dropdowns = new ObservableDictionary<string, string>();
            lists = new ObservableDictionary<string, string>();
            sliders = new ObservableDictionary<string, string>();
            ranges = new ObservableDictionary<string, string>();
            statuses = new ObservableDictionary<string, string>();
            messages = new ObservableDictionary<string, string>();
            basic.CollectionChanged += basic_CollectionChanged;
            meters.CollectionChanged += meters_CollectionChanged;
            buttons.CollectionChanged += buttons_CollectionChanged;
            dropdowns.CollectionChanged += dropdowns_CollectionChanged;
            lists.CollectionChanged += lists_CollectionChanged;
            sliders.CollectionChanged += sliders_CollectionChanged;
            ranges.CollectionChanged += ranges_CollectionChanged;
            statuses.CollectionChanged += statuses_CollectionChanged;
            messages.CollectionChanged += messages_CollectionChanged;
        }

        /// <summary>
        /// Detaches the nine handlers. A finalizer only runs once the instance is being collected,
        /// so this does not stop events while the object is still referenced.
        /// </summary>
        ~RadioState()
        {
            this.basic.CollectionChanged -= this.basic_CollectionChanged;
            this.meters.CollectionChanged -= this.meters_CollectionChanged;
            this.buttons.CollectionChanged -= this.buttons_CollectionChanged;
            this.dropdowns.CollectionChanged -= this.dropdowns_CollectionChanged;
            this.lists.CollectionChanged -= this.lists_CollectionChanged;
            this.sliders.CollectionChanged -= this.sliders_CollectionChanged;
            this.ranges.CollectionChanged -= this.ranges_CollectionChanged;
            this.statuses.CollectionChanged -= this.statuses_CollectionChanged;
            this.messages.CollectionChanged -= this.messages_CollectionChanged;
        }

        /// <summary>
        /// Raises one RangeChanged per entry in NewItems. For example, SetRange("X", "1") raises it
        /// once with the pair ("X", "1") as sender.
        /// </summary>
        void ranges_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (KeyValuePair<string, string> item in e.NewItems)
            {
                RangeChanged?.Invoke(item, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Same pattern as ranges: one ListChanged per new entry, with the pair as sender.
        /// </summary>
        void lists_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (KeyValuePair<string, string> item in e.NewItems)
            {
                ListChanged?.Invoke(item, EventArgs.Empty);
            }
        }

        /// <summary>
        /// One MessageChanged per new entry, with the pair as sender.
        /// </summary>
        void messages_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (KeyValuePair<string, string> item in e.NewItems)
            {
                MessageChanged?.Invoke(item, EventArgs.Empty);
            }
        }

        /// <summary>
        /// One StatusChanged per new entry, with the pair as sender.
        /// </summary>
        void statuses_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (KeyValuePair<string, string> item in e.NewItems)
            {
                StatusChanged?.Invoke(item, EventArgs.Empty);
            }
        }

        /// <summary>
        /// One SliderChanged per new entry, with the pair as sender.
        /// </summary>
        void sliders_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (KeyValuePair<string, string> item in e.NewItems)
            {
                SliderChanged?.Invoke(item, EventArgs.Empty);
            }
        }

        /// <summary>
        /// One DropdownChanged per new entry, with the pair as sender.
        /// </summary>
        void dropdowns_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (KeyValuePair<string, string> item in e.NewItems)
            {
                DropdownChanged?.Invoke(item, EventArgs.Empty);
            }
        }

        /// <summary>
        /// One ButtonChanged per new entry, with the pair as sender.
        /// </summary>
        void buttons_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (KeyValuePair<string, string> item in e.NewItems)
            {
                ButtonChanged?.Invoke(item, EventArgs.Empty);
            }
        }

        /// <summary>
        /// One MeterChanged per new entry, with the pair as sender.
        /// </summary>
        void meters_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (KeyValuePair<string, string> item in e.NewItems)
            {
                MeterChanged?.Invoke(item, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Starts empty, and GetBandFromFreq never returns an empty string, so the first write of
        /// frequency A always raises BandChanged.
        /// </summary>
        string _lastBand = "";
        /// <summary>
        /// Only the "frequency" and "frequencyB" keys raise anything here. Writes to name, driver
        /// or version pass through silently.
        /// </summary>
        void basic_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (KeyValuePair<string, string> item in e.NewItems)
            {
                if (item.Key == "frequency")
                {
                    // The band is recomputed from the stored frequency A through GetBand, and is
                    // compared with the last label sent. Retuning from 14.074 MHz to 14.200 MHz
                    // keeps "20", so no BandChanged is raised.
                    string curBand = GetBand();
                    if (curBand != _lastBand)
                    {
                        _lastBand = curBand;
                        BandChanged?.Invoke(_lastBand, EventArgs.Empty);
                    }
                    // Raised on every frequency A write, and after BandChanged when the band
                    // moved.
                    FrequencyAChanged?.Invoke(item.Value, EventArgs.Empty);
                }
                else if (item.Key == "frequencyB")
                {
                    // Frequency B never affects the band label.
                    FrequencyBChanged?.Invoke(item.Value, EventArgs.Empty);
                }
            }
        }

        public string GetBand()
        {
            return GetBandFromFreq(GetFrequencyA());
        }

        /// <summary>
        /// Converts a frequency in Hz to megahertz and returns the label of the first inclusive
        /// range it falls in. For example, "14074000" gives 14.074 MHz, which falls in 14.0 to
        /// 14.35 and returns "20". Bounds are compared as floats, so values at the very edge of a
        /// range may round either way.
        /// </summary>
        string GetBandFromFreq(string freqHz)
        {
            if (freqHz.IsNumeric())
            {
                float freqMhz = freqHz.ToSingle(null) / 1000000f;

                if (1.8f <= freqMhz && freqMhz <= 2.0f)
                {
                    return "160";
                }
                if (3.5f <= freqMhz && freqMhz <= 4.0f)
                {
                    return "80";
                }
                if (5.0f <= freqMhz && freqMhz <= 5.8f)
                {
                    return "60";

                }
                if (7.0f <= freqMhz && freqMhz <= 7.3f)
                {
                    return "40";

                }
                if (10.0f <= freqMhz && freqMhz <= 10.15f)
                {
                    return "30";

                }
                if (14.0f <= freqMhz && freqMhz <= 14.35f)
                {
                    return "20";

                }
                if (18.068f <= freqMhz && freqMhz <= 18.168f)
                {
                    return "17";

                }
                if (21.000f <= freqMhz && freqMhz <= 21.450f)
                {
                    return "15";

                }
                if (24.890f <= freqMhz && freqMhz <= 24.990f)
                {
                    return "12";

                }
                if (28.000f <= freqMhz && freqMhz <= 29.700f)
                {
                    return "10";

                }
                if (50.000f <= freqMhz && freqMhz <= 54.000f)
                {
                    return "6";

                }
                if (144.000f <= freqMhz && freqMhz <= 148.000f)
                {
                    return "2";

                }
                if (420.000f <= freqMhz && freqMhz <= 450.000f)
                {
                    return "0.7";

                }
                if (902.000f <= freqMhz && freqMhz <= 928.000f)
                {
                    return "0.33";

                }
                if (1240.000f <= freqMhz && freqMhz <= 1300.000f)
                {
                    return "0.23";

                }
                // Outside every listed range the label is 300 divided by the megahertz value,
                // rounded to two places. For example, 27 MHz gives 300 / 27 = 11.111, returned as
                // "11.11". ToString uses the current culture, so the decimal separator can be a
                // comma.
                return Math.Round(300.0 / freqMhz, 2).ToString();
            }

            // Any non-numeric input gets "6" rather than null.
            return "6";
        }

        /// <summary>
        /// Comma-joined button names captured by SetStateReady. While it is still empty, splitting
        /// it yields one empty entry, so GetTXButton returns null until state is ready.
        /// </summary>
        string buttonsAtStateReady = "";
        /// <summary>
        /// Searches the snapshot rather than the live buttons and prefers "TXd" over "TX" when both
        /// exist.
        /// </summary>
        public string GetTXButton()
        {
            string[] bs = buttonsAtStateReady.Split(',');
            if (Array.IndexOf(bs, "TXd") >= 0) return "TXd";
            if (Array.IndexOf(bs, "TX") >= 0) return "TX";
            return null;
        }
        /// <summary>
        /// True only when a transmit button exists in the snapshot and its stored value is exactly
        /// "1". Any other value, such as "0" or "on", counts as not transmitting.
        /// </summary>
        public bool IsTX()
        {
            string key = GetTXButton();
            return key != null && buttons[key] == "1";
        }

        /// <summary>
        /// Case-insensitive prefix test on the "Mode" dropdown, so "cw-r" and "CW" both match. A
        /// missing dropdown returns false.
        /// </summary>
        public bool IsCwMode()
        {
            string mode = GetDropdown("Mode");
            if (mode != null)
            {
                string cmode = mode.ToUpper();
                if (cmode.StartsWith("CW"))
                    return true;

            }
            return false;
        }

        /// <summary>
        /// GetName, GetFullName and GetVersion read basic and fall back to "None", "None" and "0.0"
        /// when the key was never set.
        /// </summary>
        public string GetName()
        {
            if (basic.ContainsKey("radio"))
            {
                return basic["radio"];
            }
            else
                return "None";
        }

        public string GetFullName()
        {
            if (basic.ContainsKey("driver"))
            {
                return basic["driver"];
            }
            else
                return "None";
        }

        public string GetVersion()
        {
            if (basic.ContainsKey("version"))
            {
                return basic["version"];
            }
            else
                return "0.0";
        }

        /// <summary>
        /// Joins the key names with commas in the dictionary's enumeration order and trims the
        /// trailing comma. No buttons gives "". GetDropdowns through GetStatuses build their lists
        /// the same way.
        /// </summary>
        public string GetButtons()
        {
            string result = "";
            foreach (string key in buttons.Keys)
            {
                result += key + ",";
            }
            return result.TrimEnd(',');
        }

        public string GetDropdowns()
        {
            string result = "";
            foreach (string key in dropdowns.Keys)
            {
                result += key + ",";
            }
            return result.TrimEnd(',');
        }

        public string GetMessages()
        {
            string result = "";
            foreach (string key in messages.Keys)
            {
                result += key + ",";
            }
            return result.TrimEnd(',');
        }

        public string GetMeters()
        {
            string result = "";
            foreach (string key in meters.Keys)
            {
                result += key + ",";
            }
            return result.TrimEnd(',');
        }

        public string GetSliders()
        {
            string result = "";
            foreach (string key in sliders.Keys)
            {
                result += key + ",";
            }
            return result.TrimEnd(',');
        }

        public string GetStatuses()
        {
            string result = "";
            foreach (string key in statuses.Keys)
            {
                result += key + ",";
            }
            return result.TrimEnd(',');
        }

        /// <summary>
        /// Returns null when unset, which GetBandFromFreq then handles through its non-numeric
        /// check.
        /// </summary>
        public string GetFrequencyA()
        {
            if (basic.ContainsKey("frequency"))
            {
                return basic["frequency"];
            }

            return null;
        }

        public string GetFrequencyB()
        {
            if (basic.ContainsKey("frequencyB"))
            {
                return basic["frequencyB"];
            }

            return null;
        }

        public string GetMeter(string name)
        {
            if (meters.ContainsKey(name))
            {
                return meters[name];
            }

            return null;
        }

        /// <summary>
        /// Returns the second comma-separated field when there is one, otherwise the whole value.
        /// For example, "S,5" gives "5" and "42" gives "42". Fields after the second are ignored.
        /// </summary>
        public string GetMeterValue(string name)
        {
            if (meters.ContainsKey(name))
            {
                string[] meter = meters[name].Split(',');
                if (meter.Length > 1)
                    return meter[1];
                else
                    return meter[0];
            }
            return null;
        }

        /// <summary>
        /// The single-value getters from here down return the stored string or null. They read
        /// without the lock, so they can run alongside a write on another thread.
        /// </summary>
        public string GetButton(string name)
        {
            if (buttons.ContainsKey(name))
            {
                return buttons[name];
            }

            return null;
        }

        public string GetDropdown(string name)
        {
            if (dropdowns.ContainsKey(name))
            {
                return dropdowns[name];
            }

            return null;
        }

        public string GetList(string name)
        {
            if (lists.ContainsKey(name))
            {
                return lists[name];
            }

            return null;
        }

        public string GetSlider(string name)
        {
            if (sliders.ContainsKey(name))
            {
                return sliders[name];
            }

            return null;
        }

        public string GetRange(string name)
        {
            if (ranges.ContainsKey(name))
            {
                return ranges[name];
            }

            return null;
        }

        public string GetStatus(string name)
        {
            if (statuses.ContainsKey(name))
            {
                return statuses[name];
            }

            return null;
        }

        public string GetMessage(string name)
        {
            if (messages.ContainsKey(name))
            {
                return messages[name];
            }

            return null;
        }

        /// <summary>
        /// SetName, SetFullName and SetVersion write basic under the lock but raise no event,
        /// because the basic handler ignores these keys.
        /// </summary>
        public void SetName(string name)
        {
            lock (radioStateLock)
            {
                basic["radio"] = name;
            }
        }

        public void SetFullName(string name)
        {
            lock (radioStateLock)
            {
                basic["driver"] = name;
            }
        }

        public void SetVersion(string name)
        {
            lock (radioStateLock)
            {
                basic["version"] = name;
            }
        }

        /// <summary>
        /// Forwards the text straight to subscribers. Nothing is kept, so a late subscriber never
        /// sees earlier messages.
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

        public void SetFault(string value)
        {
            Fault?.Invoke(value, EventArgs.Empty);
        }

        public bool IsStateReady()
        {
            return _isStateReady;
        }

        /// <summary>
        /// Runs its body only on the first call; later calls do nothing. The button snapshot is
        /// taken before StateReady is raised, so handlers of that event can already call IsTX.
        /// </summary>
        public void SetStateReady()
        {
            if (!_isStateReady)
            {
                _isStateReady = true;
                buttonsAtStateReady = GetButtons();
                StateReady?.Invoke(null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// RawData and VirtualData are pure pass-through events with the string as sender.
        /// </summary>
        public void SetRawData(string value)
        {
            RawData?.Invoke(value, EventArgs.Empty);
        }

        public void SetVirtualData(string value)
        {
            VirtualData?.Invoke(value, EventArgs.Empty);
        }

        /// <summary>
        /// Writing frequency A goes through basic, whose handler derives the band, so this write
        /// can raise both BandChanged and FrequencyAChanged.
        /// </summary>
        public void SetFrequencyA(string value)
        {
            lock (radioStateLock)
            {
                basic["frequency"] = value;
            }
        }

        public void SetFrequencyB(string value)
        {
            lock (radioStateLock)
            {
                basic["frequencyB"] = value;
            }
        }

        /// <summary>
        /// SetMeter through SetMessage each write one dictionary under the lock. Their handlers
        /// then raise the matching per-kind event for each new entry they are given.
        /// </summary>
        public void SetMeter(string name, string value)
        {
            lock (radioStateLock)
            {
                meters[name] = value;
            }
        }

        /// <summary>
        /// Buttons added after SetStateReady are stored and announced but are not in the snapshot,
        /// so GetTXButton will not find them.
        /// </summary>
        public void SetButton(string name, string value)
        {
            lock (radioStateLock)
            {
                buttons[name] = value;
            }
        }

        public void SetDropdown(string name, string value)
        {
            lock (radioStateLock)
            {
                dropdowns[name] = value;
            }
        }

        public void SetList(string name, string value)
        {
            lock (radioStateLock)
            {
                lists[name] = value;
            }
        }

        public void SetSlider(string name, string value)
        {
            lock (radioStateLock)
            {
                sliders[name] = value;
            }
        }

        public void SetRange(string name, string value)
        {
            lock (radioStateLock)
            {
                ranges[name] = value;
            }
        }

        public void SetStatus(string name, string value)
        {
            lock (radioStateLock)
            {
                statuses[name] = value;
            }
        }

        public void SetMessage(string name, string value)
        {
            lock (radioStateLock)
            {
                messages[name] = value;
            }
        }
    }
}
