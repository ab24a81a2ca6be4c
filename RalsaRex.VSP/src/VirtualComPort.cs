/*
 * Wraps an ActiveX virtual serial port control as an IComPort, so callers can use a
 * software-created COM port like a physical one. Open attaches to a port name already listed by
 * SerialPortExtras, or else creates a new virtual port, then subscribes to the control's events;
 * Close unsubscribes them and disposes the control. Received-data and pin-change events from the
 * control are raised again as DataAvailable, CTS_Changed and DSR_Changed, with pin changes held
 * back for about one second after opening. Send, Read, DiscardBuffers and the pin setters check
 * the volatile _isOpen flag and catch control exceptions, reporting failure as false or null.
 */
using RalsaRex.RCF;
using System;
using System.Collections.Generic;
using System.Runtime.Remoting.Lifetime;
using System.Text;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.IO.Ports;

namespace RalsaRex.VSP
{
    public partial class VirtualComPort : System.Windows.Forms.UserControl, IComPort
    {
        
        /// <summary>
        /// Start of the one-second settling window used by the DTR and RTS handlers; it is set by
        /// Open and reset by every OnOpenClose event.
        /// </summary>
        private DateTime portOpenedAt = DateTime.MinValue;

        /// <summary>
        /// throws VirtualSerialPortException if VSP drivers are not installed
        /// </summary>
        public VirtualComPort()
        {
            // Any exception while creating the ActiveX control is rethrown as
            // VirtualSerialPortException, with the original kept as the inner exception.
            try
            {
                this.InitializeComponent();
            }
            catch (Exception ex)                  
            {
                throw new VirtualSerialPortException("Run RCForb installer and make sure to check 'Virtual Serial Port Support' to re-install VSP Drivers.", ex);
            }
        }

        private void _axcom_OnRxChar(object sender, AxVSPortLib._IVSPortAxEvents_OnRxCharEvent e)
        {
            if (this.DataAvailable != null)
            {
                // The sender argument carries the control's reported byte count, boxed, rather
                // than this object.
                DataAvailable(e.count, EventArgs.Empty);
            }
        }

        public string DisplayName()
        {
            return displayName;
        }

        public void DisplayName(string s)
        {
            displayName = s;
        }

        public string Tag()
        {
            return tag;
        }
        
        public void Tag(string d)
        {
            tag = d;
        }

        public bool IsVirtualPort()
        {
            return true;
        }

        public bool IsOpen()
        {
            return _isOpen;
        }

        public bool IsDataAvailable()
        {
            // Counts bytes that the control has received and not yet read; a non-zero result means
            // a Read call can return data without waiting.
            return this.axVSPortAx1.InCount > 0;
        }

        public Exception GetLastException()
        {
            // Always null, because the methods below handle failures by catching exceptions and
            // returning false or null.
            return null;
        }

        public event EventHandler DataAvailable;

        public event EventHandler CTS_Changed;

        public event EventHandler DSR_Changed;

        public event EventHandler DCD_Changed;

        /// <summary>
        /// Both overloads do nothing, so handshake, parity, data bits, stop bits and the
        /// discardNull flag have no effect on the virtual port.
        /// </summary>
        public void SetupComport(Handshake hand, Parity par, int dbits, StopBits sbits)
        {
            // nothing we need to do here
        }

        public void SetupComport(Handshake hand, Parity par, int dbits, StopBits sbits, bool discardNull)
        {
            // nothing we need to do here
        }

        public string EnumPorts()
        {
            return this.axVSPortAx1.EnumVirtualPort(this.axVSPortAx1.CountVirtualPort);
        }

        /// <summary>
        /// NoOptimization stops the JIT from optimizing this method.
        /// HandleProcessCorruptedStateExceptions lets its catch blocks on .NET Framework receive
        /// corrupted-state exceptions raised by the COM control.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoOptimization)]
        [HandleProcessCorruptedStateExceptions]
        public bool Open(string port, int baud, out Exception ex)
        {
            ex = null;
            bool ret = false;

            bool isKnownPort = false;

            // The whole list is scanned even after a match; a match means the port name already
            // exists, so it is attached to rather than created.
            foreach (var p in SerialPortExtras.OrderedPortNames())
            {
                if (p == port) 
                {
                    isKnownPort = true;
                }
            }

            if (isKnownPort) 
            {
                try
                {
                    ret = this.axVSPortAx1.Attach(port);
                }
                catch (Exception exception)
                {
                    ex = exception;
                    ret = false;
                }

                // A failed attach returns at once and does not fall back to CreatePort. A generic
                // exception is supplied when the control returned false without throwing.
                if (ret == false)
                {
                    if (ex == null)
                    {
                        ex = new Exception("Failed to Attach to existing com port.");
                    }
                    return false;
                }
            }

            // This is reached with ret false only when the name was not in the known list, because
            // a known port has either attached or already returned.
            if (ret == false)
            {
                try
                {
                    ret = this.axVSPortAx1.CreatePort(port);
                }
                catch (Exception exception)
                {
                    ex = exception;
                    ret = false;
                }

                if (ret == false)
                {
                    if (ex == null)
                    {
                        ex = new Exception("Failed to Create new virtual serial port.");
                    }
                    return false;
                }
            }

            this._isOpen = ret;

            if (_isOpen)
            {
                // DeleteOnExit is set on the control so the port is removed when the control ends.
                // The open time and gate are reset before the handlers are attached, so the first
                // pin events fall inside the settling window.
                this.axVSPortAx1.DeleteOnExit = true;
                this.portOpenedAt = DateTime.Now;
                this.allowInputPinEvents = false;

                this.axVSPortAx1.OnOpenClose += new AxVSPortLib._IVSPortAxEvents_OnOpenCloseEventHandler(_axcom_OnOpenClose);
                this.axVSPortAx1.OnRxChar += new AxVSPortLib._IVSPortAxEvents_OnRxCharEventHandler(_axcom_OnRxChar);
                this.axVSPortAx1.OnRTS += new AxVSPortLib._IVSPortAxEvents_OnRTSEventHandler(_axcom_OnRTS);
                this.axVSPortAx1.OnDTR += new AxVSPortLib._IVSPortAxEvents_OnDTREventHandler(_axcom_OnDTR);                
            }

            return ret;
        }

