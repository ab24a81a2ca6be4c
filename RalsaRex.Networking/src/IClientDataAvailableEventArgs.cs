/*
 * Carries one received block to event handlers: the sending endpoint, the buffer and how many of
 * its bytes are valid, plus a flag a handler sets to mark the data consumed. BufferToString
 * decodes the valid bytes as UTF-8.
 */
using System;
using System.Net;
using System.Text;

namespace RalsaRex.Networking
{
    public class IClientDataAvailableEventArgs : EventArgs
    {
        public IPEndPoint Sender { get; private set; }
        public byte[] Buffer { get; private set; }
        public int Length { get; private set; }
        public bool IsHandled { get; set; }
        public IClientDataAvailableEventArgs()
        {
            IsHandled = false;
        }

        public string BufferToString(bool returnNullOnFailure = false)
        {
            var decoded = "";
            try
            {
                // A length of 0 or 1 is never decoded and returns the empty string.
                if (Length > 1)
                {
                    // A leading 255 byte is skipped, so Length 5 decodes only bytes 1 to 4.
                    if (Buffer[0] == 255)
                        decoded = Encoding.UTF8.GetString(Buffer, 1, Length - 1);
                    else
                        decoded = Encoding.UTF8.GetString(Buffer, 0, Length);
                }
            }
            catch (Exception)
            {
                // On failure, such as Length exceeding the buffer, the result stays empty unless
                // null was requested.
                if (returnNullOnFailure)
                    decoded = null;
            }
            return decoded;
        }
        public IClientDataAvailableEventArgs(IPEndPoint s, byte[] b, int l)
        {
            Sender = s;
            Buffer = b;
            Length = l;
        }
    }
}
