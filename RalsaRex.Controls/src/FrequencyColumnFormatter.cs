using System;
using System.Globalization;

namespace RalsaRex.Controls {
	/// <summary>
	/// Formats a frequency in Hz as MHz for the memories grid, for example 14074000 as
	/// "14.074000 MHz".
	/// </summary>
	public class FrequencyColumnFormatter : IFormatProvider, ICustomFormatter {
		public object GetFormat(Type type) {
			return this;
		}

		/// <summary>
		/// Numbers are shown in MHz. Anything else is returned as its plain string.
		/// </summary>
		public string Format(string formatString, object arg, IFormatProvider formatProvider) {
			if (arg is double || arg is decimal || arg is long || arg is int || arg is ulong || arg is float) {
				var hz = Convert.ToDouble(arg);
				return (hz / 1000000).ToString("0.000000", CultureInfo.InvariantCulture) + " MHz";
			} else {
				return arg == null ? "" : arg.ToString();
			}
		}
	}
}
