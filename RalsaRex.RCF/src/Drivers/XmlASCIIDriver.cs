/*
 * Drives a radio over a serial text protocol that is described entirely by an XML document, with
 * no protocol details built into the code. Connect opens the port, turns the XML into lists of
 * poll and set commands, optionally waits for an identifying reply, sends any initialization
 * strings and then starts a background polling thread. That thread reads terminator-delimited
 * lines, matches each one against the regex of every poll, raw and virtual command, and writes
 * decoded values into the shared RadioState; when no input is waiting it sends the next poll
 * command in round-robin order. The public setters build command strings from the parsed
 * SetCommand entries. Every _port.Send call is made while holding comSendLock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using System.Text.RegularExpressions;

namespace RalsaRex.RCF.Drivers
{
    /// <summary>
    /// Implements IRadioDriver. Nothing radio-specific exists until Connect parses the XML given to
    /// the constructor. After that, the command lists and RadioState entries come from the
    /// document's sections.
    /// </summary>
    public class XmlASCIIDriver: IRadioDriver
    {
        /// <summary>
        /// One parsed polling or response-matching rule. Which fields are filled depends on the
        /// section it came from. TX poll entries carry only pollCmd, raw and virtual entries carry
        /// only rspRegEx, and the connection check carries pollCmd, sleep, rspId and
        /// dataFlowTimeout.
        /// </summary>
        class PollCommand
        {
            /// <summary>
            /// One of "frequency", "frequencyB", "meter", "button", "dropdown", "slider", "message"
            /// or "status". It picks the branch in ParsePollCommandResponse and stays null for TX,
            /// raw, virtual and check entries.
            /// </summary>
            public string type;
            public string name;

            /// <summary>
            /// Sent to the port exactly as written in the XML, so it must already include any
            /// terminator the radio expects.
            /// </summary>
            public string pollCmd;
            /// <summary>
            /// A regex applied to a whole received line. Its first group must give the full message
            /// length, which ParsePollCommandResponse uses to read any bytes left over beyond the
            /// first terminator.
            /// </summary>
            public string readToLength;
            /// <summary>
            /// Milliseconds the polling thread sleeps after sending this command. Zero or less
            /// means no sleep.
            /// </summary>
            public int sleep;

            /// <summary>
            /// A substring that must appear in a reply before Connect treats the radio as
            /// responding.
            /// </summary>
            public string rspId;
            /// <summary>
            /// Matched against every received line. The value is taken from capture group 1, and a
            /// regex with no capture group never counts as a match.
            /// </summary>
            public string rspRegEx;
            /// <summary>
            /// The rspRegExGroups element of a meter. Its GroupMatch children are evaluated on
            /// every matching response before the meter value is stored.
            /// </summary>
            public XmlElement rspRegExGroups;

            /// <summary>
            /// Seconds. Connect uses it as the longest wait for the check reply, and IsDataFlowing
            /// uses it as the allowed age of the last received line.
            /// </summary>
            public int dataFlowTimeout;

            /// <summary>
            /// Trimmed group-1 text that means "on". Buttons read it from buttonOnId and statuses
            /// read it from statusOnId.
            /// </summary>
            public string buttonOnId;

            /// <summary>
            /// Maps each dropdown label (the child element name) to the protocol code (that child's
            /// text). Duplicate labels make Dictionary.Add throw while the XML is parsed.
            /// </summary>
            public Dictionary<string, string> dpdwList;

            /// <summary>
            /// Meters and sliders default to 0..100 when the XML omits the bounds. For meters, only
            /// sliderMax is used after parsing.
            /// </summary>
            public int sliderMin;
            public int sliderMax;
        }

        /// <summary>
        /// One parsed rule for turning a user-side change into a command string. The outgoing text
        /// is usually cmdId + value + cmdTrm.
        /// </summary>
        class SetCommand 
        {
            public string type;
            public string name;

            /// <summary>
            /// Prefix placed before the value in every built command.
            /// </summary>
            public string cmdId;
            public string cmdData;
            /// <summary>
            /// Suffix appended after the value, typically the radio's command terminator.
            /// </summary>
            public string cmdTrm;

            /// <summary>
            /// Frequencies are left-padded to this width with freqPadLeftChar. PadLeft never
            /// truncates, so longer values are sent whole.
            /// </summary>
            public int freqPadLeftLength;
            public char freqPadLeftChar;

            /// <summary>
            /// Complete command strings sent for the on and off states. No value is inserted into
            /// them.
            /// </summary>
            public string buttonOn;
            public string buttonOff;

            /// <summary>
            /// Label-to-code map copied from the DropdownList. SetDropdown uses it to turn a label
            /// into the code to send.
            /// </summary>
            public Dictionary<string, string> dpdwList;
        }

        class GroupMatch
        {
            public string type;
            public string name;
            public string rspRegEx;
        }

        private IComPort _port;
        /// <summary>
        /// Every value parsed from XML defaults or from radio replies is written here, and the
        /// GroupMatch "if" tests read back from it.
        /// </summary>
        private RadioState get_state;
        private XmlDocument _xml;

        /// <summary>
        /// Regex-only entries. Any line matching one of them is passed to SetVirtualData with the
        /// terminator put back on the end.
        /// </summary>
        List<PollCommand> vCommands = new List<PollCommand>();
        /// <summary>
        /// Regex-only entries. Any line matching one of them is passed to SetRawData with the
        /// terminator put back on the end.
        /// </summary>
        List<PollCommand> rawCommands = new List<PollCommand>();

        /// <summary>
        /// Sent in round-robin by the polling thread, and also used to decode every received line.
        /// Their order follows the XML sections: Frequency, FrequencyB, Meters, Buttons, Dropdowns,
        /// Sliders, Messages, Statuses.
        /// </summary>
        List<PollCommand> pollCommands = new List<PollCommand>();
        /// <summary>
        /// Sent instead of pollCommands while RadioState reports transmit. They are never matched
        /// against replies, so their answers are decoded only through the other lists.
        /// </summary>
        List<PollCommand> pollTxCommands = new List<PollCommand>();
        List<SetCommand> setCommands = new List<SetCommand>();

        /// <summary>
        /// Name of the button whose state drives a serial control line instead of a protocol
        /// command. It is set only when that button has a SerialPTT child.
        /// </summary>
        string btnPTT = "";
        bool pinPttReversed;
        /// <summary>
        /// Set only when the SerialPTT text is exactly DTR or RTS after trimming.
        /// </summary>
        SerialPortPTT.PinOutput pinPTTout;
        
        /// <summary>
        /// Line terminator used for every read. It is replaced by the first character of ReadToChar
        /// when that element is present.
        /// </summary>
        char readTo = ';';

        /// <summary>
        /// Seconds without a sent poll before the thread warns and forces another send. It also
        /// serves as the IsDataFlowing window when there is no connection check.
        /// </summary>
        double pollingTimeout = 5;
        /// <summary>
        /// Timeout passed to every _port.Read call. The XML ReadTimeout value replaces it.
        /// </summary>
        int readTimeout = 1000;

        private Thread pollingThread;
        /// <summary>
        /// Written by Connect and Disconnect on the caller's thread and read in the polling loop.
        /// Volatile ensures the loop sees the false written by Disconnect.
        /// </summary>
        private volatile bool isConnected;

        /// <summary>
        /// Keeps commands from the caller's thread and the polling thread from being interleaved on
        /// the port. Reads in the polling loop are not taken under it.
        /// </summary>
        object comSendLock = new object();
        /// <summary>
        /// Stays null unless the XML has IsConnectedCheck. When null, Connect skips the reply wait
        /// and IsDataFlowing falls back to pollingTimeout.
        /// </summary>
        PollCommand isConnectedCheck;

        /// <summary>
        /// MinValue makes IsDataFlowing return false until Connect or the polling thread stamps a
        /// time.
        /// </summary>
        DateTime dataRecvdLast = DateTime.MinValue;

        /// <summary>
        /// Stays null when InitializeRadio is absent or has no Command children. Otherwise it holds
        /// the command texts in document order.
        /// </summary>
        private string[] initializeRadioCommands;

        /// <summary>
        /// Returns false, matching SetMemory, which does nothing for this driver.
        /// </summary>
        public bool CanSetMemory()
        {
            return false;
        }

        public event EventHandler KillTx;

        /// <summary>
        /// Stores the collaborators and sets placeholder names in RadioState. The XML is not read
        /// here; ParseXmlRadioDriver replaces these names with the Driver/Name, Version and Radio
        /// values during Connect.
        /// </summary>
        public XmlASCIIDriver(IComPort port, RadioState state, XmlDocument xml)
        {
            _port = port;
            _xml = xml;
            get_state = state;

            get_state.SetName("XML");
            get_state.SetFullName("XML Driver");
            get_state.SetVersion("0.1");
        }

        #region IRadioDriver interface functions

        public bool IsConnected()
        {
            // return true if we are still polling the rig
            return isConnected;
        }

        public bool IsDataFlowing()
        {
            // Data counts as flowing while the last received line is no older than the check's
            // dataFlowTimeout seconds, or pollingTimeout seconds when no check is defined.
            if (this.isConnectedCheck == null)
                return ((DateTime.Now - dataRecvdLast).TotalSeconds <= this.pollingTimeout);
            return ((DateTime.Now - dataRecvdLast).TotalSeconds <= this.isConnectedCheck.dataFlowTimeout);
        }

        /// <summary>
        /// Reports false whenever the polling loop is not meant to run, even if RadioState still
        /// holds a transmit flag.
        /// </summary>
        public bool IsTX()
        {
            return isConnected && get_state.IsTX();
        }

        /// <summary>
        /// Returns false with ex left null if the port is already open, and false with the
        /// exception if opening, XML parsing or the response check fails. In every failure after
        /// the port opened, the port is closed again before returning.
        /// </summary>
        public bool Connect(string port, int baud, out Exception ex)
        {
            ex = null;

            // dont connect if we are already connected
            if (_port.IsOpen())
                return false;

            // try to connect to the COM port, set ex to exception if one occurs
            if (_port.Open(port, baud, out ex))
            {
                // set isConnected to true so the polling thread runs
                isConnected = true;

                // Parse the driver XML to setup vars
                try
                {
                    // Parsing happens only after the port opens. A missing required child element
                    // inside a present section gives a NullReferenceException, and a malformed
                    // number gives a FormatException. Both are returned through ex.
                    ParseXmlRadioDriver(_xml); 
                }
                catch (Exception pex)
                {
                    isConnected = false;
                    ex = pex;
                    _port.Close();
                    return false;
                }

                // check if radio is responding            
                if (this.isConnectedCheck != null)
                {
                    // The loop starts with an empty response so the first pass always sends. A
                    // Send that returns false leaves the response unchanged, and a timed-out Read
                    // gives null, so both cases retry. The elapsed check at the top ends the wait:
                    // with dataFlowTimeout 3, the first pass starting more than 3 seconds after
                    // entry fails the connection.
                    DateTime sttime = DateTime.Now;
                    string response = "";
                    while (response == null || !(response.Contains(this.isConnectedCheck.rspId)))
                    {
                        TimeSpan elapsed = DateTime.Now - sttime;
                        if (elapsed.TotalSeconds > isConnectedCheck.dataFlowTimeout)
                        {
                            isConnected = false;
                            ex = new Exception("The port was opened, but communications failed. This can be caused by incorrect baud rate setting.");
                            _port.Close();
                            return false;
                        }

                        lock (comSendLock)
                        {
                            if (_port.Send(this.isConnectedCheck.pollCmd))
                            {
                                response = _port.Read(this.readTo, this.readTimeout);
                            }
                        }
                    }
                }

                // Stamping the time here makes IsDataFlowing true right after connecting, before
                // the polling thread has received anything.
                dataRecvdLast = DateTime.Now;

                // Initialization strings are sent back to back without reading any reply. Replies
                // that arrive are later consumed by the polling thread and reported as UnknownData
                // if no regex matches them.
                if (initializeRadioCommands != null)
                {
                    foreach (string cmd in initializeRadioCommands)
                    {
                        lock(comSendLock)
                        {
                            _port.Send(cmd);
                        }
                    }
                }

                // start the polling thread
                pollingThread = new Thread(() => RunPollingThread());
                // A background thread does not keep the process alive if Disconnect is never
                // called.
                pollingThread.IsBackground = true;
                pollingThread.Start();
                return true;
            }

            // if we get here, we could not open the port
            return false;
        }

        /// <summary>
        /// The flag is cleared first so the loop exits at its next check. Join then waits for the
        /// iteration in progress, which may be inside a Read or Sleep, so the port is not closed
        /// while the thread still uses it.
        /// </summary>
        public void Disconnect()
        {
            isConnected = false;
            if (pollingThread != null)
            {
                pollingThread.Join();
                pollingThread = null;
            }
            _port.Close();
        }

        /// <summary>
        /// Each top-level section is optional, but a non-null document must have a Driver root
        /// element. Within a present section, the listed child elements are required. Besides
        /// filling the command lists, it seeds RadioState with a starting value for each control:
        /// meters "0,max,0", buttons and statuses "0", dropdowns the first label, sliders their
        /// minimum, and messages "".
        /// </summary>
        void ParseXmlRadioDriver(XmlDocument xml)
        {
            if (xml != null)
            {
                if ((xml["Driver"]["Name"]) != null)
                {
                    get_state.SetFullName(xml["Driver"]["Name"].InnerText);
                }

                if ((xml["Driver"]["Version"]) != null)
                {
                    get_state.SetVersion(xml["Driver"]["Version"].InnerText);
                }

                if ((xml["Driver"]["Radio"]) != null)
                {
                    get_state.SetName(xml["Driver"]["Radio"].InnerText);
                }

                if ((xml["Driver"]["ReadTimeout"]) != null)
                {
                    readTimeout = int.Parse(xml["Driver"]["ReadTimeout"].InnerText);
                }

                if ((xml["Driver"]["ReadToChar"]) != null)
                {
                    // Only the first character is used. An empty element throws
                    // IndexOutOfRangeException.
                    readTo = xml["Driver"]["ReadToChar"].InnerText.ToCharArray()[0];
                }

                if ((xml["Driver"]["PollingTimeout"]) != null)
                {
                    pollingTimeout = double.Parse(xml["Driver"]["PollingTimeout"].InnerText);
                }

                // Only pollCmd, sleep, rspId and dataFlowTimeout are read, all from the
                // PollCommand child of IsConnectedCheck.
                if ((xml["Driver"]["IsConnectedCheck"]) != null)
                {
                    isConnectedCheck = new PollCommand();
                    isConnectedCheck.pollCmd = xml["Driver"]["IsConnectedCheck"]["PollCommand"]["pollCmd"].InnerText;
                    isConnectedCheck.sleep = int.Parse(xml["Driver"]["IsConnectedCheck"]["PollCommand"]["sleep"].InnerText);
                    isConnectedCheck.rspId = xml["Driver"]["IsConnectedCheck"]["PollCommand"]["rspId"].InnerText;
                    isConnectedCheck.dataFlowTimeout = int.Parse(xml["Driver"]["IsConnectedCheck"]["PollCommand"]["dataFlowTimeout"].InnerText);
                }

                // Two passes over the same children: the first counts the Command elements to size
                // the array, and the second fills it in the same order. Other element names and
                // non-element nodes are skipped in both passes.
                if ((xml["Driver"]["InitializeRadio"]) != null)
                {
                    int cntrCommands = 0;
                    foreach (var node in xml["Driver"]["InitializeRadio"])
                    {
                        XmlElement el = node as XmlElement;
                        if (el != null && el.Name == "Command")
                        {
                            cntrCommands++;
                        }
                    }

                    if (cntrCommands > 0)
                    {
                        initializeRadioCommands = new string[cntrCommands];
                        cntrCommands = 0;
                        foreach (var node in xml["Driver"]["InitializeRadio"])
                        {
                            XmlElement el = node as XmlElement;
                            if (el != null && el.Name == "Command")
                            {
                                initializeRadioCommands[cntrCommands] = el.InnerText;
                                cntrCommands++;
                            }
                        }
                    }
                }

                // TX poll entries get only pollCmd, so their sleep stays 0 and they carry no
                // regex.
                if ((xml["Driver"]["TXPollingCommands"]) != null)
                {
                    foreach (var node in xml["Driver"]["TXPollingCommands"])
                    {
                        XmlElement el = node as XmlElement;
                        if (el != null && el.Name == "Command")
                        {
                            PollCommand pc = new PollCommand();
                            pc.pollCmd = el.InnerText;
                            pollTxCommands.Add(pc);
                        }
                    }
                }

                // Here the element text is the regex itself, not a command to send.
                if ((xml["Driver"]["RawCommands"]) != null)
                {
                    foreach (var node in xml["Driver"]["RawCommands"])
                    {
                        XmlElement el = node as XmlElement;
                        if (el != null && el.Name == "Command")
                        {
                            PollCommand pc = new PollCommand();
                            pc.rspRegEx = el.InnerText;
                            rawCommands.Add(pc);
                        }
                    }
                }

                if ((xml["Driver"]["VirtualCommands"]) != null)
                {
                    foreach (var node in xml["Driver"]["VirtualCommands"])
                    {
                        XmlElement el = node as XmlElement;
                        if (el != null && el.Name == "Command")
                        {
                            PollCommand pc = new PollCommand();
                            pc.rspRegEx = el.InnerText;
                            vCommands.Add(pc);
                        }
                    }
                }

                // Frequency poll and set rules are each optional. Each one that is present adds
                // one entry, so at most one "frequency" rule goes into each list.
                if ((xml["Driver"]["Frequency"]) != null)
                {
                    if ((xml["Driver"]["Frequency"]["PollCommand"]) != null)
                    {
                        PollCommand pc = new PollCommand();

                        pc.type = "frequency";
                        pc.name = "frequency";
                        pc.pollCmd = xml["Driver"]["Frequency"]["PollCommand"]["pollCmd"].InnerText;
                        pc.sleep = int.Parse(xml["Driver"]["Frequency"]["PollCommand"]["sleep"].InnerText);
                        pc.rspRegEx = xml["Driver"]["Frequency"]["PollCommand"]["rspRegEx"].InnerText;

                        pollCommands.Add(pc);
                    }
                    
                    if ((xml["Driver"]["Frequency"]["SetCommand"]) != null)
                    {
                        SetCommand sc = new SetCommand();

                        sc.type = "frequency";
                        sc.name = "frequency";
                        sc.cmdId = xml["Driver"]["Frequency"]["SetCommand"]["cmdId"].InnerText;
                        sc.cmdTrm = xml["Driver"]["Frequency"]["SetCommand"]["cmdTrm"].InnerText;
                        // Only the first character of freqPadLeftChar is kept. An empty value
                        // throws IndexOutOfRangeException.
                        sc.freqPadLeftChar = xml["Driver"]["Frequency"]["SetCommand"]["freqPadLeftChar"].InnerText.ToCharArray()[0];
                        sc.freqPadLeftLength = int.Parse(xml["Driver"]["Frequency"]["SetCommand"]["freqPadLeftLength"].InnerText);
                        sc.cmdData = "";

                        setCommands.Add(sc);
                    }
                }

                // Same layout as Frequency, tagged "frequencyB" so that SetFrequencyB and the
                // response switch can tell the two apart.
                if ((xml["Driver"]["FrequencyB"]) != null)
                {
                    if ((xml["Driver"]["FrequencyB"]["PollCommand"]) != null)
                    {
                        PollCommand pc = new PollCommand();

                        pc.type = "frequencyB";
                        pc.name = "frequencyB";
                        pc.pollCmd = xml["Driver"]["FrequencyB"]["PollCommand"]["pollCmd"].InnerText;
                        pc.sleep = int.Parse(xml["Driver"]["FrequencyB"]["PollCommand"]["sleep"].InnerText);
                        pc.rspRegEx = xml["Driver"]["FrequencyB"]["PollCommand"]["rspRegEx"].InnerText;

                        pollCommands.Add(pc);
                    }

                    if ((xml["Driver"]["FrequencyB"]["SetCommand"]) != null)
                    {
                        SetCommand sc = new SetCommand();

                        sc.type = "frequencyB";
                        sc.name = "frequencyB";
                        sc.cmdId = xml["Driver"]["FrequencyB"]["SetCommand"]["cmdId"].InnerText;
                        sc.cmdTrm = xml["Driver"]["FrequencyB"]["SetCommand"]["cmdTrm"].InnerText;
                        sc.freqPadLeftChar = xml["Driver"]["FrequencyB"]["SetCommand"]["freqPadLeftChar"].InnerText.ToCharArray()[0];
                        sc.freqPadLeftLength = int.Parse(xml["Driver"]["FrequencyB"]["SetCommand"]["freqPadLeftLength"].InnerText);
                        sc.cmdData = "";

                        setCommands.Add(sc);
                    }
                }

                // Each child element with a PollCommand becomes a meter named after that element.
                // The meter state string has the form "value,max,0", starting at "0,max,0".
                // meterMin is stored, but only sliderMax is used when responses are decoded.
                if ((xml["Driver"]["Meters"]) != null)
                {
                    foreach (var node in xml["Driver"]["Meters"])
                    {
                        XmlElement el = node as XmlElement;
                        if (el != null && el["PollCommand"] != null)
                        {
                            PollCommand pc = new PollCommand();

                            pc.type = "meter";
                            pc.name = el.Name;
                            pc.pollCmd = el["PollCommand"]["pollCmd"].InnerText;
                            pc.sleep = int.Parse(el["PollCommand"]["sleep"].InnerText);

                            pc.rspRegEx = el["PollCommand"]["rspRegEx"].InnerText;
                            pc.rspRegExGroups = el["PollCommand"]["rspRegExGroups"];

                            if (el["meterMin"] != null)
                            {
                                pc.sliderMin = int.Parse(el["meterMin"].InnerText);
                            }
                            else
                            {
                                pc.sliderMin = 0;
                            }

                            if (el["meterMax"] != null)
                            {
                                pc.sliderMax = int.Parse(el["meterMax"].InnerText);
                            }
                            else
                            {
                                pc.sliderMax = 100;
                            }

                            get_state.SetMeter(el.Name, "0," + pc.sliderMax.ToString() + ",0");
                            pollCommands.Add(pc);
                        }

                    }
                }

                // Every element child is registered as a button in state "0", even if it has no
                // commands, so GroupMatch features and "if" tests can address it.
                if ((xml["Driver"]["Buttons"]) != null)
                {
                    foreach(var node in xml["Driver"]["Buttons"])
                    {
                        XmlElement el = node as XmlElement;
                        if (el != null)
                        {
                            get_state.SetButton(el.Name, "0");
                        }

						// check if we use Serial PTT
						if ( el != null && el["SerialPTT"] != null ) 
						{
							btnPTT = el.Name;
							// Reversal is on only when the reverse attribute exists and converts
							// to true. Without the attribute, the pin is driven normally.
							this.pinPttReversed = el["SerialPTT"].HasAttribute("reverse") && el["SerialPTT"].Attributes["reverse"].Value.ToBool();
							
							if ( el["SerialPTT"].InnerText.Trim() == "DTR" ) 
							{
								this.pinPTTout = SerialPortPTT.PinOutput.DTR;
							}

							if ( el["SerialPTT"].InnerText.Trim() == "RTS" ) 
							{
								this.pinPTTout = SerialPortPTT.PinOutput.RTS;
							}
                        }

                        // A button's poll and set rules are independent, so a button can be
                        // read-only, write-only or both.
                        if (el != null && el["PollCommand"] != null)
                        {
                            PollCommand pc = new PollCommand();

                            pc.type = "button";
                            pc.name = el.Name;
                            pc.pollCmd = el["PollCommand"]["pollCmd"].InnerText;
                            pc.sleep = int.Parse(el["PollCommand"]["sleep"].InnerText);

                            pc.rspRegEx = el["PollCommand"]["rspRegEx"].InnerText;
                            pc.buttonOnId = el["PollCommand"]["buttonOnId"].InnerText;

                            pollCommands.Add(pc);
                        }

                        if (el != null && el["SetCommand"] != null)
                        {
                            SetCommand sc = new SetCommand();

                            sc.type = "button";
                            sc.name = el.Name;
                            sc.buttonOn = el["SetCommand"]["buttonOn"].InnerText;
                            sc.buttonOff = el["SetCommand"]["buttonOff"].InnerText;

                            setCommands.Add(sc);
                        }
                    }
                }

                // Each DropdownList child element name becomes a label and its text becomes the
                // protocol code. For example, children LSB with text 1 and USB with text 2 give
                // the list "LSB,USB", the starting selection "LSB" and the map {LSB:1, USB:2}. The
                // foreach casts each child to XmlElement, so comments or text inside DropdownList
                // throw.
                if ((xml["Driver"]["Dropdowns"]) != null)
                {
                    foreach (var node in xml["Driver"]["Dropdowns"])
                    {
                        XmlElement el = node as XmlElement;
                        if (el != null && el["DropdownList"] != null)
                        {
                            string list = "";

                            foreach(XmlElement del in el["DropdownList"])
                            {
                                list += del.Name + ",";
                            }
                            list = list.TrimEnd(new char[] { ',' });

                            get_state.SetList(el.Name, list);
                            get_state.SetDropdown(el.Name, list.Split(new char[] { ',' })[0]);

                            if (el["PollCommand"] != null)
                            {
                                PollCommand pc = new PollCommand();

                                pc.type = "dropdown";
                                pc.name = el.Name;
                                pc.pollCmd = el["PollCommand"]["pollCmd"].InnerText;
                                pc.sleep = int.Parse(el["PollCommand"]["sleep"].InnerText);

                                pc.rspRegEx = el["PollCommand"]["rspRegEx"].InnerText;

                                pc.dpdwList = new Dictionary<string, string>();
                                foreach (XmlElement ddl in el["DropdownList"])
                                {
                                    pc.dpdwList.Add(ddl.Name, ddl.InnerText);
                                }

                                pollCommands.Add(pc);
                            }

                            if (el["SetCommand"] != null)
                            {
                                SetCommand sc = new SetCommand();

                                sc.type = "dropdown";
                                sc.name = el.Name;
                                sc.cmdId = el["SetCommand"]["cmdId"].InnerText;
                                sc.cmdTrm = el["SetCommand"]["cmdTrm"].InnerText;

                                sc.dpdwList = new Dictionary<string, string>();
                                foreach (XmlElement ddl in el["DropdownList"])
                                {
                                    sc.dpdwList.Add(ddl.Name, ddl.InnerText);
                                }

                                setCommands.Add(sc);
                            }
                        }
                    }
                }

                // Range strings take the form "min,max,0". Sliders start at their minimum, so a
                // missing sliderMin gives a start of "0" and a range of "0,100,0".
                if ((xml["Driver"]["Sliders"]) != null)
                {
                    foreach (var node in xml["Driver"]["Sliders"])
                    {
                        XmlElement el = node as XmlElement;
                        if (el != null && el["PollCommand"] != null)
                        {
                            PollCommand pc = new PollCommand();

                            pc.type = "slider";
                            pc.name = el.Name;
                            pc.pollCmd = el["PollCommand"]["pollCmd"].InnerText;
                            pc.sleep = int.Parse(el["PollCommand"]["sleep"].InnerText);

                            pc.rspRegEx = el["PollCommand"]["rspRegEx"].InnerText;

                            if (el["sliderMin"] != null)
                            {
                                pc.sliderMin = int.Parse(el["sliderMin"].InnerText);
                            }
                            else
                            {
                                pc.sliderMin = 0;
                            }

                            if (el["sliderMax"] != null)
                            {
                                pc.sliderMax = int.Parse(el["sliderMax"].InnerText);
                            }
                            else
                            {
                                pc.sliderMax = 100;
                            }

                            get_state.SetSlider(el.Name, pc.sliderMin.ToString());
                            get_state.SetRange(el.Name, pc.sliderMin.ToString() + "," + pc.sliderMax.ToString() + ",0");

                            pollCommands.Add(pc);
                        }

                        if (el != null && el["SetCommand"] != null)
                        {
                            SetCommand sc = new SetCommand();

                            sc.type = "slider";
                            sc.name = el.Name;
                            sc.cmdId = el["SetCommand"]["cmdId"].InnerText;
                            sc.cmdTrm = el["SetCommand"]["cmdTrm"].InnerText;

                            setCommands.Add(sc);
                        }
                    }
                }

                // Every element child is registered with an empty message. A PollCommand here must
                // include readToLength.
                if ((xml["Driver"]["Messages"]) != null)
                {
                    foreach (var node in xml["Driver"]["Messages"])
                    {
                        XmlElement el = node as XmlElement;
                        if (el != null)
                        {
                            get_state.SetMessage(el.Name, "");
                        }
                        if (el != null && el["PollCommand"] != null)
                        {
                            PollCommand pc = new PollCommand();

                            pc.type = "message";
                            pc.name = el.Name;
                            pc.pollCmd = el["PollCommand"]["pollCmd"].InnerText;
                            pc.sleep = int.Parse(el["PollCommand"]["sleep"].InnerText);

                            pc.rspRegEx = el["PollCommand"]["rspRegEx"].InnerText;
                            pc.readToLength = el["PollCommand"]["readToLength"].InnerText;

                            pollCommands.Add(pc);
                        }

                        if (el != null && el["SetCommand"] != null)
                        {
                            SetCommand sc = new SetCommand();

                            sc.type = "message";
                            sc.name = el.Name;
                            sc.cmdId = el["SetCommand"]["cmdId"].InnerText;
                            sc.cmdTrm = el["SetCommand"]["cmdTrm"].InnerText;

                            setCommands.Add(sc);
                        }
                    }
                }

                // Statuses are poll-only. statusOnId is stored in the buttonOnId field and
                // compared the same way as for buttons.
                if ((xml["Driver"]["Statuses"]) != null)
                {
                    foreach (var node in xml["Driver"]["Statuses"])
                    {
                        XmlElement el = node as XmlElement;
                        if (el != null)
                        {
                            get_state.SetStatus(el.Name, "0");
                        }
                        if (el != null && el["PollCommand"] != null)
                        {
                            PollCommand pc = new PollCommand();

                            pc.type = "status";
                            pc.name = el.Name;
                            pc.pollCmd = el["PollCommand"]["pollCmd"].InnerText;
                            pc.sleep = int.Parse(el["PollCommand"]["sleep"].InnerText);

                            pc.rspRegEx = el["PollCommand"]["rspRegEx"].InnerText;
                            pc.buttonOnId = el["PollCommand"]["statusOnId"].InnerText;

                            pollCommands.Add(pc);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each GroupMatch child, the capture group numbered by its group attribute is compared
        /// with its value attribute. On equality, each "if" child's tests run first, and then the
        /// features placed directly under GroupMatch are applied. Because the direct features come
        /// last, they override any "if" feature that targets the same control. The data parameter
        /// is not read.
        /// </summary>
        void ParsePollCommandGroupMatch(PollCommand cmd, string data, Match regexMatch)
        {
            foreach(var node in cmd.rspRegExGroups)
            {
                XmlElement el = node as XmlElement;
                if (el != null && el.Name == "GroupMatch")
                {
                    if (regexMatch.Groups[int.Parse(el.Attributes["group"].Value)].Value == el.Attributes["value"].Value)
                    {
                        // check for childred
                        if (el.HasChildNodes)
                        {
                            // first look for 'if' statements
                            foreach(var ifnode in el)
                            {
                                XmlElement ifel = ifnode as XmlElement;
                                if ( ifel != null && ifel.Name == "if" )
                                {
                                    // loop for children to 'if'
                                    foreach(var ifchnode in ifel)
                                    {
                                        XmlElement ifchel = ifchnode as XmlElement;
                                        if (ifchel != null)
                                        {
                                            // ok now lets test for some stuff
                                            if (ifchel.Name == "value")
                                            {
                                                // test a 'value' if statement
                                                if (ifchel.Attributes["lessthan"] != null)
                                                {
                                                    // Every "value" test compares capture group 1,
                                                    // whatever the GroupMatch's group attribute says.
                                                    // Group 1 must parse as an integer here or a
                                                    // FormatException escapes into the polling thread.
                                                    if (int.Parse(regexMatch.Groups[1].Value) < int.Parse(ifchel.Attributes["lessthan"].Value))
                                                    { // a less than if statement evaluates to true
                                                        ParsePollCommandGroupMatchFeatures(ifchel, cmd);
                                                    }
                                                }

                                                // The lessthan, greaterthan and value attributes are
                                                // tested separately, not combined. An element with
                                                // lessthan="10" and greaterthan="2" applies its
                                                // features twice when the value is 5, and once when
                                                // it is 1.
                                                if (ifchel.Attributes["greaterthan"] != null)
                                                {
                                                    if (int.Parse(regexMatch.Groups[1].Value) > int.Parse(ifchel.Attributes["greaterthan"].Value))
                                                    { // a greater than if statement evaluates to true
                                                        ParsePollCommandGroupMatchFeatures(ifchel, cmd);
                                                    }
                                                }

                                                if (ifchel.Attributes["value"] != null)
                                                {
                                                    if (regexMatch.Groups[1].Value == ifchel.Attributes["value"].Value)
                                                    {
                                                        ParsePollCommandGroupMatchFeatures(ifchel, cmd);
                                                    }
                                                }
                                            }
                                            else if (ifchel.Name == "meter")
                                            {
                                                // test a 'meter' if statement
                                                if (ifchel.Attributes["value"] != null)
                                                {
                                                    // Compared as whole strings. Meters written by this
                                                    // driver hold text like "45,100,0", so a plain "45"
                                                    // never matches.
                                                    if (get_state.GetMeter(ifchel.Attributes["name"].Value) == ifchel.Attributes["value"].Value)
                                                    {
                                                        ParsePollCommandGroupMatchFeatures(ifchel, cmd);
                                                    }
                                                }
                                            }
                                            else if (ifchel.Name == "button")
                                            {
                                                // test a 'button' if statement
                                                if (ifchel.Attributes["value"] != null)
                                                {
                                                    if (get_state.GetButton(ifchel.Attributes["name"].Value) == ifchel.Attributes["value"].Value)
                                                    {
                                                        ParsePollCommandGroupMatchFeatures(ifchel, cmd);
                                                    }
                                                }
                                            }
                                            else if (ifchel.Name == "dropdown")
                                            {
                                                // test a 'dropdown' if statement
                                                if (ifchel.Attributes["value"] != null)
                                                {
                                                    if (get_state.GetDropdown(ifchel.Attributes["name"].Value) == ifchel.Attributes["value"].Value)
                                                    {
                                                        ParsePollCommandGroupMatchFeatures(ifchel, cmd);
                                                    }
                                                }
                                            }
                                            else if (ifchel.Name == "slider")
                                            {
                                                // test a 'slider' if statement
                                                if (ifchel.Attributes["value"] != null)
                                                {
                                                    if (get_state.GetSlider(ifchel.Attributes["name"].Value) == ifchel.Attributes["value"].Value)
                                                    {
                                                        ParsePollCommandGroupMatchFeatures(ifchel, cmd);
                                                    }
                                                }
                                            }
                                            else if (ifchel.Name == "message")
                                            {
                                                // test a 'message' if statement
                                                if (ifchel.Attributes["value"] != null)
                                                {
                                                    if (get_state.GetMessage(ifchel.Attributes["name"].Value) == ifchel.Attributes["value"].Value)
                                                    {
                                                        ParsePollCommandGroupMatchFeatures(ifchel, cmd);
                                                    }
                                                }
                                            }
                                            else if (ifchel.Name == "status")
                                            {
                                                // test a 'status' if statement
                                                if (ifchel.Attributes["value"] != null)
                                                {
                                                    if (get_state.GetStatus(ifchel.Attributes["name"].Value) == ifchel.Attributes["value"].Value)
                                                    {
                                                        ParsePollCommandGroupMatchFeatures(ifchel, cmd);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                } 
                            }
                            
                            // no 'if' or continue
                            ParsePollCommandGroupMatchFeatures(el, cmd);
                        }
                        else
                        {
                            // A GroupMatch that matches but has no child nodes only logs to the
                            // console. State is not changed.
                            Console.WriteLine("GroupMatch found, but no action specified.");
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Applies one action element. Each Meter, Button, Dropdown, Slider, Message or Status
        /// child lists controls by element name, and each listed control's value child text is
        /// written to RadioState. Controls for which the getter returns null are skipped, so only
        /// controls registered during parsing can be changed.
        /// </summary>
        void ParsePollCommandGroupMatchFeatures(XmlElement m, PollCommand cmd)
        {
            foreach(var node in m)
            {
                XmlElement nel = node as XmlElement;
                if (nel != null)
                {
                    if (nel.Name == "Meter")
                    {
                        foreach (var mnode in nel)
                        {
                            XmlElement mnel = mnode as XmlElement;
                            if (mnel != null && get_state.GetMeter(mnel.Name) != null)
                            {
                                if (mnel["value"] != null)
                                {
                                    get_state.SetMeter(mnel.Name, mnel["value"].InnerText);
                                }

                                if (mnel["meterMin"] != null)
                                {
                                    // These bounds change the polling command itself, so the new
                                    // maximum is already used when the current response's meter
                                    // value is built and persists for later responses. A meterMax
                                    // of 0 causes every later reply for this meter to be ignored.
                                    cmd.sliderMin = int.Parse(mnel["meterMin"].InnerText);
                                }

                                if (mnel["meterMax"] != null)
                                {
                                    cmd.sliderMax = int.Parse(mnel["meterMax"].InnerText);
                                }
                            }
                        }
                    }

                    if (nel.Name == "Button")
                    {
                        foreach (var mnode in nel)
                        {
                            XmlElement mnel = mnode as XmlElement;
                            if (mnel != null && get_state.GetButton(mnel.Name) != null)
                            {
                                if (mnel["value"] != null)
                                {
                                    get_state.SetButton(mnel.Name, mnel["value"].InnerText);
                                }
                            }
                        }
                    }

                    if (nel.Name == "Dropdown")
                    {
                        foreach (var mnode in nel)
                        {
                            XmlElement mnel = mnode as XmlElement;
                            if (mnel != null && get_state.GetDropdown(mnel.Name) != null)
                            {
                                if (mnel["value"] != null)
                                {
                                    get_state.SetDropdown(mnel.Name, mnel["value"].InnerText);
                                }
                            }
                        }
                    }

                    if (nel.Name == "Slider")
                    {
                        foreach (var mnode in nel)
                        {
                            XmlElement mnel = mnode as XmlElement;
                            if (mnel != null && get_state.GetSlider(mnel.Name) != null)
                            {
                                if (mnel["value"] != null)
                                {
                                    get_state.SetSlider(mnel.Name, mnel["value"].InnerText);
                                }
                            }
                        }
                    }

                    if (nel.Name == "Message")
                    {
                        foreach (var mnode in nel)
                        {
                            XmlElement mnel = mnode as XmlElement;
                            if (mnel != null && get_state.GetMessage(mnel.Name) != null)
                            {
                                if (mnel["value"] != null)
                                {
                                    get_state.SetMessage(mnel.Name, mnel["value"].InnerText);
                                }
                            }
                        }
                    }

                    if (nel.Name == "Status")
                    {
                        foreach (var mnode in nel)
                        {
                            XmlElement mnel = mnode as XmlElement;
                            if (mnel != null && get_state.GetStatus(mnel.Name) != null)
                            {
                                if (mnel["value"] != null)
                                {
                                    get_state.SetStatus(mnel.Name, mnel["value"].InnerText);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Decodes one matched line according to cmd.type, always from capture group 1. Unknown
        /// types fall through the switch and change nothing.
        /// </summary>
        void ParsePollCommandResponse(PollCommand cmd, string data, Match regexMatch)
        {
            string sValue;
            byte[] readBuffer;

            switch (cmd.type)
            {
                case "frequency":
                    // Accepted only if the trimmed text parses as an int. Leading zeros are then
                    // stripped, so "00014074000" becomes "14074000". Values above 2147483647 are
                    // dropped, and an all-zero value becomes an empty string.
                    if (StringIsNumeric(regexMatch.Groups[1].Value.Trim()))
                    {
                        get_state.SetFrequencyA(regexMatch.Groups[1].Value.Trim().TrimStart(new char[] { '0' }));
                    }
                    break;
                case "frequencyB":
                    if (StringIsNumeric(regexMatch.Groups[1].Value.Trim()))
                    {
                        get_state.SetFrequencyB(regexMatch.Groups[1].Value.Trim().TrimStart(new char[] { '0' }));
                    }
                    break;
                case "meter":
                    {
                        // A meter whose maximum is 0 or less is ignored. The GroupMatch rules run
                        // before the value is built, so they can adjust sliderMax and other
                        // controls. Any value they write to this same meter is then overwritten.
                        if (cmd.sliderMax > 0)
                        {
                            if (cmd.rspRegExGroups != null)
                            {
                                ParsePollCommandGroupMatch(cmd, data, regexMatch);
                            }

                            // Leading zeros are stripped and an empty result becomes "0". With
                            // sliderMax 100, "0045" is stored as "45,100,0", and "0000" as
                            // "0,100,0".
                            sValue = regexMatch.Groups[1].Value.Trim().TrimStart(new char[] { '0' });
                            if (sValue.Length <= 0) sValue = "0";

                            string lvalue;
                            lvalue = sValue + "," + cmd.sliderMax.ToString() + ",0";

                            get_state.SetMeter(cmd.name, lvalue);
                        }
                    }
                    break;
                case "button":
                    {
                        // Any text other than an exact match of buttonOnId, including an empty
                        // group, sets the button off.
                        if (regexMatch.Groups[1].Value.Trim() == cmd.buttonOnId)
                        {
                            get_state.SetButton(cmd.name, "1");
                        }
                        else
                        {
                            get_state.SetButton(cmd.name, "0");
                        }
                    }
                    break;
                case "dropdown":
                    {
                        // A reverse lookup from code to label. An unknown code leaves the
                        // selection unchanged. If several labels share a code, each is set in
                        // turn.
                        if (cmd.dpdwList != null)
                        {
                            foreach (var v in cmd.dpdwList)
                            {
                                if (v.Value == regexMatch.Groups[1].Value.Trim())
                                {
                                    get_state.SetDropdown(cmd.name, v.Key);
                                }
                            }
                        }
                    }
                    break;
                case "slider":
                    {
                        if (cmd.sliderMax > 0)
                        {
                            // The value is stored without checking it against sliderMin or
                            // sliderMax.
                            sValue = regexMatch.Groups[1].Value.Trim().TrimStart(new char[] { '0' });
                            if (sValue.Length <= 0) sValue = "0";

                            get_state.SetSlider(cmd.name, sValue);
                        }
                    }
                    break;
                case "message":
                    {
                        if (cmd.readToLength != null)
                        {

                            // Handles replies longer than one terminated read. For example, if
                            // readToLength yields 20 and group 1 captured 12 characters, 8 more
                            // bytes are read and joined with a readTo character between, with
                            // trailing terminators removed from the extra part. If readToLength
                            // does not match, the message is not updated.
                            Match m = Regex.Match(data, cmd.readToLength);
                            if (m.Success && m.Groups.Count > 1)
                            {
                                int len = int.Parse(m.Groups[1].Value);
                                if (len > regexMatch.Groups[1].Value.Length)
                                {
                                    len -= regexMatch.Groups[1].Value.Length;

                                    readBuffer = _port.Read(len, this.readTimeout);

                                    sValue = regexMatch.Groups[1].Value + readTo.ToString() + Encoding.UTF8.GetString(readBuffer).TrimEnd(new char[] { readTo });

                                    get_state.SetMessage(cmd.name, sValue);
                                }
                                else
                                {
                                    get_state.SetMessage(cmd.name, regexMatch.Groups[1].Value);
                                }
                            }
                        }
                        else
                        {
                            get_state.SetMessage(cmd.name, regexMatch.Groups[1].Value);
                        }
                    }
                    break;
                case "status":
                    {
                        // Same on/off rule as buttons, but the result goes to the status table.
                        if (regexMatch.Groups[1].Value.Trim() == cmd.buttonOnId)
                        {
                            get_state.SetStatus(cmd.name, "1");
                        }
                        else
                        {
                            get_state.SetStatus(cmd.name, "0");
                        }
                    }
                    break;
            }
        }

        #endregion

        #region private functions

        /// <summary>
        /// A loop with three states. When input is waiting, it drains every available line and then
        /// allows one poll. When a poll is allowed, it sends one command, sleeps for that command's
        /// delay and waits. Otherwise it idles in 10 ms steps until input arrives or pollingTimeout
        /// passes. A single line can update several controls, because it is tested against every
        /// entry in all three lists.
        /// </summary>
        void RunPollingThread()
        {
            int currentPollingCommand = 0;
            bool isValid = false;

            Match regexMatch;

            DateTime lastResponseTime = DateTime.Now;

            bool poll = true;
            while (IsConnected())
            {
                if (_port.IsDataAvailable())
                {
                    while (_port.IsDataAvailable())
                    {
                        string data = _port.Read(this.readTo, this.readTimeout);
                        if (data != null)
                        {
                            isValid = false;
                            dataRecvdLast = DateTime.Now;
                            foreach (PollCommand cmd in pollCommands)
                            {
                                // A line is counted as recognised if any regex matched with at
                                // least one group. Lines that match nothing are reported through
                                // SetInfo as UnknownData.
                                regexMatch = Regex.Match(data, cmd.rspRegEx);
                                if (regexMatch.Success && regexMatch.Groups.Count > 1)
                                {
                                    isValid = true;
                                    ParsePollCommandResponse(cmd, data, regexMatch);
                                }
                            }

                            foreach (PollCommand cmd in rawCommands)
                            {
                                regexMatch = Regex.Match(data, cmd.rspRegEx);
                                if (regexMatch.Success && regexMatch.Groups.Count > 1)
                                {
                                    isValid = true;
                                    // The terminator is appended back, so consumers receive the
                                    // line as the radio sent it.
                                    get_state.SetRawData(data + readTo.ToString());
                                }
                            }

                            foreach (PollCommand cmd in vCommands)
                            {
                                regexMatch = Regex.Match(data, cmd.rspRegEx);
                                if (regexMatch.Success && regexMatch.Groups.Count > 1)
                                {
                                    isValid = true;
                                    get_state.SetVirtualData(data + readTo.ToString());
                                }
                            }
                        }
                        if (!isValid)
                        {
                            get_state.SetInfo("UnknownData: " + data);
                        }
                    }
                    // Polling resumes only after the input has been drained, so at most one poll
                    // is sent per burst of replies.
                    poll = true;
                }
                else if (poll && pollCommands.Count > 0)
                {
                    this.Poll(currentPollingCommand);
                    poll = false;

                    // lastResponseTime is updated after each send, so this measures time since the
                    // previous poll. With pollingTimeout 5, a poll at t=0 with no reply triggers
                    // "Polling timeout" after 5 s, and the forced send that follows reports
                    // "Polling resumed".
                    if ((DateTime.Now - lastResponseTime).TotalSeconds > this.pollingTimeout)
                    {
                        get_state.SetWarn("Polling resumed");
                    }

                    // The delay is taken from the pollCommands entry at this index, even when Poll
                    // actually sent a TX command.
                    if (pollCommands[currentPollingCommand].sleep > 0)
                    {
                        Thread.Sleep(pollCommands[currentPollingCommand].sleep);
                    }

                    lastResponseTime = DateTime.Now;
                    currentPollingCommand++;
                    // The index wraps over pollCommands. While transmitting, the next line wraps
                    // it again over the shorter TX list: with 8 poll and 2 TX commands, index 2
                    // becomes 0.
                    if (currentPollingCommand >= pollCommands.Count) currentPollingCommand = 0;
                    
                    // if TX, wrap around within the TX polling commands
                    if (get_state.IsTX() && pollTxCommands.Count > 0) currentPollingCommand = (currentPollingCommand >= pollTxCommands.Count ? 0 : currentPollingCommand);
                }
                else
                {
                    // wait for the response before sending next poll
                    if (pollCommands.Count > 0 && (DateTime.Now - lastResponseTime).TotalSeconds > this.pollingTimeout)
                    {
                        get_state.SetWarn("Polling timeout");
                        poll = true;   // this forces a send in case we missed something
                    }
                    Thread.Sleep(10);
                }
            }
        }

        // is send data
        private void Poll(int i)
        {
            // While transmitting with TX commands defined, the TX list is used. Otherwise
            // pollCommands is used. An index past the end of the chosen list falls back to its
            // first entry.
            if (get_state.IsTX() && this.pollTxCommands.Count > 0)
            {
                if (i >= this.pollTxCommands.Count)
                {
                    i = 0;
                }

                lock (comSendLock)
                {
                    _port.Send(this.pollTxCommands[i].pollCmd);
                }
            }
            else
            {
                if (i >= this.pollCommands.Count)
                {
                    i = 0;
                }
                lock (comSendLock)
                {
                    _port.Send(this.pollCommands[i].pollCmd);
                }
            }
        }

        #endregion

        #region data access

        /// <summary>
        /// The text is sent unchanged. Any reply is decoded only by the polling thread through the
        /// regex lists.
        /// </summary>
        public void SendRaw(string data)
        {
            lock (comSendLock)
            {
                _port.Send(data);
            }
        }

        public void SetBand(string band)
        {
        }

        /// <summary>
        /// Builds cmdId + padded value + cmdTrm for each frequency set rule. With cmdId "FA", pad
        /// length 11, pad char '0', cmdTrm ";" and value "14074000", the port receives
        /// "FA00014074000;".
        /// </summary>
        public void SetFrequencyA(string value)
        {
            foreach (SetCommand cmd in setCommands)
            {
                if (cmd.type == "frequency")
                {
                    // build set command
                    string com = cmd.cmdId;
                    com += value.PadLeft(cmd.freqPadLeftLength, cmd.freqPadLeftChar);
                    com += cmd.cmdTrm;

                    lock (comSendLock)
                    {
                        _port.Send(com);
                    }
                }
            }
        }

        /// <summary>
        /// Same construction as SetFrequencyA, using the "frequencyB" rule.
        /// </summary>
        public void SetFrequencyB(string value)
        {
            foreach (SetCommand cmd in setCommands)
            {
                if (cmd.type == "frequencyB")
                {
                    // build set command
                    string com = cmd.cmdId;
                    com += value.PadLeft(cmd.freqPadLeftLength, cmd.freqPadLeftChar);
                    com += cmd.cmdTrm;

                    lock (comSendLock)
                    {
                        _port.Send(com);
                    }
                }
            }
        }

        /// <summary>
        /// The serial-PTT button toggles a control line and writes the new state straight into
        /// RadioState. Every other button only sends buttonOn for "1" or buttonOff for anything
        /// else, and its displayed state changes only when a poll reply reports it.
        /// </summary>
        public void SetButton(string name, string value)
        {
			if ( name == this.btnPTT && this.pinPTTout != SerialPortPTT.PinOutput.None ) 
			{
				SerialPortPTT.Key(this._port, this.pinPTTout, value.ToBool(), this.pinPttReversed);
				get_state.SetButton(name, value);
				return;
			}

            foreach (SetCommand cmd in setCommands)
            {
                if (cmd.type == "button")
                {
                    if (cmd.name == name)
                    {
                        if (value == "1")
                        {
                            lock (comSendLock)
                            {
                                _port.Send(cmd.buttonOn);
                            }
                        }
                        else
                        {
                            lock (comSendLock)
                            {
                                _port.Send(cmd.buttonOff);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The value is a label, not a protocol code. With dpdwList {LSB:1}, cmdId "MD" and cmdTrm
        /// ";", selecting "LSB" sends "MD1;". An unknown label sends nothing.
        /// </summary>
        public void SetDropdown(string name, string value)
        {
            foreach (SetCommand cmd in setCommands)
            {
                if (cmd.type == "dropdown")
                {
                    if (cmd.name == name)
                    {
                        foreach (var item in cmd.dpdwList)
                        {
                            if (value == item.Key)
                            {
                                lock (comSendLock)
                                {
                                    _port.Send(cmd.cmdId + item.Value + cmd.cmdTrm);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The value is inserted as given, with no padding or range check against the slider
        /// bounds.
        /// </summary>
        public void SetSlider(string name, string value)
        {
            foreach (SetCommand cmd in setCommands)
            {
                if (cmd.type == "slider")
                {
                    if (cmd.name == name)
                    {
                        lock (comSendLock)
                        {
                            _port.Send(cmd.cmdId + value + cmd.cmdTrm);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends cmdId + value + cmdTrm for the set rule of the named message. A name with no set
        /// rule sends nothing.
        /// </summary>
        public void SetMessage(string name, string value)
        {
            foreach (SetCommand cmd in setCommands)
            {
                if (cmd.type == "message")
                {
                    if (cmd.name == name)
                    {
                        lock (comSendLock)
                        {
                            _port.Send(cmd.cmdId + value + cmd.cmdTrm);
                        }
                    }
                }
            }
        }


        public void SetMemory(RadioState.Memory mem)
        {
            // not supported by XML driver
        }

        #endregion

        /// <summary>
        /// Uses int.TryParse with default integer styles, so a leading sign and surrounding
        /// whitespace are accepted, for example "-5". Digits beyond the int range return false.
        /// </summary>
        bool StringIsNumeric(string numericString)
        {
            return (int.TryParse(numericString, out _));
        }
    }
}
