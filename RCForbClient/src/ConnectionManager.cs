/*
 * Runs one station connection at a time. BeginConnect hands the work to a background thread, which
 * builds the client for the server type, connects, and then waits for the first data before it
 * counts the attempt as a success. On success it stores the client, starts the audio devices and
 * raises Connected from that worker thread. On any failure it detaches and closes the client and
 * raises ConnectionFailed with the array of reasons as the sender. A loss, whether it comes from
 * the client's own Disconnected event or from Disconnect, funnels into ConnectionClosed, which an
 * interlocked flag lets run once per connection.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using RalsaRex.Controls;
using RalsaRex.Networking;
using RalsaRex.VoIP;

namespace RCForbClient
{
    /// <summary>
    /// Owns the connection to a station: UdpClient for current servers (Opus audio), TcpClientV7
    /// with its audio port for older servers (Speex audio). Connecting runs on a worker thread and
    /// ends in Connected or ConnectionFailed; a dropped connection raises ConnectionLost, with
    /// EventArgs.Empty when the user disconnected. It also carries the voice: received audio goes
    /// to the AudioManager, captured microphone data goes to the station.
    /// </summary>
    public class ConnectionManager
    {
        public enum ServerType
        {
            V10_Opus,
            V7_Speex
        }

        public enum ConnectionFailedReason
        {
            InvalidAddressOrPort,
            SocketConnectFailed,
            NoResponseFromServer
        }

        public event EventHandler Connected;
        public event EventHandler ConnectionFailed;
        public event EventHandler ConnectionLost;

        /// <summary>
        /// Assigned only at the end of a successful ConnectWorker. Handlers copy it into a local
        /// before they use it.
        /// </summary>
        public IClient Client { get; private set; }
        /// <summary>
        /// True only after voice has started and while the client itself reports a live link. A
        /// client that dropped on its own reads false here even before ConnectionLost is raised.
        /// </summary>
        public bool IsConnected { get { return _connected && Client != null && Client.IsConnected(); } }
        public bool IsConnectingOrConnected { get { return _connecting || IsConnected; } }
        public Exception LastSocketException { get; private set; }

        private const int ResponseTimeoutMs = 5000;

        private Form _owner;
        private string _user;
        private string _pass;
        private ServerType _type;
        private volatile bool _connecting;
        private volatile bool _connected;
        private volatile bool _userDisconnect;
        /// <summary>
        /// Holds 0 while the current connection's loss is still unreported and 1 once
        /// ConnectionLost has been raised. It is swapped with Interlocked, so the Disconnected
        /// event and Disconnect cannot both raise the event.
        /// </summary>
        private int _lostRaised;

        public ConnectionManager(Form owner)
        {
            _owner = owner;
        }

        public void SetCredentials(string user, string pass)
        {
            _user = user;
            _pass = pass;
        }

        public void BeginConnect(string host, int port, ServerType type, int voipPort)
        {
            // The flag is set before the thread starts, so a second call made while this one is
            // still connecting returns at the guard above.
            if (IsConnectingOrConnected)
                return;

            _connecting = true;
            Thread t = new Thread(() => ConnectWorker(host, port, type, voipPort));
            t.IsBackground = true;
            t.Name = "ConnectionManager.Connect";
            t.Start();
        }

        /// <summary>
        /// Collects every reason the attempt failed. A non-empty list at the end means failure; an
        /// empty one means success.
        /// </summary>
        private void ConnectWorker(string host, int port, ServerType type, int voipPort)
        {
            List<ConnectionFailedReason> reasons = new List<ConnectionFailedReason>();
            LastSocketException = null;
            _userDisconnect = false;
            _type = type;

            IClient c = null;
            // A blank host or a port outside 1..65535 skips socket work altogether. For example,
            // port 0 fails with InvalidAddressOrPort alone.
            if (string.IsNullOrEmpty(host) || port <= 0 || port > 65535)
            {
                reasons.Add(ConnectionFailedReason.InvalidAddressOrPort);
            }
            else
            {
                // V7_Speex servers use TCP with a separate audio port; every other type uses UDP.
                if (type == ServerType.V7_Speex)
                    c = new TcpClientV7(voipPort);
                else
                    c = new UdpClient();

                // Handlers are attached before Connect, so nothing the client raises during the
                // attempt is lost.
                c.Disconnected += Client_Disconnected;
                c.DataReceived += Client_DataReceived;
                c.CommandStringReceived += Client_CommandStringReceived;

                bool ok;
                try
                {
                    ok = c.Connect(host, port);
                }
                catch (Exception ex)
                {
                    LastSocketException = ex;
                    ok = false;
                }

                if (!ok)
                {
                    // An exception thrown by Connect takes precedence. Otherwise the client's own
                    // recorded socket error, if it has one, is kept.
                    if (LastSocketException == null)
                        LastSocketException = c.GetLastSocketException();
                    reasons.Add(ConnectionFailedReason.SocketConnectFailed);
                }
                else
                {
                    // A UDP "connect" exchanges nothing, so the station counts as reached once
                    // anything comes back from it.
                    DateTime until = DateTime.Now.AddMilliseconds(ResponseTimeoutMs);
                    // Polls every 50 ms for up to 5000 ms, about 100 checks, and stops early if
                    // the link drops or data starts flowing.
                    while (c.IsConnected() && !c.IsDataFlowing() && DateTime.Now < until)
                        Thread.Sleep(50);

                    if (!c.IsConnected() || !c.IsDataFlowing())
                    {
                        if (c.GetLastSocketException() != null)
                            LastSocketException = c.GetLastSocketException();
                        reasons.Add(ConnectionFailedReason.NoResponseFromServer);
                    }
                }
            }

            if (reasons.Count > 0)
            {
                // Handlers come off before Disconnect, so closing a failed client does not reach
                // ConnectionClosed and raise ConnectionLost for a connection that never succeeded.
                if (c != null)
                {
                    c.Disconnected -= Client_Disconnected;
                    c.DataReceived -= Client_DataReceived;
                    c.CommandStringReceived -= Client_CommandStringReceived;
                    try { c.Disconnect(); } catch (Exception) { }
                }
                _connecting = false;
                // Raised on the worker thread. The reasons array travels as the sender, which is
                // how netmgr_ConnectionFailed reads it.
                OnConnectionFailed(reasons.ToArray());
                return;
            }

            Client = c;
            // Rearms the once-only loss report for this new connection.
            Interlocked.Exchange(ref _lostRaised, 0);
            // Voice starts before _connected is set, so IsConnected only turns true once the audio
            // path is in place. Connected is raised last, on this worker thread.
            StartVoice(type);
            _connected = true;
            _connecting = false;

            if (Connected != null)
                Connected(this, EventArgs.Empty);
        }

        private void OnConnectionFailed(ConnectionFailedReason[] reasons)
        {
            if (ConnectionFailed != null)
                ConnectionFailed(reasons, EventArgs.Empty);
        }

        /// <summary>
        /// Sends the login line (user and MD5 password); guests log in with an empty password.
        /// </summary>
        public void SendLogin()
        {
            IClient c = Client;
            if (c != null && c.IsConnected())
            {
                // An empty or null user logs in as guest, and a null password becomes an empty
                // field. For example, the line sent is "login guest " with a trailing space.
                string user = string.IsNullOrEmpty(_user) ? "guest" : _user;
                c.SendCommandString("login " + user + " " + (_pass ?? ""));
            }
        }

        /// <summary>
        /// Closes the connection off the calling thread: the clients join their receive threads,
        /// whose handlers may be waiting on the UI thread. ConnectionLost follows with
        /// EventArgs.Empty.
        /// </summary>
        public void Disconnect()
        {
            IClient c = Client;
            // Set before anything else, so ConnectionClosed knows the user ended the link and
            // raises ConnectionLost with EventArgs.Empty.
            _userDisconnect = true;
            if (c == null)
                return;

            ThreadPool.QueueUserWorkItem((o) =>
            {
                try { c.Disconnect(); } catch (Exception) { }
                // TcpClientV7 only flags the end; its threads notice it within a few ms.
                DateTime until = DateTime.Now.AddSeconds(2);
                // Waits up to 2 s in 20 ms steps for the client's own Disconnected path to report
                // the loss. If it never does, the call below reports it; if it already did, that
                // call returns at once.
                while (_lostRaised == 0 && DateTime.Now < until)
                    Thread.Sleep(20);
                ConnectionClosed(c);
            });
        }

        private void Client_Disconnected(object sender, EventArgs e)
        {
            // The client is read now, at the time of the event, not when the queued work runs.
            IClient c = Client;
            // Raised on the client's receive thread: the rest runs elsewhere so that
            // Disconnect can join that thread.
            ThreadPool.QueueUserWorkItem((o) => ConnectionClosed(c));
        }

        private void ConnectionClosed(IClient c)
        {
            // Only the first caller per connection gets past this check. A later call from the
            // other path returns without side effects.
            if (c == null || Interlocked.Exchange(ref _lostRaised, 1) != 0)
                return;

            _connected = false;
            StopVoice();
            c.Disconnected -= Client_Disconnected;
            c.DataReceived -= Client_DataReceived;
            c.CommandStringReceived -= Client_CommandStringReceived;
            // After a user disconnect the client was already closed by Disconnect. A drop from the
            // station still needs the client closed here.
            if (!_userDisconnect)
            {
                try { c.Disconnect(); } catch (Exception) { }
            }

            if (ConnectionLost != null)
                ConnectionLost(this, _userDisconnect ? EventArgs.Empty : new EventArgs());
        }

        #region Voice

        private void StartVoice(ServerType type)
        {
            try
            {
                // Devices match the server's codec: Speex for V7 servers, Opus otherwise. A
                // failure is only logged, so the connection goes on without audio.
                AudioManager.VoipAbilities ab = AudioManager.CreateDevices(false, type == ServerType.V7_Speex ? AudioManager.VoipCodec.Speex : AudioManager.VoipCodec.Opus);
                DebugControl.Trace("ConnectionManager", "Audio: " + ab.ToString());
            }
            catch (Exception ex)
            {
                DebugControl.Exception("ConnectionManager.CreateDevices", ex);
            }
            // Microphone data stays off until the station reports its TX button on, which
            // Client_CommandStringReceived handles.
            AudioManager.RaiseMicrophoneDataEvents = false;
            AudioManager.MicrophoneData += AudioManager_MicrophoneData;
            AudioManager.VoxChanged += AudioManager_VoxChanged;
        }

        private void StopVoice()
        {
            // Handlers are detached before the devices are destroyed, so no microphone data or VOX
            // change is forwarded during teardown.
            AudioManager.MicrophoneData -= AudioManager_MicrophoneData;
            AudioManager.VoxChanged -= AudioManager_VoxChanged;
            AudioManager.RaiseMicrophoneDataEvents = false;
            try
            {
                AudioManager.DestroyDevices();
            }
            catch (Exception ex)
            {
                DebugControl.Exception("ConnectionManager.DestroyDevices", ex);
            }
        }

        private void Client_DataReceived(object sender, EventArgs e)
        {
            IClientDataAvailableEventArgs a = e as IClientDataAvailableEventArgs;
            if (a != null && a.Length > 0)
                AudioManager.PushPlaybackAudio(a.Buffer, a.Length);
        }

        private void AudioManager_MicrophoneData(object sender, EventArgs e)
        {
            // The encoded microphone frame arrives as the sender. It is sent only while a client
            // is connected.
            byte[] data = sender as byte[];
            IClient c = Client;
            if (data != null && c != null && c.IsConnected())
                c.Send(data, data.Length);
        }

        /// <summary>
        /// The microphone is encoded and sent while the station's TX button is on.
        /// </summary>
        private void Client_CommandStringReceived(object sender, EventArgs e)
        {
            IClientDataAvailableEventArgs a = e as IClientDataAvailableEventArgs;
            if (a == null)
                return;
            // A command is split on "::" and must have exactly four parts. For example,
            // "radio::button::TX::1" turns microphone data on and "post::button::TXd::0" turns it
            // off; any other line leaves the setting unchanged.
            string[] p = a.BufferToString(false).Trim().Split(new string[] { "::" }, StringSplitOptions.None);
            if (p.Length == 4 && (p[0] == "radio" || p[0] == "post") && p[1] == "button" && (p[2] == "TX" || p[2] == "TXd"))
                AudioManager.RaiseMicrophoneDataEvents = p[3] == "1";
        }

        /// <summary>
        /// With VOX on, detected voice keys the station's TX button and silence releases it.
        /// </summary>
        private void AudioManager_VoxChanged(object sender, EventArgs e)
        {
            // The new VOX state arrives as a boolean sender. Nothing happens while VOX detection
            // is off or before DeviceManager holds a radio client.
            if (!AudioManager.VoxDetection || !(sender is bool) || DeviceManager.RadioClient == null)
                return;
            string tx = DeviceManager.RadioClient.RadioState().GetTXButton();
            // A station that reports no TX button name is left alone.
            if (!string.IsNullOrEmpty(tx))
                DeviceManager.RadioClient.SetButton(tx, (bool)sender ? "1" : "0");
        }

        #endregion
    }
}
