/*
 * Emulates a transceiver's semicolon-terminated text command protocol on a serial port, answering
 * a client program from the state of an IRadio and passing its set commands on to that radio.
 * Start subscribes to the port's data and line-change events and to the radio's frequency events,
 * then launches a background worker. Each DataAvailable event releases a semaphore that wakes the
 * worker, which reads one command at a time, upper-cases it and hands it to processCommand.
 * processCommand either sends a reply, built from radio state (often through the Generate*_RSP
 * helpers) or fixed text, or changes radio buttons, dropdowns, sliders, messages and frequencies.
 * On virtual ports, CTS changes drive the radio's transmit button and DSR changes raise KeyOn and
 * KeyOff, and the AI, K2 and K3 commands store modes that shape later replies. Stop detaches
 * everything and joins the worker, and Dispose(true) calls Stop.
 */
using System;
using System.Linq;
using System.Threading;
using System.Text;
using RalsaRex.RCF;

namespace RalsaRex.VSP
{
    /// <summary>
    /// processCommand and the Generate helpers run on the worker thread. The CTS, DSR,
    /// DataAvailable and frequency-change handlers run on whichever thread raises the port or radio
    /// event. The fields marked volatile are the flags read across those threads: _isConnected by
    /// the worker loop, eventDelayComplete by the line handlers and disposed by Dispose.
    /// </summary>
    public class VirtualRadio : IDisposable
    {
        /// <summary>
        /// Set at the end of Dispose(bool). Once it is true, any further Dispose call returns
        /// without doing anything.
        /// </summary>
        private volatile bool disposed = false;
        /// <summary>
        /// True between Start and Stop. It stops both methods from acting twice, and it is the loop
        /// condition of SerialDataThread, so clearing it is what ends the worker.
        /// </summary>
        private volatile bool _isConnected;
        /// <summary>
        /// Port the emulated protocol runs over. It is set by the constructor and set to null by
        /// Dispose.
        /// </summary>
        private IComPort _port;
        /// <summary>
        /// Radio whose state answers the queries and whose controls the set commands change. Most
        /// branches reach it through RadioState(), and some test it for null first.
        /// </summary>
        private IRadio _radio;
        /// <summary>
        /// Subscribers receive the DSR reading, a bool?, as the sender rather than this
        /// VirtualRadio, so they must cast it accordingly.
        /// </summary>
        public event EventHandler KeyOn;
        public event EventHandler KeyOff;
        /// <summary>
        /// Auto-information level stored by the AI command so that a later AI query can echo it
        /// back. No other command here reads AIMode.
        /// </summary>
        private enum AIModes { Off, AI1, AI2, AI3 }
        /// <summary>
        /// The K2 command can select K20, K21 or K22. K22 and K23 give the longer GT, NB and PC
        /// replies, and K22 also gives the extended FW reply. The enum names are sent verbatim as
        /// K2 replies.
        /// </summary>
        private enum K2Modes { K20, K21, K22, K23 }
        /// <summary>
        /// The K3 command selects K30 or K31. K30 widens the SM reading to 0..21, and K31 blocks
        /// the extended FW reply. As with K2, the enum names are sent verbatim as replies.
        /// </summary>
        private enum K3Modes { K31, K30 }
        /// <summary>
        /// Defaults are AI off, K20 and K30. Neither Start nor Stop resets these modes, so a
        /// client's choices survive a restart.
        /// </summary>
        private AIModes AIMode = AIModes.Off;
        private K2Modes K2Mode = K2Modes.K20;
        private K3Modes K3Mode = K3Modes.K30;
        /// <summary>
        /// Wall-clock time of the latest Start. The CTS and DSR handlers compare it with
        /// DateTime.Now to mute line changes during the first second.
        /// </summary>
        private DateTime started;
        /// <summary>
        /// False until a line change arrives more than one second after Start. It is read and
        /// written only by the CTS and DSR handlers.
        /// </summary>
        private volatile bool eventDelayComplete;
        /// <summary>
        /// Background worker running SerialDataThread. Each Start creates a new one, and Stop
        /// clears the field after the join.
        /// </summary>
        private System.Threading.Thread serialThread;
        /// <summary>
        /// Wake-up signal from DataAvailable to the worker. It starts at zero with a maximum of
        /// one, so it works as a binary flag: several releases before the worker waits still leave
        /// a single pending wake-up.
        /// </summary>
        private readonly SemaphoreSlim serialDataWait = new SemaphoreSlim(0, 1);
        /// <summary>
        /// Scratch step of the latest tune command. UP and DN store hertz taken from UpDnStepSizes.
        /// The two-character letter commands store a multiplier of 10 Hz, and the single-letter
        /// commands store 10.
        /// </summary>
        private int tmpzystep = 1;
        /// <summary>
        /// Scratch target frequency computed by the tune commands. It is sent to the radio as a
        /// string only if it passes the direction check against the last reported frequency.
        /// </summary>
        private double tmpzyfreq;
        /// <summary>
        /// Last VFO A frequency the radio reported through FrequencyAChanged. Zero means nothing
        /// has been reported since Start, and that value lets any step through.
        /// </summary>
        private double lastzyfreq;
        private double tmpzybfreq;
        /// <summary>
        /// VFO B counterpart of lastzyfreq. It is fed by FrequencyBChanged and checked by UPB and
        /// DNB.
        /// </summary>
        private double lastzybfreq;
        /// <summary>
        /// Last numeric VFO A frequency seen by an FA or IF query. It is reused whenever the
        /// radio's reading is not numeric, and it starts as "50000".
        /// </summary>
        private string lastFreqA = "50000";
        /// <summary>
        /// VFO B counterpart of lastFreqA, updated only by FB queries.
        /// </summary>
        private string lastFreqB = "50000";
        /// <summary>
        /// Step sizes in Hz for the UP/DN commands, indexed by the digit after the command. The
        /// index range is 0..9, and indices 0 and 1 are both 1 Hz.
        /// </summary>
        private readonly int[] UpDnStepSizes = new int[] { 1, 1, 20, 50, 1000, 2000, 3000, 5000, 100, 200 };

        /// <summary>
        /// Only stores the two references. No handler is attached and no thread runs until Start,
        /// which dereferences both, so they must be non-null by then.
        /// </summary>
        public VirtualRadio(IComPort vport, IRadio radio)
        {
            // Only the constructor clears this flag. After the first latch, a later Stop and Start
            // therefore does not mute line changes again.
            this.eventDelayComplete = false;
            this._port = vport;
            this._radio = radio;
        }

        /// <summary>
        /// Public entry point of the dispose pattern. It runs the managed cleanup path and then
        /// takes the object off the finalization queue.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            // Without this call, the finalizer would later run Dispose(false). The disposed flag
            // would turn that into a no-op, but the object would still wait for finalization.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Stop only runs on the disposing path. From the finalizer the port and radio references
        /// are just dropped, because they may already be finalized.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Makes disposal idempotent. Repeated calls return without touching the port or the
            // radio.
            if(!this.disposed)
            {
                if(disposing)
                {
                    // Stop needs both references to detach its handlers, so it has to run before
                    // they are set to null below.
                    this.Stop();
                }
                this._port = null;
                this._radio = null;
                this.disposed = true;
            }
        }

        /// <summary>
        /// Runs only when Dispose was never called, because Dispose suppresses finalization. It
        /// takes the path that skips Stop.
        /// </summary>
        ~VirtualRadio()
        {
            Dispose(false);
        }

        /// <summary>
        /// Calling Start while connected does nothing. After a Stop it can run again, attaching
        /// fresh handlers and creating a new worker thread.
        /// </summary>
        public void Start()
        {
            if(!this._isConnected)
            {
                // Recorded before the line handlers are attached, so their one-second check always
                // compares against this Start's time.
                started = DateTime.Now;
                // Line-change keying is wired only for virtual ports. Stop checks the same
                // condition when detaching these handlers.
                if(this._port.IsVirtualPort())
                {
                    this._port.CTS_Changed += _port_CTS_Changed;
                    this._port.DSR_Changed += _port_DSR_Changed;
                }
                // Must be true before the worker starts. SerialDataThread tests it as its loop
                // condition and would return at once otherwise.
                this._isConnected = true;
                // Clearing both means the first tune command after Start skips the direction
                // check, because a last frequency of zero always passes.
                this.lastzyfreq = 0;
                this.lastzybfreq = 0;
                // The frequency-change events feed lastzyfreq and lastzybfreq, which bound the
                // direction checks in the UP/DN and single-letter step commands.
                this._radio.RadioState().FrequencyAChanged += VirtualRadio_FrequencyAChanged;
                this._radio.RadioState().FrequencyBChanged += VirtualRadio_FrequencyBChanged;
                // Attached before the worker exists. A release that happens before the first wait
                // leaves the count at one, so that data still wakes the worker.
                this._port.DataAvailable += _port_DataAvailable;
                this.serialThread = new System.Threading.Thread(SerialDataThread);
                // As a background thread, the worker does not keep the process alive if Stop is
                // never called.
                this.serialThread.IsBackground = true;
                this.serialThread.Start();
            }
        }

        private void VirtualRadio_FrequencyBChanged(object sender, EventArgs e)
        {
            this.lastzybfreq = sender.ToString().ToDouble();
        }

