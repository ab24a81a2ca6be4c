/*
 * Switches push-to-talk on a serial control line and reports each change, keeping one static keyed
 * state for all ports and pins.
 */
using System;
using System.Threading;

namespace RalsaRex.RCF
{
    public class SerialPortPTT
    {
        public enum PinOutput
        {
            None,
            DTR,
            RTS
        }

        public enum PinInput
        {
            None,
            CTS,
            DSR,
            DCD
        }

        private static volatile bool isPtt;

        public static event EventHandler KeyChanged;

        public static bool IsKeyed => isPtt;

        public static void Key(IComPort port, PinOutput pin, bool ptt, bool reverse = false)
        {
            // Acts only when the requested state differs from the stored one. With pin None it
            // returns before changing the state or raising the event, and reverse inverts the
            // level written.
            if (isPtt != ptt)
            {
                switch (pin)
                {
                    case PinOutput.DTR:
                        isPtt = ptt;
                        port.SetDTR((reverse ? !isPtt : isPtt));
                        break;
                    case PinOutput.RTS:
                        isPtt = ptt;
                        port.SetRTS((reverse ? !isPtt : isPtt));
                        break;
                    default:
                        return;
                }

                if (KeyChanged != null)
                {
                    // The handler runs on the thread pool and receives isPtt as read when it runs,
                    // not as it was when queued.
                    ThreadPool.QueueUserWorkItem(new WaitCallback(obj => KeyChanged?.Invoke(isPtt, EventArgs.Empty)));
                }
            }
        }
    }
}
