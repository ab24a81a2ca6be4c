/*
 * Runs a TCP server on the loopback address that lets several clients drive one shared radio, with
 * one VirtualHrdIpServerClient per connection. Start creates the listener and a background thread
 * that polls for pending connections every 50 ms. That thread gives each accepted connection its
 * own background thread while fewer than MaxConnections clients are listed. Each client thread
 * reads commands in the framing chosen by the EmulateVersion and answers them against the radio.
 * When a read returns nothing or the socket drops, it removes itself from the shared collections
 * and closes the socket. Stop, or the listener thread on its own exit, drops all clients, and the
 * events report each change, with Error passing the message text as its sender.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace RalsaRex.VSP
{
    /// <summary>
    /// Accepts connections on the loopback address only and serves each client on its own
    /// background thread, all sharing one radio. Client lists are changed from several threads
    /// under a shared lock.
    /// </summary>
    public class VirtualHrdIpServer : IDisposable
    {
        #region Protected Declarations
        private bool _disposed;

        /// <summary>
        /// Stops the server when it is running and Dispose was called from code; the _disposed flag
        /// makes any later call do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // free managed resources
                    if (IsStarted)
                    {
                        Stop();
                    }
                }
                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Tells the runtime that no finalizer work is left once Dispose(true) has run.
            GC.SuppressFinalize(this);
        }
        #endregion

        #region Public Events
        public event EventHandler Error;
        public event EventHandler Started;
        public event EventHandler Stopped;
        public event EventHandler UserIn;
        public event EventHandler UserOut;
        public event EventHandler UserThreadStarted;
        public event EventHandler UserThreadStopped;

        /// <summary>
        /// Error passes the message string as the sender argument, so handlers read the text from
        /// sender rather than from the EventArgs.
        /// </summary>
        private void OnError(string error) { if (Error != null) { Error(error, new EventArgs()); } }
        private void OnStarted() { if (Started != null) { Started(null, new EventArgs()); } }
        private void OnStopped() { if (Stopped != null) { Stopped(null, new EventArgs()); } }
        private void OnUserThreadStarted() { if (UserThreadStarted != null) { UserThreadStarted(null, new EventArgs()); } }
        private void OnUserThreadStopped() { if (UserThreadStopped != null) { UserThreadStopped(null, new EventArgs()); } }
        /// <summary>
        /// UserIn and UserOut pass the TcpClient as the sender; the other events pass null.
        /// </summary>
        private void OnUserIn(TcpClient obj) { if (UserIn != null) { UserIn(obj, new EventArgs()); } }
        private void OnUserOut(TcpClient obj) { if (UserOut != null) { UserOut(obj, new EventArgs()); } }
        #endregion

        #region Construct Decl
        /// <summary>
        /// Version to emulate for receiving handeling.
        /// </summary>
        public enum EmulateVersion
        {
            /// <summary>
            /// Version 4.x.
            /// </summary>
            v4,

            /// <summary>
            /// Version 5.x
            /// </summary>
            v5,
            /// <summary>
            /// Version 6.x
            /// </summary>
            v6
        }        
        #endregion

        /// <summary>
        /// Maps each accepted client to its handler thread. The listener adds the entry before
        /// starting the thread, and the handler, DropClient or DropAllClients removes it, each time
        /// under _clientsLock.
        /// </summary>
        private Dictionary<TcpClient, Thread> _clientThreads = new Dictionary<TcpClient, Thread>();
        /// <summary>
        /// Holds clients whose handler thread has started, because each handler adds itself. A
        /// client that was accepted but is not yet running is in _clientThreads only. Connected
        /// counts this list, and the listener compares its count with MaxConnections.
        /// </summary>
        private List<TcpClient> _clients = new List<TcpClient>();
        private readonly object _clientsLock = new object();
        /// <summary>
        /// Cleared by Stop to end the listener loop; it is volatile so the listener thread sees the
        /// change without taking a lock.
        /// </summary>
        private volatile bool isRunning;
        /// <summary>
        /// One radio object is shared by every client thread.
        /// </summary>
        private RalsaRex.RCF.IRadio _radio;
        private TcpListener _tcpListener;
        private Thread _listenerThread;
        private char[] trimNewLines = new char[] { '\n', '\r', '\n' };
        private EmulateVersion _version;

        public VirtualHrdIpServer(RalsaRex.RCF.IRadio radio, EmulateVersion version)
        {
            _radio = radio;            
            _version = version;
            
            // With Context 1, each client strips every "[1] " marker from incoming commands;
            // MaxConnections defaults to 10.
            this.Context = 1;
            this.MaxConnections = 10;
        }

        #region Public Properties
        public bool IsStarted
        {
            get
            {
                // Reads false after Stop or after the listener thread exits, because both clear
                // isRunning or null out the listener and the thread.
                return ((_listenerThread != null || _tcpListener != null) && isRunning);
            }
        }

        public int Connected
        {
            get
            {
                if (this.Clients != null)
                {
                    return this.Clients.Count;
                }
                else
                {
                    return 0;
                }
            }
        }

        public int MaxConnections
        {
            get;
            set;
        }

        public List<TcpClient> Clients
        {
            get { return _clients; }
        }

        public int Context
        {
            get;
            set;
        }
        #endregion

        #region Public Routines
        /// <summary>
        /// Returns false without any change if the server is already running; otherwise it returns
        /// the result of StartListening. Started is raised later from the listener thread, so it
        /// can fire after this method returns.
        /// </summary>
        public bool Start(int port)
        {
            if (this.IsStarted)
            {
                return false;
            }

            return StartListening(port);
        }

        public void Stop()
        {
            // Cleared first so the listener loop stops accepting and leaves on its next check.
            isRunning = false;

            try
            {
                if (_tcpListener != null)
                {
                    _tcpListener.Stop();
                }
            }
            catch (Exception)
            {
                OnError("Unable to stop TcpListener.");
            }

            if (_listenerThread != null)
            {
                if (_listenerThread.IsAlive)
                {
                    try
                    {
                        _listenerThread.Abort();
                    }
                    catch (ThreadAbortException)
                    {
                        // Requested thread abort command found
                    }
                }
            }
           
            // Closes each listed client socket and empties both collections before the fields are
            // reset and Stopped is raised.
            DropAllClients();
            _listenerThread = null;
            _tcpListener = null;
            OnStopped();
        }
        #endregion

        #region Private Routines
        private bool StartListening(int port)
        {
            try
            {
                // Binding to IPAddress.Loopback means only processes on this machine can connect;
                // a bad port is reported through Error and gives false.
                _tcpListener = new TcpListener(IPAddress.Loopback, port);
            }
            catch (Exception ex)
            {
                OnError("Could not create a new TcpListener. " + ex.Message);
                return false;
            }

            try
            {
                _tcpListener.Start();
            }
            catch (SocketException ex)
            {
                OnError("Could not start the TcpListener. " + ex.Message);
                return false;
            }

            // Set before the thread starts so that its first loop check sees the server as
            // running.
            isRunning = true;

            _listenerThread = new Thread(new ThreadStart(this.ListenForClientsThread));
            // As a background thread, it does not keep the process alive on exit.
            _listenerThread.IsBackground = true;
            _listenerThread.Start();
            
            return true;
        }

        private void ListenForClientsThread()
        {
            OnStarted();

            bool keepGoing = true;
            while (keepGoing)
            {
                TcpClient _tcpClient = null;
                try
                {
                    // Pending lets the loop recheck isRunning every 50 ms instead of blocking in
                    // AcceptTcpClient until a connection arrives.
                    if (isRunning && _tcpListener.Pending())
                    {
                        try
                        {
                            _tcpClient = _tcpListener.AcceptTcpClient();
                        }
                        catch (Exception inEx)
                        {
                            OnError("Could not accept new client. " + inEx.Message);
                        }

                        try
                        {
                            if (_tcpClient != null)
                            {
                                // Over the limit, the socket is closed at once without a handler
                                // thread. Example: with the default of 10 and ten listed clients,
                                // an eleventh connection is closed.
                                if (_clients.Count < MaxConnections)
                                {
                                    Thread _clientThread = new Thread(new ParameterizedThreadStart(HandleTcpClientThread));
                                    _clientThread.IsBackground = true;
                                    // Registered under the lock before Start, so the dictionary
                                    // entry exists before the handler can run and remove it.
                                    lock (_clientsLock) { _clientThreads.Add(_tcpClient, _clientThread); }
                                    _clientThread.Start(_tcpClient);
                                }
                                else
                                {
                                    _tcpClient.Close();
                                }
                            }
                        }
                        catch (Exception inEx)
                        {
                            OnError("Could not start thread for accepted TcpClient. " + inEx.Message);
                        }
                        // Skips the sleep so that queued connections are accepted one after
                        // another.
                        continue;
                    }
                    // Reached only when nothing is pending; the loop ends once isRunning is false.
                    keepGoing = isRunning;

                    Thread.Sleep(50);
                }
                catch (Exception)
                {
                    // Do thread abort catching here
                }
            }

            // Runs after the loop ends and repeats Stop's cleanup from the listener thread itself.
            try
            {
                if (_tcpListener != null)
                {
                    _tcpListener.Stop();
                }
            }
            catch (Exception ex)
            {
                OnError("Unable to stop TcpListener." + ex.Message);
            }

            DropAllClients();
            _tcpListener = null;
            _listenerThread = null;
            OnStopped();
        }

        /// <summary>
        /// Walks the list from the end because DropClient removes each entry from _clients as it
        /// goes. A C# lock is re-entrant for the same thread, so DropClient's own locks do not
        /// block here.
        /// </summary>
        private void DropAllClients()
        {
            lock (_clientsLock)
            {
                for (int I = _clients.Count - 1; I >= 0; I--)
                {
                    DropClient(_clients[I]);
                }
                _clientThreads.Clear();
                _clients.Clear();
            }
        }

        /// <summary>
        /// Removes the client from both collections and then closes it. Each step has its own try,
        /// so a failure in one still lets the others run, and a client missing from a collection is
        /// skipped.
        /// </summary>
        private void DropClient(TcpClient client)
        {
            try
            {
                lock (_clientsLock)
                {
                    if (_clients.Contains(client))
                    {
                        _clients.Remove(client);
                    }
                }
            }
            catch (Exception ex)
            {
                OnError("Unable to remove TcpClient thread from dictionary. " + ex.Message);
            }

            try
            {
                lock (_clientsLock)
                {
                    if (_clientThreads.ContainsKey(client))
                    {
                        _clientThreads.Remove(client);
                    }
                }
            }
            catch (Exception ex)
            {
                OnError("Unable to remove TcpClient thread from dictionary. " + ex.Message);
            }

            try
            {
                if (client != null)
                {
                    client.Close();
                }
            }
            catch (Exception ex)
            {
                OnError("Unable to close TcpClient connection. " + ex.Message);
            }
        }

        /// <summary>
        /// Runs on one client's thread: it registers the client, reads and answers commands until
        /// the session ends, then unregisters and closes it. Each connection gets its own
        /// VirtualHrdIpServerClient, so the keying flags are never shared between clients.
        /// </summary>
        private void HandleTcpClientThread(object obj)
        {
            this.OnUserThreadStarted();
            TcpClient tcpClient = (TcpClient)obj;
            lock (_clientsLock) { _clients.Add(tcpClient); }
            OnUserIn(tcpClient);

            VirtualHrdIpServerClient virtualClient = new VirtualHrdIpServerClient(_version);
            bool keepGoing = true;
            // Combines the socket state with keepGoing and is recomputed after every command.
            bool connected = (tcpClient != null) && (tcpClient.Client != null) && (tcpClient.Connected) && keepGoing;

            string received = "";
            string message = "";
            try
            {
                switch (_version)
                {
                    case EmulateVersion.v4:
                        while (connected)
                        {
                            // v4 reads newline-ended text lines of at most 512 characters.
                            received = virtualClient.ReadLine(tcpClient, 512);
                            if (received.Length > 0)
                            {
                                virtualClient.ProcessCommand(_radio, tcpClient, this.Context, received, out message);
                            }
                            else
                            {
                                // An empty read ends the session; that covers a closed stream and
                                // also a line that is blank after CR/LF trimming.
                                keepGoing = false;
                            }
                            // A non-empty message from ProcessCommand, such as the text of a set
                            // button-select command, is raised through Error and then reset.
                            if (message.Length > 0) { OnError(message); message = ""; };
                            Thread.Sleep(50);
                            connected = (tcpClient != null) && (tcpClient.Client != null) && (tcpClient.Connected) && keepGoing;
                        }
                        break;
                    case EmulateVersion.v5:
                    case EmulateVersion.v6:
                        while (connected)
                        {
                            // v5 and v6 share the length-prefixed UTF-16 framing.
                            received = virtualClient.ReadLine_HRD5(tcpClient);
                            if (received.Length > 0)
                            {
                                virtualClient.ProcessCommand(_radio, tcpClient, this.Context, received, out message);
                            }
                            else
                            {
                                keepGoing = false;
                            }
                            if (message.Length > 0) { OnError(message); message = ""; };
                            Thread.Sleep(50);
                            connected = (tcpClient != null) && (tcpClient.Client != null) && (tcpClient.Connected) && keepGoing;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                OnError("Error handling client. " + ex.Message);
            }

            // UserOut fires before the client is removed from the collections and closed.
            OnUserOut(tcpClient);

            // Repeats DropClient's steps; the Contains and ContainsKey checks skip anything that
            // DropAllClients has already removed.
            try
            {
                lock (_clientsLock)
                {
                    if (_clients.Contains(tcpClient))
                    {
                        _clients.Remove(tcpClient);
                    }
                }
            }
            catch (Exception ex)
            {
                OnError("Unable to remove client thread from dictionary. " + ex.Message);
            }

            try
            {
                lock (_clientsLock)
                {
                    if (_clientThreads.ContainsKey(tcpClient))
                    {
                        _clientThreads.Remove(tcpClient);
                    }
                }
            }
            catch (Exception ex)
            {
                OnError("Unable to remove client thread from dictionary. " + ex.Message);
            }

            try
            {
                if (tcpClient != null)
                {
                    tcpClient.Close();
                }
            }
            catch (Exception ex)
            {
                OnError("Unable to close VoipServerClient connection. " + ex.Message);
            }
            tcpClient = null;
            this.OnUserThreadStopped();
        }
        #endregion


    }
}