        private void _axcom_OnOpenClose(object sender, AxVSPortLib._IVSPortAxEvents_OnOpenCloseEvent e)
        {
            // Each open or close by the other side of the port closes the gate again and restarts
            // the one-second window.
            this.allowInputPinEvents = false;
            this.portOpenedAt = DateTime.Now;
        }

        private void _axcom_OnDTR(object sender, AxVSPortLib._IVSPortAxEvents_OnDTREvent e)
        {
            // The value is always stored, so GetDSR reflects it even while events are suppressed.
            // Example: open at 0 s, DTR changes at 0.4 s and raises no event; a change at 1.5 s
            // opens the gate and raises DSR_Changed, and every later change raises it at once.
            this._dtr = e.dtr;
            if (!allowInputPinEvents)
            {
                // discount any initial settling of signals, we begin them the event handlers are in place.
                if ((DateTime.Now - portOpenedAt).TotalSeconds > 1.0)
                {
                    this.allowInputPinEvents = true;

                    if (this.DSR_Changed != null)
                    {
                        DSR_Changed(e.dtr, EventArgs.Empty);
                    }
                }
            }
            else
            {
                if (this.DSR_Changed != null)
                {
                    DSR_Changed(e.dtr, EventArgs.Empty);
                }
            }
        }

        private void _axcom_OnRTS(object sender, AxVSPortLib._IVSPortAxEvents_OnRTSEvent e)
        {
            // Same gating as the DTR handler, but the control's RTS value is reported as CTS. The
            // gate is one flag shared with DTR, so a late change on either line enables events for
            // both.
            this._rts = e.rts;
            if (!allowInputPinEvents)
            {
                // discount any initial settling of signals, we begin them the event handlers are in place.
                if ((DateTime.Now - portOpenedAt).TotalSeconds > 1.0)
                {
                    this.allowInputPinEvents = true;

                    if (this.CTS_Changed != null)
                    {
                        CTS_Changed(e.rts, EventArgs.Empty);
                    }
                }
            }
            else 
            {
                if (this.CTS_Changed != null)
                {
                    CTS_Changed(e.rts, EventArgs.Empty);
                }
            }
        }

        public void Close()
        {
            if (_isOpen)
            {
                // The flag is cleared first so the guarded methods stop using the control before
                // it is disposed.
                _isOpen = false;
                
                try {
                    this.axVSPortAx1.OnOpenClose -= new AxVSPortLib._IVSPortAxEvents_OnOpenCloseEventHandler(_axcom_OnOpenClose);
                } catch (Exception) { }
                try {
                    this.axVSPortAx1.OnRxChar -= new AxVSPortLib._IVSPortAxEvents_OnRxCharEventHandler(_axcom_OnRxChar);
                } catch (Exception) { }
                try {
                    this.axVSPortAx1.OnRTS -= new AxVSPortLib._IVSPortAxEvents_OnRTSEventHandler(_axcom_OnRTS);
                } catch (Exception) { }
                try {
                    this.axVSPortAx1.OnDTR -= new AxVSPortLib._IVSPortAxEvents_OnDTREventHandler(_axcom_OnDTR);
                } catch (Exception) { }
                
                // The control is set to null even if Dispose throws. After Close, VPORT returns
                // null, and Open cannot be used again on this instance.
                try {
                    this.axVSPortAx1.Dispose();
                    this.axVSPortAx1 = null;
                } catch (Exception) {
                    this.axVSPortAx1 = null;
                }
            }
        }

        public bool GetCTS()
        {
            // Reports the last RTS value received from the control as CTS; DSR likewise comes from
            // the DTR value, and DCD is always false.
            return _rts;
        }

        public bool GetDSR()
        {
            return _dtr;
        }

        public bool GetDCD()
        {
            return false;
        }

        public void SetDTR(bool state)
        {
            try
            {
                if (_isOpen)
                {
                    // Local DTR is driven as the control's DSR, and in SetRTS local RTS is driven
                    // as its CTS. Both calls do nothing while the port is closed.
                    this.axVSPortAx1.SetDSR(state);
                }
            }
            catch (Exception) {}
        }

