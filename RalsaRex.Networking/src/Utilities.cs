/*
 * Provides two helpers: finding the machine's public IPv4 address through two HTTP lookup
 * services, and classifying an address as loopback, private or link-local from its dotted octets.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;

namespace RalsaRex.Networking
{
    public class Utilities
    {
        /// <summary>
        /// Blocks on up to two synchronous downloads and returns null when neither response yields
        /// a parsable address.
        /// </summary>
        public static IPAddress GetPublicIP()
        {
            string whatIsMyIp = null;

            if (whatIsMyIp == null)
            {
                try
                {
                    using (WebClient wc = new WebClient())
                    {
                        // This first service is expected to answer with the address alone, so its
                        // text is parsed directly.
                        whatIsMyIp = wc.DownloadString("http://api.ipservice.example/ping.php");
                    }
                }
                catch (Exception)
                {
                    whatIsMyIp = null;
                }
            }

            try
            {
                IPAddress ip;
                if (whatIsMyIp != null && IPAddress.TryParse(whatIsMyIp, out ip))
                    return ip;

                try
                {
                    using (WebClient wc = new WebClient())
                    {
                        // Used only when the first answer failed or did not parse; its reply is
                        // scanned for the first dotted quad.
                        whatIsMyIp = wc.DownloadString("http://checkip.dyndns.org");
                    }
                }
                catch (Exception)
                {
                    whatIsMyIp = null;
                }

                if (whatIsMyIp != null)
                {
                    // The pattern allows octets above 255, so IPAddress.TryParse below is what
                    // enforces valid values.
                    Match match = Regex.Match(whatIsMyIp, @"\b(?:[0-9]{1,3}\.){3}[0-9]{1,3}\b");
                    if (match.Success)
                        whatIsMyIp = match.ToString();
                    else
                        whatIsMyIp = null;
                }

                if (whatIsMyIp != null && IPAddress.TryParse(whatIsMyIp, out ip))
                    return ip;

                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static bool IsIPAddressPrivate(string ip)
        {
            IPAddress ipaddress;
            // Text that does not parse as an address is reported as not private.
            return IPAddress.TryParse(ip, out ipaddress) && IsIPAddressPrivate(ipaddress);
        }

        public static bool IsIPAddressPrivate(IPAddress ip)
        {
            // Catches loopback addresses, including IPv6 ones, before the octet split.
            if (IPAddress.IsLoopback(ip))
                return true;

            try
            {
                // An IPv6 address has no dots, so parsing its first piece throws and the catch
                // returns false.
                string[] bytes = ip.ToString().Split('.');

                int first = Int32.Parse(bytes[0]);
                int second = Int32.Parse(bytes[1]);
                int third = Int32.Parse(bytes[2]);
                int fourth = Int32.Parse(bytes[3]);

                if (
                    // check for class A (10.0.0.0-10.255.255.255)
                    first == 10 ||
                    // check for link-local (169.254.0.0–169.254.255.255)
                    (first == 169 && second == 254) ||
                    // check for class C (192.168.0.0-192.168.255.255)
                    (first == 192 && second == 168) ||
                    // check for class B (172.16.0.0-172.31.255.255)
                    (first == 172 && second >= 16 && second <= 31)
                    )
                    return true;

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
