using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text;
using System.Threading;

namespace RalsaRex.RCF
{
    /// <summary>
    /// A real serial port over System.IO.Ports.SerialPort. A watcher thread raises DataAvailable
    /// (sender: bytes waiting) while received data waits and the pin events (sender: the new level
    /// as bool) when CTS, DSR or DCD change; Mono's SerialPort raises no events of its own.
    /// </summary>
    public class ComPort : IComPort, IDisposable
    {
        private readonly SerialPort _port = new SerialPort();
        private Thread _watcher;
        private volatile bool _watching;

        public event EventHandler DataAvailable;
        public event EventHandler CTS_Changed;
        public event EventHandler DSR_Changed;
        public event EventHandler DCD_Changed;

        public bool Open(string port, int baud, out Exception ex)
        {
            ex = null;
            try
            {
                Close();
                _port.PortName = port;
                _port.BaudRate = baud;
                _port.Open();
                _watching = true;
                _watcher = new Thread(Watch) { IsBackground = true, Name = "ComPort " + port };
                _watcher.Start();
                return true;
            }
            catch (Exception e)
            {
                ex = e;
                return false;
            }
        }

        public void Close()
        {
            _watching = false;
            if (_watcher != null && _watcher != Thread.CurrentThread)
                _watcher.Join(1000);
            _watcher = null;
            try
            {
                if (_port.IsOpen)
                    _port.Close();
            }
            catch (Exception) { }
        }

        public void Dispose()
        {
            Close();
            _port.Dispose();
        }

        private void Watch()
        {
            bool cts = GetCTS(), dsr = GetDSR(), dcd = GetDCD();
            while (_watching)
            {
                try
                {
                    int n = _port.BytesToRead;
                    if (n > 0)
                        DataAvailable?.Invoke(n, EventArgs.Empty);
                    bool c = GetCTS(), d = GetDSR(), cd = GetDCD();
                    if (c != cts)
                        CTS_Changed?.Invoke(cts = c, EventArgs.Empty);
                    if (d != dsr)
                        DSR_Changed?.Invoke(dsr = d, EventArgs.Empty);
                    if (cd != dcd)
                        DCD_Changed?.Invoke(dcd = cd, EventArgs.Empty);
                }
                catch (Exception) { }
                Thread.Sleep(5);
            }
        }

        public bool IsOpen()
        {
            return _port.IsOpen;
        }

        public bool IsVirtualPort()
        {
            return false;
        }

        public bool IsDataAvailable()
        {
            try
            {
                return _port.IsOpen && _port.BytesToRead > 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void SetupComport(Handshake hand, Parity par, int dbits, StopBits sbits)
        {
            SetupComport(hand, par, dbits, sbits, false);
        }

        public void SetupComport(Handshake hand, Parity par, int dbits, StopBits sbits, bool discardNull)
        {
            _port.Handshake = hand;
            _port.Parity = par;
            _port.DataBits = dbits;
            _port.StopBits = sbits;
            _port.DiscardNull = discardNull;
        }

        public bool GetCTS()
        {
            try { return _port.IsOpen && _port.CtsHolding; } catch (Exception) { return false; }
        }

        public bool GetDSR()
        {
            try { return _port.IsOpen && _port.DsrHolding; } catch (Exception) { return false; }
        }

        public bool GetDCD()
        {
            try { return _port.IsOpen && _port.CDHolding; } catch (Exception) { return false; }
        }

        public void SetDTR(bool state)
        {
            try { _port.DtrEnable = state; } catch (Exception) { }
        }

        public void SetRTS(bool state)
        {
            try { _port.RtsEnable = state; } catch (Exception) { }
        }

        /// <summary>
        /// Text goes out as single bytes (Latin-1), as the CAT protocols expect.
        /// </summary>
        public bool Send(string data)
        {
            return Send(Encoding.GetEncoding(28591).GetBytes(data));
        }

        public bool Send(byte[] data)
        {
            try
            {
                if (!_port.IsOpen || data.Length == 0)
                    return false;
                _port.Write(data, 0, data.Length);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void DiscardBuffers()
        {
            try
            {
                _port.DiscardInBuffer();
                _port.DiscardOutBuffer();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Drains everything waiting; null when closed or on error.
        /// </summary>
        public string Read()
        {
            byte[] data = Read(0);
            return data == null ? (_port.IsOpen ? "" : null) : Encoding.GetEncoding(28591).GetString(data);
        }

        /// <summary>
        /// Reads up to the terminator, which is dropped; null when nothing came before it or the
        /// timeout.
        /// </summary>
        public string Read(char to, int timeout)
        {
            byte[] data = Read((byte)to, timeout);
            return data == null ? null : Encoding.GetEncoding(28591).GetString(data);
        }

        /// <summary>
        /// Waits up to timeout for any data and returns all that is waiting, or null.
        /// </summary>
        public byte[] Read(int timeout)
        {
            return ReadWaiting(1, int.MaxValue, timeout);
        }

        /// <summary>
        /// Waits up to timeout for count bytes; returns fewer if fewer came, or null for none.
        /// </summary>
        public byte[] Read(int count, int timeout)
        {
            return ReadWaiting(count, count, timeout);
        }

        private byte[] ReadWaiting(int wait, int max, int timeout)
        {
            try
            {
                DateTime start = DateTime.Now;
                while (_port.IsOpen && _port.BytesToRead < wait && (DateTime.Now - start).TotalMilliseconds < timeout)
                    Thread.Sleep(5);
                int n = _port.IsOpen ? Math.Min(max, _port.BytesToRead) : 0;
                if (n < 1)
                    return null;
                byte[] data = new byte[n];
                n = _port.Read(data, 0, n);
                Array.Resize(ref data, n);
                return data;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Reads up to the terminator, which is consumed but not returned. On timeout the bytes
        /// gathered so far are returned; none gives null.
        /// </summary>
        public byte[] Read(byte to, int timeout)
        {
            List<byte> got = new List<byte>();
            DateTime start = DateTime.Now;
            try
            {
                while (_port.IsOpen)
                {
                    if (_port.BytesToRead > 0)
                    {
                        int b = _port.ReadByte();
                        if (b < 0 || b == to)
                            break;
                        got.Add((byte)b);
                    }
                    else if ((DateTime.Now - start).TotalMilliseconds > timeout)
                        break;
                    else
                        Thread.Sleep(5);
                }
            }
            catch (Exception) { }
            return got.Count > 0 ? got.ToArray() : null;
        }
    }
}