        public void SetRTS(bool state)
        {
            try
            {
                if (_isOpen)
                {
                    this.axVSPortAx1.SetCTS(state);
                }
            } catch (Exception) { }
        }

        public bool Send(string data)
        {
            try
            {
                int sent = -1;
                if (_isOpen)
                {
                    sent = this.axVSPortAx1.WriteStr(data);
                }

                // Success means the control reported more than zero bytes written; a closed port
                // keeps -1 and gives false.
                return sent > 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool Send(byte[] data)
        {
            try
            {
                int sent = -1;
                if (_isOpen)
                {
                    sent = this.axVSPortAx1.WriteArray(data);
                }

                return sent > 0;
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
                if (_isOpen)
                {
                    // Errors are ignored, and nothing is done when the port is closed.
                    this.axVSPortAx1.PurgeQueue();
                }
            }
            catch (Exception) {}
        }

        public string Read()
        {
            try
            {
                return (_isOpen) ? this.axVSPortAx1.ReadStr() : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public string Read(char to, int timeout)
        {
            // The char is cast to a byte, so only its low 8 bits are matched. The bytes before the
            // terminator are decoded as UTF-8.
            byte[] data = Read((byte)to, timeout);
            if (data != null)
            {
                return System.Text.Encoding.UTF8.GetString(data);
            }

            return null;
        }

        // return exactly as much data as is ready now. If any
        public byte[] Read(int timeout)
        {
            byte[] data = null;
            if (_isOpen)
            {
                DateTime start = DateTime.Now;

                try
                {
                    // Polls every 10 ms until at least one byte arrives or the timeout passes; a
                    // timeout of zero or less skips waiting. Example: with timeout 50 and no data,
                    // about five polls occur before returning null.
                    while (this.axVSPortAx1.InCount < 1 && timeout > 0)
                    {
                        if ((DateTime.Now - start).TotalMilliseconds > timeout)
                        {
                            break;
                        }

                        Thread.Sleep(10);
                    }

                    if (this.axVSPortAx1.InCount > 0)
                    {
                        // Takes every byte waiting at this moment, which may be more than one
                        // message.
                        data = this.axVSPortAx1.ReadArray(this.axVSPortAx1.InCount) as byte[];
                    }
                }
                catch (Exception)
                {
                    data = null;
                }
            }
            return data;
        }

        // return as many requested have been received
        public byte[] Read(int count, int timeout)
        {
            if (_isOpen)
            {
                DateTime start = DateTime.Now;

                try
                {
                    // Waits until count bytes are queued or the timeout passes. If too few arrive,
                    // any partial data is returned instead, and null only when nothing has
                    // arrived.
                    while ((DateTime.Now - start).TotalMilliseconds <= timeout && this.axVSPortAx1.InCount < count && timeout > 0)
                    {
                        Thread.Sleep(10);
                    }

                    if (this.axVSPortAx1.InCount >= count)
                    {
                        return this.axVSPortAx1.ReadArray(count) as byte[];
                    }
                    else if (this.axVSPortAx1.InCount > 0)
                    {
                        return this.axVSPortAx1.ReadArray(this.axVSPortAx1.InCount) as byte[];
                    }
                    else
                    {
                        return null;
                    }
                }
                catch (Exception)
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Reads one byte at a time until the terminator byte is seen. The terminator is consumed
        /// but not returned.
        /// </summary>
        public byte[] Read(byte to, int timeout)
        {
            if (_isOpen)
            {
                DateTime start = DateTime.Now;
                byte b = 0xFF;
                int count = 1;
                int ret;
                List<byte> accumlated = new List<byte>();
                
                const int delay = 10;

                bool looping = true;
                while (looping)
                {
                    try
                    {
                        ret = -1;
                        if (this.axVSPortAx1.InCount > 0)
                        {
                            ret = this.axVSPortAx1.Read(out b, ref count);
                        }
                    }
                    catch (Exception)
                    {
                        ret = -1;
                        looping = false;
                        break;
                    }

                    if (ret > 0)
                    {
                        if (b == to)
                        {
                            looping = false;
                            break;
                        }
                        else
                        {
                            accumlated.Add(b);
                        }
                    }
                    else
                    {
                        // The timeout runs from the call's start, but it is checked only when a
                        // poll yields no byte, so steady incoming data keeps the loop running past
                        // it.
                        if ((DateTime.Now - start).TotalMilliseconds > timeout)
                        {
                            // timed out
                            looping = false;
                            break;
                        }

                        Thread.Sleep(delay);
                    }
                }

                // Null is returned when nothing accumulated, including when the terminator is the
                // first byte read or a control exception ends the loop before any byte is stored.
                if (accumlated.Count > 0)
                {
                    return accumlated.ToArray();
                }
            }
            return null;
        }

        /// <summary>
        /// Exposes the underlying control directly; it is null after Close.
        /// </summary>
        public AxVSPortLib.AxVSPortAx VPORT { get { return axVSPortAx1; } }
    }
}
