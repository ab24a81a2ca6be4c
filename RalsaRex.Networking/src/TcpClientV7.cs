/*
 * Connects to a remote server over two TCP sockets: a line-based control channel and, when an
 * audio port is given, a binary audio channel on the same host. Connect opens the control socket,
 * starts ReceiveDataThread and sends the first command, then opens the audio socket and starts
 * ReceiveAudioThread. Both threads poll their sockets, raise events on their own thread and share
 * the volatile _isConnected flag, so Disconnect or either thread ending stops the other.
 * Audio-channel frames carry a 4-byte length and, except session IDs, a 10-byte header;
 * GetValidLengthHeader and ProcessAudioData split them out of a rolling buffer.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using RalsaRex.RCF;

namespace RalsaRex.Networking
{
    public class TcpClientV7 : IClient
    {
        /// <summary>
        /// Frame kinds that GetValidLengthHeader assigns from a header's length field; only
        /// AudioData's value is also written on the wire, as the type byte of outgoing audio
        /// frames.
        /// </summary>
        private enum AudioPacketType
        {
            Invalid = 0,
            SessionID = 1,
            AudioData = 2,
            ControlData = 3,
            NullData = 4,
        };

        /// <summary>
        /// Shared by the caller and both receive threads; clearing it from any of them ends both
        /// receive loops on their next pass.
        /// </summary>
        private volatile bool _isConnected;

        private TcpClient _client;
        private NetworkStream _stream;

        /// <summary>
        /// Audio-channel port given to the constructor; zero or less makes Connect open the control
        /// channel only.
        /// </summary>
        private int _aport;
        private TcpClient _aclient;
        private NetworkStream _astream;
        private Thread ta;
        private Thread t;
        private string _user;
        private string _pass;
        /// <summary>
        /// Session ID built by a login command as the lowercased user, a comma and the password;
        /// while it is null, received session IDs are never checked.
        /// </summary>
        private string _sid;

        /// <summary>
        /// PTT state last seen in control frames on the audio channel; ProcessAudioData replaces a
        /// frame with a single marker byte whenever this changes.
        /// </summary>
        private volatile bool _inPtt;

        public event EventHandler Connected;
        public event EventHandler Disconnected;
        public event EventHandler DataReceived;
        public event EventHandler CommandReceived;
        public event EventHandler CommandStringReceived;

        /// <summary>
        /// Time of the last non-empty line on the control channel. It is MinValue before the first
        /// successful connection, so LastHeartbeat then reports a very large span and IsDataFlowing
        /// returns false.
        /// </summary>
        private DateTime serverHeartbeat = DateTime.MinValue;
        private DateTime _connectedAt = DateTime.MinValue;
        private TimeSpan _roundTripDelay = TimeSpan.Zero;
        /// <summary>
        /// Stamped by every SendAudioPacket call; the audio watchdog keeps the channel open while
        /// audio went out in the last 10 seconds, even if nothing arrives.
        /// </summary>
        private DateTime lastSendAudioPacket = DateTime.Now;


        /// <summary>
        /// Set by ConnectSocket when a connect attempt throws SocketException and cleared at the
        /// start of each Connect, so it describes the latest attempt only.
        /// </summary>
        public SocketException LastSocketException { get; private set; }
        
        public SocketException GetLastSocketException()
        {
            return LastSocketException;
        }
        
        public TcpClientV7(int aport)
        {
            _aport = aport;
        }

        public bool IsConnected()
        {
            return _isConnected;
        }

        public TimeSpan ConnectedTime()
        {
            return _isConnected? (DateTime.Now - _connectedAt) : TimeSpan.Zero ;
        }

        public TimeSpan RoundTripDelay()
        {
            return _roundTripDelay;
        }

        public TimeSpan LastHeartbeat()
        {
            return (DateTime.Now - serverHeartbeat);
        }

        /// <summary>
        /// Returns null before Connect and after the control thread has cleared _client.
        /// </summary>
        public IPEndPoint GetLocalIpEndPoint()
        {
            if (_client != null && _client.Client != null && _client.Client.LocalEndPoint != null)
            {
                return _client.Client.LocalEndPoint as IPEndPoint;
            }
            return null;
        }

        public IPEndPoint GetRemoteIpEndPoint()
        {
            if (_client != null && _client.Client != null && _client.Client.RemoteEndPoint != null)
            {
                return _client.Client.RemoteEndPoint as IPEndPoint;
            }

            return null;
        }

        /// <summary>
        /// True when a control line arrived within 5 seconds. The control thread only drops the
        /// connection after 15 silent seconds, so between 5 and 15 seconds this is false while
        /// IsConnected is still true.
        /// </summary>
        public bool IsDataFlowing()
        {
            return ((DateTime.Now - serverHeartbeat).TotalSeconds < 5);
        }

        /// <summary>
        /// Does nothing and returns false unless the instance is idle, with _isConnected false and
        /// _client null. Returns true only when the control socket and, if _aport is positive, the
        /// audio socket both connect; on any failure both client fields are cleared so a later call
        /// can retry.
        /// </summary>
        public bool Connect(string host, int port, int localport = 0)
        {
            if (_isConnected == false && _client == null)
            {
                serverHeartbeat = DateTime.MinValue;
                LastSocketException = null; // Reset
                _client = new TcpClient(AddressFamily.InterNetwork);
                NetworkStream stream;
                if (ConnectSocket(_client, host, port, out stream))
                {
                    _stream = stream;
                    _isConnected = true;
                    _connectedAt = DateTime.Now;
                    serverHeartbeat = DateTime.Now;
                    t = new Thread(() => ReceiveDataThread(_client));
                    t.IsBackground = true;
                    t.Start();
                    SendCommandString("get id"); // We need this command first!
                    if (_aport > 0) // We have a specified audio port.
                    {
                        Debug.WriteLine("CallingTCPClientV7.Connect(" + host + "," + port + ") - CONNECTING AUDIO!!");
                        _aclient = new TcpClient(AddressFamily.InterNetwork);
                        NetworkStream astream;
                        // The audio socket goes to the same host as the control socket, on _aport.
                        if (ConnectSocket(_aclient, host, _aport, out astream))
                        {
                            _astream = astream;
                            ta = new Thread(() => ReceiveAudioThread(_aclient));
                            ta.IsBackground = true;
                            ta.Start();
                            return true;
                        }
                        else // Failed connection, close main channel!
                        {
                            // An audio failure closes the control socket too; execution then falls
                            // through to clear both fields and return false.
                            Debug.WriteLine("Closing Connection as audio was not connected!");
                            try
                            {
                                if (_client.Connected) _client.Close();
                            }
                            catch { }
                        }
                    }
                    else
                    {
                        return true; // Only connected to control channel only.
                    }
                }

                // Reached on every failed attempt; clearing _client is what lets the guard above
                // admit the next Connect.
                _client = null;
                _aclient = null;
            }

            return false;
        }

        /// <summary>
        /// Shared connect step for both sockets. Returns true with the socket's stream, or false
        /// with stream null after any connect or GetStream failure; only SocketException is kept in
        /// LastSocketException, while an ArgumentException, for example from an out-of-range port,
        /// just fails.
        /// </summary>
        private bool ConnectSocket(TcpClient client, string host, int port, out NetworkStream stream)
        {
            bool connectFailed = false;

            // NoDelay sends small frames at once instead of waiting to coalesce them; the
            // 30-second timeouts bound blocking reads and writes such as ReadLine in
            // ReceiveDataThread.
            client.NoDelay = true;
            client.ReceiveTimeout = 30000;
            client.SendTimeout = 30000;

            try
            {
                client.Connect(host, port);
            }
            catch (ArgumentException ae)
            {
                Debug.WriteLine("ConnectSocket(" + host + "," + port + ") - Exception: ", ae);
                connectFailed = true;
            }
            catch (SocketException se)
            {
                Debug.WriteLine("ConnectSocket(" + host + "," + port + ") - Exception: ", se);
                LastSocketException = se;
                connectFailed = true;
            }

            if (connectFailed == false)
            {
                try
                {
                    stream = client.GetStream();
                    return true;
                }
                catch (Exception streamEx)
                {
                    Debug.WriteLine("ConnectSocket() - Exception: ", streamEx);
                    connectFailed = true;
                }

                if (connectFailed)
                {
                    try
                    {
                        // A socket that connected but gave no stream is closed here so it is not
                        // left open.
                        if (client.Connected) client.Close();
                    }
                    catch (Exception cex)
                    {
                        Debug.WriteLine("ConnectSocket() - Exception: ", cex);
                    }
                }
            }

            Debug.WriteLine("ConnectSocket(" + host + "," + port + ") - CONNECTING FAILED!!!!");
            stream = null;
            return false;
        }

        /// <summary>
        /// Only clears the flag; each receive thread sees it on its next loop pass, disposes its
        /// socket and exits, and ReceiveDataThread then raises Disconnected.
        /// </summary>
        public void Disconnect()
        {
            _isConnected = false;
        }

        /// <summary>
        /// Sends data as one audio frame on the audio channel. Lengths of 0 or 1 are skipped but
        /// still returned as sent, and the to argument is not used.
        /// </summary>
        public int Send(byte[] data, int length, IPEndPoint to = null)
        {
            if (length > 1)
            {
                SendAudioPacket(data, length);
            }

            return length;
        }

        /// <summary>
        /// Completes writes begun on the audio stream; it reads the _astream field at completion
        /// time and swallows IOException.
        /// </summary>
        private void endAStreamWrite(IAsyncResult r)
        {
            try
            {
                _astream.EndWrite(r);
            }
            catch (System.IO.IOException)
            {

            }
        }

        /// <summary>
        /// Takes the stream from AsyncState so the write is completed on the stream that began it
        /// even if _stream has since been cleared; errors from a closed or disposed stream are
        /// swallowed.
        /// </summary>
        private void endStreamWrite(IAsyncResult r)
        {
            try
            {
                NetworkStream s = r.AsyncState as NetworkStream;
                if (s != null) s.EndWrite(r);
            }
            catch (System.IO.IOException)
            {

            }
            catch (ObjectDisposedException)
            {

            }

        }

        /// <summary>
        /// Rewrites the command, sends it as one UTF-8 line without waiting for completion, and for
        /// login commands also sends the session ID on the audio channel. Nothing is sent, and no
        /// error reported, when the control channel is not connected.
        /// </summary>
        public void SendCommandString(string send, IPEndPoint to = null)
        {
            if(send == "radio::request-state")
            {
                send = "set protocol rcs";
            }
            // Order matters: radio:: becomes post:: first, so radio::raw::x and post::raw::x both
            // end up as k3term::x.
            send = send.Replace("radio::", "post::");
            send = send.Replace("post::raw::", "k3term::");

            // Trailing newlines are trimmed and exactly one is added, so every command ends with a
            // single newline.
            byte[] data = Encoding.UTF8.GetBytes(send.TrimEnd('\n') + "\n");
            if (_client != null && _stream != null)
            {
                try
                {
                    if (_isConnected && (_stream != null))
                    {
                        _stream.BeginWrite(data, 0, data.Length, endStreamWrite, _stream);
                    }
                }
                catch (System.IO.IOException)
                {

                }
            }

            // Login parsing runs on the rewritten string, even when nothing was written. Splitting
            // "login User1 pw1" on spaces takes the user from the second word and the password
            // from the third, each passed through TrimAndReduce; _sid joins the lowercased user
            // and the password with a comma and goes out on the audio channel. Fewer than three
            // words leave the fields unchanged.
            if (send.StartsWith("login "))
            {
                string[] dat = send.Split(' ');
                if (dat.Length > 2)
                {
                    _user = dat[1].TrimAndReduce();
                    _pass = dat[2].TrimAndReduce();
                    _sid = _user.ToLower() + "," + _pass;

                    SendSessionID(_sid);
                }
            }
        }

        /// <summary>
        /// Audio-channel receive loop. Each pass extracts at most one complete frame from buff and
        /// raises CommandReceived for control frames or DataReceived for audio, resynchronises on
        /// an unrecognised header, appends newly available bytes, and runs a watchdog and
        /// keep-alive. On exit it clears _isConnected, which also stops the control thread, and
        /// clears the audio fields.
        /// </summary>
        private void ReceiveAudioThread(TcpClient client)
        {
            // The socket and the stream present at thread start are both disposed when the loop
            // ends.
            using (client)
            using (_astream)
            {
                Debug.WriteLine("#### SESSION POST CONNECTED FOR AUDIO_" + 
                            client.Client.LocalEndPoint + "/" + 
                            client.Client.RemoteEndPoint);

                // X watchdog timeout.
                DateTime lastPacket = DateTime.Now;
                DateTime lastImAlive = DateTime.Now;

                IPEndPoint remote = client.Client.RemoteEndPoint as IPEndPoint;
                AudioPacketType type;
                byte[] data;
                int available = 0;
                bool stayConnected = _isConnected;
                int dataInBuff = 0;

                // Rolling receive buffer: dataInBuff counts the valid bytes at its front, and
                // consumed frames are removed by shifting the rest down.
                byte[] buff = new byte[16384];
                bool partial = false;
                bool didWork = false;
                while (stayConnected)
                {
                    didWork = false;
                    if (!_isConnected || _astream == null) stayConnected = false;
                    else
                    {
                        try
                        {
                            available = client.Available;
                        }
                        catch (Exception ex)
                        {
                            Debug.WriteLine("## [EXCEPTION] CLIENT.AVAILABLE FAILED!! : " + ex);
                            available = 0;
                            stayConnected = false;
                            continue;
                        }

                        // Process data ( 4 byte lenght prefix).
                        int removeBytes = 0;
                        // At least 4 bytes are needed for a length field. When a frame is taken,
                        // didWork skips the idle sleep, so a backlog drains one frame per pass
                        // without delay.
                        if ((dataInBuff > 3) && ProcessAudioData(buff, dataInBuff, out data, out type, out partial, out removeBytes))
                        {
                            dataInBuff -= removeBytes;
                            if (dataInBuff < 0) dataInBuff = 0;

                            didWork = true;
                            // SessionID and NullData frames are consumed here without raising an
                            // event.
                            switch (type)
                            {
                                case AudioPacketType.ControlData:
                                    if (CommandReceived != null) CommandReceived(client, new IClientDataAvailableEventArgs(remote, data, data.Length));
                                    break;
                                case AudioPacketType.AudioData:
                                    if (DataReceived != null) DataReceived(client, new IClientDataAvailableEventArgs(remote, data, data.Length));
                                    break;
                                default:
                                    break;
                            }
                        }

                        // Sync buffer in case we have missed packets.
                        if ((dataInBuff > 3) && !partial)
                        {
                            // Resync: when no frame is waiting for more bytes, leading bytes are
                            // dropped one at a time until the front holds an accepted header or
                            // four zero bytes, or fewer than 4 bytes remain. It is skipped while
                            // partial is set so a valid header whose body is still arriving is
                            // kept.
                            int lhead = 0;
                            while (GetValidLengthHeader(buff, out type) < 0)
                            {
                                ShiftBytesDown(buff, 1);
                                dataInBuff--;
                                lhead++;
                                if (dataInBuff < 4) break;
                            }
                        }

                        if (available > 0)
                        {
                            lastPacket = DateTime.Now;
                            try
                            {
                                // Reads no more than is available and no more than the free space;
                                // when the buffer is full the count is zero and nothing is read
                                // until frames are removed.
                                dataInBuff += _astream.Read(buff, dataInBuff, Math.Min(available, buff.Length - dataInBuff));
                            }
                            catch (Exception rex)
                            {
                                Debug.WriteLine("CLIENT.STREAM.READ FAILED!! : " + rex);
                                _isConnected = false;
                                stayConnected = false;
                                continue;
                            }
                        }

                        // We have lost contact with the other end, naughty naughty...
                        if ((DateTime.Now - lastPacket).TotalSeconds > 10)
                        {
                            // Disconnect if we have not really tried to send data.
                            if ((DateTime.Now - lastSendAudioPacket).TotalSeconds > 10)
                            {
                                // Ends the session only when nothing has been received for 10
                                // seconds and no audio was sent in that time either; for example,
                                // 12 silent seconds with an audio packet sent 3 seconds ago keep
                                // it open.
                                stayConnected = false;
                            }
                        }
                        else if ((DateTime.Now - lastImAlive).TotalSeconds > 2)
                        {
                            lastImAlive = DateTime.Now;
                            // While bytes have arrived within the last 10 seconds, an IMA frame
                            // goes out every 2 seconds.
                            SendImAlivePacket();
                        }
                        else if (!didWork)
                        {
                            // Sleeps only when this pass took no frame and sent no keep-alive.
                            Thread.Sleep(10);
                        }
                    }
                }
            }

            // Clearing the shared flag here also ends ReceiveDataThread.
            _isConnected = false;
            _aclient = null;
            _astream = null;
        }

        /// <summary>
        /// Builds a fixed 64-byte session frame: bytes 0-3 hold 54, bytes 4-7 the text length, the
        /// ASCII text follows from byte 8 and the rest stays zero. For "user1,pw1" that is 54, 9,
        /// nine text bytes at 8-16 and zeros from 17. The leading 54 is what GetValidLengthHeader
        /// reads as SessionID.
        /// </summary>
        private void SendSessionID(string data)
        {
            string cut = data;
            // Cutting to 54 characters keeps the 8-byte header plus text within 64 bytes; ASCII
            // gives one byte per character, so the byte count equals the character count.
            if (cut.Length > 54) cut = cut.Substring(0, 54);
            byte[] cmd = new byte[64];
            byte[] sid = Encoding.ASCII.GetBytes(cut);

            // Copy length of data to follow.
            Array.Copy(BitConverter.GetBytes(54), 0, cmd, 0, 4);
            Array.Copy(BitConverter.GetBytes(sid.Length), 0, cmd, 4, 4);
            Array.Copy(sid, 0, cmd, 8, sid.Length);

            try
            {
                if (_isConnected && (_astream != null))
                {
                    _astream.BeginWrite(cmd, 0, cmd.Length, endAStreamWrite, null);
                }
            }
            catch (System.IO.IOException)
            {
            }
        }

        private void SendImAlivePacket()
        {
            SendDataPacket("IMA");
        }

        /// <summary>
        /// Sends a short ASCII control frame: 4-byte length, type byte 1 for "PTT" or 2 otherwise,
        /// bytes 5-9 zero and the text from byte 10. "IMA" gives 13 bytes with length 3, which
        /// GetValidLengthHeader would classify as ControlData.
        /// </summary>
        private void SendDataPacket(string data)
        {
            byte[] cmd = new byte[data.Length + 10];

            // Fill Length.
            Array.Copy(BitConverter.GetBytes(data.Length), 0, cmd, 0, 4);

            // Mark type.
            cmd[4] = Convert.ToByte((data == "PTT") ? 1 : 2);

            Array.Copy(Encoding.ASCII.GetBytes(data), 0, cmd, 10, data.Length);

            try
            {
                if (_isConnected && (_astream != null))
                {
                    _astream.BeginWrite(cmd, 0, cmd.Length, endAStreamWrite, null);
                }
            }
            catch (System.IO.IOException)
            {
            }
        }

        /// <summary>
        /// Frames audio as a 4-byte length equal to count, type byte AudioData at offset 4, zeros
        /// at 5-9 and the samples from offset 10; a 160-byte payload has length field 160. Writes
        /// are asynchronous and silently skipped when the audio channel is down.
        /// </summary>
        private void SendAudioPacket(byte[] data, int count)
        {
            byte[] cmd = new byte[data.Length + 10];

            // Fill Length.
            Array.Copy(BitConverter.GetBytes(count), 0, cmd, 0, 4);
            // Stamped before the write is attempted, so the watchdog counts attempts rather than
            // completed sends.
            lastSendAudioPacket = DateTime.Now;
            cmd[4] = (byte)AudioPacketType.AudioData;

            Array.Copy(data, 0, cmd, 10, count);

            try
            {
                if (_isConnected && (_astream != null))
                {
                    _astream.BeginWrite(cmd, 0, cmd.Length, endAStreamWrite, null);
                }
            }
            catch (System.IO.IOException)
            {
            }
        }

        /// <summary>
        /// Inspects up to the first 10 bytes of buff, whatever dataInBuff says, and returns the
        /// frame length with its kind, 0 for a four-zero keep-alive, or -1 for Invalid. Two header
        /// shapes are accepted: byte 0 and byte 4 each non-zero with the three bytes after each
        /// zero, or a non-zero byte 0 with type byte 0, 1 or 2 and bytes 5-9 zero.
        /// </summary>
        private int GetValidLengthHeader(byte[] buff, out AudioPacketType type)
        {
            if (((buff[0] > 0) && (buff[1] == 0) && (buff[2] == 0) && (buff[3] == 0) && 
                (buff[4] > 0) && (buff[5] == 0) && (buff[6] == 0) && (buff[7] == 0)) ||
                ((buff[0] > 0) && (buff[4] == 0 || buff[4] == 1 || buff[4] == 2) &&
                (buff[5] == 0) && (buff[6] == 0) && (buff[7] == 0) && (buff[8] == 0) && (buff[9] == 0)))
            {
                // Read in the machine's byte order, matching the BitConverter.GetBytes calls on
                // the sending side.
                int l = BitConverter.ToInt32(buff, 0);
                // Checked first, so any accepted header with length 54 is taken as a session ID.
                if (l == 54)
                {
                    type = AudioPacketType.SessionID;
                    return l;
                }

                // Lengths 1 to 18 are all ControlData.
                if ((l > 0) && (l < 0x13))
                {
                    if (l == 1) type = AudioPacketType.ControlData;
                    else if (l == 2) type = AudioPacketType.ControlData;
                    else if (l == 3) type = AudioPacketType.ControlData;
                    else type = AudioPacketType.ControlData;
                    return l;
                }

                // Lengths 20 to 2047 are audio; 19, lengths of 2048 or more and negative values
                // fall through to Invalid.
                if ((l > 0x13) && (l < 2048))
                {
                    type = AudioPacketType.AudioData;
                    return l;
                }
            }
            else if (buff[0] == 0 && buff[1] == 0 && buff[2] == 0 && buff[3] == 0) // This is a keep alive, ask for the same size again.
            {
                type = AudioPacketType.NullData;
                return 0;
            }

            type = AudioPacketType.Invalid;
            return -1;
        }

        /// <summary>
        /// Moves every byte from newStart onward to the front of the whole array; the last newStart
        /// slots keep their old values, so callers rely on their own count of valid bytes.
        /// </summary>
        private void ShiftBytesDown(byte[] buff, int newStart)
        {
            for (int i = 0; i + newStart < buff.Length; i++)
            {
                buff[i] = buff[i + newStart];
            }
        }

        /// <summary>
        /// Tries to take one frame from the front of buff, which holds inpos valid bytes. On
        /// success it returns the payload, the frame size in extracted and the buffer already
        /// shifted. A valid header with an incomplete frame returns false with partial set; an
        /// invalid header returns false with partial clear, which lets the caller resync.
        /// </summary>
        private bool ProcessAudioData(byte[] buff, int inpos, out byte[] o, out AudioPacketType type, out bool partial, out int extracted)
        {
            extracted = 0;
            partial = false;
            int l = GetValidLengthHeader(buff, out type);
            switch (type)
            {
                case AudioPacketType.SessionID:
                    // Completeness here is judged against 54 buffered bytes, not against 8 plus
                    // the session text length.
                    if (inpos < l)
                    {
                        o = null;
                        partial = true;
                        return false; // Not enough bytes loaded
                    }

                    // Extract Data
                    int sidlen = BitConverter.ToInt32(buff, 4);
                    // Bytes 4-7 give the text length and the text starts at byte 8, the layout
                    // SendSessionID writes.
                    string rcvsid = Encoding.UTF8.GetString(buff, 8, sidlen);
                    if (_sid != null && rcvsid != _sid) // Resend session id if incorrect, as the remote rig server was not stopped and we need to sync.
                    {
                        Debug.WriteLine("### INCORRECT SESSION ID RECEIVED!!!");
                        SendSessionID(_sid);
                    }

                    o = new byte[sidlen];
                    Array.Copy(buff, 8, o, 0, sidlen);

                    // Extract Length.
                    extracted = 8 + sidlen;

                    // Shift back down
                    ShiftBytesDown(buff, extracted);
                    return true; // All Ready
                    
                case AudioPacketType.AudioData:
                    // An audio frame needs its 10-byte header plus l payload bytes: with l = 160,
                    // 170 bytes must be buffered and 170 are removed.
                    if (inpos < l + 10)
                    {
                        o = null;
                        partial = true;
                        return false; // Not enough bytes loaded
                    }

                    // Extract Data
                    o = new byte[l];
                    Array.Copy(buff, 10, o, 0, l);

                    // Extract Length.
                    extracted = 10 + l;

                    // Shift back down
                    ShiftBytesDown(buff, extracted);
                    return true; // All Ready

                case AudioPacketType.ControlData:
                    if (inpos < l + 10)
                    {
                        o = null;
                        partial = true;
                        return false; // Not enough bytes loaded
                    }

                    // _inPtt follows whether the type byte is 2. When that changes, the payload is
                    // replaced by one byte, 3 on becoming true and 6 on becoming false: from
                    // _inPtt false, a type-2 frame yields {3}, a second type-2 frame yields its
                    // own payload, and a later type-1 frame yields {6}.
                    if (_inPtt != (((buff[4] == 2)) ? true : false))
                    {
                        _inPtt = (buff[4] == 2);
                        o = new byte[1];
                        o[0] = (byte)((_inPtt == false) ? 6 : 3);
                    }
                    else
                    {
                        o = new byte[l];
                        Array.Copy(buff, 10, o, 0, l);
                    }

                    // Extract Length.
                    extracted = 10 + l;

                    // Shift back down
                    ShiftBytesDown(buff, 10 + l);
                    return true; // All Ready
                // A four-zero keep-alive: 4 bytes are removed and a zeroed 4-byte payload is
                // returned, which the receive loop ignores.
                case AudioPacketType.NullData:
                    o = new byte[4]; // we test for NullData in the Client.DataAvailable
                    extracted = 4; // Take us back to a valid at least.

                    // Shift back down
                    ShiftBytesDown(buff, extracted);
                    return true; // All Ready

                case AudioPacketType.Invalid:
                default:
                    o = null;
                    return false; // Not yet valid
            }
        }

        /// <summary>
        /// Control-channel receive loop. It raises Connected, then reads lines while data is
        /// available, refreshing serverHeartbeat and raising CommandStringReceived for each
        /// non-empty line. When idle it sends heartbeat and state queries every 4 seconds and gives
        /// up after 15 seconds without a line. On exit it clears the connection fields, which
        /// allows a new Connect, and raises Disconnected.
        /// </summary>
        private void ReceiveDataThread(TcpClient client)
        {
            using (client)
            {
                string data;
                DateTime lastPollCommand = DateTime.Now;
                DateTime lastRtt = DateTime.Now;
                serverHeartbeat = DateTime.Now;
                // The stream present at thread start is disposed when the loop ends, along with
                // the socket.
                using (_stream)
                {
                    Debug.WriteLine("#### RECEIVEDATATHREAD STARTED for _stream, local: " + client.Client.LocalEndPoint + ", remote: " + client.Client.RemoteEndPoint);
                    IPEndPoint remote = client.Client.RemoteEndPoint as IPEndPoint;

                    if (this.Connected != null)
                    {
                        Connected(this, EventArgs.Empty);
                    }

                    StreamReader reader;
                    using (reader = new StreamReader(_stream))
                    {
                        int available = 0;
                        bool stayConnected = _isConnected;

                        while (stayConnected)
                        {
                            if (!_isConnected || _stream == null) stayConnected = false;
                            else
                            {
                                try
                                {
                                    available = client.Available;
                                    // Available counts only socket bytes; Peek also finds text
                                    // StreamReader has already buffered, so lines already read
                                    // from the socket are not left waiting.
                                    if (available == 0 && reader.Peek() >= 0) available = 1;
                                }
                                catch (Exception ex)
                                {
                                    Debug.WriteLine("## [EXCEPTION] CLIENT.AVAILABLE FAILED!! : " + ex);
                                    available = 0;
                                    stayConnected = false;
                                    continue;
                                }

                                if (available > 0)
                                {
                                    try
                                    {
                                        // ReadLine blocks until a newline arrives; waiting past
                                        // the 30-second ReceiveTimeout set in ConnectSocket raises
                                        // IOException, which ends the session.
                                        data = reader.ReadLine();
                                    }
                                    catch (System.IO.IOException)
                                    {
                                        data = null;
                                        stayConnected = false;
                                        continue;
                                    }
                                    if (data != null && data.Length > 0)
                                    {
                                        serverHeartbeat = DateTime.Now;
                                        if (this.CommandStringReceived != null)
                                        {
                                            // Handlers receive the line as UTF-8 bytes without its
                                            // newline, on this thread.
                                            CommandStringReceived(client, new IClientDataAvailableEventArgs(remote, Encoding.UTF8.GetBytes(data), Encoding.UTF8.GetByteCount(data)));
                                        }
                                    }
                                    else
                                    {
                                        Thread.Sleep(10);
                                    }
                                }
                                else
                                {
                                    // Automatic Disconnect...
                                    if ((DateTime.Now - serverHeartbeat).TotalSeconds > 15)
                                    {
                                        // Fifteen seconds without a non-empty line ends the
                                        // session.
                                        stayConnected = false;
                                    }
                                    else if ((DateTime.Now - lastPollCommand).TotalSeconds >= 4)
                                    {
                                        lastPollCommand = DateTime.Now;
                                        // Sent every 4 seconds while idle; the tick count makes
                                        // each heartbeat line distinct, and post:: commands pass
                                        // through SendCommandString's rewrites unchanged.
                                        SendCommandString("post::heartbeat::" + DateTime.Now.Ticks);
                                        SendCommandString("post::check::cantune"); // Request state of things!
                                    }
                                    else if ((DateTime.Now - lastRtt).TotalSeconds >= 2)
                                    {
                                        lastRtt = DateTime.Now;
                                    }
                                    else
                                    {
                                        Thread.Sleep(10);
                                    }
                                }
                            }
                        }
                    }
                }

                _isConnected = false;
            }

            Debug.WriteLine("#### RECEIVEDATATHREAD - _stream CONTROL SOCKET DISCONNECTED -  CLOSING CONNECTION");

            // Clearing _client here is what lets a later Connect pass its guard; Disconnected is
            // raised after both the stream and the socket are disposed.
            _stream = null;
            _client = null;
            _isConnected = false;
            if (Disconnected != null)
            {
                Disconnected(this, EventArgs.Empty);
            }
        }
    }
}
