/*
 * Drives a K3 radio over a serial link using semicolon-terminated text commands. Connect probes
 * the radio with a synchronous FA; query, then hooks the port's DataAvailable event and starts a
 * background thread that owns all later reads. That thread parses replies into RadioState and,
 * when idle, sends one query from a rotating poll list. Setter commands go straight to the port,
 * and their effects reach the state only when the radio's reply is parsed. Four one-slot
 * semaphores coordinate the thread with Disconnect and with the pause/resume handshake used by
 * SafeSend and SafeSendAndRead.
 */
using System;
using System.IO.Ports;
using System.Text;
using System.Threading;
using System.Diagnostics;

namespace RalsaRex.RCF.Drivers.Radio.Elecraft
{
    public class K3: IRadioDriver
    {
        private IComPort _port;
        private RadioState state;
        private volatile bool _isConnected;
        private volatile bool _isDataFlow;
        private Thread serialThread;
        /// <summary>
        /// All four semaphores start empty with a maximum count of one. Every Release is guarded by
        /// CurrentCount == 0 because releasing a full SemaphoreSlim throws SemaphoreFullException.
        /// </summary>
        private SemaphoreSlim serialDataWait = new SemaphoreSlim(0, 1);
        private SemaphoreSlim serialReadWait = new SemaphoreSlim(0, 1);
        private SemaphoreSlim serialPollWait = new SemaphoreSlim(0, 1);
        private SemaphoreSlim serialSendWait = new SemaphoreSlim(0, 1);
        /// <summary>
        /// PauseSerialDataThread sets this so the reader thread parks on serialSendWait instead of
        /// reading or polling.
        /// </summary>
        private volatile bool pauseSerialDataThread = false;

        public bool CanSetMemory()
        {
            return false;
        }

        public event EventHandler KillTx;

