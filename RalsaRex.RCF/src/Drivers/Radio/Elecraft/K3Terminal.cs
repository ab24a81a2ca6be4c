/*
 * Drives a K3 radio as a pass-through terminal. Besides keeping frequency, mode, NB, preamp and
 * attenuator settings in RadioState, it forwards selected raw frames from the radio to the state
 * as raw data. Connect repeats a PS; probe until the reply contains PS1, then starts a background
 * reader thread that parses frames and polls every 100 ms. ParseSerialData first matches each
 * frame against rawCommandsRegEx and, on a hit, throttles and forwards it; other frames update the
 * state unless terminal mode is on. Flags set by the parser steer which query Poll sends next.
 */
using System;
using System.IO.Ports;
using System.Threading;
using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;

namespace RalsaRex.RCF.Drivers.Radio.Elecraft
{
    public class K3Terminal: IRadioDriver
    {
        private IComPort _port;
        private RadioState state;
        private volatile bool _isConnected;
        private volatile bool _isDataFlow;
        private Thread serialThread;
        private SemaphoreSlim serialDataWait = new SemaphoreSlim(0, 1);
        private SemaphoreSlim serialReadWait = new SemaphoreSlim(0, 1);
        private SemaphoreSlim serialPollWait = new SemaphoreSlim(0, 1);
        private SemaphoreSlim serialSendWait = new SemaphoreSlim(0, 1);
        private volatile bool pauseSerialDataThread = false;

        public bool CanSetMemory()
        {
            return false;
        }

        public event EventHandler KillTx;

        /// <summary>
        /// SendRaw turns this on and nothing in this class turns it off. Once set, parsed frames no
        /// longer update frequency, mode or button state.
        /// </summary>
        private volatile bool _terminalMode = false;
        /// <summary>
        /// Marks the start of the one-second window in which matched raw frames are not forwarded.
        /// </summary>
        private DateTime _connectedAt;
        private readonly byte to = Convert.ToByte(';');
        /// <summary>
        /// The patterns are tried in order against each frame. They match Q-prefixed frames; Y or Z
        /// alone or followed by one or two more characters; J followed by T, H, L or R and at least
        /// two alphanumerics; and W-prefixed frames. Each pattern has one capturing group, so a
        /// successful match always has more than one group.
        /// </summary>
        private readonly string[] rawCommandsRegEx = {
            @"(^Q.*)", @"(^[YZ][B-Z][2-9]$)", @"(^[YZ][B-Z2-9]$)", @"(^[YZ]$)", @"^J[THLR]([0-9A-Z]{2,})", @"^W(.*)"
        };

        public K3Terminal(IComPort port, RadioState state)
        {
            _isConnected = false;
            _isDataFlow = false;
            this._port = port;
            this.state = state;
            this.state.SetName("K3 Terminal");
            this.state.SetFullName("Elecraft K3 Terminal");
            this.state.SetVersion("0.7");
        }

        public bool IsConnected()
        {
            return _isConnected;
        }

        public bool IsDataFlowing()
        {
            return _isDataFlow;
        }

