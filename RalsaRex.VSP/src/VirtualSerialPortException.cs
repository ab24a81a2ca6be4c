using System;

namespace RalsaRex.VSP
{
    /// <summary>
    /// Thrown by the VirtualComPort constructor when the virtual serial port control cannot be
    /// created. The creation error is kept as InnerException.
    /// </summary>
    public class VirtualSerialPortException : Exception
    {
        /// <summary>
        /// Create new VirtualSerialPort exception
        /// </summary>
        public VirtualSerialPortException()
        {
        }

        /// <summary>
        /// Create new VirtualSerialPort exception
        /// </summary>
        /// <param name="message">message</param>
        public VirtualSerialPortException(string message) : base(message)
        {
        }

        /// <summary>
        /// Create new VirtualSerialPort exception
        /// </summary>
        /// <param name="message">message</param>
        /// <param name="inner">inner exception</param>
        public VirtualSerialPortException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
