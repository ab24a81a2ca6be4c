/*
 * Reads radio settings on demand from one XML element. Each property looks up the first child
 * element with a fixed name, trims its text and returns it, or returns null when the element is
 * absent. Nothing is cached, so changes to the element show on the next read. Only Driver, PttMode
 * and CwMode interpret the text; the other properties hand back strings for callers to parse.
 */
using RalsaRex.RCF.Drivers.Radio;
using System;
using System.Xml;

namespace RalsaRex.RCF
{
    public class RadioConfig
    {
        private XmlElement _config;

        public RadioConfig(XmlElement config)
        {
            _config = config;
        }
                
        /// <summary>
        /// Goes through Radio.GetDriverFromId(string), so a missing, unknown or wrong-case Type
        /// yields Dummy.
        /// </summary>
        public Radio.Drivers Driver
        {
            get
            {
                return Radio.GetDriverFromId(_config["Type"]?.InnerText.Trim().ToString());
            }
        }

        public string Type
        {
            get
            {
                return _config["Type"]?.InnerText.Trim();
            }
        }

        public string Port
        {
            get
            {
                return _config["Port"]?.InnerText.Trim();
            }
        }

        /// <summary>
        /// Returned as text; the caller must turn it into the int that Connect takes.
        /// </summary>
        public string Baudrate
        {
            get
            {
                return _config["Baudrate"]?.InnerText.Trim();
            }
        }

        public string CIV
        {
            get
            {
                return _config["CIV"]?.InnerText.Trim();
            }
        }
        /// <summary>
        /// RTS and DTR come back as raw text, with no flag parsing here; the Pin, Reversed and
        /// Pulse properties below work the same way.
        /// </summary>
        public string RTS
        {
            get
            {
                return _config["RTS"]?.InnerText.Trim();
            }
        }

        public string DTR
        {
            get
            {
                return _config["DTR"]?.InnerText.Trim();
            }
        }
        
        /// <summary>
        /// Matching ignores case after trimming. "COM" or "serial" give Serial; "data", "usb" and
        /// "usbdata" give UsbData; "vox" gives VOX; any other value gives Normal. Radio.SetConfig
        /// reads this to choose VOX or serial PTT.
        /// </summary>
        public RadioState.PTTMode PttMode
        {
            get
            {
                String mode = _config["PttMode"]?.InnerText.Trim().ToLower();
                if (!mode.IsEmpty(false)) { 
                    if (mode == "serial" || mode == "com")
                    {
                        return RadioState.PTTMode.Serial;
                    }
                    else if (mode == "data" || mode == "usb" || mode == "usbdata")
                    {
                        return RadioState.PTTMode.UsbData;
                    } 
                    else if (mode == "vox")
                    {
                        return RadioState.PTTMode.VOX;
                    }
                }
                return RadioState.PTTMode.Normal;
            }
        }

        public string PttPort
        {
            get
            {
                return _config["PttPort"]?.InnerText.Trim();
            }
        }

        public string PttPin
        {
            get
            {
                return _config["PttPin"]?.InnerText.Trim();
            }
        }

        public string PttPinReversed
        {
            get

            {
                return _config["PttPinReversed"]?.InnerText.Trim();
            }
        }

        public string PttPinPulse
        {
            get

            {
                return _config["PttPinPulse"]?.InnerText.Trim();
            }
        }

        /// <summary>
        /// Uses the same pattern as PttMode: "serial" or "com" give Serial, "winkey" gives WinKey,
        /// and anything else gives Normal. In Radio.SetConfig only Serial changes behaviour.
        /// </summary>
        public RadioState.CWMode CwMode
        {
            get
            {
                String mode = _config["CwMode"]?.InnerText.Trim().ToLower();
                if (!mode.IsEmpty(false)) {
                    if (mode == "serial" || mode == "com")
                    {
                        return RadioState.CWMode.Serial;

                    }
                    else if (mode == "winkey")
                    {
                        return RadioState.CWMode.WinKey;
                    }
                }
                return RadioState.CWMode.Normal;
            }
        }

        public string CwPort
        {
            get
            {
                return _config["CwPort"]?.InnerText.Trim();
            }
        }

        public string CwPin
        {
            get

            {
                return _config["CwPin"]?.InnerText.Trim();
            }
        }

        public string CwPinReversed
        {
            get

            {
                return _config["CwPinReversed"]?.InnerText.Trim();
            }
        }

        public string CwPinPulse
        {
            get

            {
                return _config["CwPinPulse"]?.InnerText.Trim();
            }
        }

        /// <summary>
        /// TcpPort is text like Port; converting it to a number is left to the caller.
        /// </summary>
        public string TcpHost
        {
            get
            {
                return _config["TcpHost"]?.InnerText.Trim();
            }
        }

        public string TcpPort
        {
            get
            {
                return _config["TcpPort"]?.InnerText.Trim();
            }
        }

        /// <summary>
        /// The Fixed properties read the Model, RXFreq, TXFreq, Mode and Tone elements; their
        /// property names differ from the element names.
        /// </summary>
        public string FixedModel
        {
            get
            {
                return _config["Model"]?.InnerText.Trim();
            }

        }
        public string FixedRXFreq
        {
            get
            {
                return _config["RXFreq"]?.InnerText.Trim();
            }
        }

        public string FixedTXFreq
        {
            get
            {
                return _config["TXFreq"]?.InnerText.Trim();
            }
        }

        public string FixedMode
        {
            get
            {
                return _config["Mode"]?.InnerText.Trim();
            }
        }

        public string FixedTone
        {
            get
            {
                return _config["Tone"]?.InnerText.Trim();
            }
        }

    }
}
