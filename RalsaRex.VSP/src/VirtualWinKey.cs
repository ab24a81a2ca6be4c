/*
 * Attaches to a virtual COM port and logs whatever arrives, without answering the sender. Each
 * DataAvailable event reads the port and writes the received bytes as hexadecimal to the console.
 * The handler is detached when Dispose is called explicitly.
 */
using System;
using RalsaRex.RCF;

namespace RalsaRex.VSP
{
    public class VirtualWinKey : IDisposable
    {
        private RalsaRex.RCF.IComPort _port;
        private RalsaRex.RCF.IRadio _radio;

        public VirtualWinKey(RalsaRex.RCF.IComPort vport, RalsaRex.RCF.IRadio radio)
        {
            _port = vport;
            _radio = radio;
            _port.DataAvailable += new EventHandler(_port_DataAvailable);
        }

        #region IDisposable Implementation
        private bool disposed = false;

        public void Dispose()
        {

            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Removes the handler only when called from Dispose, not from the finalizer; errors during
        /// removal are ignored, and repeated calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            Console.WriteLine("DisposeVirtualWinkey: " + disposing.ToString());
            if (!this.disposed)
            {
                if (disposing)
                {
                    try
                    {
                        _port.DataAvailable -= new EventHandler(_port_DataAvailable);
                    }
                    catch { }
                }
                disposed = true;
            }
        }

        ~VirtualWinKey()
        {
            Dispose(false);
        }
        #endregion

        private void _port_DataAvailable(object sender, EventArgs e)
        {
            byte[] b = _port.Read(1000);
            // A null read is skipped, so only actual data is logged.
            processCommand(b);
        }

        void processCommand(byte[] data)
        {
            if (data != null)
            {
                // The whole array is printed, so every byte of the read appears in the log.
                Console.WriteLine(data.ToHexString(data.Length));
            }
        }
    }

}