        /// <summary>
        /// Returns false without setting ex when the port is already open. Otherwise ex carries
        /// either the open failure or the no-response error.
        /// </summary>
        public bool Connect(string port, int baud, out Exception ex)
        {
            ex = null;
            if (!_port.IsOpen())
            {
                Exception lexEx;
                if (_port.Open(port, baud, out lexEx))
                {
                    // This is set before probing, and the failure path below clears it again.
                    _isConnected = true;

                    bool retry = true;
                    string data;
                    int count = 1;
                    _port.Send("PS;");

                    data = _port.Read(';', 300);

                    retry = data == null || !data.Contains("PS1");

                    // The first probe is followed by up to five retries, each waiting 300 ms; when
                    // count reaches 6, the port is closed and Connect returns false. A null read
                    // leaves retry unchanged, so a timeout counts as a failed attempt.
                    while (retry)
                    {
                        if (count > 5)
                        {
                            ex = new Exception("No response from 'PS;' command. Make sure your K3 is powered " +
                                                "on and your serial port settings are correct.");
                            _port.Close();
                            _isConnected = false;

                            return false; // Stop trying
                        }

                        _port.Send("PS;");

                        data = _port.Read(';', 300);

                        if (data != null)
                        {
                            retry = !data.Contains("PS1");
                        }

                        count++;
                    }

                    _port.Send("RRN;");
                    _port.Send("AI0;"); // AI auto information mode -> off
                    _port.Send("AG00;"); // Set main AF gain to minimum
                    _port.Send("AG$00;"); // Set sub AF gain to minimum
                    // Raw forwarding stays suppressed until ParseSerialData sees a frame that
                    // arrives at least one second after _connectedAt.
                    _isDataFlow = true;
                    _connectedAt = DateTime.Now;
                    _ignoreTermCommands = true;
                    _port.DataAvailable += SerialDataAvailable;
                    serialThread = new Thread(SerialDataThread);
                    serialThread.IsBackground = true;
                    serialThread.Start();

                    return true;
                }
                else
                {
                    ex = lexEx;
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public void Disconnect()
        {
            _isConnected = false;

            if (serialPollWait.CurrentCount == 0)
            {
                serialPollWait.Release();
            }

            if (serialDataWait.CurrentCount == 0)
            {
                serialDataWait.Release();
            }

            if (serialSendWait.CurrentCount == 0)
            {
                serialSendWait.Release();
            }

            if (serialReadWait.CurrentCount == 0)
            {
                serialReadWait.Release();
            }

            // Joins whenever a thread object exists, alive or not; a finished thread returns from
            // Join at once.
            if (serialThread != null)
            {
                if (!serialThread.Join(1000))
                {
                    serialThread.Abort();
                }

                serialThread = null;
            }

            // These two commands go out after the reader thread has stopped, so any reply is left
            // unread when the port closes.
            _port.Send("RRN;");
            _port.Send("RX;");

            if (serialPollWait.CurrentCount == 0)
            {
                serialPollWait.Release();
            }

            if (serialDataWait.CurrentCount == 0)
            {
                serialDataWait.Release();
            }

            if (serialSendWait.CurrentCount == 0)
            {
                serialSendWait.Release();
            }

            if (serialReadWait.CurrentCount == 0)
            {
                serialReadWait.Release();
            }

            _port.Close();
        }


        private void SerialDataThread()
        {
            byte[] data;
            bool noReadSinceLastPoll = true;
            bool dataFlowTimeOut = false;

            var pollWatch = new Stopwatch();

            var readWatch = new Stopwatch();

            pollWatch.Start();
            readWatch.Start();

            // The branches run in this order: pending input, then a pause request, then polling,
            // then the timeout report, then a 2 s wait for a poll reply.
            while (IsConnected())
            {
                if (_port.IsDataAvailable())
                {
                    _isDataFlow = true;
                    dataFlowTimeOut = false;

                    // A reply to an outstanding poll restarts the interval, so the next query goes
                    // out 100 ms after the reply.
                    if (!noReadSinceLastPoll)
                    {
                        pollWatch.Restart(); // Reset poll interval time on read after no read
                        noReadSinceLastPoll = true;
                    }

                    noReadSinceLastPoll = true; // Always reset


                    readWatch.Restart();

                    while (_port.IsDataAvailable())
                    {
                        // Each read waits up to 500 ms for a semicolon-terminated frame; an empty
                        // result ends the drain.
                        data = _port.Read(to, 500);
                        if (data.IsEmpty())
                        {
                            break;
                        }

                        ParseSerialData(data);
                    }

                    if (serialReadWait.CurrentCount == 0)
                    {
                        serialReadWait.Release();
                    }
                }
                else if (pauseSerialDataThread)
                {
                    // Signals PauseSerialDataThread that the port is free, then parks until
                    // ResumeSerialDataThread or Disconnect releases serialSendWait.
                    if (serialPollWait.CurrentCount == 0)
                    {
                        serialPollWait.Release();
                    }

                    serialSendWait.Wait();
                }
                else if (noReadSinceLastPoll)
                {
                    // Polls at most every 100 ms; otherwise it sleeps up to 10 ms, or less if
                    // DataAvailable fires.
                    if (pollWatch.ElapsedMilliseconds > 100)
                    {
                        noReadSinceLastPoll = false;
                        Poll();
                        pollWatch.Restart();
                    }
                    else
                    {
                        serialDataWait.Wait(10);
                    }
                }
                else if (dataFlowTimeOut && _isDataFlow)
                {
                    // The error is reported once, because clearing _isDataFlow blocks this branch
                    // until data arrives again. Trace: an unanswered poll fails the 2 s wait, the
                    // next pass polls again, and the pass after that lands here.
                    _isDataFlow = false;
                    state.SetError("Dataflow timeout.");
                }
                else if (!serialDataWait.Wait(2000))
                {
                    // Polling is re-enabled so one more query is tried before the error is
                    // reported.
                    dataFlowTimeOut = true;
                    noReadSinceLastPoll = true;
                }
            }
        }


        private void SerialDataAvailable(Object o, EventArgs e)
        {
            if (serialDataWait.CurrentCount == 0)
            {
                serialDataWait.Release();
            }
        }


        /// <summary>
        /// Blocks the caller until the reader thread reaches its pause branch; any pending input is
        /// drained first.
        /// </summary>
        private void PauseSerialDataThread()
        {
            pauseSerialDataThread = true;
            if (serialDataWait.CurrentCount == 0)
            {
                serialDataWait.Release();
            }

            serialPollWait.Wait();
        }


        /// <summary>
        /// The flag is cleared before the release so the thread leaves the pause branch when it
        /// wakes.
        /// </summary>
        private void ResumeSerialDataThread()
        {
            pauseSerialDataThread = false;
            if (serialSendWait.CurrentCount == 0)
            {
                serialSendWait.Release();
            }

            if (serialReadWait.CurrentCount == 0)
            {
                serialReadWait.Release();
            }
        }


        /// <summary>
        /// No pause handshake here. The Safe variants below wrap the same send and read in lock
        /// (this) and pause the reader thread so it cannot consume the reply.
        /// </summary>
        private byte[] UnsafeSendAndRead(byte[] data)
        {
            _port.Send(data);
            return _port.Read(to, 2000);
        }


        private byte[] SafeSendAndRead(byte[] data)
        {
            byte[] ret;
            lock (this)
            {
                PauseSerialDataThread();
                _port.Send(data);
                ret = _port.Read(to, 2000);
                ResumeSerialDataThread();
            }

            return ret;
        }

        private void SafeSend(byte[] data)
        {
            lock (this)
            {
                PauseSerialDataThread();
                _port.Send(data);
                ResumeSerialDataThread();
            }
        }

        private int iPoll = 0;
        /// <summary>
        /// The normal rotation is FA, FB, MD, NB, PA, RA, then MD$, which resets the counter. A
        /// changed frequency A forces iPoll to 0 so FA is sent; a changed B forces 1 so FB is sent,
        /// and B wins when both flags are set. Example: an FA reply differs from the state, the
        /// flag is set, and each Poll sends FA again until a reply matches.
        /// </summary>
        private void Poll()
        {
            if (pollFrequencyAOnChanges)
            {
                iPoll = 0;
            }

            if (pollFrequencyBOnChanges)
            {
                iPoll = 1;
            }

            iPoll++;
            switch (iPoll)
            {
                case 1:
                    _port.Send("FA;");
                    break;

                case 2:
                    _port.Send("FB;");
                    break;

                case 3:
                    _port.Send("MD;");
                    break;

                case 4:
                    _port.Send("NB;");
                    break;

                case 5:
                    _port.Send("PA;");
                    break;

                case 6:
                    _port.Send("RA;");
                    break;

                default:
                    _port.Send("MD$;");
                    iPoll = 0;
                    break;
            }
        }


        /// <summary>
        /// Works in two stages: first raw-pattern matching with throttling and forwarding, then,
        /// only if no pattern matched and terminal mode is off, prefix-based state updates.
        /// </summary>
        private void ParseSerialData(byte[] data)
        {
            bool tempCmd = false;
            bool vfoCmd = false;
            bool vfoAbCmd = false;

            bool rawDataQueued = false;

            var dataFromRadio = Encoding.UTF8.GetString(data);

            // During the first second after Connect, matched frames are consumed but not
            // forwarded; the flag clears on the first frame after that window.
            var timeSinceConnect = DateTime.Now - _connectedAt;
            if (timeSinceConnect.TotalMilliseconds < 1000)
            {
                _ignoreTermCommands = true;
            }
            else if (_ignoreTermCommands)
            {
                _ignoreTermCommands = false;
            }

            // Only the first matching pattern is used, because every exit from the match block
            // breaks out of the loop.
            foreach (var rexPattern in rawCommandsRegEx)
            {
                var m = Regex.Match(dataFromRadio, rexPattern);
                if (m.Success)
                {
                    if (m.Groups.Count > 1)
                    {
                        // This is set before throttling, so a dropped or suppressed frame still
                        // skips the state updates below.
                        rawDataQueued = true;

                        // Classifies Y and Z frames by their second character: B or a digit makes
                        // a vfoCmd, W or S a vfoAbCmd, and K a tempCmd. A lone Y or Z stays a
                        // vfoCmd.
                        vfoCmd = dataFromRadio[0] == 'Y' || dataFromRadio[0] == 'Z';
                        if (vfoCmd && dataFromRadio.Length > 1)
                        {
                            vfoCmd = dataFromRadio[1] == 'B' || dataFromRadio[1].ToString().IsNumeric();
                            vfoAbCmd = dataFromRadio[1] == 'W' || dataFromRadio[1] == 'S';
                            tempCmd = dataFromRadio[1] == 'K';
                        }

                        // skipHrenTickCount is shared by all three kinds. For vfoCmd frames, one
                        // in four is forwarded: starting from 0, the counter reaches 1, 2 and 3
                        // (each dropped), then 4, which resets it to 0 and forwards the frame.
                        if (vfoCmd)
                        {
                            skipHrenTickCount++;
                            if (skipHrenTickCount > 3)
                            {
                                skipHrenTickCount = 0;
                            }
                            else
                            {
                                break;
                            }
                        }

                        // vfoAbCmd and tempCmd frames pass one in three, when the counter exceeds
                        // 2.
                        if (vfoAbCmd)
                        {
                            skipHrenTickCount++;
                            if (skipHrenTickCount > 2)
                            {
                                skipHrenTickCount = 0;
                            }
                            else
                            {
                                break;
                            }
                        }

                        if (tempCmd)
                        {
                            skipHrenTickCount++;
                            if (skipHrenTickCount > 2)
                            {
                                skipHrenTickCount = 0;
                            }
                            else
                            {
                                break;
                            }
                        }

                        if (!_ignoreTermCommands)
                        {
                            // A semicolon is appended to the forwarded frame.
                            state.SetRawData(dataFromRadio + ";");
                        }

                        break;
                    }
                }
            }

            if (!rawDataQueued && !_terminalMode)
            {
                if (dataFromRadio.StartsWith("FA"))
                {
                    // Compares the parsed number as text with the stored value; for example,
                    // FA00014074000 yields 14074000. A difference stores the new value and sets
                    // pollFrequencyAOnChanges, so Poll keeps asking for FA until a reply matches.
                    if (dataFromRadio.Substring(2).ToInt().ToString() != state.GetFrequencyA())
                    {
                        pollFrequencyAOnChanges = true;
                        state.SetFrequencyA(dataFromRadio.Substring(2).ToInt().ToString());
                    }
                    else
                    {
                        pollFrequencyAOnChanges = false;
                    }
                }
                else if (dataFromRadio.StartsWith("FB"))
                {
                    if (dataFromRadio.Substring(2).ToInt().ToString() != state.GetFrequencyB())
                    {
                        pollFrequencyBOnChanges = true;
                        state.SetFrequencyB(dataFromRadio.Substring(2).ToInt().ToString());
                    }
                    else
                    {
                        pollFrequencyBOnChanges = false;
                    }
                }
                else if (dataFromRadio.StartsWith("MD$"))
                {
                }
                else if (dataFromRadio.StartsWith("MD"))
                {
                    if (dataFromRadio.Length > 2)
                    {
                        // The mode code is the single character after MD; codes not listed, such
                        // as 8, leave the mode unchanged.
                        switch (dataFromRadio[2])
                        {
                            case '1':
                                state.SetDropdown("Mode", "LSB");
                                break;

                            case '2':
                                state.SetDropdown("Mode", "USB");
                                break;

                            case '3':
                                state.SetDropdown("Mode", "CW");
                                break;

                            case '4':
                                state.SetDropdown("Mode", "FM");
                                break;

                            case '5':
                                state.SetDropdown("Mode", "AM");
                                break;

                            case '6':
                                state.SetDropdown("Mode", "DATA");
                                break;

                            case '7':
                                state.SetDropdown("Mode", "CW-REV");
                                break;

                            case '9':
                                state.SetDropdown("Mode", "DATA-REV");
                                break;

                            default:
                                break;
                        }
                    }
                }
                else if (dataFromRadio.StartsWith("NB"))
                {
                    if (dataFromRadio.Length > 2)
                    {
                        state.SetButton("NB", dataFromRadio[2].ToString().ToBool() ? "1" : "0");
                    }
                }
                else if (dataFromRadio.StartsWith("PA"))
                {
                    if (dataFromRadio.Length > 2)
                    {
                        state.SetButton("Pre", dataFromRadio[2].ToString().ToBool() ? "1" : "0");
                    }
                }
                else if (dataFromRadio.StartsWith("RA"))
                {
                    // The attenuator reply carries two digits, so the flag comes from the
                    // character at index 3; for example, RA01 takes its value from 1.
                    if (dataFromRadio.Length > 3)
                    {
                        state.SetButton("ATT", dataFromRadio[3].ToString().ToBool() ? "1" : "0");
                    }
                }
            }
        }

        public void SendRaw(string data)
        {
            // The first Q-prefixed command switches terminal mode on for good, sends RRT; ahead of
            // it and reports RRR; into the raw data stream.
            if (!_terminalMode && data[0] == 'Q')
            {
                _terminalMode = true;
                _port.Send("RRT;");
                state.SetRawData("RRR;");
            }

            _port.Send(data);
        }

        public void SetBand(string band)
        {
        }

        public void SetFrequencyA(string value)
        {
            // Pads the value to 11 digits and updates the state at once, so the later polled FA
            // reply matches and does not set pollFrequencyAOnChanges.
            _port.Send("FA" + value.PadLeft(11, '0') + ";");
            state.SetFrequencyA(value);
        }

        public void SetFrequencyB(string value)
        {
            _port.Send("FB" + value.PadLeft(11, '0') + ";");
            state.SetFrequencyB(value);
        }

        /// <summary>
        /// NB, Pre and ATT pass the value through ToBool and ToInt, send that form and mirror it
        /// into the state; ATT pads it to two digits, as in RA01;. NR sends a fixed command and
        /// leaves the state alone, and unknown names do nothing.
        /// </summary>
        public void SetButton(string name, string value)
        {
            switch (name)
            {
                case "NB":
                    _port.Send("NB" + value.ToBool().ToInt().ToString() + ";");
                    state.SetButton("NB", value.ToBool().ToInt().ToString());
                    break;

                case "NR":
                    _port.Send("SWT34;");
                    break;

                case "Pre":
                    _port.Send("PA" + value.ToBool().ToInt().ToString() + ";");
                    state.SetButton("Pre", value.ToBool().ToInt().ToString());
                    break;

                case "ATT":
                    _port.Send("RA" + value.ToBool().ToInt().ToString().PadLeft(2, '0') + ";");
                    state.SetButton("ATT", value.ToBool().ToInt().ToString());
                    break;
            }
        }

        /// <summary>
        /// Suppresses raw forwarding during the first second after Connect; only Connect and the
        /// parser write it.
        /// </summary>
        private bool _ignoreTermCommands;
        /// <summary>
        /// Shared throttle counter for Y and Z frames in ParseSerialData.
        /// </summary>
        private int skipHrenTickCount = 0;
        /// <summary>
        /// The parser sets these when a polled frequency differs from the state, and Poll reads
        /// them to repeat that query.
        /// </summary>
        private volatile bool pollFrequencyAOnChanges = false;
        private volatile bool pollFrequencyBOnChanges = false;

        /// <summary>
        /// A mode name outside the table sends nothing but is still stored in the state.
        /// </summary>
        public void SetDropdown(string name, string value)
        {
            switch (name)
            {
                case "Mode":
                    switch (value)
                    {
                        case "LSB":
                            _port.Send("MD1;");
                            break;

                        case "USB":
                            _port.Send("MD2;");
                            break;

                        case "CW":
                            _port.Send("MD3;");
                            break;

                        case "FM":
                            _port.Send("MD4;");
                            break;

                        case "AM":
                            _port.Send("MD5;");
                            break;

                        case "DATA":
                            _port.Send("MD6;");
                            break;

                        case "CW-REV":
                            _port.Send("MD7;");
                            break;

                        case "DATA-REV":
                            _port.Send("MD9;");
                            break;
                    }
                    state.SetDropdown("Mode", value);
                    break;
            }
        }

        public void SetSlider(string name, string value)
        {
        }

        public void SetMessage(string name, string value)
        {
        }

        public void SetMemory(RadioState.Memory mem)
        {
        }
    }
}
