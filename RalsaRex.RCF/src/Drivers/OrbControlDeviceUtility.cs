/*
 * Finds two serial ports that are wired to each other by trying every ordered pair of distinct
 * port names. TestComPair opens both ports at 38400 baud and sends "ORB;ORB;" out of the first.
 * The second port must read back a token starting with ORB, and then the control lines must pass a
 * cross-wiring check. FindFirstDevice returns the first pair that passes as an OrbDeviceSettings,
 * or null when none does.
 */
using System;
using System.IO.Ports;
using System.Threading;

namespace RalsaRex.RCF.Drivers
{
    public class OrbDeviceSettings
    {
        public String ComA;
        public String ComB;
    }

    public class OrbControlDeviceUtility
    {
        public static event EventHandler TestingPair;

        public static OrbDeviceSettings FindFirstDevice()
        {
            OrbDeviceSettings settings = null;
            // The order of this list decides which pair is returned when more than one would pass.
            String[] portNames = SerialPortExtras.OrderedPortNames();

            settings = new OrbDeviceSettings();

            // Both orderings of each pair are tried, so n ports give n*(n-1) tests; with COM1,
            // COM2 and COM3 that is six, each reopening both ports.
            foreach (String portName1 in portNames)
            {
                foreach (String portName2 in portNames)
                {
                    if (portName2 != portName1)
                    {
                        // The sender is the pair as text, for example "COM1, COM2".
                        if (TestingPair != null)
                            TestingPair(portName1 + ", " + portName2, EventArgs.Empty);

                        if (TestComPair(portName1, portName2))
                        {
                            settings.ComA = portName1;
                            settings.ComB = portName2;

                            return settings;
                        }
                    }
                }
            }

            // Also reached when fewer than two ports exist.
            return null;
        }

        public static Boolean TestComPair(String comA, String comB)
        {
            using (ComPort portA = new ComPort())
            {
                Exception err;
                // If A cannot be opened, the pair fails at once; err is not examined.
                if (portA.Open(comA, 38400, out err))
                {
                    Thread.Sleep(100);

                    using (ComPort portB = new ComPort())
                    {
                        if (portB.Open(comB, 38400, out err))
                        {
                            Thread.Sleep(100);

                            // Drains anything already buffered so that stale bytes are not taken
                            // as the reply.
                            portA.Read();
                            portB.Read();
                            portA.Send("ORB;ORB;");
                            String data = portB.Read(';', 500);   // Skip "ORB;"
                            // The second token must begin with ORB; a null after the 500 ms
                            // timeout fails the test.
                            data = portB.Read(';', 500);

                            if (data != null && data.StartsWith("ORB"))
                            {
                                // Handshake check: A and B both raise RTS/DTR, then B must
                                // see CTS, DSR and DCD high and A must see CTS high, which proves
                                // the control lines are cross-wired between the two ports.
                                portA.SetRTS(true);
                                portA.SetDTR(true);
                                Thread.Sleep(100);

                                portB.SetRTS(true);
                                portB.SetDTR(true);
                                Thread.Sleep(100);

                                if ((portB.GetCTS() == true) && (portB.GetDSR() == true) && (portB.GetDCD() == true) && (portA.GetCTS() == true))
                                {
                                    // The ports are closed explicitly before returning, and the
                                    // using blocks dispose them as well.
                                    portA.Close();
                                    portB.Close();
                                    return true;
                                }
                            }

                            portB.Close();
                        }
                    }

                    portA.Close();
                }
            }

            return false;
        }
    }
}
