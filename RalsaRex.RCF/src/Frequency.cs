/*
 * Converts frequencies between GHz, MHz, kHz and Hz by first scaling the input to Hz, then scaling
 * and rounding it to the target unit. The string overloads parse the input, run the double
 * conversion and format the result. Auto guesses the input unit from the number's size.
 */
using System;
using System.Linq;

namespace RalsaRex.RCF
{
    public class Frequency
    {
        // conversions
        public enum FreqFormat
        {
            Auto,
            GHz,
            MHz,
            kHz,
            Hz,
        }
        public static string Convert(string freqIn, FreqFormat to)
        {
            return Convert(freqIn, FreqFormat.Auto, to);
        }

        public static string Convert(string freqIn, FreqFormat from, FreqFormat to)
        {
            return Convert(freqIn.ToDouble(), from, to).ToString();
        }

        public static double Convert(double freqIn, FreqFormat to)
        {
            return Convert(freqIn, FreqFormat.Auto, to);
        }

        public static double Convert(double freqIn, FreqFormat from, FreqFormat to)
        {
            switch (from)
            {
                case FreqFormat.Auto:
                    // Auto picks the unit by size: under 30 is taken as GHz, under 500 as MHz,
                    // under 500000 as kHz, and anything larger as Hz already. So 14.074 becomes
                    // 14,074,000,000 Hz, while 7100 becomes 7,100,000 Hz.
                    if (freqIn < 30) // below 30: GHz
                        freqIn = freqIn * 1000000000;
                    else if (freqIn < 500) // 30 - 500 MHz
                        freqIn = freqIn * 1000000;
                    else if (freqIn < 500000) // 500 - 500000 kHz
                        freqIn = freqIn * 1000;
                    break;
                case FreqFormat.GHz:
                    freqIn = freqIn * 1000000000;
                    break;
                case FreqFormat.MHz:
                    freqIn = freqIn * 1000000;
                    break;
                case FreqFormat.kHz:
                    freqIn = freqIn * 1000;
                    break;
                default:
                    break;
            }

            switch (to)
            {
                // Each rounding keeps whole-hertz resolution (9, 6 or 3 decimals), so 7,100,000 Hz
                // converted to MHz gives 7.1.
                case FreqFormat.GHz:
                    freqIn = Math.Round(freqIn / 1000000000, 9);
                    break;
                case FreqFormat.MHz:
                    freqIn = Math.Round(freqIn / 1000000, 6);
                    break;
                case FreqFormat.kHz:
                    freqIn = Math.Round(freqIn / 1000, 3);
                    break;
                // Hz and Auto as targets return whole hertz.
                default:
                    freqIn = Math.Round(freqIn, 0);
                    break;
            }

            return freqIn;
        }

    }
}
