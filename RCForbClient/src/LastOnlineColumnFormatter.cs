/*
 * Turns a last check-in time, given as a decimal count of seconds, into a status string for a
 * table column by comparing it with LastSync. The class is both the format provider and the
 * formatter, so GetFormat hands back the same instance for any requested type and every value
 * formatted through it arrives in Format.
 */
using System;

namespace RCForbClient {
    /// <summary>
    /// Formats a last check-in time (in seconds) as an online / offline status relative to LastSync.
    /// </summary>
    public class LastOnlineColumnFormatter : IFormatProvider, ICustomFormatter {
        readonly object _lastSyncLock = new object();
        DateTime _lastSync = DateTime.Now;
        public DateTime LastSync {
            set {
                lock (_lastSyncLock) {
                    _lastSync = value;
                }
            }
            get {
                lock (_lastSyncLock) {
                    return new DateTime(_lastSync.Ticks);
                }
            }
        }

        public object GetFormat(Type type) {
            return this;
        }

        public string Format(string formatString, object arg, IFormatProvider formatProvider) {
            if (arg is decimal) {
                var ticks = Convert.ToInt64((decimal)arg);

                if (ticks > 0) {
                    // Multiplying by 10,000,000 turns seconds into 100-nanosecond DateTime ticks.
                    // If LastSync is 5 minutes after the check-in the result is Online; 30 minutes
                    // gives Offline (30m), 90 minutes Offline (1.5h) and 36 hours Offline (1.5d).
                    var lastCheckIn = new DateTime(ticks * 10000000L);
                    var onlineTime = LastSync - lastCheckIn;

                    if (onlineTime.TotalMinutes < 10) {
                        return "Online";
                    } else {
                        if (onlineTime.TotalHours < 1) {
                            return "Offline (" + Math.Round(onlineTime.TotalMinutes, 1) + "m)";
                        } else {
                            if (onlineTime.TotalDays < 1) {
                                return "Offline (" + Math.Round(onlineTime.TotalHours, 1) + "h)";
                            } else {
                                return "Offline (" + Math.Round(onlineTime.TotalDays, 1) + "d)";
                            }
                        }
                    }
                } else {
                    // A zero or negative value means no check-in is known.
                    return "Unknown";
                }
            } else {
                return arg.ToString();
            }
        }
    }
}
