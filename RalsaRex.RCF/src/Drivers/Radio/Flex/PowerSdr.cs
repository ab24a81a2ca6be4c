/*
 * Controls a software-defined radio over a serial link with semicolon-terminated text commands,
 * and mirrors its controls into a shared RadioState. Connect checks the link by reading frequency
 * A and the model reply, turns on automatic reports and starts a background thread. That thread
 * builds the initial control set, drains replies into ParseSerialData and polls the radio through
 * a seven-step rotation. The Set methods turn UI values (button states, list positions, slider
 * offsets) into commands and store them in the state, and replies are turned back the same way. CW
 * text is queued and fed to the radio by a second thread in 24-character chunks, paced by the
 * radio's buffer reports. Disconnect clears the connected flag that each of the three loops
 * checks, then closes the port.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using System.Diagnostics;

namespace RalsaRex.RCF.Drivers.Radio.Flex
{
    /// <summary>
    /// PowerSDR driver.
    /// </summary>
    public class PowerSdr : IRadioDriver
    {
        /// <summary>
        /// Port handed in by the caller; Connect reuses it as is if it is already open.
        /// </summary>
        private IComPort _port;
        /// <summary>
        /// Shared state store. ParseSerialData writes radio values into it, and the Set methods
        /// read back lists, ranges and button states from it.
        /// </summary>
        private RadioState get_state;
        /// <summary>
        /// Cleared by Disconnect. The serial thread, the CW feeder and the message thread each loop
        /// only while it is true, so it is volatile for cross-thread reads.
        /// </summary>
        private volatile bool _isConnected;
        /// <summary>
        /// True while replies arrive. The serial thread clears it and reports "Dataflow timeout."
        /// after a silent 2-second wait.
        /// </summary>
        private volatile bool _isDataFlow;
        
        #region members
        /// <summary>
        /// Memory writes are not supported, and SetMemory is empty to match.
        /// </summary>
        public bool CanSetMemory()
        {
            return false;
        }
        private System.Threading.Thread serialThread;
        /// <summary>
        /// Released by serial_data_available to wake the serial loop early from its 10 ms or 2 s
        /// waits. All four semaphores start at 0 with a maximum of 1, so each Release is guarded by
        /// a CurrentCount check to keep within that maximum.
        /// </summary>
        private SemaphoreSlim serialDataWait = new SemaphoreSlim(0, 1);
        /// <summary>
        /// Released after the serial thread drains a burst of replies, and again on resume.
        /// </summary>
        private SemaphoreSlim serialReadWait = new SemaphoreSlim(0, 1);
        /// <summary>
        /// Released by the serial thread once it reaches its paused branch, which lets
        /// PauseSerialDataThread return.
        /// </summary>
        private SemaphoreSlim serialPollWait = new SemaphoreSlim(0, 1);
        /// <summary>
        /// The paused serial thread blocks on this until ResumeSerialDataThread releases it.
        /// </summary>
        private SemaphoreSlim serialSendWait = new SemaphoreSlim(0, 1);
        /// <summary>
        /// Checked only when no reply is waiting, so a pending burst is always drained before the
        /// thread parks.
        /// </summary>
        private volatile bool pauseSerialDataThread = false;
        /// <summary>
        /// Position in Poll's rotation. Values 1 to 6 pick a query group, and 7 falls to the
        /// default case, which resets it to 0.
        /// </summary>
        private int iPoll = 0;
        /// <summary>
        /// Holds the raw model reply during Connect and the model name afterwards. InitRadioState
        /// picks the Pre Amp list from it.
        /// </summary>
        private string Model = "";
        public string CurrentVFO { get; private set; }
        /// <summary>
        /// Together with minFreq, bounds IsSafeFrequency: set in the constructor to
        /// 30000..470000000, in the same units as the frequency strings.
        /// </summary>
        private double maxFreq;
        private double minFreq;
        /// <summary>
        /// Time Tune was last switched on through SetButton. ParseSerialData switches Tune off once
        /// 15 seconds have passed since then.
        /// </summary>
        private DateTime StartTune = DateTime.Now;
        /// <summary>
        /// Taken from the config's CW mode. When it is true, Poll never asks for ZZKY.
        /// </summary>
        private bool SerialCW;

        public event EventHandler KillTx;
        /// <summary>
        /// Non-null while ShowMessage shows text in the frequency A field. ParseSerialData ignores
        /// ZZFA and ZZFB replies meanwhile, so the text is not overwritten.
        /// </summary>
        Thread ErrMessageThread = null;
        /// <summary>
        /// CW feeder thread. SetMsgCW creates it on demand, and it is set back to null when it
        /// exits or on Stop.
        /// </summary>
        private Thread _kyThread;
        /// <summary>
        /// Cleared by Stop to end the feeder loop and its wait for the radio buffer.
        /// </summary>
        private bool _kyRunThread = false;
        /// <summary>
        /// Set when the radio replies "ZZKY2", and by Stop. The feeder waits for it before each
        /// chunk and clears it on each send.
        /// </summary>
        private bool _kyEmpty = true;
        /// <summary>
        /// Pending CW text. SetMsgCW appends to it and the feeder drains it, both under
        /// _kyStringLock.
        /// </summary>
        private string _kyToSend = "";
        private readonly object _kyStringLock = new object();
        #endregion

        #region interface implementation
        /// <summary>
        /// Only records the port and state and names the driver; nothing is sent until Connect.
        /// SerialCW is read from the config once here, so a later CW mode change needs a new
        /// instance.
        /// </summary>
        public PowerSdr(IComPort port, RadioState state)
        {
            _port = port;
            _isConnected = false;
            _isDataFlow = false;
            minFreq = 30000;
            maxFreq = 470000000;
            get_state = state;
            RadioConfig radioConfig = get_state.GetConfig();
            SerialCW = (radioConfig.CwMode == RadioState.CWMode.Serial);
            this.get_state.SetName("PowerSdr");
            this.get_state.SetFullName("PowerSdr");
            this.get_state.SetVersion("0.7");
        }

        public bool IsConnected()
        {
            return _isConnected;
        }
        public bool IsDataFlowing()
        {
            return _isDataFlow;
        }

        public bool Connect(string comport, int baud, out Exception ex)
        {
            ex = null;
            // Only a closed port is opened with the given settings. An open failure returns false
            // with ex set.
            if (!_port.IsOpen())
            {
                if(!_port.Open(comport, baud, out ex ))
                {
                    return false;
                }
            }
            // Discarding and reading first leaves nothing stale in front of the frequency reply
            // below.
            _port.DiscardBuffers();
            _port.Read(); //Clear com buffer
            _port.Send("ZZPS1;"); //Turn radio on if not on.
            // The frequency read doubles as a link check. A null, empty, short or out-of-range
            // reply fails the connect with a warning and never starts the thread.
            string sFreq = UnsafeSendAndRead("ZZFA;");
            if (sFreq == null)
            {
                get_state.SetWarn("Read null frequency.");
                return false;
            }             
            if (sFreq == "")
            {
                get_state.SetWarn("Read blank frequency.");
                return false;
            }
            if (sFreq.Length < 5)
            {
                get_state.SetWarn("Did not read complete frequency..");
                return false;
            }
            // Substring(4) drops the four-letter command echo, so "ZZFA00014074000" leaves
            // "00014074000", which must fall within minFreq..maxFreq.
            if (!IsSafeFrequency(sFreq.Substring(4)))
            {
                get_state.SetWarn("Read invalid frequency.");
                return false;
            }
            Model = UnsafeSendAndRead("ZZFM;");
            try
            {
                // The fifth character of the model reply picks the name, and other characters
                // become "ID:" plus that character. A null or shorter reply throws and is caught
                // as "Unknown".
                switch (Model.Substring(4, 1))
                {
                    case "0":
                        Model = "SDR 1000";
                        break;
                    case "1":
                        Model = "Flex 5000";
                        break;
                    case "2":
                        Model = "Flex 3000";
                        break;
                    case "3":
                        Model = "Flex 1500";
                        break;
                    default:
                        Model = "ID:" + Model.Substring(4, 1);
                        break;
                }
            }
            catch
            {
                Model = "Unknown";
            }
            get_state.SetInfo( "Connected to PowerSDR. Radio Model: " + Model);
            // With automatic reports on, the radio can send data unprompted, so the handler and
            // thread are wired up straight after.
            _port.Send("ZZAI1;"); //Auto-Info ON

            _port.DataAvailable += serial_data_available;
            serialThread = new Thread(this.SerialDataThread);
            serialThread.Name = "PowerSdrSerialDataThread";
            serialThread.IsBackground = true;
            // Both flags are set before Start because the thread's loop runs only while
            // IsConnected is true. InitRadioState runs first on that thread, not here.
            _isDataFlow = true;
            _isConnected = true;
            serialThread.Start();
            return true;
        }

        /// <summary>
        /// Clearing the flag first lets the serial loop fall out on its next pass, with one second
        /// allowed before Abort. The CW and message threads also end, because they check the same
        /// flag. The port closes only after that.
        /// </summary>
        public void Disconnect()
        {
            _isConnected = false;
            if (serialThread != null)
            {
                if (serialThread.IsAlive)
                {
                    if (!serialThread.Join(1000))
                    {
                        serialThread.Abort();
                    }
                }
            }
            if (_port.IsOpen())
            {
                _port.Close();
            }
            _isDataFlow = false;
        }
        public void SendRaw(string data)
        {
            //No Action
        }

        public void SetBand(string band)
        {
            //No Action
        }

        /// <summary>
        /// A value that fails IsSafeFrequency is ignored silently. With Lock on, "LOCKED" replaces
        /// the frequency A display for about four seconds instead. Example: "14074000" goes out as
        /// "ZZFA00014074000;" (11 digits).
        /// </summary>
        public void SetFrequencyA(string value)
        {
            if (!get_state.GetButton("Lock").ToBool())
            {
                if (IsSafeFrequency(value))
                {
                    _port.Send("ZZFA" + value.PadLeft(11, '0') + ";");
                    get_state.SetFrequencyA(value);
                }
            }
            else
            {
                ShowErrorMessage("LOCKED");
            }
        }

        /// <summary>
        /// Same as SetFrequencyA but with ZZFB. The lock message still goes to frequency A's
        /// display.
        /// </summary>
        public void SetFrequencyB(string value)
        {
            if (!get_state.GetButton("Lock").ToBool())
            {
                if (IsSafeFrequency(value))
                {
                    _port.Send("ZZFB" + value.PadLeft(11, '0') + ";");
                    get_state.SetFrequencyB(value);
                }
            }
            else
            {
                ShowErrorMessage("LOCKED");
            }
        }

        /// <summary>
        /// Most cases send the command letters plus the value and then store the value, so the UI
        /// shows the new state before the radio confirms it. A later poll reply overwrites it if
        /// the radio reports otherwise. Unknown names only produce an info message.
        /// </summary>
        public void SetButton(string name, string value)
        {
            switch (name)
            {
                case "TX":
                    // While Test is on, TX requests send nothing and leave the TX button
                    // unchanged.
                    if (get_state.GetButton("Test").ToBool())
                    {
                    }
                    else
                    {
                        _port.Send("ZZTX" + value + ";");
                        get_state.SetButton(name, value);
                    }
                    break;
                case "BYP":
                    _port.Send("ZZOW" + value + ";");
                    get_state.SetButton(name, value);
                    break;
                case "ATU":
                    _port.Send("ZZOV" + value + ";");
                    get_state.SetButton(name, value);
                    break;
                case "Tune":
                    _port.Send("ZZTU" + value + ";");
                    get_state.SetButton(name, value);
                    // StartTune feeds the 15-second tune cutoff in ParseSerialData. It is set to
                    // MinValue on switch-off.
                    if (value == "1")
                    {
                        StartTune = DateTime.Now;
                    }
                    else
                    {
                        StartTune = DateTime.MinValue;
                    }
                    break;
                case "SQL":
                    _port.Send("ZZSO" + value + ";");
                    get_state.SetButton(name, value);
                    break;
                case "NB":
                    _port.Send("ZZNA" + value + ";");
                    get_state.SetButton(name, value);
                    break;
                case "NB2":
                    _port.Send("ZZNB" + value + ";");
                    get_state.SetButton(name, value);
                    break;
                case "NR":
                    _port.Send("ZZNR" + value + ";");
                    get_state.SetButton(name, value);
                    break;
                case "ANF":
                    _port.Send("ZZNT" + value + ";");
                    get_state.SetButton(name, value);
                    break;
                // Clearing the shift resets the slider to 1000, the centre value that SetSlider
                // sends as zero shift.
                case "Shft Clr":
                    _port.Send("ZZIU;");
                    get_state.SetButton(name, "0");
                    get_state.SetSlider("Rx Shift", "1000");
                    break;
                // Split also sets the Tx-A/Tx-B status pair: off means transmit on A, on means
                // transmit on B. This matches the ZZSP reply handling.
                case "Split":
                    _port.Send("ZZSP" + value + ";");
                    get_state.SetButton(name, value);
                    get_state.SetStatus("Split", value);
                    if (value == "0")
                    {
                        get_state.SetStatus("Tx-A", "1");
                        get_state.SetStatus("Tx-B", "0");
                    }
                    else
                    {
                        get_state.SetStatus("Tx-A", "0");
                        get_state.SetStatus("Tx-B", "1");
                    }
                    break;
                // Tx-A and Tx-B act only on "1" and set both buttons, so exactly one stays on. A
                // "0" press does nothing.
                case "Tx-A":
                    if (value == "1")
                    {
                        _port.Send("ZZSW0;");
                        get_state.SetButton("Tx-A", "1");
                        get_state.SetButton("Tx-B", "0");
                    }
                    break;
                case "Tx-B":
                    if (value == "1")
                    {
                        _port.Send("ZZSW1;");
                        get_state.SetButton("Tx-A", "0");
                        get_state.SetButton("Tx-B", "1");
                    }
                    break;
                // These three are momentary: only "1" sends, nothing is stored, and the new
                // frequencies come back through polling.
                case "A>B":
                    if (value == "1")
                    {
                        _port.Send("ZZVS0;");
                    }
                    break;
                case "B>A":
                    if (value == "1")
                    {
                        _port.Send("ZZVS1;");
                    }
                    break;
                case "A<>B":
                    if (value == "1")
                    {
                        _port.Send("ZZVS2;");
                    }
                    break;
                case "MultiRx":
                    _port.Send("ZZMU" + value + ";");
                    get_state.SetButton(name, value);
                    break;
                case "Sync":
                    _port.Send("ZZSY" + value + ";");
                    get_state.SetButton(name, value);
                    break;
                case "Lock":
                    _port.Send("ZZVL" + value + ";");
                    get_state.SetButton(name, value);
                    break;
                case "CPDR":
                    _port.Send("ZZCP" + value + ";");
                    get_state.SetButton(name, value);
                    break;
                case "DX":
                    _port.Send("ZZDX" + value + ";");
                    get_state.SetButton(name, value);
                    break;
                case "DEXP":
                    _port.Send("ZZGE" + value + ";");
                    get_state.SetButton(name, value);
                    break;
                // Band steps store no state. The resulting frequency arrives with the next ZZFA
                // reply.
                case "BND+":
                    _port.Send("ZZBU;");
                    break;
                case "BND-":
                    _port.Send("ZZBD;");
                    break;
                case "PWR":
                    _port.Send("ZZPS" + value + ";");
                    get_state.SetButton(name, value);
                    // Power off replaces frequency A's display with "PWROFF", and ParseSerialData
                    // keeps it that way while PWR reads off.
                    if (value == "0")
                    {
                        get_state.SetFrequencyA("PWROFF");
                    }
                    break;
                case "Mon":
                    _port.Send("ZZMO" + value + ";");
                    get_state.SetButton(name, value);
                    break;
                // Test is local only; it is the flag the TX case checks.
                case "Test":
                    get_state.SetButton(name, value);
                    break;
                // Stop ends the CW feeder, allowing 100 ms before Abort, and drops queued text. It
                // marks the buffer empty so a new feeder does not wait, then sends ZZSS and ZZTX0
                // to the radio.
                case "Stop":
                    _kyRunThread = false;
                    if (_kyThread != null)
                    {
                        if (_kyThread.IsAlive)
                        {
                            if (!_kyThread.Join(100))
                            {
                                _kyThread.Abort();
                            }
                        }
                    }
                    _kyThread = null;
                    _kyEmpty = true;
                    lock (_kyStringLock)
                    {
                      _kyToSend = "";
                    }
                    _port.Send("ZZSS;");
                    _port.Send("ZZTX0;");
                    break;
                case "TEN":
                    _port.Send("ZZTA" + value + ";");
                    get_state.SetButton(name, value);
                    break;
                case "BK-IN":
                    _port.Send("ZZCB" + value + ";");
                    get_state.SetButton(name, value);
                    break;
                default:
                    get_state.SetInfo("Invalid button (" + name + ") ignored by radio driver.");
                    break;
            }
        }

        /// <summary>
        /// The value is sent as its zero-based position in the stored list for that dropdown. If it
        /// is not in the list, i ends equal to the list's length. Example: Mode "CW" is position 4
        /// of "LSB,USB,DSB,CWL,CW,..." and goes out as "ZZMD04;". Names outside the switch, such as
        /// "Tx Meter", are only stored.
        /// </summary>
        public void SetDropdown(string name, string value)
        {
            int i = 0;
            foreach (string l in get_state.GetList(name).Split(','))
            {
                if (l == value)
                {
                    break;
                }
                i++;
            }
            switch (name)
            {
                case "Mode":
                    _port.Send("ZZMD" + i.ToString().PadLeft(2, '0') + ";");
                    break;
                case "AGC":
                    _port.Send("ZZGT" + i.ToString() + ";");
                    break;
                case "Pre Amp":
                    _port.Send("ZZPA" + i.ToString() + ";");
                    break;
                case "TEN":
                    // TEN positions are sent one-based with two digits, so "71.9 Hz" at index 2
                    // becomes "ZZTB03;", and the tone is then switched on. ParseSerialData
                    // subtracts the 1 again.
                    _port.Send("ZZTB" + (i + 1).ToString().PadLeft(2, '0') + ";");
                    _port.Send("ZZTA1;");
                    break;
                case "Repeater Shift":
                    _port.Send("ZZOS" + i.ToString() + ";");
                    break;
                case "FM Deviation":
                    _port.Send("ZZFD" + i.ToString() + ";");
                    break;
            }
            get_state.SetDropdown(name, value);
        }

        /// <summary>
        /// The state is stored before any conversion below. Several sliders are offsets around a
        /// centre value, and each has a matching inverse in ParseSerialData.
        /// </summary>
        public void SetSlider(string name, string value)
        {
            int i = 0;
            get_state.SetSlider(name, value);
            switch (name)
            {
                case "AF Gain":
                    _port.Send("ZZAG" + value.PadLeft(3, '0') + ";");
                    break;
                case "AGC-T":
                    // AGC-T is the slider minus 20, sent with an explicit sign and three digits.
                    // Slider 10 gives "ZZAR-010;" and slider 50 gives "ZZAR+030;". ParseSerialData
                    // adds the 20 back.
                    i = Convert.ToInt32(value);
                    i -= 20;
                    string sign = "+";
                    if (i < 0)
                    {
                        sign = "-";
                    }
                    _port.Send("ZZAR" + sign + Math.Abs(i).ToString().PadLeft(3, '0') + ";");
                    break;
                case "Drive":
                    _port.Send("ZZPC" + value.PadLeft(3, '0') + ";");
                    break;
                case "Mic Gain":
                    // FM modes use a separate mic gain command with two digits. ParseSerialData
                    // likewise accepts ZZYC only in FM and ZZMG only outside it, so the inactive
                    // one cannot overwrite the slider.
                    if (get_state.GetDropdown("Mode").Contains("FM"))
                    {
                        _port.Send("ZZYC" + value.PadLeft(2, '0') + ";");

                    }
                    else
                    {
                        _port.Send("ZZMG" + value.PadLeft(3, '0') + ";");
                    }
                    break;
                case "CPDR Level":
                    _port.Send("ZZCT" + value.PadLeft(2, '0') + ";");
                    break;
                case "DX Level":
                    _port.Send("ZZDY" + value.PadLeft(2, '0') + ";");
                    break;
                case "DEXP Level":
                    // DEXP Level is sent as the slider minus 160 with a fixed minus sign. Slider
                    // 100 gives 100-160 = -60, sent as "ZZGL-060;". ParseSerialData adds 160 back.
                    i = value.ToInt() - 160;
                    value = Math.Abs(i).ToString();
                    _port.Send("ZZGL-" + value.PadLeft(3, '0') + ";");
                    break;
                case "Rx Filter":
                    _port.Send("ZZIS" + value.PadLeft(5, '0') + ";");
                    break;
                case "Rx Shift":
                    // Rx Shift centres on 1000. Slider 1250 gives "ZZIT+0250;", 800 gives
                    // |800-1000| = 200 sent as "ZZIT-0200;", and 1000 gives "ZZIT+0000;". Shft Clr
                    // lights whenever the slider is off centre.
                    i = value.ToInt();
                    if (i > 1000)
                    {
                        i = i - 1000;
                    }
                    else
                    {
                        i = Math.Abs(i - 1000);
                    }
                    _port.Send("ZZIT" + ((value.ToInt() < 1000) ? "-" : "+") + i.ToString().PadLeft(4, '0') + ";");
                    if (value.ToInt() != 1000)
                    {
                        get_state.SetButton("Shft Clr", "1");
                    }
                    else
                    {
                        get_state.SetButton("Shft Clr", "0");
                    }
                    break;
                case "Tx Low Cut":
                    _port.Send("ZZTL" + value.PadLeft(4, '0') + ";");
                    break;
                case "Tx High Cut":
                    _port.Send("ZZTH" + value.PadLeft(5, '0') + ";");
                    break;
                case "Squelch":
                    // Outside FM the slider is inverted around 160, so slider 100 sends |100-160|
                    // = 60 as "ZZSQ060;". In FM the value is sent unchanged. ParseSerialData
                    // applies the same inversion and swaps the slider range to match.
                    if (get_state.GetDropdown("Mode") != "FM")
                    {
                        i = Math.Abs(value.ToInt() - 160);
                        value = i.ToString();
                    }
                    _port.Send("ZZSQ" + value.PadLeft(3, '0') + ";");
                    break;
                case "CW Speed":
                    _port.Send("ZZKS" + value.PadLeft(3, '0') + ";");
                    break;
                case "CW Pitch":
                    _port.Send("ZZCL" + value.PadLeft(4, '0') + ";");
                    break;
                case "BK-IN Dly":
                    _port.Send("ZZCD" + value.PadLeft(4, '0') + ";");
                    break;
                case "Repeater Offset":
                    _port.Send("ZZOT" + value.PadLeft(9, '0') + ";");
                    break;
            }
        }

        /// <summary>
        /// Only "CW" messages are acted on, and their text is queued for the feeder thread.
        /// </summary>
        public void SetMessage(string name, string value)
        {
            if (name == "CW")
            {
                SetMsgCW(value);
            }
        }

        public void SetMemory(RadioState.Memory mem)
        {
        }

        #endregion
        #region private implementation

        
        /// <summary>
        /// Runs on the serial thread before its loop, so Model is already known. List order
        /// matters: SetDropdown sends list positions, and ParseSerialData indexes these lists with
        /// the numbers in replies. The method ends with SetStateReady.
        /// </summary>
        private void InitRadioState()
        {
            get_state.SetFrequencyA("10000000");
            get_state.SetFrequencyB("10000000");
            CreateButtons("TX,Test,ATU,BYP,Tune,NB,NB2,ANF,NR,Shft Clr,Split,A>B,B>A,A<>B,MultiRx,Sync,Lock,DX,CPDR,DEXP,BND+,BND-,PWR,Mon,SQL,Stop,TEN,BK-IN");
            get_state.SetButton("PWR", "1");
            
            get_state.SetList("Tx Meter","ALC,Power");
            get_state.SetDropdown("Tx Meter", "ALC");

            get_state.SetList("Mode", "LSB,USB,DSB,CWL,CW,FM,AM,DIGU,SPEC,DIGL,SAM,DRM");
            get_state.SetDropdown("Mode", "LSB");
            get_state.SetList("AGC", "Fixed,Long,Slow,Med,Fast,Custom");
            get_state.SetDropdown("AGC", "Med");
            // The Pre Amp list depends on the model, so the same ZZPA reply number maps to a
            // different label on each model.
            switch (Model)
            {
                case "Flex 1500":
                    get_state.SetList("Pre Amp", "-10 dB,0 dB,+10 dB,+20 dB,+30 dB");
                    get_state.SetDropdown("Pre Amp", "0 dB");
                    break;
                case "Flex 3000":
                    get_state.SetList("Pre Amp", "Attn,Off,Pre 1,Pre 2");
                    get_state.SetDropdown("Pre Amp", "Off");
                    break;
                case "Flex 5000":
                    get_state.SetList("Pre Amp", "Off,On");
                    get_state.SetDropdown("Pre Amp", "Off");
                    break;
                default:
                    get_state.SetList("Pre Amp", "Off,Low,Med,High");
                    get_state.SetDropdown("Pre Amp", "Off");
                    break;
            }
            get_state.SetList("Monitor TX", "Off,On");
            get_state.SetDropdown("Monitor TX", "Off");
            get_state.SetList("TEN", "67.0 Hz,69.3 Hz,71.9 Hz,74.4 Hz,77.0 Hz,79.7 Hz,82.5 Hz,85.4 Hz,88.5 Hz,91.5 Hz,94.8 Hz,97.4 Hz,100.0 Hz,103.5 Hz,107.2 Hz,110.9 Hz,114.8 Hz,118.8 Hz,123.0 Hz,127.3 Hz,131.8 Hz,136.5 Hz,141.3 Hz,146.2 Hz,151.4 Hz,156.7 Hz,159.8 Hz,162.2 Hz,165.5 Hz,167.9 Hz,171.3 Hz,173.8 Hz,177.3 Hz,179.9 Hz,183.5 Hz,186.2 Hz,189.9 Hz,192.8 Hz,199.5 Hz,203.5 Hz,206.5 Hz,210.7 Hz,218.1 Hz,225.7 Hz,229.1 Hz,233.6 Hz,241.8 Hz,250.3 Hz,254.1 Hz");
            get_state.SetDropdown("TEN", "67.0 Hz");
            get_state.SetList("Repeater Shift", "Simplex,Plus,Minus");
            get_state.SetDropdown("Repeater Shift", "Simplex");
            get_state.SetList("FM Deviation", "2.5 kHz,5.0 kHz");
            get_state.SetDropdown("FM Deviation", "2.5 kHz");

            get_state.SetRange("AF Gain", "0,100,0");
            get_state.SetRange("AGC-T", "0,140,S20 ");
            get_state.SetRange("Drive", "0,100,0");
            get_state.SetRange("Mic Gain", "0,70,0");
            get_state.SetRange("DX Level", "0,10,0");
            get_state.SetRange("CPDR Level", "0,10,0");
            get_state.SetRange("DEXP Level", "0,160,S160 ");
            get_state.SetRange("Rx Filter", "0,10000,D1000 kHz");
            get_state.SetRange("Rx Shift", "0,2000,S1000 ");
            get_state.SetRange("Tx Low Cut", "0,2000,0 Hz");
            get_state.SetRange("Tx High Cut", "500,20000,0 Hz");
            get_state.SetRange("Squelch", "0,100,0");
            get_state.SetRange("CW Speed", "8,50,0 WPM");
            get_state.SetRange("CW Pitch", "200,1200,200 Hz");
            get_state.SetRange("Repeater Offset", "0,12000000,D1000000 MHz");
            get_state.SetRange("BK-IN Dly", "150,5000, ms");
            
            // Each slider starts at the first comma field of its range string, so "CW Speed"
            // starts at 8 and "Tx High Cut" at 500.
            foreach (string s in "AF Gain,AGC-T,Drive,Mic Gain,DX Level,CPDR Level,DEXP Level,Rx Filter,Rx Shift,Tx Low Cut,Tx High Cut,Squelch,CW Speed,CW Pitch,Repeater Offset,BK-IN Dly".Split(','))
            {
                get_state.SetSlider(s, get_state.GetRange(s).Split(',')[0]);
            }
            get_state.SetMessage("CW", "");
            get_state.SetMessage("Elements", "");
            get_state.SetStatus("Split", "0");
            get_state.SetStatus("Tx-A", "0");
            get_state.SetStatus("Tx-B", "0");
            get_state.SetStateReady();
        }

        /// <summary>
        /// Registers each comma-separated name as a button in the off state.
        /// </summary>
        private void CreateButtons(string buttons)
        {
            foreach (string s in buttons.Split(','))
            {
                get_state.SetButton(s, "0");
            }
        }

        /// <summary>
        /// Each pass takes the first matching branch: drain waiting replies, park for a paused
        /// request, poll if due, report a timeout, or else sleep up to 2 s for the data event.
        /// Polling is driven by replies. do_poll is set when data arrives or a wait times out and
        /// cleared once a poll is sent, so the next group goes out only after 100 ms and either a
        /// response or a silent wait.
        /// </summary>
        private void SerialDataThread()
        {
            const char delimiter = ';';
            string data_in;
            bool do_poll = true;
            bool timeout_error = false;
            Stopwatch poll_sw = new Stopwatch();
            Stopwatch dataavail_sw = new Stopwatch();
            poll_sw.Start();
            dataavail_sw.Start();
            InitRadioState();
            while (IsConnected())
            {
                if (_port.IsDataAvailable())
                {
                    _isDataFlow = true;
                    do_poll = true;
                    dataavail_sw.Restart();
                    while (_port.IsDataAvailable())
                    {
                        // Reads one message up to ';' with a 500 ms limit, and an empty result
                        // ends the burst. A parse exception is reported with the raw text, and the
                        // burst continues.
                        data_in = _port.Read(delimiter, 500);
                        if (data_in.IsEmpty())
                        {
                            break;
                        }
                        try
                        {
                            ParseSerialData(data_in);
                        }
                        catch (Exception e)
                        {
                            get_state.SetWarn("Exception: " + e.Message + " Data Read: " + data_in);
                        }
                    }
                    if (serialReadWait.CurrentCount == 0)
                    {
                        serialReadWait.Release();
                    }
                }
                else if (pauseSerialDataThread)
                {
                    if (serialPollWait.CurrentCount == 0)
                    {
                        serialPollWait.Release();
                    }
                    serialSendWait.Wait();
                }
                else if (do_poll)
                {
                    // While a poll is not yet due, the thread waits 10 ms or until the data event
                    // fires.
                    if (poll_sw.ElapsedMilliseconds > 100)
                    {
                        do_poll = false;
                        try
                        {
                           Poll();
                        }
                        catch (Exception e)
                        {
                            get_state.SetWarn("Exception poll case :" + iPoll.ToString() + "  " + e.Message);
                        }
                        poll_sw.Restart();
                    }
                    else
                    {
                        serialDataWait.Wait(10);
                    }
                }
                else if (timeout_error && _isDataFlow)
                {
                    _isDataFlow = false;
                    timeout_error = false;
                    get_state.SetError("Dataflow timeout.");
                }
                else
                {
                    // A silent wait also sets do_poll, so a quiet radio is polled again on the
                    // next pass.
                    if (serialDataWait.Wait(2000) == false)
                    {
                        timeout_error = true;
                        do_poll = true;
                    }
                }
            }
        }

        /// <summary>
        /// Port event handler. It only wakes the serial loop; all reading is left to that loop.
        /// </summary>
        private void serial_data_available(object o, EventArgs e)
        {
            if (serialDataWait.CurrentCount == 0)
            {
                serialDataWait.Release();
            }
        }
        /// <summary>
        /// Blocks the caller until the serial thread reaches its paused branch and releases
        /// serialPollWait.
        /// </summary>
        private void PauseSerialDataThread()
        {
            pauseSerialDataThread = true;
            serialPollWait.Wait();
        }

        /// <summary>
        /// Clearing the flag before releasing lets the parked loop resume its normal branches.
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
        /// Sends and reads directly with a 1 s reply limit, without involving the serial thread.
        /// Connect uses it before that thread starts.
        /// </summary>
        private string UnsafeSendAndRead(string data)
        {
            _port.Send(data);
            return _port.Read(';', 1000);
        }
        /// <summary>
        /// Parks the serial thread around one request and its reply, so the loop does not consume
        /// the reply. lock(this) serialises callers, and the reply limit is 2 s.
        /// </summary>
        private string SafeSendAndRead(string data)
        {
            string retString;
            lock (this)
            {
                PauseSerialDataThread();
                _port.Send(data);
                retString = _port.Read(';', 2000);
                ResumeSerialDataThread();
            }
            return retString;
        }

        /// <summary>
        /// The serial thread calls this at most once per 100 ms, and each call sends one group of
        /// queries. A full rotation of seven calls therefore takes at least about 700 ms. Replies
        /// return through ParseSerialData. Groups 3 and 7 ask for the transmit meter while TX is on
        /// (ZZRM5 for Power, ZZRM4 otherwise) and for the S-meter when it is off.
        /// </summary>
        private void Poll()
        {
            iPoll += 1;
            switch (iPoll)
            {
                case 1:
                    _port.Send("ZZFA;");
                    _port.Send("ZZFB;");
                    _port.Send("ZZMD;");
                    break;
                case 2:
                    _port.Send("ZZTX;");
                    _port.Send("ZZTU;");
                    _port.Send("ZZSO;");
                    _port.Send("ZZNA;");
                    _port.Send("ZZNB;");
                    _port.Send("ZZNR;");
                    _port.Send("ZZNT;");
                    _port.Send("ZZSP;");
                    _port.Send("ZZMU;");
                    break;
                case 3:
                    _port.Send("ZZSY;");
                    _port.Send("ZZVL;");
                    _port.Send("ZZDX;");
                    _port.Send("ZZGE;");
                    _port.Send("ZZPS;");
                    _port.Send("ZZMO;");
                    _port.Send("ZZTA;");
                    _port.Send("ZZCP;");
                    _port.Send("ZZCB;");
                    if (get_state.GetButton("TX").ToBool())
                    {
                        if (get_state.GetDropdown("Tx Meter") == "Power")
                        {
                            _port.Send("ZZRM5;");
                        }
                        else
                        {
                            _port.Send("ZZRM4;");
                        }
                    }
                    else
                    {
                        _port.Send("ZZSM0;");
                    }
                    break;
                case 4:
                    _port.Send("ZZTX;");
                    _port.Send("ZZOV;");
                    _port.Send("ZZOW;");
                    _port.Send("ZZGT;");
                    _port.Send("ZZPA;");
                    _port.Send("ZZTB;");
                    _port.Send("ZZOS;");
                    _port.Send("ZZFD;");
                    _port.Send("ZZOS;");
                    break;
                case 5:
                    _port.Send("ZZAG;");
                    _port.Send("ZZPC;");
                    _port.Send("ZZSQ;");
                    _port.Send("ZZAR;");
                    if (get_state.GetDropdown("Mode").Contains("FM"))
                    {
                        _port.Send("ZZYC;");
                    }
                    else
                    {
                        _port.Send("ZZMG;");
                    }
                    _port.Send("ZZIT;");
                    _port.Send("ZZDY;");
                    _port.Send("ZZCT;");
                    _port.Send("ZZGL;");
                    break;
                case 6:
                    _port.Send("ZZCL;");
                    _port.Send("ZZCD;");
                    _port.Send("ZZOT;");
                    _port.Send("ZZTH;");
                    _port.Send("ZZTL;");
                    _port.Send("ZZIS;");
                    _port.Send("ZZKS;");
                    _port.Send("ZZCL;");
                    // ZZKY is queried only when CW goes out through these commands and the mode
                    // contains "CW". Its replies set _kyEmpty for the feeder.
                    if (SerialCW == false)
                    {
                        if (get_state.GetDropdown("Mode").Contains("CW")) //send CW chars from ZZKY command.
                        {
                            _port.Send("ZZKY;");
                        }
                    }
                    break;
                default:
                    if (get_state.GetButton("TX").ToBool() == false)
                    {
                        _port.Send("ZZSM0;");
                    }
                    else if (get_state.GetDropdown("Tx Meter") == "Power")
                    {
                        _port.Send("ZZRM5;");
                    }
                    else
                    {
                        _port.Send("ZZRM4;");
                    }
                    iPoll = 0;
                    break;
            }
        }

        /// <summary>
        /// Each reply is matched on its first four characters and written into the state. Text
        /// shorter than five characters or containing "?" is dropped. The tune check below runs on
        /// each accepted reply.
        /// </summary>
        private void ParseSerialData(string data_in)
        {
            if (data_in.Length < 5 || data_in.Contains("?"))//invalid 
            {
                return;
            }

            // Tune is switched off 15 seconds after StartTune, checked only when replies arrive.
            if (get_state.GetButton("Tune").ToBool())
            {
                if ((DateTime.Now - StartTune) > TimeSpan.FromSeconds(15))
                {
                    get_state.SetButton("Tune", "0");
                    _port.Send("ZZTU0;");
                }
            }
            int intval = 0;
            switch (data_in.Substring(0, 4))
            {
                case "ZZFA":
                    // Leading zeros are trimmed, so "00014074000" shows as "14074000". Both
                    // frequency replies are skipped while a message is on display.
                    if (ErrMessageThread == null)
                    {
                        if (get_state.GetButton("PWR").ToBool())
                        {
                            get_state.SetFrequencyA(data_in.Substring(4).TrimStart('0'));                           
                        }
                        else
                        {
                            get_state.SetFrequencyA("PWROFF");
                        }
                    }
                    break;
                case "ZZFB":
                    if (ErrMessageThread == null)
                    {
                        if (get_state.GetButton("PWR").ToBool())
                        {
                            get_state.SetFrequencyB(data_in.Substring(4).TrimStart('0'));
                        }
                    }
                    break;
                // Dropdown replies index the lists set in InitRadioState, so "ZZMD04" selects
                // "CW". A number outside the list throws, and the serial loop reports it.
                case "ZZMD":
                    get_state.SetDropdown("Mode", get_state.GetList("Mode").Split(',')[data_in.Substring(4).ToInt()]);
                    break;
                case "ZZPA":
                    get_state.SetDropdown("Pre Amp", get_state.GetList("Pre Amp").Split(',')[data_in.Substring(4).ToInt()]);
                    break;
                case "ZZGT":
                    get_state.SetDropdown("AGC", get_state.GetList("AGC").Split(',')[data_in.Substring(4).ToInt()]);
                    break;
                case "ZZTB":
                    // ZZTB numbers are one-based, so "ZZTB03" selects index 2, "71.9 Hz".
                    get_state.SetDropdown("TEN", get_state.GetList("TEN").Split(',')[data_in.Substring(4).ToInt() - 1]);
                    break;
                case "ZZFD":
                    get_state.SetDropdown("FM Deviation", get_state.GetList("FM Deviation").Split(',')[data_in.Substring(4).ToInt()]);
                    break;
                case "ZZOS":
                    get_state.SetDropdown("Repeater Shift", get_state.GetList("Repeater Shift").Split(',')[data_in.Substring(4).ToInt()]);
                    break;
                case "ZZTX":
                    // Button replies use the single character after the prefix as the button
                    // value.
                    get_state.SetButton("TX", data_in.Substring(4, 1));
                    Console.WriteLine(data_in);
                    break;
                case "ZZTU":
                    get_state.SetButton("Tune", data_in.Substring(4, 1));
                    break;
                case "ZZOV":
                    get_state.SetButton("ATU", data_in.Substring(4, 1));
                    break;
                case "ZZOW":
                    get_state.SetButton("BYP", data_in.Substring(4, 1));
                    break;
                case "ZZSO":
                    get_state.SetButton("SQL", data_in.Substring(4, 1));
                    break;
                case "ZZNA":
                    get_state.SetButton("NB", data_in.Substring(4, 1));
                    break;
                case "ZZNB":
                    get_state.SetButton("NB2", data_in.Substring(4, 1));
                    break;
                case "ZZNR":
                    get_state.SetButton("NR", data_in.Substring(4, 1));
                    break;
                case "ZZNT":
                    get_state.SetButton("ANF", data_in.Substring(4, 1));
                    break;
                // Mirrors SetButton's Split case, so the status pair stays consistent whichever
                // side changed it.
                case "ZZSP":
                    get_state.SetButton("Split", data_in.Substring(4, 1));
                    if (data_in.Substring(4, 1).ToBool())
                    {
                        get_state.SetStatus("Split", "1");
                        get_state.SetStatus("Tx-A", "0");
                        get_state.SetStatus("Tx-B", "1");
                    }
                    else
                    {
                        get_state.SetStatus("Split", "0");
                        get_state.SetStatus("Tx-A", "1");
                        get_state.SetStatus("Tx-B", "0");
                    }
                    break;
                case "ZZMU":
                    get_state.SetButton("MultiRx", data_in.Substring(4, 1));
                    break;
                case "ZZSY":
                    get_state.SetButton("Sync", data_in.Substring(4, 1));
                    break;
                case "ZZVL":
                    get_state.SetButton("Lock", data_in.Substring(4, 1));
                    break;
                case "ZZDX":
                    get_state.SetButton("DX", data_in.Substring(4, 1));
                    break;
                case "ZZGE":
                    get_state.SetButton("DEXP", data_in.Substring(4, 1));
                    break;
                case "ZZPS":
                    get_state.SetButton("PWR", data_in.Substring(4, 1));
                    break;
                case "ZZMO":
                    get_state.SetButton("Mon", data_in.Substring(4, 1));
                    break;
                case "ZZTA":
                    get_state.SetButton("TEN", data_in.Substring(4, 1));
                    break;
                case "ZZCP":
                    get_state.SetButton("CPDR", data_in.Substring(4, 1));
                    break;
                case "ZZCB":
                    get_state.SetButton("BK-IN", data_in.Substring(4, 1));
                    break;
                case "ZZAG":
                    get_state.SetSlider("AF Gain", data_in.Substring(4));
                    break;
                case "ZZPC":
                    get_state.SetSlider("Drive", data_in.Substring(4));
                    break;
                // Accepted only in FM modes, the same condition SetSlider uses to choose ZZYC.
                case "ZZYC":
                    if (get_state.GetDropdown("Mode").Contains("FM"))
                    {
                        get_state.SetSlider("Mic Gain", data_in.Substring(4));
                    }
                    break;
                // Inverse of SetSlider's Rx Shift: "ZZIT+0250" gives 1250, and "ZZIT-0200" gives
                // |1000-200| = 800. Shft Clr follows whether the result is off centre.
                case "ZZIT":
                    intval = 0;
                    if (data_in.Substring(4, 1) == "+")
                    {
                        intval = (data_in.Substring(5).ToInt() + 1000);
                    }
                    else
                    {
                        intval = Math.Abs(1000 - data_in.Substring(5).ToInt());
                    }
                    get_state.SetSlider("Rx Shift", intval.ToString());
                    get_state.SetButton("Shft Clr", (intval == 1000) ? "0" : "1");
                    break;

                case "ZZMG":
                    if (!get_state.GetDropdown("Mode").Contains("FM"))
                    {
                        get_state.SetSlider("Mic Gain", data_in.Substring(4));
                    }
                    break;
                case "ZZDY":
                    get_state.SetSlider("DX Level", data_in.Substring(4));
                    break;
                case "ZZCT":
                    get_state.SetSlider("CPDR Level", data_in.Substring(4));
                    break;
                case "ZZAR":
                    // Inverse of SetSlider's offset: a reply of -10 shows as slider 10.
                    get_state.SetSlider("AGC-T", (data_in.Substring(4).ToInt() + 20).ToString());
                    break;
                case "ZZGL":
                    // Inverse of SetSlider: a reply of -60 shows as slider 100.
                    get_state.SetSlider("DEXP Level", (data_in.Substring(4).ToInt() + 160).ToString());
                    break;
                case "ZZTL":
                    get_state.SetSlider("Tx Low Cut", data_in.Substring(4));
                    break;
                case "ZZTH":
                    get_state.SetSlider("Tx High Cut", data_in.Substring(4));
                    break;
                case "ZZIS":
                    // Rx Filter skips five characters rather than four.
                    get_state.SetSlider("Rx Filter", data_in.Substring(5));
                    break;
                case "ZZCL":
                    get_state.SetSlider("CW Pitch", data_in.Substring(4));
                    break;
                case "ZZKS":
                    get_state.SetSlider("CW Speed", data_in.Substring(4));
                    break;
                case "ZZKY":
                    // Only the exact reply "ZZKY2" frees the feeder for its next chunk; other ZZKY
                    // replies leave the flag as it is.
                    if (data_in == "ZZKY2")
                    {
                        _kyEmpty = true;
                    }
                    break;
                case "ZZCD":
                    get_state.SetSlider("BK-IN Dly", data_in.Substring(4));
                    break;
                case "ZZOT":
                    get_state.SetSlider("Repeater Offset", data_in.Substring(4));
                    break;
                case "ZZSQ":
                    // The range is reset on each reply so the slider matches the current mode.
                    // Outside FM, "ZZSQ060" shows as 160-60 = 100.
                    if (get_state.GetDropdown("Mode").Contains("FM"))
                    {
                        get_state.SetRange("Squelch", "0,100,0 ");
                        get_state.SetSlider("Squelch", data_in.Substring(4));
                    }
                    else
                    {
                        get_state.SetRange("Squelch", "0,160,S160 ");
                        get_state.SetSlider("Squelch", (-data_in.Substring(4).ToInt() + 160).ToString());
                    }
                    break;
                case "ZZSM":
                    // Takes three characters from position 5, halves them and subtracts 140,
                    // rounded. A reading of "100" gives 50-140 = -90, stored as "-90 dBm,100,260".
                    double dData = data_in.Substring(5,3).ToDouble();
                    dData = Math.Round(dData / 2 - 140);
                    get_state.SetMeter("smeter", dData.ToString() + " dBm," + data_in.Substring(5, 3) + ",260");
                    break;
                case "ZZRM":
                    // Power meter: keeps the reply text as the label and its digits alone as the
                    // meter value, on a scale of 100.
                    if (data_in.Substring(4, 1) == "5")
                    {
                        int lg = (data_in.Length - 5);
                        string s = data_in.Substring(5, lg);
                        string sf = "";
                        for (int i = 0; i < s.Length; i++)
                        {
                            if (s.Substring(i, 1).IsNumeric())
                            {
                                sf += s.Substring(i, 1);
                            }
                        }
                        get_state.SetMeter("smeter", s + "," + sf + ",100");
                    }
                    else if (data_in.Substring(4, 1) == "4")
                    {
                        // ALC meter: keeps digits and minus signs, adds 30, and shows the result
                        // on a scale of 33. A reading of "-5" gives 25. Anything above 30, such as
                        // "2" giving 32, is relabelled "ALC High".
                        int lg = (data_in.Length - 5);
                        string s = data_in.Substring(5, lg);
                        string sf = "";
                        for (int i = 0; i < s.Length; i++)
                        {
                            if (s.Substring(i, 1).IsNumeric() || s.Substring(i, 1) == "-")
                            {
                                sf += s.Substring(i, 1);
                            }
                        }
                        int ip= sf.ToInt()+30;
                        if(ip>30)
                        {
                            s="ALC High";
                        }
                        get_state.SetMeter("smeter", s + "," + ip.ToString() + ",33");
                    }
                    break;
            }
        }

        /// <summary>
        /// Accepts only numeric text inside minFreq..maxFreq inclusive. "14074000" passes, and
        /// "20000" fails.
        /// </summary>
        private bool IsSafeFrequency(string data)
        {
            double d = data.ToDouble();
            if (data.IsNumeric() && d <= maxFreq && d >= minFreq)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Shows the message on a background thread so the caller is not held for its roughly four
        /// seconds.
        /// </summary>
        private void ShowErrorMessage(string _message)
        {
            ErrMessageThread = new Thread(new ParameterizedThreadStart(ShowMessage));
            ErrMessageThread.Name = "ShowMessage";
            ErrMessageThread.IsBackground = true;
            ErrMessageThread.Start(_message);
        }

        /// <summary>
        /// Shows the text in frequency A for 20 ticks of 200 ms (about 4 s), or less if the link
        /// drops. It then turns TX off if on and clears ErrMessageThread, so frequency replies
        /// display again.
        /// </summary>
        private void ShowMessage(object sender)
        {
            get_state.SetFrequencyA(sender.ToString());
            int tick = 0;
            while (IsConnected() && tick < 20)
            {
                tick++;
                Thread.Sleep(200);
            }
            if (get_state.GetButton("TX") == "1")
            {
                get_state.SetButton("TX", "0");
            }
            ErrMessageThread = null;
        }
        /// <summary>
        /// Appends under the lock and starts a feeder only when none exists. Text added while one
        /// runs is picked up on its next pass.
        /// </summary>
        private void SetMsgCW(string data)
        {
            lock (_kyStringLock)
            {
                _kyToSend += data;
            }
            if (_kyThread == null)
            {
                _kyRunThread = true;
                _kyThread = new Thread(this.ProcessKYCommandThread);
                _kyThread.IsBackground = true;
                _kyThread.Priority = ThreadPriority.Normal;
                _kyThread.Start();
            }
        }
        /// <summary>
        /// Yields consecutive pieces of at most maxLength, so "ABCDEFGHIJ" with 4 gives "ABCD",
        /// "EFGH", "IJ". An empty string yields nothing, and maxLength must be positive for the
        /// index to advance.
        /// </summary>
        public IEnumerable<string> SplitByLength(string str, int maxLength)
        {
            for (int index = 0; index < str.Length; index += maxLength)
            {
                yield return str.Substring(index, Math.Min(maxLength, str.Length - index));
            }
        }

        /// <summary>
        /// Drains the queue under the lock, then sends it chunk by chunk, each only after the radio
        /// reports its buffer empty. It exits after more than one second with nothing new, or on
        /// Stop or disconnect.
        /// </summary>
        private void ProcessKYCommandThread()
        {
            int iTick = 0;
            string sKeyer;
            string sToSend = "";
            DateTime dStart = DateTime.Now;
            bool bFlag = (_kyRunThread && IsConnected());
            while (bFlag)
            {
                lock (_kyStringLock)
                {
                    sToSend = "";
                    if (_kyToSend.Length > 0)
                    {
                       sToSend = _kyToSend;
                       _kyToSend = "";
                    }
                }
                if (sToSend.Length > 0)
                {
                    foreach (string part in SplitByLength(sToSend, 24))
                    {
                        // While waiting, it re-sends ZZKY after about 41 sleeps of 3 ms so a fresh
                        // reply can set _kyEmpty.
                        while (!_kyEmpty && (_kyRunThread && IsConnected())) 
                        {
                            Thread.Sleep(3);
                            if (iTick > 40) //periodically re-send ZZKY to force an update from the radio.
                            {
                                iTick = 0;
                                _port.Send("ZZKY;");
                            }
                            iTick = iTick + 1;
                        }
                        if (_kyRunThread && IsConnected()) //if while waiting for _kyEmpty the keying thread is killed do not send the next command in the _kyToSend string.
                        {
                            // Each chunk is padded to 24 characters, so "CQ TEST" gets 17 trailing
                            // spaces. An all-blank chunk is not sent and only clears the display.
                            // The shown text keeps one trailing space when the chunk ended with
                            // one, so word gaps across chunks stay visible.
                            sKeyer = part.PadRight(24, ' ');
                            if (sKeyer.Trim().Length > 0)
                            {
                                get_state.SetMessage("CW", sKeyer.TrimEnd(' ') + (part.EndsWith(" ") ? " " : ""));
                                get_state.SetMessage("Elements", SerialPortCW.TranslateCW(sKeyer.TrimEnd(' ')) + " " + (part.EndsWith(" ") ? " " : ""));
                                _kyEmpty = false;
                                _port.Send("ZZKY " + sKeyer + ";");
                            }
                            else
                            {
                                get_state.SetMessage("CW", " ");
                                get_state.SetMessage("Elements", "  ");
                            }
                        }
                    }
                    // The idle timer restarts only after a batch, so the one-second exit counts
                    // from the last text handled.
                    dStart = DateTime.Now;
                }
                Thread.Sleep(3);
                bFlag = (_kyRunThread && IsConnected());

                if (((DateTime.Now - dStart).TotalSeconds) > 1) //1 second without any commands sent will kill the CW thread. 
                {
                    bFlag = false;
                }
            }
            // Clearing _kyThread on exit lets the next SetMsgCW start a fresh feeder.
            get_state.SetMessage("CW", " ");
            get_state.SetMessage("Elements", " ");
            _kyRunThread = false;
            _kyThread = null;

        }
        #endregion
    }
}
