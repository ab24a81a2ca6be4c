/*
 * Carries an NAudio Complex array to event handlers as the Result.
 */
using System;
using NAudio.Dsp;

namespace RalsaRex.VoIP
{
    public class FftEventArgs : EventArgs
    {
        public FftEventArgs(Complex[] result)
        {
            Result = result;
        }

        public Complex[] Result { get; private set; }
    }
}