        /// <summary>
        /// VFO A counterpart. It stores the reported frequency that UP, DN and the letter step
        /// commands compare their targets against.
        /// </summary>
        private void VirtualRadio_FrequencyAChanged(object sender, EventArgs e)
        {
            this.lastzyfreq = sender.ToString().ToDouble();
        }

        /// <summary>
        /// Does nothing unless connected. It undoes Start in order: the radio handlers first, then
        /// the port handlers, and last the worker join.
        /// </summary>
        public void Stop()
        {
            if(this._isConnected)
            {
                // Cleared before any detaching, so the worker's loop condition is already false if
                // a later step throws.
                this._isConnected = false;
                this._radio.RadioState().FrequencyAChanged -= VirtualRadio_FrequencyAChanged;
                this._radio.RadioState().FrequencyBChanged -= VirtualRadio_FrequencyBChanged;
                // The port may already be failing at this point. Detach errors are swallowed so
                // the radio handlers are still removed and the worker thread is still joined.
                try
                {
                    this._port.DataAvailable -= _port_DataAvailable;
                }
                catch
                {

                }
                try
                {
                    if(this._port.IsVirtualPort())
                    {
                        this._port.CTS_Changed -= _port_CTS_Changed;
                        this._port.DSR_Changed -= _port_DSR_Changed;
                    }
                }
                catch
                {

                }
                var t = this.serialThread;
                // _isConnected is already false, so the worker leaves its loop within about 500
                // ms; the 5000 ms bound covers a slow in-progress read.
                t?.JoinOrAbort(5000);
                // Cleared so that the next Start creates and starts a new thread instead of
                // referring to the finished one.
                this.serialThread = null;
            }
        }

        /// <summary>
        /// DSR handler, attached by Start only for virtual ports. It shares started and
        /// eventDelayComplete with the CTS handler, so a change on either line after the first
        /// second ends the mute for both.
        /// </summary>
        private void _port_DSR_Changed(object sender, EventArgs e)
        {
            // Line changes in the first second after Start are dropped. After that the flag
            // latches, so the clock is not read again. Start does not clear it.
            if(!this.eventDelayComplete)
            {
                if((DateTime.Now - this.started).TotalSeconds > 1)
                {
                    this.eventDelayComplete = true;
                }
                else
                {
                    return;
                }
            }

            // DSR drives raw keying. Only the state true raises KeyOn; false and an unreadable
            // null both raise KeyOff. The nullable state itself is passed as the event sender.
            if(this._radio.SupportsRawCW())
            {
                bool? dtrstate = this._port.GetDSR();
                if(dtrstate == true)
                {
                    this.KeyOn?.Invoke(dtrstate, EventArgs.Empty);
                }
                else
                {
                    this.KeyOff?.Invoke(dtrstate, EventArgs.Empty);
                }
            }
            return;
        }

        /// <summary>
        /// CTS handler, attached alongside the DSR handler. The transmit button name is looked up
        /// again on every change, and the button is written as "1" or "0" from the CTS reading.
        /// </summary>
        private void _port_CTS_Changed(object sender, EventArgs e)
        {
            if(!this.eventDelayComplete)
            {
                if((DateTime.Now - this.started).TotalSeconds > 1)
                {
                    this.eventDelayComplete = true;
                }
                else
                {
                    return;
                }
            }
            // CTS drives the radio's transmit button, on when CTS reads true and off otherwise.
            // Nothing happens if the radio names no TX button.
            string button = this._radio.RadioState().GetTXButton();
            if(button != null)
            {
                this._radio.SetButton(button, this._port.GetCTS() == true ? "1" : "0");
            }
        }

        private void _port_DataAvailable(object sender, EventArgs e)
        {
            // serialDataWait is created with a maximum count of one, and releasing past that
            // maximum throws. Releasing only at zero collapses a burst of DataAvailable events
            // into a single wake-up of the worker.
            if(this.serialDataWait.CurrentCount == 0)
            {
                this.serialDataWait.Release();
            }
        }

        /// <summary>
        /// Worker loop started by Start. It drains every complete command waiting on the port, then
        /// sleeps on serialDataWait for up to 500 ms. The bound means the loop notices _isConnected
        /// turning false within about half a second even when no data arrives, well inside the 5000
        /// ms Stop allows for the join.
        /// </summary>
        private void SerialDataThread()
        {
            byte[] buffer;
            // Terminator byte passed to Read. Each read returns one command up to this character.
            byte endChar = Convert.ToByte(';');
            while(this._isConnected)
            {
                // When data is already waiting, the worker reads without waiting on the semaphore
                // first. Bytes that arrived before or during the previous pass are therefore
                // handled without a new DataAvailable event.
                if(this._port.IsDataAvailable())
                {
                    while(this._port.IsDataAvailable())
                    {
                        // Reads up to and including the next ';', giving up after 500 ms. An empty
                        // result means nothing complete arrived in time, so control drops back to
                        // the outer loop.
                        buffer = this._port.Read(endChar, 500);
                        if(buffer.IsEmpty())
                        {
                            break;
                        }
                        string s;
                        // A decoding exception is caught here, so one malformed read does not end
                        // the worker loop.
                        try
                        {
                            s = Encoding.UTF8.GetString(buffer);
                        }
                        catch(Exception)
                        {
                            s = null;
                        }
                        if(!s.IsEmpty(false))
                        {
                            // Input is upper-cased before dispatch, so a lowercase command still
                            // matches the upper-case case labels below.
                            this.processCommand(s.ToUpper());
                        }
                    }
                }
                else
                {
                    // The wait result is discarded. A signal and a 500 ms timeout both lead back
                    // to the _isConnected test and the availability check.
                    _ = this.serialDataWait.Wait(500);
                }
            }
            return;
        }

        /// <summary>
        /// Diagnostic trace to the console only. Nothing is sent to the port.
        /// </summary>
        private void OnInfo(string data)
        {
            Console.WriteLine("VirtualRadio->" + data);
        }

