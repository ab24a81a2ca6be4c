/*
 * Reads tuner settings on demand from one XML element. Unlike RadioConfig the text is not trimmed,
 * and a missing element gives null for every property except DeviceName.
 */
using System.Xml;

namespace RalsaRex.RCF
{
    public class TunerConfig
    {
        private XmlElement _config;

        public TunerConfig(XmlElement config)
        {
            _config = config;
        }

        public string DeviceName
        {
            get
            {
                // With no Name element the left side is null, and null == false is false, so "" is
                // returned. The same happens for text that IsEmpty counts as empty.
                if (_config["Name"]?.InnerText.IsEmpty(false) == false)
                    return _config["Name"]?.InnerText;
                else
                    return "";
            }
        }
        public Tuner.Drivers Driver
        {
            get
            {
                // Type is parsed untrimmed through Tuner.GetDriverFromId, so an absent or unknown
                // value gives Dummy.
                return Tuner.GetDriverFromId(_config["Type"]?.InnerText.ToString());
            }
        }
        public string Type
        {
            get
            {
                return _config["Type"]?.InnerText;
            }
        }

        public string Port
        {
            get
            {
                return _config["Port"]?.InnerText;
            }
        }
        public string Baudrate
        {
            get
            {
                return _config["Baudrate"]?.InnerText;
            }
        }
        public string AutoTrackFrequency
        {
            get
            {
                return _config["AutoTrack"]?.InnerText.ToString();
            }
        }
    }
}
