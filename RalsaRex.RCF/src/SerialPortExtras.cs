/*
 * Helpers for picking a serial port: the system's port names, cleaned and sorted by number,
 * whether any port exists, and a fixed list of baud rates.
 */
using System;
using System.Linq;
using System.IO.Ports;
using System.Text.RegularExpressions;

namespace RalsaRex.RCF
{
    public abstract class SerialPortExtras
    {
        public static String[] OrderedPortNames()
        {
            var ports = SerialPort.GetPortNames();

            for (var pn = 0; pn < ports.Length; pn++)
            {
                var port = ports[pn];

                // A name containing other characters keeps only its first run of letters and
                // digits.
                var check = Regex.Match(port, @"([a-zA-Z0-9])+");
                if (check.Success && port != check.Value)
                {
                    ports[pn] = check.Value;
                }
 
            }

            // GetPorts arranges it's names alphabetically, for some reason 
            // 'com34' is placed before 'com4'
            return ports.OrderBy((a) =>
            {
                // Sorts by the number after the first three characters, so COM4 comes before
                // COM34. Names too short or not numeric there sort as 0, and OrderBy keeps ties in
                // their original order.
                int index;
                if (a.Length > 3 && int.TryParse(a.Substring(3), out index))
                    return index;
                else
                    return 0;
            }).ToArray();
        }

        public static Boolean IsPortAvailable => System.IO.Ports.SerialPort.GetPortNames().Length != 0;

        public static int[] Baudrates()
        {
            return new int[]
           {
               1200, 4800, 9600, 14400, 19200, 28800, 38400, 56000, 57600, 115200
           };
        }
    }
}
