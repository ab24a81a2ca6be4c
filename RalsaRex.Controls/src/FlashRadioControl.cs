/*
 * Hosts a Flash movie that draws a radio panel and relays state both ways between it, an IRadio
 * and a ServerInfoClient. Outgoing updates enter through ExternalFlashCall, which encodes each
 * call to a string and queues it in _externalCalls. A background thread started by the constructor
 * takes those strings in order and passes each to CallFunction through InvokeIfRequired. Incoming
 * calls arrive on the FlashCall event, are decoded, and are dispatched by ProcessFlashExternalCall
 * into IRadio setters. Calls are discarded, not buffered, until the movie reports OnAdded, so
 * InitRadioDisplayFromRadioState only has an effect after FlashReady fires and after Init has
 * supplied a radio. Stop ends the worker and detaches the handlers.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO.Ports;
using RalsaRex.RCF;
using RalsaRex.SCF;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.IO;
using Flash.External;
using System.Collections;
using DevExpress.XtraEditors;
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace RalsaRex.Controls
{
    public partial class FlashRadioControl : XtraUserControl, IDisposable
    {
        #region Fields

        private const int DefaultWidth = 640;
        private const int DefaultHeight = 300;

        // Private variables used to track status
        private volatile bool _closed = false;
        /// <summary>
        /// Set only when Flash reports OnAdded and cleared by Stop; while false, ExternalFlashCall
        /// discards calls and SetKeepAspectRatio and SetBGColor apply nothing.
        /// </summary>
        private volatile bool _flashExternalInterfaceReady = false;
        /// <summary>
        /// Set together with the previous flag on OnAdded; IsFlashReady requires both.
        /// </summary>
        private volatile bool _flashReady = false;
        /// <summary>
        /// In SetKeepAspectRatio, true maps to ScaleMode 0 and false to ScaleMode 2.
        /// </summary>
        private bool _keepAspectRatio = true;
        private IRadio _radio;
        /// <summary>
        /// Folder the movie file is copied into and loaded from by LoadFlashMovie.
        /// </summary>
        private string _userDataPath;
        /// <summary>
        /// Read by the worker loop and by ExternalFlashCall, and cleared by Stop on another thread.
        /// </summary>
        private volatile bool _isRunning = false;
        /// <summary>
        /// Worker thread running processFlashCallsThread; started in the constructor and released
        /// by Stop.
        /// </summary>
        private Thread t;

        // Used to attach events
        private volatile bool _eventsAttached = false;
        /// <summary>
        /// Lets RemoveEvents detach the server handlers at most once per attach.
        /// </summary>
        private volatile bool _eventsClientAttached = false;
        private ServerInfoClient _client;

        /// <summary>
        /// Queue of encoded invoke strings between ExternalFlashCall and the worker thread; Stop
        /// marks it complete, which makes a Take blocked on an empty queue throw and end the
        /// worker.
        /// </summary>
        public BlockingCollection<string> _externalCalls = new BlockingCollection<string>();
        #endregion
        #region Constructor

        /// <summary>
        /// Returns false when any active TCP listener on this machine uses the port, on any local
        /// address. Only listening sockets are checked, so a port held only by an established
        /// connection still counts as available.
        /// </summary>
        public static bool IsPortAvailable(int port) {

            bool isAvailable = true;

            IPEndPoint[] ipEndPoints = IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners(); 
            foreach (IPEndPoint endPoint in ipEndPoints)
            {
                if (endPoint.Port == port)
                {
                    isAvailable = false;
                    break;
                }
            }

            return isAvailable;
        }

        /// <summary>
        /// Dispose(true) reaches the override below, which calls Stop before releasing components.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected override void Dispose(bool disposing)
        {
            // Stops the worker thread before the components are released, so no further queued
            // call is taken for the Flash object after it is gone.
            if (_isRunning) {
                Stop();
            }
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        public event EventHandler DebugInfo;
        /// <summary>
        /// Raises DebugInfo with the message text itself as sender and empty args, so subscribers
        /// read the message by casting sender to string.
        /// </summary>
        private void OnDebugInfo(String info)
        {
            if (DebugInfo != null) DebugInfo(info, EventArgs.Empty);
        }

        public void Stop()
        {
            // A second call finds _isRunning false and does nothing.
            if (_isRunning)
            {
                // The flags are cleared before CompleteAdding so ExternalFlashCall stops queuing
                // first; an Add on a completed collection would throw.
                _isRunning = false;
                _flashExternalInterfaceReady = false;
                // Handlers are detached before the queue closes, so radio and server events stop
                // producing new calls.
                RemoveEvents();
                _externalCalls.CompleteAdding();
                if (t != null && t.IsAlive)
                {
                    // Join blocks until every call already handed to the UI thread has run, so
                    // it is skipped on that UI thread, where the worker may be waiting inside
                    // InvokeIfRequired; the worker then leaves its loop by itself.
                    if (InvokeRequired) t.Join(); //Wait for Thread to finish
                }
                t = null;
                // Nothing in this class clears _closed again, so after Stop the setters and
                // ExternalFlashCall stay inert for the life of the control.
                _closed = true;
            }
        }

        /// <summary>
        /// Construction time, the base that GetUptime measures from.
        /// </summary>
        DateTime started = DateTime.Now;
        /// <summary>
        /// The worker starts at once and blocks on the empty queue; as a background thread it does
        /// not keep the process alive.
        /// </summary>
        public FlashRadioControl(String userDataPath)
        {
            InitializeComponent();
            _userDataPath = userDataPath;
            _flashExternalInterfaceReady = false;
            _flashReady = false;
            // Must be true before the thread starts, or processFlashCallsThread would see false
            // and return immediately.
            _isRunning = true;
            t = new Thread(new ThreadStart(processFlashCallsThread));
            t.IsBackground = true;
            t.Start();
        }

        /// <summary>
        /// Pushes the full current radio and server state into the movie. _radio must already be
        /// set by Init, and every call is discarded if Flash has not reported OnAdded yet.
        /// </summary>
        public void InitRadioDisplayFromRadioState()
        {
            if (_client != null)
            {
                // Version and current tuner are sent only when a server client is attached.
                ExternalFlashCall("SetVersion", new Object[] { _client.Version });
                ExternalFlashCall("SetCurrTuner", new Object[] { _client.LastUser });
            }
            ExternalFlashCall("SetRadioName", new Object[] { _radio.GetName() });
            ExternalFlashCall("SetDriver", new Object[] { _radio.GetFullName() + " v" + _radio.GetVersion() });
            // Each frequency is sent only when known; a null value leaves that display unchanged.
            if (_radio.RadioState().GetFrequencyA() != null)
            {
                ExternalFlashCall("SetFrequency", new Object[] { _radio.RadioState().GetFrequencyA() });
            }
            if (_radio.RadioState().GetFrequencyB() != null)
            {
                ExternalFlashCall("SetFrequencyB", new Object[] { _radio.RadioState().GetFrequencyB() });
            }

            // The comma-separated name lists go first, then per-name values; each list is read
            // again from RadioState for every check.
            ExternalFlashCall("SetButtons", new Object[] { _radio.RadioState().GetButtons() });
            ExternalFlashCall("SetDropdowns", new Object[] { _radio.RadioState().GetDropdowns() });
            ExternalFlashCall("SetSliders", new Object[] { _radio.RadioState().GetSliders() });
            ExternalFlashCall("SetStatuses", new Object[] { _radio.RadioState().GetStatuses() });
            ExternalFlashCall("SetMessages", new Object[] { _radio.RadioState().GetMessages() });
            ExternalFlashCall("SetStatuses", new Object[] { _radio.RadioState().GetStatuses() });

            // A null list gives a null Length, which is not greater than 0, so null and empty
            // lists are both skipped. With GetButtons() returning "A,B", this sends SetButton("A",
            // GetButton("A")) and then SetButton("B", GetButton("B")).
            if (_radio.RadioState().GetButtons()?.Length > 0)
            {
                foreach (String but in _radio.RadioState().GetButtons().Split(','))
                {
                    ExternalFlashCall("SetButton", new Object[] { but, _radio.RadioState().GetButton(but) });
                }
            }

            // Every dropdown's list is sent in one full pass before any dropdown selection is
            // sent.
            if (_radio.RadioState().GetDropdowns()?.Length > 0)
            {
                foreach (String drp in _radio.RadioState().GetDropdowns().Split(','))
                {
                    ExternalFlashCall("SetList", new Object[] { drp, _radio.RadioState().GetList(drp) });
                }
            }

            if (_radio.RadioState().GetDropdowns()?.Length > 0)
            {
                foreach (String drp in _radio.RadioState().GetDropdowns().Split(','))
                {
                    ExternalFlashCall("SetDropdown", new Object[] { drp, _radio.RadioState().GetDropdown(drp) });
                }
            }

            // Ranges for all sliders go out before any slider value.
            if (_radio.RadioState().GetSliders()?.Length > 0)
            {
                foreach (String sli in _radio.RadioState().GetSliders()?.Split(','))
                {
                    ExternalFlashCall("SetRange", new Object[] { sli, _radio.RadioState().GetRange(sli) });
                }
            }

            if (_radio.RadioState().GetSliders()?.Length > 0)
            {
                foreach (String sli in _radio.RadioState().GetSliders().Split(','))
                {
                    ExternalFlashCall("SetSlider", new Object[] { sli, _radio.RadioState().GetSlider(sli) });
                }
            }

            if (_radio.RadioState().GetStatuses()?.Length > 0)
            {
                foreach (String sts in _radio.RadioState().GetStatuses().Split(','))
                {
                    ExternalFlashCall("SetStatus", new Object[] { sts, _radio.RadioState().GetStatus(sts) });
                }
            }

            if (_radio.RadioState().GetMessages()?.Length > 0)
            {
                foreach (String msg in _radio.RadioState().GetMessages().Split(','))
                {
                    ExternalFlashCall("SetMessage", new Object[] { msg, _radio.RadioState().GetMessage(msg) });
                }
            }


            // Only meters named smeter and smeterb are forwarded here and any other meter name is
            // skipped, whereas _client_Meter sends SetMeter for other names.
            if (_radio.RadioState().GetMeters()?.Length > 0)
            {
                foreach (String mtr in _radio.RadioState().GetMeters().Split(','))
                {
                    if (mtr.Equals("smeter"))
                    {
                        axShockwaveFlash1.InvokeIfRequired(() =>
                        {
                            ExternalFlashCall("SetSmeter", new Object[] { _radio.RadioState().GetMeter(mtr) });
                        });
                    }
                    else if (mtr.Equals("smeterb"))
                    {
                        axShockwaveFlash1.InvokeIfRequired(() =>
                        {
                            ExternalFlashCall("SetSmeterB", new Object[] { _radio.RadioState().GetMeter(mtr) });
                        });
                    }
                }
            }
           
        }

        /// <summary>
        /// Joins the entry assembly's folder and the file name with the platform separator; for
        /// example, folder X and FlashRadioControl.swf give X followed by the separator and
        /// FlashRadioControl.swf.
        /// </summary>
        String GetCurrentPath(String file)
        {
            string executableLocation = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            return executableLocation + Path.DirectorySeparatorChar + file;
        }

        /// <summary>
        /// The flag is always stored, but ScaleMode is set only while Flash is ready and the
        /// control is not stopped. A value set earlier is not applied later unless this method runs
        /// again.
        /// </summary>
        public void SetKeepAspectRatio(bool keep)
        {
            _keepAspectRatio = keep;
            if (!_closed && _flashExternalInterfaceReady)
            {
                axShockwaveFlash1.BeginInvokeIfRequired(() =>
                {
                    axShockwaveFlash1.ScaleMode = _keepAspectRatio ? 0 : 2;
                });
            }
        }

        /// <summary>
        /// Accepts 0x-prefixed or bare hex, so 0x1A2B3C becomes 1A2B3C. The color is discarded, not
        /// stored, when Flash is not ready.
        /// </summary>
        public void SetBGColor(string color)
        {
            if (!_closed && _flashExternalInterfaceReady)
            {
                axShockwaveFlash1.BeginInvokeIfRequired(() =>
                {
                    axShockwaveFlash1.BGColor = color.Replace("0x", ""); //it's name is confusing, but it's format is 6-chars ~html color, without # prefix
                });
            }
        }
        /// <summary>
        /// Lets an AccessViolationException from the ActiveX control reach the catch blocks below
        /// on .NET Framework, where it is rethrown wrapped, with the failing call named.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        public void LoadFlashMovie()
        {
            // The movie is loaded from the user data folder. A copy is made from the program
            // folder only when none exists there, so an existing copy is never replaced.
            String flashWrapperFile = _userDataPath + "\\FlashRadioControl.swf";
            if (!System.IO.File.Exists(flashWrapperFile))
            {
                System.IO.File.Copy(GetCurrentPath("FlashRadioControl.swf"), flashWrapperFile);
            }
            // The handler is attached before the movie loads, so the OnAdded call that opens the
            // interface is not missed. Each call of this method adds another handler, so a second
            // call would dispatch every Flash call twice.
            axShockwaveFlash1.FlashCall += new AxShockwaveFlashObjects._IShockwaveFlashEvents_FlashCallEventHandler(axShockwaveFlash_FlashCall);
            try
            {
                axShockwaveFlash1.LoadMovie(0, flashWrapperFile);
            }
            catch (AccessViolationException ave)
            {
                throw new Exception("AccessViolation calling axShockwaveFlash.LoadMovie()", ave);
            }
            try
            {
                axShockwaveFlash1.Play();
            }
            catch (AccessViolationException ave)
            {
                throw new Exception("AccessViolation calling axShockwaveFlash.Play()", ave);
            }
        }

        public event EventHandler FlashReady;

        /// <summary>
        /// True only after OnAdded and before Stop.
        /// </summary>
        public bool IsFlashReady
        {
            get { return axShockwaveFlash1 != null && _flashExternalInterfaceReady && _flashReady; }
        }

        /// <summary>
        /// The call is encoded now and performed later by the worker thread, so no result comes
        /// back and calls reach the movie in queue order. Nothing is queued when stopped, before
        /// OnAdded, or when encoding throws.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        public void ExternalFlashCall(String name, Object[] args, bool beginInvoke = true)
        {
            if (_isRunning)
            {
                if (!_closed && _flashExternalInterfaceReady)
                {
                    String funcStr = null;

                    try
                    {
                        funcStr = ExternalInterfaceSerializer.EncodeInvoke(name, args);
                    }
                    catch
                    {
                        funcStr = null;
                    }
                    if (funcStr != null)
                    {
                        _externalCalls.Add(funcStr);
                    }
                }
            }
        }
        /// <summary>
        /// Runs on the worker thread, taking one encoded call at a time and handing it to
        /// CallFunction through InvokeIfRequired. Any failure is reported through DebugInfo and the
        /// loop goes on with the next call.
        /// </summary>
        private void processFlashCallsThread()
        {
            while (_isRunning)
            {
                String funcStr;
                try
                {
                    // Blocks while the queue is empty.
                    funcStr = _externalCalls.Take();
                }
                catch (InvalidOperationException)
                {
                    // IOE means that Take() was called on a completed collection
                    funcStr = null;
                    break;
                }
                if (funcStr != null)
                {
                    try
                    {
                        axShockwaveFlash1.InvokeIfRequired(( ) =>
                        {
                            try
                            {
                                axShockwaveFlash1.CallFunction(funcStr);
                            }
                            catch (System.Runtime.InteropServices.COMException ce)
                            {
                                if (ce.ErrorCode == unchecked((int)0x80004005))
                                {
                                    // E_FAIL. It doesn't indicate an error condition, and so is quietly ignored
                                    OnDebugInfo("E_FAIL from axShockwaveFlash.CallFunction: " + funcStr);
                                }
                                else
                                {
                                    // Other COM errors become an Exception that the outer handler
                                    // below catches and reports through DebugInfo.
                                    throw new Exception("COMException calling axShockwaveFlash.CallFunction: " + funcStr, ce);
                                }
                            }
                        });
                    }
                    catch (Exception ex)
                    {
                        OnDebugInfo("Exception forwarding call to axShockwaveFlash: " + ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Stores the client and subscribes to its nine server events; a null client is stored but
        /// nothing is attached. A second call subscribes the new client without detaching the
        /// previous one, and RemoveEvents later detaches only the current client.
        /// </summary>
        public void AttachServerInfoClient(ServerInfoClient client)
        {
            _client = client;
            if (_client != null)
            {
                _client.ServerVersion += _client_ServerVersion;
                _client.ServerTime += _client_ServerTime;
                _client.ServerHeartbeat += _client_ServerHeartbeat;
                _client.ServerLastUser += _client_ServerLastUser;
                _client.ServerAlpha += _client_ServerAlpha;
                _client.ServerOpen += _client_ServerOpen;
                _client.ServerInUse += _client_ServerInUse;
                _client.ServerClosed += _client_ServerClosed;
                _client.ServerTOT += _client_ServerTOT;
                _eventsClientAttached = true;
            }
        }

        /// <summary>
        /// Each server handler sends sender.ToString() as the single argument, so the client passes
        /// the value itself as sender. BeginInvokeIfRequired only moves the queuing step; the
        /// worker still performs the Flash call.
        /// </summary>
        private void _client_ServerTOT(object sender, EventArgs e)
        {
            axShockwaveFlash1.BeginInvokeIfRequired(() =>
            {
                ExternalFlashCall("SetTot", new Object[] { sender.ToString() });
            });
        }

        private void _client_ServerClosed(object sender, EventArgs e)
        {
            axShockwaveFlash1.BeginInvokeIfRequired(() =>
            {
                ExternalFlashCall("SetClosed", new Object[] { sender.ToString() });
            });
        }

        private void _client_ServerInUse(object sender, EventArgs e)
        {
        }

        private void _client_ServerOpen(object sender, EventArgs e)
        {
            axShockwaveFlash1.BeginInvokeIfRequired(() =>
            {
                ExternalFlashCall("SetOpen", new Object[] { sender.ToString() });
            });
        }

        private void _client_ServerAlpha(object sender, EventArgs e)
        {
            axShockwaveFlash1.BeginInvokeIfRequired(() =>
            {
                ExternalFlashCall("SetAlpha", new Object[] { sender.ToString() });
            });
        }

        private void _client_ServerLastUser(object sender, EventArgs e)
        {
            axShockwaveFlash1.BeginInvokeIfRequired(() =>
            {
                ExternalFlashCall("SetCurrTuner", new Object[] { sender.ToString() });
            });
        }

        private void _client_ServerHeartbeat(object sender, EventArgs e)
        {
            axShockwaveFlash1.BeginInvokeIfRequired(() =>
            {
                ExternalFlashCall("SetUptime", new Object[] { sender.ToString() });
            });
        }

        private void _client_ServerTime(object sender, EventArgs e)
        {
            axShockwaveFlash1.BeginInvokeIfRequired(() =>
            {
                ExternalFlashCall("SetTime", new Object[] { sender.ToString() });
            });
        }

        private void _client_ServerVersion(object sender, EventArgs e)
        {
            axShockwaveFlash1.BeginInvokeIfRequired(() =>
            {
                ExternalFlashCall("SetVersion", new Object[] { sender.ToString() });
            });
        }

        /// <summary>
        /// Stores the radio and subscribes to the ten RadioState change events. A null radio is
        /// stored with nothing attached, and _eventsAttached is left as it was.
        /// </summary>
        public void Init(IRadio client)
        {
            _radio = client;
            if (_radio == null)
            {
                return;
            }
            _radio.RadioState().FrequencyAChanged += _client_Frequency;
            _radio.RadioState().FrequencyBChanged += _client_FrequencyB;
            _radio.RadioState().MeterChanged += _client_Meter;
            _radio.RadioState().ButtonChanged += _client_Button;
            _radio.RadioState().DropdownChanged += _client_Dropdown;
            _radio.RadioState().ListChanged += _client_List;
            _radio.RadioState().SliderChanged += _client_Slider;
            _radio.RadioState().RangeChanged += _client_Range;
            _radio.RadioState().MessageChanged += _client_Message;
            _radio.RadioState().StatusChanged += _client_Status;
            _eventsAttached = true;
        }

        /// <summary>
        /// Each flag is cleared before its unsubscriptions, so repeated calls do nothing. Radio
        /// handlers are removed from whatever RadioState() returns at this moment.
        /// </summary>
        public void RemoveEvents()
        {
            if (_eventsClientAttached)
            {
                _eventsClientAttached = false;
                _client.ServerVersion -= _client_ServerVersion;
                _client.ServerTime -= _client_ServerTime;
                _client.ServerHeartbeat -= _client_ServerHeartbeat;
                _client.ServerLastUser -= _client_ServerLastUser;
                _client.ServerAlpha -= _client_ServerAlpha;
                _client.ServerOpen -= _client_ServerOpen;
                _client.ServerInUse -= _client_ServerInUse;
                _client.ServerClosed -= _client_ServerClosed;
                _client.ServerTOT -= _client_ServerTOT;
            }
            if (_eventsAttached)
            {
                _eventsAttached = false;
                _radio.RadioState().FrequencyAChanged -= _client_Frequency;
                _radio.RadioState().FrequencyBChanged -= _client_FrequencyB;
                _radio.RadioState().MeterChanged -= _client_Meter;
                _radio.RadioState().ButtonChanged -= _client_Button;
                _radio.RadioState().DropdownChanged -= _client_Dropdown;
                _radio.RadioState().ListChanged -= _client_List;
                _radio.RadioState().SliderChanged -= _client_Slider;
                _radio.RadioState().RangeChanged -= _client_Range;
                _radio.RadioState().MessageChanged -= _client_Message;
                _radio.RadioState().StatusChanged -= _client_Status;
            }
        }

        /// <summary>
        /// State events carry a KeyValuePair&lt;string, string&gt; of control name and value as
        /// sender, and any other sender is ignored. Unboxing copies the pair into a local that the
        /// deferred lambda captures.
        /// </summary>
        private void _client_Status(object sender, EventArgs e)
        {
            if (sender is KeyValuePair<string, string>)
            {
                KeyValuePair<String, String> data = (KeyValuePair<String, String>)sender;
                axShockwaveFlash1.BeginInvokeIfRequired(() =>
                {
                    ExternalFlashCall("SetStatus", new Object[] { data.Key, data.Value });
                });
            }
        }

        private void _client_Message(object sender, EventArgs e)
        {
            if (sender is KeyValuePair<string, string>)
            {
                KeyValuePair<String, String> data = (KeyValuePair<String, String>)sender;
                axShockwaveFlash1.BeginInvokeIfRequired(() =>
                {
                    ExternalFlashCall("SetMessage", new Object[] { data.Key, data.Value });
                });
            }
        }

        private void _client_Range(object sender, EventArgs e)
        {
            if (sender is KeyValuePair<string, string>)
            {
                KeyValuePair<String, String> data = (KeyValuePair<String, String>)sender;
                axShockwaveFlash1.BeginInvokeIfRequired(() =>
                {
                    ExternalFlashCall("SetRange", new Object[] { data.Key, data.Value });
                });
            }
        }

        private void _client_Slider(object sender, EventArgs e)
        {
            if (sender is KeyValuePair<string, string>)
            {
                KeyValuePair<String, String> data = (KeyValuePair<String, String>)sender;
                axShockwaveFlash1.BeginInvokeIfRequired(() =>
                {
                    ExternalFlashCall("SetSlider", new Object[] { data.Key, data.Value });
                });
            }
        }

        private void _client_Dropdown(object sender, EventArgs e)
        {
            if (sender is KeyValuePair<string, string>)
            {
                KeyValuePair<String, String> data = (KeyValuePair<String, String>)sender;
                axShockwaveFlash1.BeginInvokeIfRequired(() =>
                {
                    ExternalFlashCall("SetDropdown", new Object[] { data.Key, data.Value });
                });
            }
        }

        private void _client_List(object sender, EventArgs e)
        {
            if (sender is KeyValuePair<string, string>)
            {
                KeyValuePair<String, String> data = (KeyValuePair<String, String>)sender;
                axShockwaveFlash1.BeginInvokeIfRequired(() =>
                {
                    ExternalFlashCall("SetList", new Object[] { data.Key, data.Value });
                });
            }
        }

        private void _client_Button(object sender, EventArgs e)
        {
            if (sender is KeyValuePair<string, string>)
            {
                KeyValuePair<String, String> data = (KeyValuePair<String, String>)sender;
                axShockwaveFlash1.BeginInvokeIfRequired(() =>
                {
                    ExternalFlashCall("SetButton", new Object[] { data.Key, data.Value });
                });
            }
        }

        /// <summary>
        /// Routes by key: smeter becomes SetSmeter(value), smeterb becomes SetSmeterB(value), and
        /// any other key, such as the pair ("power", "40"), becomes SetMeter("power", "40").
        /// </summary>
        private void _client_Meter(object sender, EventArgs e)
        {
            if (sender is KeyValuePair<string, string>)
            {
                KeyValuePair<String, String> data = (KeyValuePair<String, String>)sender;
                if (data.Key == "smeter")
                {
                    axShockwaveFlash1.BeginInvokeIfRequired(() =>
                    {
                        ExternalFlashCall("SetSmeter", new Object[] { data.Value });
                    });
                }
                else if (data.Key == "smeterb")
                {
                    axShockwaveFlash1.BeginInvokeIfRequired(() =>
                    {
                        ExternalFlashCall("SetSmeterB", new Object[] { data.Value });
                    });
                }
                else
                {
                    axShockwaveFlash1.BeginInvokeIfRequired(() =>
                    {
                        ExternalFlashCall("SetMeter", new Object[] { data.Key, data.Value });
                    });
                }
            }
        }

        /// <summary>
        /// Frequency events carry the value itself as sender, which is sent through ToString.
        /// </summary>
        private void _client_FrequencyB(object sender, EventArgs e)
        {
            axShockwaveFlash1.BeginInvokeIfRequired(() =>
            {
                ExternalFlashCall("SetFrequencyB", new Object[] { sender.ToString() });
            });
        }

        private void _client_Frequency(object sender, EventArgs e)
        {
            axShockwaveFlash1.BeginInvokeIfRequired(() =>
            {
                ExternalFlashCall("SetFrequency", new Object[] { sender.ToString() });
            });
        }

        private void _client_Statuses(object sender, EventArgs e)
        {
            axShockwaveFlash1.BeginInvokeIfRequired(() =>
            {
                ExternalFlashCall("SetStatuses", new Object[] { sender.ToString() });
            });
        }

        private void _client_Messages(object sender, EventArgs e)
        {
            axShockwaveFlash1.BeginInvokeIfRequired(() =>
            {
                ExternalFlashCall("SetMessages", new Object[] { sender.ToString() });
            });
        }

        private void _client_Sliders(object sender, EventArgs e)
        {
            axShockwaveFlash1.BeginInvokeIfRequired(() =>
            {
                ExternalFlashCall("SetSliders", new Object[] { sender.ToString() });
            });
        }

        private void _client_Dropdowns(object sender, EventArgs e)
        {
            axShockwaveFlash1.BeginInvokeIfRequired(() =>
            {
                ExternalFlashCall("SetDropdowns", new Object[] { sender.ToString() });
            });
        }

        private void _client_Buttons(object sender, EventArgs e)
        {
            axShockwaveFlash1.BeginInvokeIfRequired(() =>
            {
                ExternalFlashCall("SetButtons", new Object[] { sender.ToString() });
            });
        }

        /// <summary>
        /// Only nonzero days, hours and minutes appear; seconds appear only under a day and
        /// milliseconds only under an hour, each followed by a space. So 0d 0h 5m 7s 250ms gives
        /// "5m 7s 250ms ", and 1d 2h 3m 4s gives "1d 2h 3m ".
        /// </summary>
        private String GetUptime()
        {
            DateTime now = DateTime.Now;
            TimeSpan span = now.Subtract(started);
            String str = "";
            if (span.Days > 0) str = str + span.Days + "d ";
            if (span.Hours > 0) str = str + span.Hours + "h ";
            if (span.Minutes > 0) str = str + span.Minutes + "m ";
            if (span.Days < 1) str = str + span.Seconds + "s ";
            if (span.Hours < 1) str = str + span.Milliseconds + "ms ";
            return str;
        }

        /// <summary>
        /// Handles each call the movie makes through ExternalInterface by decoding the request,
        /// dispatching it, and answering with an encoded true. That true is sent whether or not
        /// decoding succeeded, and a request that fails to decode is ignored.
        /// </summary>
        private void axShockwaveFlash_FlashCall(object sender, AxShockwaveFlashObjects._IShockwaveFlashEvents_FlashCallEvent e)
        {
            ExternalInterfaceCall functionCall = null;
            try
            {
                functionCall = ExternalInterfaceSerializer.DecodeInvoke(e.request);
            }
            catch
            {
                functionCall = null;
            }

            if (functionCall != null)
            {
                ProcessFlashExternalCall(functionCall);
            }

            try
            {
                // The movie receives true as its call's return value; a failure here is rethrown
                // as a plain Exception.
                axShockwaveFlash1.SetReturnValue(ExternalInterfaceSerializer.EncodeResult(true));
            }
            catch
            {
                throw new Exception("Exception calling axShockwaveFlash.SetReturnValue()");
            }
        }

        #endregion
        /// <summary>
        /// Dispatches on the function name, and names not listed have no effect. Branches that read
        /// arguments expect Arguments[0] to be present.
        /// </summary>
        private void ProcessFlashExternalCall(ExternalInterfaceCall _call)
        {
            #region _call.FunctionName == "OnFlashVersion"
            if (_call.FunctionName == "OnFlashVersion")
            {
            }
            #endregion
            #region _call.FunctionName == "OnAdded"
            else if (_call.FunctionName == "OnAdded")
            {
                // From here on ExternalFlashCall accepts calls, and any sent earlier were
                // discarded. FlashReady is raised on the thread that delivered the FlashCall
                // event.
                _flashExternalInterfaceReady = true;
                _flashReady = true;
                if (FlashReady != null) FlashReady(this, EventArgs.Empty);
            }
            #endregion
            #region _call.FunctionName == "OnSkinLoaded"
            else if (_call.FunctionName == "OnSkinLoaded")
            {
                
            }
            #endregion
            #region _call.FunctionName == "OnSkinLoadError"
            else if (_call.FunctionName == "OnSkinLoadError")
            {
                OnDebugInfo("FlashTrace -> " + "SkinLoadError");
            }
            #endregion
            #region _call.FunctionName == "OnTrace"
            else if (_call.FunctionName == "OnTrace")
            {
                OnDebugInfo("FlashTrace -> "+_call.Arguments[0].ToString());
            }
            #endregion

            #region _call.FunctionName == "OnFrequency"
            else if (_call.FunctionName == "OnFrequency")
            {
                // Arguments[0] must be exactly an ArrayList, checked by GetType so a subclass is
                // skipped, and its first element is the frequency text. The change is forwarded
                // only while the radio is connected; otherwise it is dropped.
                if (_call.Arguments[0].GetType() == typeof(ArrayList))
                {
                    ArrayList p = _call.Arguments[0] as ArrayList;
                    if (p != null && _radio != null && _radio.IsConnected())
                    {
                        _radio.SetFrequencyA(p[0].ToString());
                    }
                }
            }
            #endregion

            #region _call.FunctionName == "OnFrequencyB"
            else if (_call.FunctionName == "OnFrequencyB")
            {
                if (_call.Arguments[0].GetType() == typeof(ArrayList))
                {
                    ArrayList p = _call.Arguments[0] as ArrayList;
                    if (p != null && _radio != null && _radio.IsConnected())
                    {
                        _radio.SetFrequencyB(p[0].ToString());
                    }
                }
            }

            #endregion
            #region _call.FunctionName == "OnButton"
            else if (_call.FunctionName == "OnButton")
            {
                // Expects an ArrayList holding a name and then a value; with fewer than two
                // elements, the index throws out of this handler.
                if (_call.Arguments[0].GetType() == typeof(ArrayList))
                {
                    ArrayList p = _call.Arguments[0] as ArrayList;
                    if (p != null && _radio != null && _radio.IsConnected())
                    {
                        _radio.SetButton(p[0].ToString(), p[1].ToString());
                    }
                }
            }
            #endregion
            #region _call.FunctionName == "OnDropdown"
            else if (_call.FunctionName == "OnDropdown")
            {
                // Same shape as OnButton: element 0 is the dropdown name and element 1 the chosen
                // value.
                if (_call.Arguments[0].GetType() == typeof(ArrayList))
                {
                    ArrayList p = _call.Arguments[0] as ArrayList;
                    if (p != null && _radio != null && _radio.IsConnected())
                    {
                        _radio.SetDropdown(p[0].ToString(), p[1].ToString());
                    }
                }
            }
            #endregion
            #region _call.FunctionName == "OnSlider"
            else if (_call.FunctionName == "OnSlider")
            {
                // Element 0 is the slider name and element 1 its new value, both passed on as
                // text.
                if (_call.Arguments[0].GetType() == typeof(ArrayList))
                {
                    ArrayList p = _call.Arguments[0] as ArrayList;
                    if (p != null && _radio != null && _radio.IsConnected())
                    {
                        _radio.SetSlider(p[0].ToString(), p[1].ToString());
                    }
                }
            }
            #endregion
            #region _call.FunctionName == "OnMessage"
            else if (_call.FunctionName == "OnMessage")
            {
                // Element 0 is the message name and element 1 its text, forwarded only while the
                // radio is connected.
                if (_call.Arguments[0].GetType() == typeof(ArrayList))
                {
                    ArrayList p = _call.Arguments[0] as ArrayList;
                    if (p != null && _radio != null && _radio.IsConnected())
                    {
                        _radio.SetMessage(p[0].ToString(), p[1].ToString());
                    }
                }
            }
            #endregion
        }


    }
}
