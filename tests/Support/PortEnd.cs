/*
 * Test helper that plays the device side of a virtual serial port. It opens the port's link in a
 * shared temp folder through libc calls, writes bytes to it, and reads bytes back one at a time
 * until a terminator byte or a timeout. Ask sends one command and waits for a reply ending in a
 * semicolon. Answer starts a background thread that logs each received frame and writes back
 * whatever the reply function returns. Received and Wait poll for results, and Dispose stops the
 * thread before closing the descriptor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace RalsaRex.Tests
{
    /// <summary>
    /// The other end of a virtual port, opened by its link in the ports folder with plain
    /// open/read/write (Mono's SerialPort cannot open a pseudo-terminal). It can answer each
    /// terminated frame as a device would and keeps what it received.
    /// </summary>
    internal sealed class PortEnd : IDisposable
    {
        /// <summary>
        /// The folder name includes the user name, so different users on one machine keep separate
        /// port links.
        /// </summary>
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "rcforb-ports-" + Environment.UserName);
        /// <summary>
        /// Code page 28591 is ISO-8859-1, which maps each byte to exactly one char, so frames turn
        /// into strings and back without loss.
        /// </summary>
        public static readonly Encoding Bytes = Encoding.GetEncoding(28591);
        private static int next;
        private readonly int fd;
        private readonly List<string> frames = new List<string>();
        private volatile bool stop;
        private Thread answering;

        static PortEnd()
        {
            // Runs once, before the type is first used, so the variable holds Folder for the rest
            // of the process.
            Environment.SetEnvironmentVariable("RCFORB_PORTS_DIR", Folder);
        }

        public static string NewName()
        {
            // The counter keeps names distinct within a process, and the random part, multiplied
            // by ten, varies them across runs. For example, counter 3 and random 4521 give
            // COMT45213.
            return "COMT" + (Interlocked.Increment(ref next) + new Random().Next(1000, 9999) * 10);
        }

        private PortEnd(int fd)
        {
            this.fd = fd;
        }

        /// <summary>
        /// Waits for the port to be created and opens its other end.
        /// </summary>
        public static PortEnd Open(string name, int waitMs = 5000)
        {
            var path = Path.Combine(Folder, name);
            var until = DateTime.Now.AddMilliseconds(waitMs);
            // Polls every 20 ms. If the link never appears, the open call below fails and an
            // IOException is thrown.
            while (!File.Exists(path) && DateTime.Now < until)
            {
                Thread.Sleep(20);
            }
            // With the Linux flag values these mean read-write, no controlling terminal and
            // non-blocking, so read returns at once when no byte is waiting.
            int d = open(path, 2 | 0x100 | 0x800);
            if (d < 0)
            {
                throw new IOException("Cannot open " + path);
            }
            return new PortEnd(d);
        }

        public void Write(string s)
        {
            Write(Encoding.ASCII.GetBytes(s));
        }

        public void Write(byte[] b)
        {
            write(fd, b, (IntPtr)b.Length);
        }

        /// <summary>
        /// Reads until the terminator (kept) or the timeout; null when nothing came.
        /// </summary>
        public byte[] ReadFrame(byte term, int timeoutMs)
        {
            var got = new List<byte>();
            var one = new byte[1];
            var until = DateTime.Now.AddMilliseconds(timeoutMs);
            while (!stop && DateTime.Now < until)
            {
                // Any result other than 1, including the non-blocking "no data" result, counts as
                // no byte, and the loop sleeps 5 ms.
                if ((long)read(fd, one, (IntPtr)1) == 1)
                {
                    got.Add(one[0]);
                    if (one[0] == term)
                    {
                        return got.ToArray();
                    }
                }
                else
                {
                    Thread.Sleep(5);
                }
            }
            // On timeout or stop, a partial frame without its terminator is still returned.
            return got.Count > 0 ? got.ToArray() : null;
        }

        public string Ask(string cmd, int timeoutMs = 3000)
        {
            Write(cmd);
            var b = ReadFrame((byte)';', timeoutMs);
            return b == null ? null : Encoding.ASCII.GetString(b);
        }

        /// <summary>
        /// Answers every frame received until disposed; a null answer sends nothing.
        /// </summary>
        public PortEnd Answer(byte term, Func<byte[], byte[]> reply)
        {
            answering = new Thread(() =>
            {
                while (!stop)
                {
                    // The short 200 ms read keeps the stop flag checked often, so Dispose can join
                    // quickly.
                    var f = ReadFrame(term, 200);
                    if (f == null)
                    {
                        continue;
                    }
                    lock (frames)
                    {
                        // The frame is logged as a Latin-1 string, terminator included, before the
                        // reply function runs.
                        frames.Add(Bytes.GetString(f));
                    }
                    var r = reply(f);
                    if (r != null)
                    {
                        Write(r);
                    }
                }
            }) { IsBackground = true };
            answering.Start();
            return this;
        }

        public PortEnd Answer(Func<string, string> reply)
        {
            return Answer((byte)';', f =>
            {
                var r = reply(Bytes.GetString(f));
                return r == null ? null : Encoding.ASCII.GetBytes(r);
            });
        }

        public bool Received(string frame, int timeoutMs = 5000)
        {
            // Matches whole frames exactly, so the expected string must include its terminator.
            return Wait(() => { lock (frames) { return frames.Contains(frame); } }, timeoutMs);
        }

        public static bool Wait(Func<bool> done, int timeoutMs = 5000)
        {
            var until = DateTime.Now.AddMilliseconds(timeoutMs);
            // done is tested before any wait, so a condition that is already true returns
            // immediately.
            while (!done())
            {
                if (DateTime.Now > until)
                {
                    return false;
                }
                Thread.Sleep(20);
            }
            return true;
        }

        public void Dispose()
        {
            // Setting stop first ends both the answering loop and any ReadFrame in progress before
            // the descriptor is closed.
            stop = true;
            answering?.Join(1000);
            close(fd);
        }

        [DllImport("libc", SetLastError = true)] private static extern int open(string path, int flags);
        [DllImport("libc")] private static extern int close(int fd);
        [DllImport("libc")] private static extern IntPtr read(int fd, byte[] buf, IntPtr n);
        [DllImport("libc")] private static extern IntPtr write(int fd, byte[] buf, IntPtr n);
    }
}