        /// <summary>
        /// Dispatches one command. cmd is expected without its ';' terminator, which the length
        /// tests and exact matches such as cmd == "XF" rely on. For most commands, two letters (or
        /// three with the '$' sub-receiver marker) is a query that gets a reply. Anything longer is
        /// a set, and many sets are only logged. Empty input is answered with a bare ";". A single
        /// letter is a 10 Hz tune step handled at the end.
        /// </summary>
        private void processCommand(string cmd)
        {
            if(cmd.Length <= 0)
            {
                _port.Send(";");
                return;
            }
            // Commands of two or more characters dispatch on their first two characters. A single
            // character skips the switch and goes to the letter-step block at the end.
            if(cmd.Length > 1)
            {
                string cmd2 = cmd.Substring(0, 2);
                // Each case tells a query from a set by length. The limit is 2 for commands
                // without a sub-receiver form and 3 for those that have one, such as AG, NL, RA,
                // RG and SQ.
                switch(cmd2)
                {
                    // "AG$" is answered "AG$000;" and "AG" is answered "AG000;". A three-character
                    // form without '$', such as "AG0", is also treated as a query and gets
                    // "AG000;".
                    case "AG":
                        if(cmd.Length > 3)
                        {
                            this.OnInfo("SET: " + cmd);
                            break;
                        }
                        else if(cmd.Contains("AG$"))
                        {
                            _port.Send("AG$000;");
                        }
                        else
                        {
                            _port.Send("AG000;");
                        }
                        break;
                    // AI4 is accepted but stored as AI2. Any AI command without a digit 0..4 is
                    // answered with the stored mode.
                    case "AI":
                        // Contains searches the whole command, starting with AI0, so the first
                        // matching pattern wins. A set gets no reply; only the bare query falls
                        // through to the else branch.
                        if(cmd.Contains("AI0"))
                        {
                            this.AIMode = AIModes.Off;
                        }
                        else if(cmd.Contains("AI1"))
                        {
                            this.AIMode = AIModes.AI1;
                        }
                        else if(cmd.Contains("AI2"))
                        {
                            this.AIMode = AIModes.AI2;
                        }
                        else if(cmd.Contains("AI3"))
                        {
                            this.AIMode = AIModes.AI3;
                        }
                        else if(cmd.Contains("AI4"))
                        {
                            this.AIMode = AIModes.AI2;
                        }
                        else
                        {
                            if(this.AIMode == AIModes.AI3)
                            {
                                _port.Send("AI3;");
                            }
                            else if(this.AIMode == AIModes.AI2)
                            {
                                _port.Send("AI2;");
                            }
                            else if(this.AIMode == AIModes.AI1)
                            {
                                _port.Send("AI1;");
                            }
                            else
                            {
                                _port.Send("AI0;");
                            }
                        }
                        break;
                    case "AN":
                        // Any third character makes this a set. Only the radio's Antenna dropdown
                        // is changed, and only when that dropdown exists.
                        if(cmd.Length > 2)
                        {
                            this.OnInfo("SET: " + cmd);
                            if((this._radio != null) && (this._radio.RadioState().GetDropdown("Antenna") != null))
                            {
                                // "AN1" selects "One" and "AN2" selects "Two". Other digits are
                                // only logged.
                                if(cmd.StartsWith("AN1"))
                                {
                                    this._radio.SetDropdown("Antenna", "One");
                                }
                                else if(cmd.StartsWith("AN2"))
                                {
                                    this._radio.SetDropdown("Antenna", "Two");
                                }
                            }
                        }
                        else
                        {
                            _port.Send(this.GenerateAN_RSP());
                        }
                        break;
                    // AP sets are only logged, and the query always gets "AP0;".
                    case "AP":
                        if(cmd.Length > 2)
                        {
                            this.OnInfo("SET: " + cmd);
                            break;
                        }
                        else
                        {
                            _port.Send("AP0;");
                        }
                        break;
                    case "BG":
                        // When there is no radio, BG gets no reply at all.
                        if(this._radio != null)
                        {
                            string button = this._radio.RadioState().GetTXButton();
                            if(button != null)
                            {
                                // Transmit state comes from the radio's TX button: BG00T while it
                                // is on. BG00R is sent when it is off or when the radio has no TX
                                // button.
                                if(this._radio.RadioState().GetButton(button).ToBool())
                                {
                                    _port.Send("BG00T;");
                                }
                                else
                                {
                                    _port.Send("BG00R;");
                                }
                            }
                            else
                            {
                                _port.Send("BG00R;");
                            }
                        }
                        break;
                    case "BN":
                        // The band cannot be changed from here. BN sets are logged, and queries
                        // report the radio's current band.
                        if(cmd.Length > 2)
                        {
                            this.OnInfo("SET: " + cmd);
                            break;
                        }
                        else
                        {
                            _port.Send(this.GenerateBN_RSP());
                        }
                        break;
                    case "BW":
                        // "BW" and three-character forms such as "BW$" all get the same fixed
                        // "BW0280;", without a '$'.
                        if(cmd.Length > 3)
                        {
                            this.OnInfo("SET: " + cmd);
                            break;
                        }
                        else
                        {
                            _port.Send("BW0280;");
                        }
                        break;
                    case "CP":
                        // CP queries get a fixed "CP000;", and CP sets have no effect on the
                        // radio.
                        if(cmd.Length > 2)
                        {
                            this.OnInfo("SET: " + cmd);
                            break;
                        }
                        else
                        {
                            _port.Send("CP000;");
                        }
                        break;
                    // Three characters or fewer is a query answered with a fixed "CW60;". Longer
                    // text is only logged.
                    case "CW":
                        if(cmd.Length > 3)
                        {
                            this.OnInfo("SET: " + cmd);
                            break;
                        }
                        else
                        {
                            _port.Send("CW60;");
                        }
                        break;
                    // DB and DS are acknowledged with a bare ";" whatever follows them.
                    case "DB":
                        _port.Send(";");
                        break;
                    case "DS":
                        _port.Send(";");
                        break;
                    // DN mirrors UP: DNB acts on VFO B and any other DN command acts on VFO A. The
                    // digits after the prefix pick the step from UpDnStepSizes, and no reply is
                    // sent.
                    case "DN":
                        if(cmd.StartsWith("DNB"))
                        {
                            int stepi = 0;
                            if(cmd.Length > 3)
                            {
                                // Same index rule as UP. "DNB5" steps VFO B down 2000 Hz.
                                stepi = Math.Min(Math.Max(cmd.Substring(3).ToInt(), 0), this.UpDnStepSizes.Length - 1);
                            }
                            this.tmpzystep = this.UpDnStepSizes[stepi];
                            // The step is subtracted from the current VFO B reading and the result
                            // rounded. For example, "DNB4" on 7074000 gives 7073000.
                            this.tmpzyfreq = Math.Round(this._radio.RadioState().GetFrequencyB().ToDouble() - this.tmpzystep);
                            // A downward step is only sent if it lands below the last frequency
                            // reported for VFO B, or when nothing has been reported since Start.
                            if((this.tmpzyfreq < this.lastzybfreq) || (this.lastzybfreq == 0))
                            {
                                this._radio.SetFrequencyB(this.tmpzyfreq.ToString());
                            }
                        }
                        else
                        {
                            // "DN" alone keeps index 0, a 1 Hz step. "DN7" gives 5000 Hz, and
                            // values outside 0..9 are clamped to the nearest end of the table.
                            int stepi = 0;
                            if(cmd.Length > 2)
                            {
                                stepi = Math.Min(Math.Max(cmd.Substring(2).ToInt(), 0), this.UpDnStepSizes.Length - 1);
                            }
                            this.tmpzystep = this.UpDnStepSizes[stepi];
                            this.tmpzyfreq = Math.Round(this._radio.RadioState().GetFrequencyA().ToDouble() - this.tmpzystep);
                            // The same downward check as DNB, here against lastzyfreq for VFO A.
                            if((this.tmpzyfreq < this.lastzyfreq) || (this.lastzyfreq == 0))
                            {
                                this._radio.SetFrequencyA(this.tmpzyfreq.ToString());
                            }
                        }
                        break;
                    case "DT":
                        // The inner switch compares the whole command, so only exactly "DT0" to
                        // "DT3" change the dropdown. "DT4" or "DT00" are only logged.
                        if(cmd.Length > 2)
                        {
                            this.OnInfo("SET: " + cmd);
                            if((this._radio != null) && (this._radio.RadioState().GetDropdown("Data Mode") != null))
                            {
                                switch(cmd)
                                {
                                    case "DT0":
                                        this._radio.SetDropdown("Data Mode", "DATA");
                                        break;
                                    case "DT1":
                                        this._radio.SetDropdown("Data Mode", "AFSK");
                                        break;
                                    case "DT2":
                                        this._radio.SetDropdown("Data Mode", "FSK");
                                        break;
                                    case "DT3":
                                        this._radio.SetDropdown("Data Mode", "PSK");
                                        break;
                                }
                            }
                        }
                        else
                        {
                            _port.Send(this.GenerateDT_RSP());
                        }
                        break;
                    case "DV":
                        // DV sets are logged, and the query always gets "DV0;".
                        if(cmd.Length > 2)
                        {
                            this.OnInfo("SET: " + cmd);
                            break;
                        }
                        else
                        {
                            _port.Send("DV0;");
                        }
                        break;
                    case "ES":
                        // ES sets are logged, and the query always gets "ES0;".
                        if(cmd.Length > 2)
                        {
                            this.OnInfo("SET: " + cmd);
                            break;
                        }
                        else
                        {
                            _port.Send("ES0;");
                        }
                        break;
                    case "FA":
                        // More than three characters sets VFO A. "FA" and any three-character form
                        // are answered as queries.
                        if(cmd.Length > 3)
                        {
                            this.OnInfo("SET: " + cmd);
                            // Strips the prefix and leading zeros, so "FA00014074000" is passed on
                            // as "14074000". Non-numeric text is ignored.
                            string strfreq = cmd.Replace("FA", "").TrimStart(new char[] { '0' });
                            if(strfreq.IsNumeric())
                            {
                                if(this._radio != null)
                                {
                                    this._radio.SetFrequencyA(strfreq);
                                }
                            }
                        }
                        else
                        {
                            // Query reply is the 11-digit zero-padded frequency. The default
                            // "50000" gives "FA00000050000;". A non-numeric reading from the radio
                            // repeats the last good value.
                            if(this._radio.RadioState().GetFrequencyA().IsNumeric())
                            {
                                // The frequency is read once for the test and once to store it.
                                // Because the IF reply also updates lastFreqA, an FA query may
                                // echo a value last seen by IF.
                                this.lastFreqA = this._radio.RadioState().GetFrequencyA();
                            }
                            _port.Send("FA" + this.lastFreqA.PadLeft(11, '0') + ";");
                        }
                        break;
                    case "FB":
                        // VFO B mirror of FA. Sets go to SetFrequencyB, and queries read and
                        // update lastFreqB.
                        if(cmd.Length > 3)
                        {
                            this.OnInfo("SET: " + cmd);
                            string strfreq = cmd.Replace("FB", "").TrimStart(new char[] { '0' });
                            if(strfreq.IsNumeric())
                            {
                                if(this._radio != null)
                                {
                                    this._radio.SetFrequencyB(strfreq);
                                }
                            }
                        }
                        else
                        {
                            if(this._radio.RadioState().GetFrequencyB().IsNumeric())
                            {
                                this.lastFreqB = this._radio.RadioState().GetFrequencyB();
                            }
                            // For example, a VFO B reading of 7074000 gives "FB00007074000;".
                            _port.Send("FB" + this.lastFreqB.PadLeft(11, '0') + ";");
                        }
                        break;
                    case "FR":
                        if(cmd.Length > 2)
                        {
                            this.OnInfo("SET: " + cmd);
                            // Selecting a receive VFO first cancels split if it is on. Without
                            // split, Tx-m is realigned to match VFO A, so transmit follows the
                            // chosen VFO.
                            if((this._radio != null) && (this._radio.RadioState().GetButton("Split") != null) && this._radio.RadioState().GetButton("Split").ToBool())
                            {
                                this._radio.SetButton("Split", "0");
                            }
                            else if((this._radio != null) && (this._radio.RadioState().GetButton("Tx-m") != null) && (this._radio.RadioState().GetButton("VFO A") != null))
                            {
                                bool b = this._radio.RadioState().GetButton("Tx-m").ToBool() != this._radio.RadioState().GetButton("VFO A").ToBool();
                                if(b)
                                {
                                    // Tx-m receives VFO A's raw button value rather than a fixed
                                    // "1", so afterwards the two read the same.
                                    this._radio.SetButton("Tx-m", this._radio.RadioState().GetButton("VFO A"));
                                }
                            }
                            // This runs after the split and Tx-m adjustments above. "FR2" or any
                            // other digit still triggers those adjustments, although no VFO button
                            // is pressed here.
                            if((this._radio != null) && (this._radio.RadioState().GetButton("VFO A") != null) && (this._radio.RadioState().GetButton("VFO B") != null))
                            {
                                // "FR0" presses VFO A and "FR1" presses VFO B. Other digits change
                                // nothing here.
                                if(cmd.Substring(2, 1) == "0")
                                {
                                    this._radio.SetButton("VFO A", "1");
                                }
                                else if(cmd.Substring(2, 1) == "1")
                                {
                                    this._radio.SetButton("VFO B", "1");
                                }
                            }
                        }
                        else
                        {
                            if((this._radio.RadioState().GetButton("VFO A") != null) && (this._radio.RadioState().GetButton("VFO B") != null))
                            {
                                // Reports VFO B (FR1) only when VFO A reads exactly "0". Radios
                                // lacking either button always report FR0.
                                _port.Send("FR" + (this._radio.RadioState().GetButton("VFO A") == "0" ? "1" : "0") + ";");
                            }
                            else
                            {
                                _port.Send("FR0;");
                            }
                        }
                        break;
                    case "FT":
                        if(cmd.Length > 2)
                        {
                            this.OnInfo("SET: " + cmd);
                            // Three radio layouts are handled, in priority order: a Split button;
                            // Tx-m without a VFO A button, where FT0 presses Tx-m and FT1 presses
                            // Tx-s; and Tx-m with VFO A, where the digit is written to the
                            // transmit button opposite the active VFO.
                            if((this._radio != null) && (this._radio.RadioState().GetButton("Split") != null))
                            {
                                // Split is written only when the request differs from its current
                                // state, so a repeated "FT1" does not press it again.
                                if((cmd.StartsWith("FT1")) && !(this._radio.RadioState().GetButton("Split").ToBool()))
                                {
                                    this._radio.SetButton("Split", "1");
                                }
                                else if((cmd.StartsWith("FT0")) && (this._radio.RadioState().GetButton("Split").ToBool()))
                                {
                                    this._radio.SetButton("Split", "0");
                                }
                            }
                            else if((this._radio != null) && (this._radio.RadioState().GetButton("Tx-m") != null) && (this._radio.RadioState().GetButton("VFO A") == null))
                            {
                                if(!(cmd.Substring(2, 1).ToBool()))
                                {
                                    this._radio.SetButton("Tx-m", "1");
                                }
                                else
                                {
                                    this._radio.SetButton("Tx-s", "1");
                                }
                            }
                            else if((this._radio != null) && (this._radio.RadioState().GetButton("Tx-m") != null))
                            {
                                if(this._radio.RadioState().GetButton("VFO A").ToBool())
                                {
                                    // With VFO A on, "FT1" writes "1" to Tx-s and "FT0" writes "0"
                                    // to it. With VFO A off, the same digits go to Tx-m.
                                    this._radio.SetButton("Tx-s", cmd.Substring(2, 1));
                                }
                                else
                                {
                                    this._radio.SetButton("Tx-m", cmd.Substring(2, 1));
                                }
                            }
                        }
                        else
                        {
                            // The query checks the same three layouts in the same order as the set
                            // branch. When none is present, it falls back to "FT0;".
                            if((this._radio != null) && (this._radio.RadioState().GetButton("Split") != null))
                            {
                                if(this._radio.RadioState().GetButton("Split").ToBool())
                                {
                                    _port.Send("FT1;");
                                }
                                else
                                {
                                    _port.Send("FT0;");
                                }
                            }
                            else if((this._radio != null) && (this._radio.RadioState().GetButton("Tx-m") != null) && (this._radio.RadioState().GetButton("VFO A") == null))
                            {
                                // On the layout without VFO buttons, split is read straight from
                                // Tx-s.
                                if(this._radio.RadioState().GetButton("Tx-s").ToBool())
                                {
                                    _port.Send("FT1;");
                                }
                                else
                                {
                                    _port.Send("FT0;");
                                }
                            }
                            else if((this._radio != null) && (this._radio.RadioState().GetButton("Tx-m") != null))
                            {
                                // On the Tx-m/VFO layout, split is reported whenever a transmit
                                // selection differs from the matching receive VFO selection.
                                if((this._radio.RadioState().GetButton("Tx-m").ToBool() != this._radio.RadioState().GetButton("VFO A").ToBool()) || (this._radio.RadioState().GetButton("Tx-s").ToBool() != this._radio.RadioState().GetButton("VFO B").ToBool()))
                                {
                                    _port.Send("FT1;");
                                }
                                else
                                {
                                    _port.Send("FT0;");
                                }
                            }
                            else
                            {
                                _port.Send("FT0;");
                            }
                        }
                        break;
                    case "FW":
                        // Longer than three characters is a set and is only logged. "FW$" asks for
                        // the sub-receiver form of the reply.
                        if(cmd.Length > 3)
                        {
                            this.OnInfo("SET: " + cmd);
                            break;
                        }
                        else if(cmd.StartsWith("FW$"))
                        {
                            _port.Send(this.GenerateFW_RSP(true));
                        }
                        else
                        {
                            _port.Send(this.GenerateFW_RSP(false));
                        }
                        break;
                    case "GT":
                        // GT sets are logged. The query's reply length depends on K2Mode.
                        if(cmd.Length > 3)
                        {
                            this.OnInfo("SET: " + cmd);
                            break;
                        }
                        else
                        {
                            // K22 and K23 select the longer reply forms here and in the NB and PC
                            // replies.
                            if((this.K2Mode == K2Modes.K22) || (this.K2Mode == K2Modes.K23))
                            {
                                _port.Send("GT0021;");
                            }
                            else
                            {
                                _port.Send("GT002;");
                            }
                        }
                        break;
                    case "IC":
                        // IC is acknowledged with a bare ";".
                        _port.Send(";");
                        break;
                    case "MG":
                        // MG queries get a fixed "MG000;", and longer MG commands are only logged.
                        if(cmd.Length > 3)
                        {
                            this.OnInfo("SET: " + cmd);
                            break;
                        }
                        else
                        {
                            _port.Send("MG000;");
                        }
                        break;
                    case "ID":
                        // ID gets the same fixed reply whatever follows it.
                        _port.Send("ID017;");
                        break;
                    case "IF":
                        // Every command starting with IF is answered with the full status record,
                        // and any arguments are ignored.
                        _port.Send(this.GenerateIF_RSP());
                        break;
                    case "IS":
                        // IS queries get a fixed reply that contains a space. Longer IS commands
                        // are only logged.
                        if(cmd.Length > 3)
                        {
                            this.OnInfo("SET: " + cmd);
                            break;
                        }
                        else
                        {
                            _port.Send("IS 1500;");
                        }
                        break;
                    case "K2":
                        // Only exactly "K20", "K21" or "K22" change the mode. "K2", "K23" and any
                        // other text leave it as it is, and every K2 command gets a reply.
                        switch(cmd)
                        {
                            case "K20":

                                this.K2Mode = K2Modes.K20;
                                break;
                            case "K21":
                                this.K2Mode = K2Modes.K21;
                                break;
                            case "K22":
                                this.K2Mode = K2Modes.K22;
                                break;
                        }
                        // The enum name doubles as the reply, e.g. "K22;". An unrecognised
                        // argument, or a bare query, just echoes the current mode.
                        _port.Send(this.K2Mode.ToString() + ";");
                        break;
                    case "K3":
                        // K3 works like K2: exactly "K30" or "K31" change the mode. Every K3
                        // command is answered with the current mode, for example "K31;".
                        switch(cmd)
                        {
                            case "K30":
                                this.K3Mode = K3Modes.K30;
                                break;
                            case "K31":
                                this.K3Mode = K3Modes.K31;
                                break;
                        }
                        _port.Send(this.K3Mode.ToString() + ";");
                        break;
                    case "KS":
                        // More than three characters is a set. "KS" or a three-character form is a
                        // query, answered by GenerateKS_RSP from the CW Speed slider.
                        if(cmd.Length > 3)
                        {
                            this.OnInfo("SET: " + cmd);
                            if((this._radio != null) && (this._radio.RadioState().GetSlider("CW Speed") != null))
                            {
                                // The prefix and leading zeros are stripped, so "KS025" sets the
                                // slider to "25".
                                this._radio.SetSlider("CW Speed", cmd.Replace("KS", "").TrimStart(new char[] { '0' }));
                            }
                        }
                        else
                        {
                            _port.Send(this.GenerateKS_RSP());
                        }
                        break;
                    case "KY":
                        if(cmd.Length > 2)
                        {
                            if(this._radio != null)
                            {
                                // "KY@" or "KY0" presses Stop. Otherwise the text from the fourth
                                // character on goes to the CW or DATA message, chosen by the
                                // current Mode, and is skipped if the radio has no such message.
                                if(cmd.Length == 3 && (cmd[2] == '@' || cmd[2] == '0'))
                                {
                                    this._radio.SetButton("Stop", "1");
                                }
                                else if(this._radio.RadioState().GetDropdown("Mode")?.Contains("CW") == true)
                                {
                                    if(this._radio.RadioState().GetMessage("CW") != null)
                                    {
                                        // Substring(3) drops "KY" and the separator character
                                        // after it, so "KY HELLO" sends "HELLO". "KY" followed by
                                        // one other character sends an empty message.
                                        var m = cmd.Substring(3);
                                        this.OnInfo("CW: " + m);
                                        this._radio.SetMessage("CW", m);
                                    }
                                }
                                else if(this._radio.RadioState().GetDropdown("Mode")?.Contains("DATA") == true)
                                {
                                    if(this._radio.RadioState().GetMessage("DATA") != null)
                                    {
                                        this.OnInfo("DATA: " + cmd.Substring(3));
                                        this._radio.SetMessage("DATA", cmd.Substring(3));
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A bare "KY" query always gets "KY0;".
                            _port.Send("KY0;");
                        }

                        break;
                    case "LK":
                        // LK sets are logged, and the query always gets "LK0;".
                        if(cmd.Length > 2)
                        {
                            this.OnInfo("SET: " + cmd);
                            break;
                        }
                        else
                        {
                            _port.Send("LK0;");
                        }
                        break;
                    case "LN":
                        // LN sets are logged, and the query always gets "LN0;".
                        if(cmd.Length > 2)
                        {
                            this.OnInfo("SET: " + cmd);
                            break;
                        }
                        else
                        {
                            _port.Send("LN0;");
                        }
                        break;
                    case "MD":
                        // i is the length of a bare query: 2 for "MD", 3 for "MD$", the
                        // sub-receiver form. Longer commands set the mode.
                        int i = 2;
                        if(cmd.StartsWith("MD$"))
                        {
                            i++;
                        }
                        if(cmd.Length > i)
                        {
                            this.OnInfo("SET: " + cmd);
                            if(cmd.StartsWith("MD$"))
                            {
                                // An empty mode string from GetModeStringFromMD, for example for
                                // "MD$0", leaves the radio unchanged.
                                string val = this.GetModeStringFromMD(cmd);
                                if(val.Length > 0)
                                {
                                    // Sub-receiver modes go to Sub Mode when it exists, otherwise
                                    // to Mode(s). With neither dropdown, the set is only logged.
                                    if((this._radio != null) && (this._radio.RadioState().GetDropdown("Sub Mode") != null))
                                    {
                                        this._radio.SetDropdown("Sub Mode", val);
                                    }
                                    else if((this._radio != null) && (this._radio.RadioState().GetDropdown("Mode(s)") != null))
                                    {
                                        this._radio.SetDropdown("Mode(s)", val);
                                    }
                                }
                            }
                            else if(cmd.StartsWith("MD"))
                            {
                                // Main-receiver modes go only to the Mode dropdown. For example,
                                // "MD2" sets "USB".
                                string val = this.GetModeStringFromMD(cmd);
                                if(val.Length > 0)
                                {
                                    if((this._radio != null) && (this._radio.RadioState().GetDropdown("Mode") != null))
                                    {
                                        this._radio.SetDropdown("Mode", val);
                                    }
                                }
                            }
                        }
                        else
                        {
                            if(cmd.StartsWith("MD$"))
                            {
                                _port.Send(this.GenerateMD_RSP(true));
                            }
                            else if(cmd.StartsWith("MD"))
                            {
                                _port.Send(this.GenerateMD_RSP(false));
                            }
                        }
                        break;
                    case "ML":
                        // ML queries get a fixed "ML000;", and longer ML commands are only logged.
                        if(cmd.Length > 3)
                        {
                            this.OnInfo("SET: " + cmd);
                            break;
                        }
                        else
                        {
                            _port.Send("ML000;");
                        }
                        break;
                    case "NB":
                        // NB sets are logged. The width of the query reply follows K2Mode.
                        if(cmd.Length > 2)
                        {
                            this.OnInfo("SET: " + cmd);
                            break;
                        }
                        else
                        {
                            if((this.K2Mode == K2Modes.K22) || (this.K2Mode == K2Modes.K23))
                            {
                                _port.Send("NB00;");
                            }
                            else
                            {
                                _port.Send("NB0;");
                            }
                        }
                        break;
                    case "NL":
                        // "NL$" and "NL" get the sub and main fixed replies. As with AG, a
                        // three-character form without '$' is answered as main.
                        if(cmd.Length > 3)
                        {
                            this.OnInfo("SET: " + cmd);
                            break;
                        }
                        else if(cmd.Contains("NL$"))
                        {
                            _port.Send("NL$0000;");
                        }
                        else
                        {
                            _port.Send("NL0000;");
                        }
                        break;
                    case "OM":
                        // OM gets a fixed reply whatever follows it.
                        _port.Send("OM AP----------;");
                        break;
                    case "PA":
                        // PA queries always get "PA0;". Commands longer than three characters are
                        // only logged.
                        if(cmd.Length > 3)
                        {
                            this.OnInfo("SET: " + cmd);
                            break;
                        }
                        else
                        {
                            _port.Send("PA0;");
                        }
                        break;
                    case "PC":
                        // PC sets are logged. The query's digit count depends on K2Mode.
                        if(cmd.Length > 3)
                        {
                            this.OnInfo("SET: " + cmd);
                            break;
                        }
                        else
                        {
                            if((this.K2Mode == K2Modes.K22) || (this.K2Mode == K2Modes.K23))
                            {
                                _port.Send("PC0000;");
                            }
                            else
                            {
                                _port.Send("PC000;");
                            }
                        }
                        break;
                    case "PS":
                        // PS queries always get "PS1;", and PS sets are only logged.
                        if(cmd.Length > 2)
                        {
                            this.OnInfo("SET: " + cmd);
                            break;
                        }
                        else
                        {
                            _port.Send("PS1;");
                        }
                        break;
                    case "RA":
                        // RA follows the AG pattern. "RA$" gets "RA$00;", while "RA" and other
                        // short forms get "RA00;".
                        if(cmd.Length > 3)
                        {
                            this.OnInfo("SET: " + cmd);
                            break;
                        }
                        else if(cmd.Contains("RA$"))
                        {
                            _port.Send("RA$00;");
                        }
                        else
                        {
                            _port.Send("RA00;");
                        }
                        break;
                    case "RC":
                        // RC presses CLR only on radios that have that button.
                        if(this._radio.RadioState().GetButton("CLR") != null)
                        {
                            this._radio.SetButton("CLR", "1");
                        }
                        break;
                    case "RG":
                        // RG follows the same pattern, with "RG$000;" for the sub form and
                        // "RG000;" otherwise.
                        if(cmd.Length > 3)
                        {
                            this.OnInfo("SET: " + cmd);
                            break;
                        }
                        else if(cmd.Contains("RG$"))
                        {
                            _port.Send("RG$000;");
                        }
                        else
                        {
                            _port.Send("RG000;");
                        }
                        break;
                    case "RT":
                        // RT sets are logged, and the query always gets "RT0;".
                        if(cmd.Length > 2)
                        {
                            this.OnInfo("SET: " + cmd);
                            break;
                        }
                        else
                        {
                            _port.Send("RT0;");
                        }
                        break;
                    case "RO":
                        // RO gets a fixed offset reply whatever follows it.
                        _port.Send("RO+0000;");
                        break;
                    case "RV":
                        // Echoes whatever followed the prefix, so "RVM" is answered "RVM01.00;".
                        _port.Send(cmd + "01.00;");
                        break;
                    case "RX":
                        // RX releases the transmit button by writing "0" to it. Nothing is sent
                        // back, and a radio without a TX button is left as it is.
                        if(this._radio != null)
                        {
                            this.OnInfo("SET: " + cmd);
                            string button = this._radio.RadioState().GetTXButton();
                            if(button != null)
                            {
                                this._radio.SetButton(button, "0");
                            }
                        }
                        break;
                    case "SB":
                        // SB sets are logged, and the query always gets "SB0;".
                        if(cmd.Length > 2)
                        {
                            this.OnInfo("SET: " + cmd);
                            break;
                        }
                        else
                        {
                            _port.Send("SB0;");
                        }
                        break;
                    case "SD":
                        // SD gets a fixed reply whatever follows it.
                        _port.Send("SD0000;");
                        break;
                    case "SM":
                        // SM is always treated as a query. "SM$" reads the sub meter, and anything
                        // else reads the main one.
                        if(cmd.StartsWith("SM$"))
                        {
                            _port.Send(this.GenerateSM_RSP(true));
                        }
                        else
                        {
                            _port.Send(this.GenerateSM_RSP(false));
                        }
                        break;
                    case "SQ":
                        // SQ follows the AG pattern, with sub and main fixed replies for the short
                        // forms.
                        if(cmd.Length > 3)
                        {
                            this.OnInfo("SET: " + cmd);
                            break;
                        }
                        else if(cmd.StartsWith("SQ$"))
                        {
                            _port.Send("SQ$000;");
                        }
                        else
                        {
                            _port.Send("SQ000;");
                        }
                        break;
                    case "SW":
                        // The whole command is passed on, so the switch codes can be matched in
                        // full.
                        this.ProcessSwitchEmulationCommand(cmd);
                        break;
                    case "TQ":
                        // When there is no radio, TQ gets no reply at all.
                        if(this._radio != null)
                        {
                            string button = this._radio.RadioState().GetTXButton();
                            if(button != null)
                            {
                                // Answers TQ1 only while the radio's TX button is on. A radio
                                // without one always reads as receiving.
                                if(this._radio.RadioState().GetButton(button).ToBool())
                                {
                                    _port.Send("TQ1;");
                                }
                                else
                                {
                                    _port.Send("TQ0;");
                                }
                            }
                            else
                            {
                                _port.Send("TQ0;");
                            }
                        }
                        break;
                    case "TX":
                        // TX presses the transmit button, the counterpart of RX. It sends no
                        // reply.
                        if(this._radio != null)
                        {
                            this.OnInfo("SET: " + cmd);
                            string button = this._radio.RadioState().GetTXButton();
                            if(button != null)
                            {
                                this._radio.SetButton(button, "1");
                            }
                        }
                        break;
                    case "UP":
                        if(cmd.StartsWith("UPB"))
                        {
                            int stepi = 0;
                            if(cmd.Length > 3)
                            {
                                // The digits after "UPB" index UpDnStepSizes, clamped to 0..9.
                                // "UPB4" steps 1000 Hz and "UPB" alone uses index 0, which is 1
                                // Hz.
                                stepi = Math.Min(Math.Max(cmd.Substring(3).ToInt(), 0), this.UpDnStepSizes.Length - 1);
                            }
                            this.tmpzystep = this.UpDnStepSizes[stepi];
                            this.tmpzyfreq = Math.Round(this._radio.RadioState().GetFrequencyB().ToDouble() + this.tmpzystep);
                            // The VFO B step is applied only if it lands above lastzybfreq, or if
                            // nothing has been reported for VFO B since Start.
                            if((this.tmpzyfreq > this.lastzybfreq) || (this.lastzybfreq == 0))
                            {
                                this._radio.SetFrequencyB(this.tmpzyfreq.ToString());
                            }
                        }
                        else
                        {
                            int stepi = 0;
                            if(cmd.Length > 2)
                            {
                                // "UP4" on 14074000 Hz gives 14075000 Hz. The digits are clamped
                                // into the table, so "UP99" uses index 9, a 200 Hz step.
                                stepi = Math.Min(Math.Max(cmd.Substring(2).ToInt(), 0), this.UpDnStepSizes.Length - 1);
                            }
                            this.tmpzystep = this.UpDnStepSizes[stepi];
                            this.tmpzyfreq = Math.Round(this._radio.RadioState().GetFrequencyA().ToDouble() + this.tmpzystep);
                            // A step is only sent if it lands above the last frequency the radio
                            // reported through FrequencyAChanged. Start resets lastzyfreq to 0,
                            // which lets the first step after a start always go through.
                            if((this.tmpzyfreq > this.lastzyfreq) || (this.lastzyfreq == 0))
                            {
                                this._radio.SetFrequencyA(this.tmpzyfreq.ToString());
                            }
                        }
                        break;
                    case "VX":
                        // VX sets are logged, and the query always gets "VX0;".
                        if(cmd.Length > 2)
                        {
                            this.OnInfo("SET: " + cmd);
                            break;
                        }
                        else
                        {
                            _port.Send("VX0;");
                        }
                        break;
                    case "XF":
                        // Only the bare query "XF" is answered. Any longer XF command is only
                        // logged.
                        if(cmd == "XF")
                        {
                            _port.Send("XF1;");
                        }
                        else
                        {
                            this.OnInfo("SET: " + cmd);
                        }
                        break;
                    case "XT":
                        // XT sets are logged, and the query always gets "XT0;".
                        if(cmd.Length > 2)
                        {
                            this.OnInfo("SET: " + cmd);
                            break;
                        }
                        else
                        {
                            _port.Send("XT0;");
                        }
                        break;
                    case "U0":
                    case "U1":
                    case "U2":
                    case "Z1":
                    case "Z2":
                    case "Z3":
                    case "Z4":
                    case "Z5":
                    case "Z6":
                    case "Z7":
                    case "Z8":
                    case "Z9":
                        {
                            // Two-character step commands: the digit is clamped to 1..9 and scaled
                            // by 10 Hz, so "Z3" moves VFO A up 30 Hz. Any U command ignores its
                            // digit and always steps 50 Hz.
                            this.tmpzystep = Math.Min(Math.Max(cmd[1].ToString().ToInt(), 1), 9);
                            // cmd is already upper case, so this matches only U commands. Z
                            // commands keep their clamped digit.
                            if(cmd[0].ToString().ToUpper() == "U")
                            {
                                this.tmpzystep = 5;
                            }
                            // For "Z3" on 14074000 the target is 14074030, and for "U2" it is
                            // 14074050. Either is sent only if it is above lastzyfreq, or if
                            // lastzyfreq is 0.
                            this.tmpzyfreq = Math.Round(this._radio.RadioState().GetFrequencyA().ToDouble() + 10 * this.tmpzystep);
                            if((this.tmpzyfreq > this.lastzyfreq) || (this.lastzyfreq == 0))
                            {
                                this._radio.SetFrequencyA(this.tmpzyfreq.ToString());
                            }
                            break;
                        }
                    case "D0":
                    case "D1":
                    case "D2":
                    case "Y1":
                    case "Y2":
                    case "Y3":
                    case "Y4":
                    case "Y5":
                    case "Y6":
                    case "Y7":
                    case "Y8":
                    case "Y9":
                        {
                            // Downward twin of the Z/U block: "Y4" moves VFO A down 40 Hz, and any
                            // D command steps 50 Hz.
                            this.tmpzystep = Math.Min(Math.Max(cmd[1].ToString().ToInt(), 1), 9);
                            if(cmd[0].ToString().ToUpper() == "D")
                            {
                                this.tmpzystep = 5;
                            }
                            // For "Y4" on 14074000 the target is 14073960. It is sent only if it
                            // is below lastzyfreq, or if lastzyfreq is 0.
                            this.tmpzyfreq = Math.Round(this._radio.RadioState().GetFrequencyA().ToDouble() - 10 * this.tmpzystep);
                            if((this.tmpzyfreq < this.lastzyfreq) || (this.lastzyfreq == 0))
                            {
                                this._radio.SetFrequencyA(this.tmpzyfreq.ToString());
                            }
                            break;
                        }
                    default:
                        // Unrecognised two-letter prefixes are logged and get no reply, so the
                        // client receives nothing for them.
                        this.OnInfo("UNKOWN: " + cmd);
                        break;
                }
            }
            else
            {
                // A lone letter is a fixed 10 Hz step on VFO A: D or Y tunes down, U or Z tunes
                // up.
                switch(cmd.ToUpper()[0])
                {
                    // Letters other than D, Y, U and Z match no case and are dropped without a
                    // reply or a log line.
                    case 'D':
                    case 'Y':
                        {
                            this.tmpzystep = 10;
                            this.tmpzyfreq = Math.Round(this._radio.RadioState().GetFrequencyA().ToDouble() - this.tmpzystep);
                            if((this.tmpzyfreq < this.lastzyfreq) || (this.lastzyfreq == 0))
                            {
                                this._radio.SetFrequencyA(this.tmpzyfreq.ToString());
                            }
                            break;
                        }
                    case 'U':
                    case 'Z':
                        {
                            this.tmpzystep = 10;
                            this.tmpzyfreq = Math.Round(this._radio.RadioState().GetFrequencyA().ToDouble() + this.tmpzystep);
                            if((this.tmpzyfreq > this.lastzyfreq) || (this.lastzyfreq == 0))
                            {
                                this._radio.SetFrequencyA(this.tmpzyfreq.ToString());
                            }
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Applies the SW switch-emulation codes to radio buttons. Toggled buttons are read,
        /// inverted through ToBool and written back in numeric form. Copy buttons are pressed with
        /// "1". No reply is sent for any code.
        /// </summary>
        private void ProcessSwitchEmulationCommand(string data)
        {
            if(data != null)
            {
                // Only five-character switch codes are acted on. The inner switch on the last
                // character narrows the match before the full-string comparison. Recognised codes
                // return early; everything else falls through to the log line.
                switch(data.Length)
                {
                    case 5:
                        switch(data[4])
                        {
                            case '1':
                                switch(data)
                                {
                                    case "SWT11":
                                        // SWT11 toggles whichever swap button the radio has,
                                        // trying "A / B" before "A><B".
                                        if(this._radio.RadioState().GetButton("A / B") != null)
                                        {
                                            // Each toggle reads the button's current value,
                                            // inverts it and writes it back, so every SWT11 flips
                                            // whatever state the radio reports at that moment.
                                            this._radio.SetButton("A / B", (!this._radio.RadioState().GetButton("A / B").ToBool()).ToInt().ToString());
                                        }
                                        else if(this._radio.RadioState().GetButton("A><B") != null)
                                        {
                                            this._radio.SetButton("A><B", (!this._radio.RadioState().GetButton("A><B").ToBool()).ToInt().ToString());
                                        }
                                        // Returning here skips the log line at the end, even when
                                        // the radio has neither swap button.
                                        return;
                                    case "SWT21":
                                        // SWT21, SWT31, SWT35 and SWT39 toggle M1 to M4, and SWT37
                                        // toggles REC, each only when the radio has that button.
                                        if(this._radio.RadioState().GetButton("M1") != null)
                                        {
                                            this._radio.SetButton("M1", (!this._radio.RadioState().GetButton("M1").ToBool()).ToInt().ToString());
                                        }
                                        return;
                                    case "SWT31":
                                        if(this._radio.RadioState().GetButton("M2") != null)
                                        {
                                            this._radio.SetButton("M2", (!this._radio.RadioState().GetButton("M2").ToBool()).ToInt().ToString());
                                        }
                                        return;
                                }
                                // Other five-character codes ending in '1' leave the switch here
                                // and reach the log line.
                                break;
                            case '3':
                                switch(data)
                                {
                                    case "SWT13":
                                        // SWT13 presses the first A-to-B copy button found, trying
                                        // "A>B", then "A > B", then "B=A".
                                        if(this._radio.RadioState().GetButton("A>B") != null)
                                        {
                                            this._radio.SetButton("A>B", "1");
                                        }
                                        else if(this._radio.RadioState().GetButton("A > B") != null)
                                        {
                                            this._radio.SetButton("A > B", "1");
                                        }
                                        else if(this._radio.RadioState().GetButton("B=A") != null)
                                        {
                                            this._radio.SetButton("B=A", "1");
                                        }
                                        return;
                                    case "SWH13":
                                        // SWH13 toggles Split.
                                        if(this._radio.RadioState().GetButton("Split") != null)
                                        {
                                            this._radio.SetButton("Split", (!this._radio.RadioState().GetButton("Split").ToBool()).ToInt().ToString());
                                        }
                                        return;
                                }
                                break;
                            case '5':
                                switch(data)
                                {
                                    case "SWT35":
                                        if(this._radio.RadioState().GetButton("M3") != null)
                                        {
                                            this._radio.SetButton("M3", (!this._radio.RadioState().GetButton("M3").ToBool()).ToInt().ToString());
                                        }
                                        return;
                                }
                                break;
                            case '9':
                                switch(data)
                                {
                                    case "SWT39":
                                        if(this._radio.RadioState().GetButton("M4") != null)
                                        {
                                            this._radio.SetButton("M4", (!this._radio.RadioState().GetButton("M4").ToBool()).ToInt().ToString());
                                        }
                                        return;
                                }
                                break;
                            case '7':
                                switch(data)
                                {
                                    case "SWT37":
                                        if(this._radio.RadioState().GetButton("REC") != null)
                                        {
                                            this._radio.SetButton("REC", (!this._radio.RadioState().GetButton("REC").ToBool()).ToInt().ToString());
                                        }
                                        return;
                                }
                                break;
                        }
                        break;
                }
            }
            // Reached for null data, for lengths other than five and for unmatched codes. Null
            // data logs just the prefix.
            this.OnInfo("SET: " + data);
        }

        private string GenerateAN_RSP()
        {
            // Reports AN1 unless the Antenna dropdown reads exactly "Two". A missing dropdown or
            // any other value also gives AN1.
            if((this._radio != null) && (this._radio.RadioState().GetDropdown("Antenna") != null))
            {
                if(this._radio.RadioState().GetDropdown("Antenna") == "One")
                {
                    return "AN1;";
                }
                else if(this._radio.RadioState().GetDropdown("Antenna") == "Two")
                {
                    return "AN2;";
                }
            }
            return "AN1;";
        }

        private string GenerateBN_RSP()
        {
            // Band names map to two-digit indices, 160 m = 00 up to 6 m = 10. An unrecognised band
            // reports 05.
            switch(this._radio.RadioState().GetBand())
            {
                case "160":
                    return "BN00;";
                case "80":
                    return "BN01;";
                case "60":
                    return "BN02;";
                case "40":
                    return "BN03;";
                case "30":
                    return "BN04;";
                case "20":
                    return "BN05;";
                case "17":
                    return "BN06;";
                case "15":
                    return "BN07;";
                case "12":
                    return "BN08;";
                case "10":
                    return "BN09;";
                case "6":
                    return "BN10;";
            }
            // A null band name also matches no case and ends here. For example, band "40" gives
            // "BN03;", while "2" or null gives "BN05;".
            return "BN05;";
        }

        /// <summary>
        /// A missing Data Mode dropdown or an unknown value reports 3, the same code as PSK.
        /// </summary>
        private string GenerateDT_RSP()
        {
            string rsp = "DT";
            if(this._radio.RadioState().GetDropdown("Data Mode") != null)
            {
                switch(this._radio.RadioState().GetDropdown("Data Mode"))
                {
                    case "DATA":
                        rsp += "0;";
                        break;
                    case "AFSK":
                        rsp += "1;";
                        break;
                    case "FSK":
                        rsp += "2;";
                        break;
                    case "PSK":
                        rsp += "3;";
                        break;
                    default:
                        rsp += "3;";
                        break;
                }
            }
            else
            {
                rsp += "3;";
            }
            return rsp;
        }

        /// <summary>
        /// Builds the MD or MD$ reply. A sub query reads Sub Mode, or else Mode(s), and returns a
        /// bare ";" when the radio has neither. A main query always reads Mode, and no radio at all
        /// also gives ";".
        /// </summary>
        private string GenerateMD_RSP(bool sub)
        {
            string rsp = "MD";
            if(sub)
            {
                rsp += "$";
            }
            string smode = "";
            if((this._radio != null) && (this._radio.RadioState().GetDropdown("Sub Mode") != null))
            {
                smode = "Sub Mode";
            }
            else if((this._radio != null) && (this._radio.RadioState().GetDropdown("Mode(s)") != null))
            {
                smode = "Mode(s)";
            }
            else if(sub || this._radio == null)
            {
                return ";";
            }
            // Missing or unrecognised mode names fall to the default and report 2. For example,
            // "CW-L" gives "MD7;" and "DATA" gives "MD6;".
            switch(sub == true ? this._radio.RadioState().GetDropdown(smode) : this._radio.RadioState().GetDropdown("Mode"))
            {
                case "AM":
                    rsp += "5;";
                    break;
                case "FM":
                    rsp += "4;";
                    break;
                case "LSB":
                    rsp += "1;";
                    break;
                case "USB":
                    rsp += "2;";
                    break;
                case "CW":
                case "CWU":
                case "CW Narrow":
                case "CW-U":
                    rsp += "3;";
                    break;
                case "DATA":
                    rsp += "6;";
                    break;
                case "DATA-R":
                    rsp += "9;";
                    break;
                case "CWL":
                case "CW-R":
                case "CW-L":
                case "CW Reverse":
                    rsp += "7;";
                    break;
                default:
                    rsp += "2;";
                    break;
            }
            return rsp;
        }

        private string GenerateIF_RSP()
        {
            // Each field starts as "0" and is replaced only when a radio is present.
            string fstr = "0";
            string txstr = "0";
            string spstr = "0";
            string dstr = "0";
            if(this._radio != null)
            {
                // A non-numeric frequency from the radio is not sent. The last numeric one is
                // reused instead, starting from "50000".
                if(this._radio.RadioState().GetFrequencyA().IsNumeric())
                {
                    // The same lastFreqA is used by the FA query, so IF and FA always report the
                    // same cached value when the radio's reading is not numeric.
                    this.lastFreqA = this._radio.RadioState().GetFrequencyA();
                }
                fstr = this.lastFreqA.PadLeft(11, '0');
            }
            if(this._radio != null)
            {
                string button = this._radio.RadioState().GetTXButton();
                if(button != null)
                {
                    // The TX button's state becomes a single digit in the record. A radio without
                    // a TX button keeps "0".
                    txstr = this._radio.RadioState().GetButton(button).ToBool().ToInt().ToString();
                }
                else
                {
                    txstr = "0";
                }
            }
            if((this._radio != null) && (this._radio.RadioState().GetButton("Split") != null))
            {
                // Split likewise becomes a single digit. A radio without a Split button reports
                // "0".
                spstr = this._radio.RadioState().GetButton("Split").ToBool().ToInt().ToString();
            }
            if(this._radio != null)
            {
                // The data sub-mode digit is only filled in when the main mode is DATA or DATA-R;
                // otherwise it stays "0".
                if((this._radio.RadioState().GetDropdown("Mode") == "DATA") || (this._radio.RadioState().GetDropdown("Mode") == "DATA-R"))
                {
                    // Data Mode values other than the four listed, or a missing Data Mode
                    // dropdown, leave the digit at "0".
                    switch(this._radio.RadioState().GetDropdown("Data Mode"))
                    {
                        case "DATA":
                            dstr = "0";
                            break;
                        case "AFSK":
                            dstr = "1";
                            break;
                        case "FSK":
                            dstr = "2";
                            break;
                        case "PSK":
                            dstr = "3";
                            break;
                    }
                }
            }
            string mode = "2";
            if(this._radio != null)
            {
                // Mode digits: 1 LSB, 2 USB, 3 CW, 4 FM, 5 AM, 6 DATA, 7 reverse CW, 9 DATA-R. A
                // missing or unknown mode reports 2.
                switch(this._radio.RadioState().GetDropdown("Mode") == null ? "NONE" : this._radio.RadioState().GetDropdown("Mode"))
                {
                    case "AM": mode = "5"; break;
                    case "FM": mode = "4"; break;
                    case "LSB": mode = "1"; break;
                    case "USB": mode = "2"; break;
                    case "CW":
                    case "CWU":
                    case "CW Narrow":
                    case "CW-U": mode = "3"; break;
                    case "DATA": mode = "6"; break;
                    case "DATA-R": mode = "9"; break;
                    case "CWL":
                    case "CWR":
                    case "CW-R":
                    case "CW-L":
                    case "CW Reverse": mode = "7"; break;
                }
            }
            // Fixed-width status record: "IF" + 11-digit frequency + five spaces + "+000000 00" +
            // tx + mode + "00" + split + "0" + data mode + "1 ;". For 14074000 Hz, receiving, USB,
            // no split, the reply is "IF00014074000     +000000 0002000001 ;".
            return "IF" + fstr + "     +000000 00" + txstr + mode + "00" + spstr + "0" + dstr + "1 ;";
        }

        private string GenerateFW_RSP(bool sub)
        {
            // The extended FW reply is given only for K22 while K3 mode is not K31. Every other
            // combination gives the same four-digit reply.
            if((this.K2Mode == K2Modes.K22) && !(this.K3Mode == K3Modes.K31))
            {
                if(sub)
                {
                    return "FW$028010;";
                }
                else
                {
                    return "FW028010;";
                }
            }
            else
            {
                switch(this.K3Mode)
                {
                    case K3Modes.K31:
                        if(sub)
                        {
                            return "FW$0280;";
                        }
                        else
                        {
                            return "FW0280;";
                        }
                    case K3Modes.K30:
                        if(sub)
                        {
                            return "FW$0280;";
                        }
                        else
                        {
                            return "FW0280;";
                        }
                    default:
                        if(sub)
                        {
                            return "FW$0280;";
                        }
                        else
                        {
                            return "FW0280;";
                        }
                }
            }
        }

        private string GenerateKS_RSP()
        {
            if((this._radio != null) && (this._radio.RadioState().GetSlider("CW Speed") != null))
            {
                // The reported speed is clamped to 8..50 WPM and padded to three digits: 25 gives
                // "KS025;", 5 gives "KS008;". Without a CW Speed slider the reply is "KS018;".
                int wpm = this._radio.RadioState().GetSlider("CW Speed").ToInt();
                if(wpm < 8)
                {
                    wpm = 8;
                }
                if(wpm > 50)
                {
                    wpm = 50;
                }
                return "KS" + wpm.ToString().PadLeft(3, '0') + ";";
            }
            else
            {
                return "KS018;";
            }
        }

        private string GenerateSM_RSP(bool sub)
        {
            // Stays 0 when there is no radio or the requested meter is missing, which gives a zero
            // reading in the reply.
            int meterVal = 0;
            if(this._radio != null)
            {
                string val;
                if(sub == false && this._radio.RadioState().GetMeter("smeter") != null)
                {
                    val = this._radio.RadioState().GetMeter("smeter");
                    // A meter reads "label,value,max", e.g. "S5,100,255"; the value is rescaled.
                    meterVal = val.Split(',').ElementAtOrDefault(1).ToInt();
                }
                else if(sub == true && this._radio.RadioState().GetMeter("smeterb") != null)
                {
                    val = this._radio.RadioState().GetMeter("smeterb");
                    meterVal = val.Split(',').ElementAtOrDefault(1).ToInt();
                }
            }
            int oldMin = 0;
            int oldMax = 255;
            // The raw meter value is treated as 0..255 and mapped to 0..15, or to 0..21 when
            // K3Mode is K30, the default. A value of 128 gives 7 on the first scale and 128*21/255
            // = 10 on the second, so the main reply in K30 mode is "SM0010;".
            int val9 = this.GetNewValueFromNewRange(meterVal, oldMax, oldMin, 15, 0);
            if(this.K3Mode == K3Modes.K30)
            {
                val9 = this.GetNewValueFromNewRange(meterVal, oldMax, oldMin, 21, 0);
            }
            if(sub)
            {
                return "SM$" + val9.ToString().PadLeft(4, '0') + ";";
            }
            else
            {
                return "SM" + val9.ToString().PadLeft(4, '0') + ";";
            }
        }

        private string GetModeStringFromMD(string MD)
        {
            // For sub-receiver commands, the dropdown whose list is searched follows this
            // priority: Sub Mode over ModeB over Mode(s). Main commands always search Mode.
            bool issub = MD.Contains("$");
            // Main commands keep Mode. For sub commands, each later check overwrites the earlier
            // one, and that order produces the priority.
            string dlist = "Mode";
            if(issub)
            {
                if(this._radio.RadioState().GetDropdown("Mode(s)") != null)
                {
                    dlist = "Mode(s)";
                }
                if(this._radio.RadioState().GetDropdown("ModeB") != null)
                {
                    dlist = "ModeB";
                }
                if(this._radio.RadioState().GetDropdown("Sub Mode") != null)
                {
                    dlist = "Sub Mode";
                }
            }
            // Strips the prefix to leave the mode code, so "MD$3" becomes "3". Codes missing from
            // the switch return "", which the callers treat as no change.
            switch(MD.TrimStart(new char[] { 'M' }).TrimStart(new char[] { 'D' }).TrimStart(new char[] { '$' }))
            {
                // A leftover of more than one character, such as "33" from "MD33", matches no case
                // and returns "".
                case "1":
                    return "LSB";
                case "2":
                    return "USB";
                case "3":
                    // Picks the first CW label present in the radio's comma-separated list, trying
                    // CW Narrow, CW-U, then CWU, and falls back to plain CW.
                    if(this._radio.RadioState().GetList(dlist).Split(new char[] { ',' }).Contains("CW Narrow"))
                    {
                        return "CW Narrow";
                    }
                    else if(this._radio.RadioState().GetList(dlist).Split(new char[] { ',' }).Contains("CW-U"))
                    {
                        return "CW-U";
                    }
                    else if(this._radio.RadioState().GetList(dlist).Split(new char[] { ',' }).Contains("CWU"))
                    {
                        return "CWU";
                    }
                    else
                    {
                        return "CW";
                    }
                case "4":
                    return "FM";
                case "5":
                    return "AM";
                case "6":
                    // Prefers FSK, then DATA. A radio offering neither is given USB.
                    if(this._radio.RadioState().GetList(dlist).Split(new char[] { ',' }).Contains("FSK"))
                    {
                        return "FSK";
                    }
                    else if(this._radio.RadioState().GetList(dlist).Split(new char[] { ',' }).Contains("DATA"))
                    {
                        return "DATA";
                    }
                    else
                    {
                        return "USB";
                    }
                // Reverse CW tries CW-R, CWL, CW-L, then CW Reverse, and falls back to CW-R when
                // the list holds none of them.
                case "7":
                    if(this._radio.RadioState().GetList(dlist).Split(new char[] { ',' }).Contains("CW-R"))
                    {
                        return "CW-R";
                    }
                    else if(this._radio.RadioState().GetList(dlist).Split(new char[] { ',' }).Contains("CWL"))
                    {
                        return "CWL";
                    }
                    else if(this._radio.RadioState().GetList(dlist).Split(new char[] { ',' }).Contains("CW-L"))
                    {
                        return "CW-L";
                    }
                    else if(this._radio.RadioState().GetList(dlist).Split(new char[] { ',' }).Contains("CW Reverse"))
                    {
                        return "CW Reverse";
                    }
                    else
                    {
                        return "CW-R";
                    }
                // Codes 8, A, B, C and E return fixed labels without checking whether the radio's
                // list offers them.
                case "8":
                    return "PKT-L";
                case "9":
                    // Prefers FSK-R, then DATA-R. A radio offering neither is given LSB.
                    if(this._radio.RadioState().GetList(dlist).Split(new char[] { ',' }).Contains("FSK-R"))
                    {
                        return "FSK-R";
                    }
                    else if(this._radio.RadioState().GetList(dlist).Split(new char[] { ',' }).Contains("DATA-R"))
                    {
                        return "DATA-R";
                    }
                    else
                    {
                        return "LSB";
                    }
                case "A":
                    return "PKT-FM";
                case "B":
                    return "FM-N";
                case "C":
                    return "PKT-U";
                case "E":
                    return "C4FM";
            }
            return "";
        }

        /// <summary>
        /// Linear rescale with integer division, which truncates: 128 on 0..255 mapped to 0..15
        /// gives 128*15/255 = 7. A zero-width old range throws DivideByZeroException.
        /// </summary>
        private int GetNewValueFromNewRange(int OldValue, int OldMax, int OldMin, int NewMax, int NewMin)
        {
            int OldRange = OldMax - OldMin;
            int NewRange = NewMax - NewMin;
            return (((OldValue - OldMin) * NewRange) / OldRange) + NewMin;
        }
    }
}
