/*
 * Gives typed read access to an amplifier's XML settings element: each property reads the inner
 * text of a named child element, which is null when that child is absent.
 */
using System;

namespace RalsaRex.RCF
{
    public class AmpConfig
    {
        private System.Xml.XmlElement _config;

        public AmpConfig(System.Xml.XmlElement config)
        {
            _config = config;
        }

        public string DeviceName => _config["Name"].IsEmpty() ? "" : _config["Name"]?.InnerText;

        /// <summary>
        /// A missing Type element yields null, which GetDriverFromId maps to Dummy.
        /// </summary>
        public Amp.Drivers Driver => Amp.GetDriverFromId(_config["Type"]?.InnerText.ToString());

        public string Type => _config["Type"]?.InnerText;

        public string Port => _config["Port"]?.InnerText;

        public string Baudrate => _config["Baudrate"]?.InnerText;

        public string AutoTrackFrequency => _config["AutoTrack"]?.InnerText;
    }
}
