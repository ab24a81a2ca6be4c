// Part of the station stand-in: the older TCP protocol that 005's TcpClientV7 speaks, a control
// port of text lines and a voice port of packets with a 10-byte header (int32 length, type byte,
// five zero bytes); the session packet is echoed, audio packets are echoed back.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace RalsaRex.Stubs.Station
{
    public static class V7Server
    {
        public static void Start(int port, int voicePort)
        {
            TcpListener control = new TcpListener(IPAddress.Any, port);
            TcpListener voice = new TcpListener(IPAddress.Any, voicePort);
            control.Start();
            voice.Start();
            new Thread(() => Accept(control, Control)) { IsBackground = true }.Start();
            new Thread(() => Accept(voice, Voice)) { IsBackground = true }.Start();
        }

        static void Accept(TcpListener l, Action<TcpClient> serve)
        {
            while (true)
            {
                TcpClient c = l.AcceptTcpClient();
                c.NoDelay = true;
                new Thread(() => serve(c)) { IsBackground = true }.Start();
            }
        }

        static void Control(TcpClient c)
        {
            string key = c.Client.RemoteEndPoint.ToString();
            NetworkStream s = c.GetStream();
            BlockingCollection<string> queue = new BlockingCollection<string>();
            User u = Program.UserIn(key, line =>
            {
                try
                {
                    queue.Add(line);
                }
                catch (InvalidOperationException)
                {
                }
            }, () => c.Close());
            new Thread(() => Write(s, queue)) { IsBackground = true }.Start();
            try
            {
                using (StreamReader r = new StreamReader(s, Encoding.UTF8))
                {
                    string line;
                    while ((line = r.ReadLine()) != null)
                        Program.Command(u, line);
                }
            }
            catch (Exception)
            {
            }
            queue.CompleteAdding();
            c.Close();
            Program.UserOut(key);
        }

        /// <summary>
        /// The client reads a line only while the socket has bytes waiting, so after each burst a
        /// blank line follows that makes it hand on the lines its reader already holds.
        /// </summary>
        static void Write(NetworkStream s, BlockingCollection<string> queue)
        {
            try
            {
                foreach (string line in queue.GetConsumingEnumerable())
                {
                    byte[] b = Encoding.UTF8.GetBytes(line + "\n");
                    s.Write(b, 0, b.Length);
                    if (queue.Count == 0)
                    {
                        Thread.Sleep(50);
                        if (queue.Count == 0)
                            s.Write(new byte[] { 10 }, 0, 1);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        static void Voice(TcpClient c)
        {
            NetworkStream s = c.GetStream();
            User u = null;
            string sidUser = null;
            byte[] buf = new byte[16384];
            int n = 0;
            DateTime lastSent = DateTime.Now;
            try
            {
                while (true)
                {
                    if (s.DataAvailable)
                    {
                        int r = s.Read(buf, n, buf.Length - n);
                        if (r <= 0)
                            break;
                        n += r;
                    }
                    else if (c.Client.Poll(0, SelectMode.SelectRead) && c.Available == 0)
                    {
                        break;
                    }
                    else
                    {
                        // Keep-alive: four zero bytes, which the client skips.
                        if ((DateTime.Now - lastSent).TotalSeconds >= 2)
                        {
                            s.Write(new byte[4], 0, 4);
                            lastSent = DateTime.Now;
                        }
                        Thread.Sleep(10);
                    }

                    while (n >= 10)
                    {
                        int len = BitConverter.ToInt32(buf, 0);
                        int size = len == 54 ? 64 : len == 0 ? 4 : len + 10;
                        if (len < 0 || len > 2048)
                            size = 1;
                        else if (n < size)
                            break;
                        if (len == 54)
                        {
                            // Session id "user,password" of the control connection's login.
                            sidUser = Encoding.ASCII.GetString(buf, 8, Math.Min(54, BitConverter.ToInt32(buf, 4))).Split(',')[0];
                            s.Write(buf, 0, size);
                        }
                        else if (len > 0x13)
                        {
                            if (u == null)
                                u = Program.Users().Find(o => o.Name.ToLower() == sidUser);
                            Program.Audio(u);
                            s.Write(buf, 0, size);
                            lastSent = DateTime.Now;
                        }
                        Buffer.BlockCopy(buf, size, buf, 0, n - size);
                        n -= size;
                    }
                }
            }
            catch (Exception)
            {
            }
            c.Close();
        }
    }
}
