// Stands in for AxVSPortLib, the ActiveX interop of the virtual serial port driver. Each port made
// here is a pseudo-terminal whose other end is linked under the port's name (e.g. COM5) in the
// ports folder ($RCFORB_PORTS_DIR, else $HOME/.rcforb/ports), so other programs open it like a
// serial port. A pseudo-terminal carries no modem lines: OnRTS/OnDTR are never raised and
// SetCTS/SetDSR only keep the level.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace AxVSPortLib
{
    public class AxVSPortAx : Control, ISupportInitialize
    {
        private static readonly List<string> created = new List<string>();
        private readonly Queue<byte> rx = new Queue<byte>();
        private int fd = -1;
        private string link;
        private Thread reader;
        private volatile bool stopping;

        public event _IVSPortAxEvents_OnOpenCloseEventHandler OnOpenClose;
        public event _IVSPortAxEvents_OnRxCharEventHandler OnRxChar;
        public event _IVSPortAxEvents_OnRTSEventHandler OnRTS;
        public event _IVSPortAxEvents_OnDTREventHandler OnDTR;

        /// <summary>
        /// OcxState is only stored here and nothing reads it, whereas an AxHost applies its
        /// OcxState to the ActiveX control it wraps.
        /// </summary>
        public AxHost.State OcxState { get; set; }

        public bool DeleteOnExit { get; set; }

        public bool CTS { get; private set; }

        public bool DSR { get; private set; }

        public static string PortsFolder
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("RCFORB_PORTS_DIR");
                if (string.IsNullOrEmpty(dir))
                {
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".rcforb", "ports");
                }
                return dir;
            }
        }

        /// <summary>
        /// BeginInit and EndInit do nothing here because the class derives from Control, not
        /// AxHost; in an AxHost these calls bracket the ActiveX control's initialization.
        /// </summary>
        void ISupportInitialize.BeginInit()
        {
        }

        void ISupportInitialize.EndInit()
        {
        }

        public int CountVirtualPort
        {
            get { lock (created) { return created.Count; } }
        }

        /// <summary>
        /// The name of the n-th port made by this process, counting from 1.
        /// </summary>
        public string EnumVirtualPort(int n)
        {
            lock (created)
            {
                return (n > 0 && n <= created.Count) ? created[n - 1] : "";
            }
        }

        /// <summary>
        /// Makes a pseudo-terminal and links its other end as PortsFolder/name.
        /// </summary>
        public bool CreatePort(string name)
        {
            int m = posix_openpt(O_RDWR | O_NOCTTY);
            var path = new byte[256];
            if (m < 0 || grantpt(m) != 0 || unlockpt(m) != 0 || ptsname_r(m, path, (IntPtr)path.Length) != 0)
            {
                if (m >= 0) close(m);
                throw new IOException("Cannot create a pseudo-terminal, errno " + Marshal.GetLastWin32Error());
            }
            var slave = Encoding.ASCII.GetString(path, 0, Array.IndexOf(path, (byte)0));
            // The other end starts raw, as a serial line would, and keeps these settings when reopened.
            int s = open(slave, O_RDWR | O_NOCTTY);
            MakeRaw(s);
            close(s);
            Directory.CreateDirectory(PortsFolder);
            var l = Path.Combine(PortsFolder, name);
            unlink(l);
            if (symlink(slave, l) != 0)
            {
                close(m);
                throw new IOException("Cannot link " + l + ", errno " + Marshal.GetLastWin32Error());
            }
            link = l;
            lock (created) { created.Add(name); }
            AppDomain.CurrentDomain.ProcessExit += (s2, e2) => { if (DeleteOnExit && link != null) unlink(link); };
            Start(m);
            return true;
        }

        /// <summary>
        /// Uses an existing port directly: a link in the ports folder or a device under /dev.
        /// </summary>
        public bool Attach(string name)
        {
            var p = Path.Combine(PortsFolder, name);
            if (!File.Exists(p)) p = "/dev/" + name;
            int d = open(p, O_RDWR | O_NOCTTY);
            if (d < 0) return false;
            MakeRaw(d);
            Start(d);
            return true;
        }

        private void Start(int d)
        {
            fcntl(d, F_SETFL, fcntl(d, F_GETFL, 0) | O_NONBLOCK);
            fd = d;
            reader = new Thread(ReadLoop) { IsBackground = true, Name = "VSPort " + Name };
            reader.Start();
        }

        /// <summary>
        /// Queues what the other end writes and raises OnRxChar with the queued count. A hang-up
        /// means no program has the other end open; its change raises OnOpenClose.
        /// </summary>
        private void ReadLoop()
        {
            var buf = new byte[4096];
            var pfd = new PollFd[1];
            bool peer = false;
            while (!stopping)
            {
                pfd[0].fd = fd;
                pfd[0].events = POLLIN;
                pfd[0].revents = 0;
                int n = poll(pfd, 1, 100);
                bool hup = n > 0 && (pfd[0].revents & POLLHUP) != 0;
                if (hup == peer)
                {
                    peer = !hup;
                    OnOpenClose?.Invoke(this, new _IVSPortAxEvents_OnOpenCloseEvent(peer));
                }
                if (n > 0 && (pfd[0].revents & POLLIN) != 0)
                {
                    long r = (long)read(fd, buf, (IntPtr)buf.Length);
                    if (r > 0)
                    {
                        int count;
                        lock (rx)
                        {
                            for (int i = 0; i < r; i++) rx.Enqueue(buf[i]);
                            count = rx.Count;
                        }
                        OnRxChar?.Invoke(this, new _IVSPortAxEvents_OnRxCharEvent(count));
                        continue;
                    }
                }
                if (hup) Thread.Sleep(50);
            }
        }

        public int InCount
        {
            get { lock (rx) { return rx.Count; } }
        }

        public object ReadArray(int count)
        {
            lock (rx)
            {
                var b = new byte[Math.Min(count, rx.Count)];
                for (int i = 0; i < b.Length; i++) b[i] = rx.Dequeue();
                return b;
            }
        }

        public string ReadStr()
        {
            return Encoding.UTF8.GetString((byte[])ReadArray(int.MaxValue));
        }

        /// <summary>
        /// Takes one byte; returns how many were taken (0 or 1) and leaves that in count.
        /// </summary>
        public int Read(out byte b, ref int count)
        {
            lock (rx)
            {
                b = 0;
                count = rx.Count > 0 ? 1 : 0;
                if (count > 0) b = rx.Dequeue();
                return count;
            }
        }

        public int WriteStr(string s)
        {
            return WriteArray(Encoding.UTF8.GetBytes(s));
        }

        /// <summary>
        /// Returns the bytes written. Like a serial line with nobody listening, what the other
        /// end's buffer cannot take is lost.
        /// </summary>
        public int WriteArray(byte[] data)
        {
            if (fd < 0) return -1;
            int done = 0;
            while (done < data.Length)
            {
                var part = new byte[data.Length - done];
                Buffer.BlockCopy(data, done, part, 0, part.Length);
                long r = (long)write(fd, part, (IntPtr)part.Length);
                if (r <= 0) break;
                done += (int)r;
            }
            return done;
        }

        public void PurgeQueue()
        {
            lock (rx) { rx.Clear(); }
            if (fd >= 0) tcflush(fd, TCIOFLUSH);
        }

        public void SetCTS(bool on)
        {
            CTS = on;
        }

        public void SetDSR(bool on)
        {
            DSR = on;
        }

        protected override void Dispose(bool disposing)
        {
            stopping = true;
            if (reader != null && reader != Thread.CurrentThread) reader.Join(1000);
            if (fd >= 0) close(fd);
            fd = -1;
            if (link != null)
            {
                unlink(link);
                lock (created) { created.Remove(Path.GetFileName(link)); }
                link = null;
            }
            base.Dispose(disposing);
        }

        private static void MakeRaw(int d)
        {
            var t = new byte[256];
            if (d >= 0 && tcgetattr(d, t) == 0)
            {
                cfmakeraw(t);
                tcsetattr(d, 0, t);
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct PollFd
        {
            public int fd;
            public short events;
            public short revents;
        }

        private const int O_RDWR = 2, O_NOCTTY = 0x100, O_NONBLOCK = 0x800, F_GETFL = 3, F_SETFL = 4, TCIOFLUSH = 2;
        private const short POLLIN = 1, POLLHUP = 0x10;

        [DllImport("libc", SetLastError = true)] private static extern int posix_openpt(int flags);
        [DllImport("libc", SetLastError = true)] private static extern int grantpt(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int unlockpt(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int ptsname_r(int fd, byte[] buf, IntPtr len);
        [DllImport("libc", SetLastError = true)] private static extern int open(string path, int flags);
        [DllImport("libc", SetLastError = true)] private static extern int close(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int fcntl(int fd, int cmd, int arg);
        [DllImport("libc", SetLastError = true)] private static extern int poll([In, Out] PollFd[] fds, uint n, int timeout);
        [DllImport("libc", SetLastError = true)] private static extern IntPtr read(int fd, byte[] buf, IntPtr n);
        [DllImport("libc", SetLastError = true)] private static extern IntPtr write(int fd, byte[] buf, IntPtr n);
        [DllImport("libc", SetLastError = true)] private static extern int tcgetattr(int fd, byte[] t);
        [DllImport("libc", SetLastError = true)] private static extern int tcsetattr(int fd, int when, byte[] t);
        [DllImport("libc")] private static extern void cfmakeraw(byte[] t);
        [DllImport("libc", SetLastError = true)] private static extern int tcflush(int fd, int what);
        [DllImport("libc", SetLastError = true)] private static extern int symlink(string target, string path);
        [DllImport("libc", SetLastError = true)] private static extern int unlink(string path);
    }

    public class _IVSPortAxEvents_OnOpenCloseEvent
    {
        public bool opened;

        public _IVSPortAxEvents_OnOpenCloseEvent(bool opened)
        {
            this.opened = opened;
        }
    }

    public class _IVSPortAxEvents_OnRxCharEvent
    {
        public int count;

        public _IVSPortAxEvents_OnRxCharEvent(int count)
        {
            this.count = count;
        }
    }

    public class _IVSPortAxEvents_OnRTSEvent
    {
        public bool rts;

        public _IVSPortAxEvents_OnRTSEvent(bool rts)
        {
            this.rts = rts;
        }
    }

    public class _IVSPortAxEvents_OnDTREvent
    {
        public bool dtr;

        public _IVSPortAxEvents_OnDTREvent(bool dtr)
        {
            this.dtr = dtr;
        }
    }

    public delegate void _IVSPortAxEvents_OnOpenCloseEventHandler(object sender, _IVSPortAxEvents_OnOpenCloseEvent e);
    public delegate void _IVSPortAxEvents_OnRxCharEventHandler(object sender, _IVSPortAxEvents_OnRxCharEvent e);
    public delegate void _IVSPortAxEvents_OnRTSEventHandler(object sender, _IVSPortAxEvents_OnRTSEvent e);
    public delegate void _IVSPortAxEvents_OnDTREventHandler(object sender, _IVSPortAxEvents_OnDTREvent e);
}