        /// <summary>
        /// This is the frame terminator passed to every Read call.
        /// </summary>
        private byte to = Convert.ToByte(';');
        public K3(IComPort port, RadioState state)
        {
            this._port = port;
            this._port.SetupComport(Handshake.None, Parity.None, 8, StopBits.One, true);
            _isConnected = false;
            _isDataFlow = false;

            this.state = state;
            this.state.SetName("K3");
            this.state.SetFullName("Elecraft K3");
            this.state.SetVersion("0.1");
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
        /// Returns true only when a reply starting with FA arrives, and ex is filled only when
        /// opening the port fails. A port that is already open is reused rather than reopened.
        /// </summary>
        public bool Connect(string comport, int baud, out Exception ex)
        {
            ex = null;
            if (!_port.IsOpen() && !_port.Open(comport, baud, out Exception lexEx))
            {
                ex = lexEx;
                return false;
            }

            if (_port.IsOpen())
            {
                _port.Send("RRN;AI0;"); // AI auto information mode -> off
                Thread.Sleep(500);

                // Drops whatever arrived during the 500 ms pause so the probe reads below start
                // from fresh input.
                _port.DiscardBuffers();

                _port.Read();

                // FA; is sent twice and only the second reply is checked. Each read waits up to
                // 2000 ms, so a silent radio keeps Connect blocked for about four seconds on top
                // of the sleeps.
                byte[] response = UnsafeSendAndRead(Encoding.UTF8.GetBytes("FA;"));
                response = UnsafeSendAndRead(Encoding.UTF8.GetBytes("FA;"));
                if (response == null)
                {
                    return false; // no data received
                }
                else if (Encoding.UTF8.GetString(response).StartsWith("FA"))
                {
                    // Both flags are set before the reader thread starts, because its loop runs
                    // only while IsConnected returns true.
                    _isDataFlow = true;
                    _isConnected = true;

                    Thread.Sleep(50);

                    _port.SetDTR(true);
                    _port.SetRTS(true);
                    Thread.Sleep(50);

                    _port.SetDTR(false);
                    _port.SetRTS(false);
                    Thread.Sleep(50);

                    _port.Send("RX;RX;");
                    Thread.Sleep(200);

                    _port.Send("K31;AI2;RRR;"); // AI auto information mode 2
                    // The event handler only wakes the reader thread; it never reads the port
                    // itself.
                    _port.DataAvailable += SerialDataAvailable;
                    serialThread = new Thread(SerialDataThread);
                    serialThread.Name = "K3SerialDataThread";
                    serialThread.IsBackground = true;
                    serialThread.Start();
                    return true;
                }
            }

            // Execution reaches here when the reply does not start with FA. The port stays open,
            // so the next Connect skips Open and probes again.
            return false;
        }

        public void Disconnect()
        {
            // This is cleared first so the reader loop exits at its next check, once the releases
            // below wake it from whichever wait it is blocked in.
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

            // Waits up to one second for the thread to end before aborting it.
            if (serialThread != null && serialThread.IsAlive)
            {
                if (!serialThread.Join(1000))
                {
                    serialThread.Abort();
                }

                serialThread = null;
            }

            // This second pass leaves each semaphore signaled after the thread has stopped, since
            // the thread's last iterations may have consumed the earlier releases.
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

            if (_port.IsOpen())
            {
                _port.Close();
            }

            _isDataFlow = false;
        }

        public void SendRaw(string data)
        {
            _port.Send(data);
        }

        public void SetBand(string band)
        {
        }

        /// <summary>
        /// Only numeric, valid frequencies are sent, zero-padded to 11 digits; for example,
        /// 14074000 is sent as FA00014074000;. RadioState is not changed here; the new value
        /// appears once a polled FA reply is parsed.
        /// </summary>
        public void SetFrequencyA(string value)
        {
            if (value.IsNumeric() && value.IsValidFrequency())
            {
                _port.Send("FA" + value.PadLeft(11, '0') + ";");
            }
        }

        public void SetFrequencyB(string value)
        {
            if (value.IsNumeric() && value.IsValidFrequency())
            {
                _port.Send("FB" + value.PadLeft(11, '0') + ";");
            }
        }

        /// <summary>
        /// TX maps the value to a TX; or RX; command. Every other listed name sends a fixed command
        /// string whatever the value, and names not listed send nothing.
        /// </summary>
        public void SetButton(string name, string value)
        {
            switch (name)
            {
                case "TX":
                    _port.Send((value.ToBool() ? "TX" : "RX") + ";");
                    break;

                case "RX ANT":
                    _port.Send("SWT25;");
                    break;

                case "MBANK":
                    _port.Send("SWH37;IC;");
                    break;

                case "M1":
                    _port.Send("SWT21;");
                    break;

                case "M2":
                    _port.Send("SWT31;");
                    break;

                case "M3":
                    _port.Send("SWT35;");
                    break;

                case "M4":
                    _port.Send("SWT39;");
                    break;

                case "REC":
                    _port.Send("SWT37;");
                    break;

                case "CLR":
                    _port.Send("RC;");
                    break;

                case "PF1":
                    _port.Send("SWH26;");
                    break;

                case "PF2":
                    _port.Send("SWH47;");
                    break;
            }
        }

        public void SetDropdown(string name, string value)
        {
            switch (name)
            {
                case "Mode":
                    _port.Send("MD" + ModeStringToRadioValue(value) + ";");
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

        /// <summary>
        /// This is the inverse of ParseMode; any name not listed falls back to code 1, the same
        /// code as LSB.
        /// </summary>
        private string ModeStringToRadioValue(string value)
        {
            switch (value)
            {
                case "LSB":
                    return "1";

                case "USB":
                    return "2";

                case "CW":
                    return "3";

                case "FM":
                    return "4";

                case "AM":
                    return "5";

                case "DATA":
                    return "6";

                case "CW-R":
                    return "7";

                case "DATA-R":
                    return "9";

                default:
                    return "1";
            }
        }

        private void ShowFrequencyMessage(string message)
        {
        }

        /// <summary>
        /// Seeds default values and marks the state ready. It runs on the reader thread before its
        /// first poll, so the state has values before the radio answers.
        /// </summary>
        private void InitRadioState()
        {
            state.SetFrequencyA("10000000");
            state.SetFrequencyB("10000000");
            state.SetList("Mode", "AM,FM,CW,CW-R,LSB,USB,DATA,DATA-R");
            state.SetDropdown("Mode", "LSB");
            state.SetList("ModeB", "AM,FM,CW,CW-R,LSB,USB,DATA,DATA-R");
            state.SetDropdown("ModeB", "LSB");
            state.SetStateReady();
        }

        private void SerialDataThread()
        {
            byte[] data;
            // When true, the loop may send a poll. Poll sets it to false until a reply arrives or
            // a 2 s wait expires.
            bool noReadSinceLastPoll = true;
            bool dataFlowTimeOut = false;

            var pollWatch = new Stopwatch();

            var readWatch = new Stopwatch();

            pollWatch.Start();
            readWatch.Start();

            InitRadioState();
            // The branches are tried in order, so pending input always wins over a pause request,
            // and a pause wins over polling.
            while (IsConnected())
            {
                if (_port.IsDataAvailable())
                {
                    _isDataFlow = true;
                    dataFlowTimeOut = false;
                    // A reply to an outstanding poll restarts the interval, so the next poll is
                    // timed 500 ms from the reply rather than from the query.
                    if (!noReadSinceLastPoll)
                    {
                        pollWatch.Restart(); // Reset poll interval time on read after no read
                        noReadSinceLastPoll = true;
                    }

                    noReadSinceLastPoll = true; // Always reset

                    readWatch.Restart();

                    while (_port.IsDataAvailable())
                    {
                        // Drains every complete frame; an empty read after the 500 ms timeout ends
                        // the burst.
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
                    // Lets PauseSerialDataThread return, then parks until ResumeSerialDataThread
                    // or Disconnect releases serialSendWait.
                    if (serialPollWait.CurrentCount == 0)
                    {
                        serialPollWait.Release();
                    }

                    serialSendWait.Wait();
                }
                else if (noReadSinceLastPoll)
                {
                    // Sends at most one poll per 500 ms. Between checks the thread sleeps up to
                    // 100 ms, or less if DataAvailable signals.
                    if (pollWatch.ElapsedMilliseconds > 500)
                    {
                        noReadSinceLastPoll = false;
                        Poll();
                        pollWatch.Restart();
                    }
                    else
                    {
                        serialDataWait.Wait(100);
                    }
                }
                else if (dataFlowTimeOut && _isDataFlow)
                {
                    // Trace: a poll gets no answer, so the 2 s wait below fails and sets both
                    // flags. The next pass polls again, and the pass after that lands here and
                    // reports the error once; clearing _isDataFlow keeps this branch from
                    // repeating until data returns.
                    _isDataFlow = false;
                    state.SetError("Dataflow timeout.");
                }
                else if (!serialDataWait.Wait(2000))
                {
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
        /// Hands the port to the caller: wakes the reader thread from its data wait, then blocks
        /// until the thread signals serialPollWait from its pause branch. If input is pending, the
        /// thread drains it first, so this can take longer than one loop pass.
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
        /// The flag is cleared before serialSendWait is released so the woken thread does not fall
        /// straight back into the pause branch.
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
        /// Reads with no pause handshake. Connect uses it before the reader thread exists, when
        /// nothing else reads the port.
        /// </summary>
        private byte[] UnsafeSendAndRead(byte[] data)
        {
            _port.Send(data);
            return _port.Read(to, 2000);
        }

        private byte[] SafeSendAndRead(byte[] data)
        {
            byte[] ret;
            // Locking the instance keeps concurrent callers from interleaving their pause, send
            // and read steps.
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
        /// Each call sends the next query of a five-step rotation: FA, FB, MD, MD$, then TQ, which
        /// resets the counter. With the 500 ms minimum gap, each value is refreshed no more often
        /// than every 2.5 s.
        /// </summary>
        private void Poll()
        {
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
                    _port.Send("MD$;");
                    break;

                default:
                    _port.Send("TQ;");
                    iPoll = 0;
                    break;
            }
        }


        /// <summary>
        /// Dispatches one frame by its first character; the read loop never passes an empty frame
        /// because it stops on empty reads.
        /// </summary>
        private void ParseSerialData(byte[] data_in)
        {
            var data = Encoding.UTF8.GetString(data_in);
            switch (data[0])
            {
                case 'F':
                    if (data.Length > 2)
                    {
                        if (data[1] == 'A')
                        {
                            // Leading zeros are stripped, so 00014074000 is stored as 14074000.
                            state.SetFrequencyA(data.Substring(2).TrimStart('0'));
                        }
                        else if (data[1] == 'B')
                        {
                            state.SetFrequencyB(data.Substring(2).TrimStart('0'));
                        }
                    }
                    break;

                case 'M':
                    if (data.Length > 2)
                    {
                        if (data[1] == 'D')
                        {
                            // MD$ carries the second mode, stored as ModeB, with its digits after
                            // the dollar sign; plain MD updates Mode.
                            if (data[2] == '$')
                            {
                                state.SetDropdown("ModeB", ParseMode(data.Substring(3).ToInt()));
                            }
                            else
                            {
                                state.SetDropdown("Mode", ParseMode(data.Substring(2).ToInt()));
                            }
                        }
                    }
                    break;

                case 'T':
                    state.SetRawData(data);
                    break;

                default:
                    Console.WriteLine("Unknown: " + data);
                    break;
            }
        }

        /// <summary>
        /// Codes outside the table, including 8, fall back to LSB.
        /// </summary>
        private string ParseMode(int mode)
        {
            switch (mode)
            {
                case 1: return "LSB";
                case 2: return "USB";
                case 3: return "CW";
                case 4: return "FM";
                case 5: return "AM";
                case 6: return "DATA";
                case 7: return "CW-R";
                case 9: return "DATA-R";
                default: return "LSB";
            }
        }
    }
}
