/*
 * Wraps one accepted TcpClient as a server-side client. It counts as alive only while its flag is
 * set, the socket reports connected and the owner has called Heartbeat within the last 15 seconds.
 * Text and bytes go out synchronously on the client's NetworkStream, and failures come back as
 * false instead of an exception. Drop only clears the flag and leaves the socket itself open.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace RalsaRex.Networking
{
    public class TcpServerClient : IServerClient
    {
        public bool Connected
        {
            get
            {
                // Example: with the last Heartbeat 14 s ago, the socket check runs; at 15 s or
                // more the getter returns false whatever the socket reports.
                if ((DateTime.Now - heartbeat).TotalSeconds < 15)
                {
                    bool c;
                    try
                    {
                        c = _connected && _tcpClient != null && _tcpClient.Connected;
                    }
                    catch (Exception)
                    {
                        // A throwing socket check latches the flag off, so later reads stay false
                        // even after a fresh heartbeat.
                        _connected = false;
                        c = false;
                    }
                    return c;
                }
                else
                {
                    return false;
                }
            }
            private set { _connected = value; }
        }

        public TcpServerClient(TcpClient client)
        {
            Connected = true;
            _tcpClient = client;
            heartbeat = DateTime.Now;

            try
            {
                // GetStream throws when the socket is not connected. The null stream then makes
                // every Send land in its catch and return false.
                _stream = client.GetStream();
            }
            catch (Exception)
            {
                _stream = null;
            }

            try
            {
                _ipendpoint = _tcpClient.Client.RemoteEndPoint as IPEndPoint;
            }
            catch (Exception)
            {
                _ipendpoint = null;
            }
        }
        public void Heartbeat()
        {
            heartbeat = DateTime.Now;
        }
        public bool IsConnected()
        {
            return Connected;
        }
        public EndPoint GetIpEndPoint()
        {
            return (EndPoint)IpEndPoint;
        }
        public bool Send(string data)
        {
            // Example: "Hi" encodes to 2 UTF-8 bytes, and both are written.
            byte[] by = Encoding.UTF8.GetBytes(data);
            return Send(by, by.Length);
        }
        public bool Send(byte[] data, int length)
        {
            try
            {
                Stream.Write(data, 0, length);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        public void Drop()
        {
            Connected = false;
        }
        public TcpClient TcpClient
        {
            get { return _tcpClient; }
        }
        public NetworkStream Stream
        {
            get { return _stream; }
        }
        public IPEndPoint IpEndPoint
        {
            get { return _ipendpoint; }
        }

        private TcpClient _tcpClient;
        private NetworkStream _stream;
        private IPEndPoint _ipendpoint;
        private DateTime heartbeat;
        private bool _connected;
    }
}
