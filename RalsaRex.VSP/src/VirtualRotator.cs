/*
 * Emulates a rotator controller on a virtual COM port, translating text commands into calls on an
 * IRotator. Each DataAvailable event reads the port, appends the bytes to a fixed buffer and
 * passes every complete text up to the last terminator to processData. processData splits on ';'
 * and hands each command to processCommand. AI1 replies with the current bearing, AP1 stores a
 * target in gotoBearing, and AM1 moves to that stored target, so AP1 must come before AM1.
 */
using System;
using System.Text;
using RalsaRex.RCF;
using System.Timers;

namespace RalsaRex.VSP
{
    public class VirtualRotator: IDisposable
    {
        /// <summary>
        /// Accumulates bytes across reads until a terminator arrives; inPos is the count of valid
        /// bytes at its start.
        /// </summary>
        private byte[] inBuf = new byte[8192];
        private int inPos;
        private RalsaRex.RCF.IComPort _port;
        private RalsaRex.RCF.IRotator _rot;
        
        public VirtualRotator(RalsaRex.RCF.IComPort vport, RalsaRex.RCF.IRotator rotator)
        {
            _port = vport;
            _rot = rotator;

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
        /// Unsubscribes only on an explicit Dispose, not from the finalizer; errors during removal
        /// are swallowed, and later calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            Console.WriteLine("DisposeVirtualRotator: " + disposing.ToString());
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

        ~VirtualRotator()
        {
            Dispose(false);
        }      
        #endregion
        
        private void _port_DataAvailable(object sender, EventArgs e)
        {
            byte[] b = _port.Read(1000);

            if (b != null)
            {
                // If the new bytes would not fit, any unterminated data already buffered is
                // discarded.
                if (inPos + b.Length > inBuf.Length)
                    inPos = 0;
                // A read longer than the buffer keeps only its last 8192 bytes, e.g. 9000 bytes
                // copy from offset 808.
                int count = Math.Min(b.Length, inBuf.Length);
                Buffer.BlockCopy(b, b.Length - count, inBuf, inPos, count);
                inPos += count;
                if (inPos == 0)
                    return;
                // Searches backward for ';' first, falling back to '\n' and then '\r', so the cut
                // is made at the last terminator found.
                int last = Array.LastIndexOf<byte>(inBuf, Convert.ToByte(';'), inPos - 1, inPos);
                if (last < 0)
                    last = Array.LastIndexOf<byte>(inBuf, Convert.ToByte('\n'), inPos - 1, inPos);
                if (last < 0)
                    last = Array.LastIndexOf<byte>(inBuf, Convert.ToByte('\r'), inPos - 1, inPos);
                if (last >= 0)
                {
                    string data = Encoding.UTF8.GetString(inBuf, 0, last + 1); 
                    inBuf.ShiftDown(last + 1, inPos - (last + 1));
                    // inPos becomes the length of the tail after the terminator, e.g. 10 bytes
                    // with ';' at index 6 leave 3.
                    inPos = inPos - (last + 1);
                    processData(data);
                }
            }
        }

        void processData(string data)
        {
            // The last element is the text after the final ';' and is skipped; data ending in a
            // line break with no ';' yields no commands.
            string[] commands = data.Split(new char[] { ';' });
            for (int i = 0; i < commands.Length; i++)
            {
                if (i != commands.Length - 1)
                {
                    processCommand(commands[i]);
                }
            }
        }

        void processCommand(string cmd)
        {
            if (cmd.StartsWith("AI1"))
                _port.Send(_rot.RotatorState().GetBearing().ToString().PadLeft(3, '0') + ";");
            else if (cmd.StartsWith("AM1"))
                _rot.SetBearing(gotoBearing.ToString());
            else if (cmd.StartsWith("AP1") && cmd.Length > 5)
            {
                // Characters 3 to 5 hold the bearing, e.g. "AP1090" gives 90; a seventh character
                // also starts the move at once.
                int brg = Extensions.ToInt(cmd.Substring(3, 3));
                gotoBearing = brg;
                if (cmd.Length > 6)
                if (cmd[6] != ';')
                    _rot.SetBearing(gotoBearing.ToString());
            }
        }

        /// <summary>
        /// Target from the last AP1 command, used by AM1; 0 until an AP1 arrives.
        /// </summary>
        int gotoBearing;
    }
}
