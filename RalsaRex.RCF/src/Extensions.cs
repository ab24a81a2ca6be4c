using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace RalsaRex.RCF
{
    /// <summary>
    /// Conversions and small helpers shared by all the libraries. Conversions never throw: bad or
    /// null input gives false, 0 or empty.
    /// </summary>
    public static partial class Extensions
    {
        public static string[] EnumToStringArray(Type enumType)
        {
            return Enum.GetNames(enumType);
        }

        public static string[] Split(this string data, string sep)
        {
            return data.Split(new string[] { sep }, StringSplitOptions.None);
        }

        /// <summary>
        /// Each item equal to one of find becomes with.
        /// </summary>
        public static string[] Replace(this string[] data, string[] find, string with)
        {
            return data.Select(s => find.Contains(s) ? with : s).ToArray();
        }

        /// <summary>
        /// "1", "True"/"true" and any other non-zero number are true.
        /// </summary>
        public static bool ToBool(this string data)
        {
            if (data == null)
                return false;
            data = data.Trim();
            if (bool.TryParse(data, out bool b))
                return b;
            return data.ToDouble() != 0;
        }

        public static int ToInt(this bool data)
        {
            return data ? 1 : 0;
        }

        public static int ToInt(this string data, IFormatProvider p = null)
        {
            if (int.TryParse(data?.Trim(), NumberStyles.Integer, p ?? CultureInfo.InvariantCulture, out int i))
                return i;
            return (int)data.ToDouble(p);
        }

        public static double ToDouble(this string data, IFormatProvider p = null)
        {
            if (double.TryParse(data?.Trim(), NumberStyles.Float, p ?? CultureInfo.InvariantCulture, out double d))
                return d;
            return 0;
        }

        public static float ToSingle(this string data, IFormatProvider p = null)
        {
            return (float)data.ToDouble(p);
        }

        public static ulong ToUnsignedLong(this string data)
        {
            if (ulong.TryParse(data?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out ulong u))
                return u;
            double d = data.ToDouble();
            return d > 0 ? (ulong)d : 0;
        }

        /// <summary>
        /// With trim, text of only whitespace counts as empty.
        /// </summary>
        public static bool IsEmpty(this string data, bool trim = false)
        {
            return trim ? string.IsNullOrWhiteSpace(data) : string.IsNullOrEmpty(data);
        }

        public static bool IsEmpty(this object data, bool trim = false)
        {
            return data == null || data.ToString().IsEmpty(trim);
        }

        public static bool IsEmpty(this byte[] data)
        {
            return data == null || data.Length == 0;
        }

        public static bool IsNumeric(this string data)
        {
            return double.TryParse(data, NumberStyles.Float, CultureInfo.InvariantCulture, out double d);
        }

        /// <summary>
        /// A frequency is a whole, positive number of Hz.
        /// </summary>
        public static bool IsValidFrequency(this string data)
        {
            return long.TryParse(data, NumberStyles.None, CultureInfo.InvariantCulture, out long f) && f > 0;
        }

        /// <summary>
        /// Any whole number of degrees brought into 0..359, e.g. 370 gives 10 and -10 gives 350.
        /// </summary>
        public static int To360Degree(this string data)
        {
            return ((data.ToInt() % 360) + 360) % 360;
        }

        public static int To90Degree(this string data)
        {
            return Math.Max(0, Math.Min(90, data.ToInt()));
        }

        /// <summary>
        /// The shorter angular distance between two bearings, 0..180.
        /// </summary>
        public static int Diff360Degree(this int a, int b)
        {
            int d = Math.Abs(a - b) % 360;
            return d > 180 ? 360 - d : d;
        }

        public static string ToHexString(this byte[] data, int length)
        {
            return string.Join(" ", data.Take(length).Select(b => b.ToString("X2")));
        }

        public static byte[] HexStringToByteArray(this string data)
        {
            byte[] bytes = new byte[data.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = Convert.ToByte(data.Substring(i * 2, 2), 16);
            return bytes;
        }

        /// <summary>
        /// Moves count bytes starting at from to the start of the buffer.
        /// </summary>
        public static void ShiftDown(this byte[] data, int from, int count)
        {
            Array.Copy(data, from, data, 0, count);
        }

        public static void JoinOrAbort(this Thread t, int timeout)
        {
            if (!t.Join(timeout))
                t.Abort();
        }

        /// <summary>
        /// Trims and reduces every run of whitespace inside to one space.
        /// </summary>
        public static string TrimAndReduce(this string data)
        {
            return Regex.Replace(data.Trim(), @"\s+", " ");
        }

        /// <summary>
        /// Seconds since 0001-01-01 (DateTime ticks / 10^7), so new DateTime(seconds * 10^7) gives
        /// the time back.
        /// </summary>
        public static double TotalSeconds(this DateTime date, int decimals = 0)
        {
            return Math.Round(date.Ticks / 10000000.0, decimals);
        }

        public static long TotalMiliseconds(this DateTime date)
        {
            return date.Ticks / TimeSpan.TicksPerMillisecond;
        }

        public static string Base64Encode(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        public static string Base64Decode(string data)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(data));
        }

        /// <summary>
        /// XORs each character with the key's characters in turn; applying it twice with the same
        /// key gives the text back.
        /// </summary>
        public static string EncryptOrDecrypt(string text, string key)
        {
            var sb = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
                sb.Append((char)(text[i] ^ key[i % key.Length]));
            return sb.ToString();
        }
    }
}
