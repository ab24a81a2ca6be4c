/*
 * Drives each serial radio and rotator driver through its Radio or Rotator facade over a virtual
 * port, with a scripted device on the port's other end. ConnectRadio builds the facade, applies
 * any XML config, loads the driver, starts the device end on a task and connects at 38400 baud,
 * then hands back the device end. Each test then waits for polled values to reach the state
 * object, makes set calls, and checks the exact frames the device end received. Done must run last
 * so the driver lets go of the port before the device end is disposed.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using RalsaRex.RCF;
using RalsaRex.VSP;
using Xunit;

namespace RalsaRex.Tests
{
    /// <summary>
    /// Each RCF serial driver once through its facade, over a virtual port whose other end
    /// answers as the device would.
    /// </summary>
    public class SerialDriverTests
    {
        /// <summary>
        /// The device end is started on a task before Connect and awaited only after Connect
        /// returns. With a null device the end is opened but never answers, and term is not used.
        /// Frames that the device function maps to a reply are answered up to the byte term.
        /// </summary>
        private static Radio ConnectRadio(Radio.Drivers driver, string config, Func<byte[], byte[]> device, byte term, out PortEnd end, out VirtualComPort port)
        {
            var name = PortEnd.NewName();
            port = new VirtualComPort();
            var radio = new Radio(port, new RadioState());
            if (config != null)
            {
                var doc = new XmlDocument();
                doc.LoadXml(config);
                radio.SetConfig(doc);
            }
            Assert.True(radio.LoadDriver(driver));
            // Both calls to Open use the name the port was connected with, so this end is linked
            // to the driver's port.
            var dev = Task.Run(() => device == null ? PortEnd.Open(name) : PortEnd.Open(name).Answer(term, device));
            Exception ex;
            Assert.True(radio.Connect(name, 38400, out ex), ex?.Message);
            end = dev.Result;
            return radio;
        }

        /// <summary>
        /// Text-protocol wrapper: each frame ending in ';' is turned into a string for the device
        /// function, and a null reply is passed on as null instead of being encoded.
        /// </summary>
        private static Radio ConnectRadio(Radio.Drivers driver, string config, Func<string, string> device, out PortEnd end)
        {
            VirtualComPort port;
            return ConnectRadio(driver, config, f =>
            {
                var r = device(PortEnd.Bytes.GetString(f));
                return r == null ? null : PortEnd.Bytes.GetBytes(r);
            }, (byte)';', out end, out port);
        }

        /// <summary>
        /// The driver disconnects first, while the device end is still open; the end is disposed
        /// after that.
        /// </summary>
        private static void Done(Radio radio, PortEnd end)
        {
            radio.Disconnect();
            end.Dispose();
        }

        [Fact]
        public void K3_PollsAndSets()
        {
            PortEnd end;
            // The device knows only these four polls and gives null for every other command, such
            // as AI2; or the set commands. The asserts below map MD3 to CW on Mode and MD$2 to USB
            // on ModeB.
            var radio = ConnectRadio(Radio.Drivers.Elecraft_K3, null, c => c == "FA;" ? "FA00014074000;" : c == "FB;" ? "FB00007000000;" : c == "MD;" ? "MD3;" : c == "MD$;" ? "MD$2;" : null, out end);
            var st = radio.RadioState();
            // Waits up to 8 s, since the values only show up once the driver's poll loop has asked
            // for each of them.
            Assert.True(PortEnd.Wait(() => st.GetFrequencyA() == "14074000" && st.GetFrequencyB() == "7000000" && st.GetDropdown("Mode") == "CW" && st.GetDropdown("ModeB") == "USB", 8000));
            // AI2; is expected on the wire even though the device never answers it.
            Assert.True(end.Received("AI2;"));
            radio.SetFrequencyA("7074000");
            radio.SetDropdown("Mode", "USB");
            radio.SetButton("TX", "1");
            Assert.True(end.Received("FA00007074000;"));
            Assert.True(end.Received("MD2;"));
            // Setting the TX button to "1" is expected to send TX; with no argument.
            Assert.True(end.Received("TX;"));
            Done(radio, end);
        }

        [Fact]
        public void K3Terminal_PollsAndPassesRawDataBothWays()
        {
            PortEnd end;
            var radio = ConnectRadio(Radio.Drivers.Elecraft_K3Term, null, c => c == "PS;" ? "PS1;" : c == "FA;" ? "FA00014074000;" : c == "MD;" ? "MD2;" : c == "NB;" ? "NB1;" : null, out end);
            var st = radio.RadioState();
            string raw = null;
            // Raw data the device sends on its own is expected to arrive as the sender argument of
            // RawData.
            st.RawData += (s, e) => raw = (string)s;
            Assert.True(PortEnd.Wait(() => st.GetFrequencyA() == "14074000" && st.GetDropdown("Mode") == "USB" && st.GetButton("NB") == "1", 8000));
            // Waits a little over a second after the polls settle before the device sends data
            // nobody asked for.
            System.Threading.Thread.Sleep(1100);
            end.Write("QH1;");
            Assert.True(PortEnd.Wait(() => raw == "QH1;"));
            radio.SendRaw("QRQ;");
            // SendRaw is expected to put RRT; on the wire as well as the raw text it was given.
            Assert.True(end.Received("RRT;"));
            Assert.True(end.Received("QRQ;"));
            Done(radio, end);
        }

        /// <summary>
        /// Packs a frequency into five BCD bytes with the least significant digit pair first. For
        /// 7074000 the padded text is "0007074000", and i = 0..4 takes the pairs "00", "40", "07",
        /// "07", "00", which gives 00 40 07 07 00, the data in the set frame checked below. Values
        /// longer than ten digits are not handled.
        /// </summary>
        private static byte[] Bcd(long hz)
        {
            var s = hz.ToString().PadLeft(10, '0');
            return Enumerable.Range(0, 5).Select(i => Convert.ToByte(s.Substring(8 - 2 * i, 2), 16)).ToArray();
        }

        [Fact]
        public void Icom_CivReadsAndSetsFrequency()
        {
            long freq = 14074000;
            // The radio answers after the echo every CI-V bus returns: FE FE E0 <addr> <cmd> <data> FD.
            Func<byte[], byte[]> radioCiv = f =>
            {
                // Frames that are too short or do not start with FE get no reply. The command byte
                // is f[4], after FE FE, the addressed radio and the sender.
                if (f.Length < 6 || f[0] != 0xFE)
                {
                    return null;
                }
                byte[] data;
                switch (f[4])
                {
                    case 0x03: data = new byte[] { 0x03 }.Concat(Bcd(freq)).ToArray(); break;
                    // Command 0x00 is the set-frequency frame checked below. It gets only the echo
                    // and no reply frame.
                    case 0x00: return f;
                    case 0x19: data = new byte[] { 0x19, 0x00, 0x6E }; break;
                    case 0x04: data = new byte[] { 0x04, 0x01, 0x01 }; break;
                    default: data = new byte[] { 0xFA }; break;
                }
                // Every other reply is the echoed request followed by a frame from 6E back to E0
                // that carries the command's data.
                return f.Concat(new byte[] { 0xFE, 0xFE, 0xE0, 0x6E }).Concat(data).Concat(new byte[] { 0xFD }).ToArray();
            };
            PortEnd end;
            VirtualComPort port;
            // The CIV element sets the radio address to 6E, which the simulated radio uses as its
            // own address. Frames end on FD rather than ';'.
            var radio = ConnectRadio(Radio.Drivers.Icom_756PROIII_6E, "<Radio><Type>Icom_756PROIII_6E</Type><CIV>6E</CIV></Radio>", radioCiv, 0xFD, out end, out port);
            var st = radio.RadioState();
            Assert.Equal("Ic-756 Pro III", radio.GetName());
            // The wait is longer here because the driver has to get through its CI-V polls before
            // the frequency shows up.
            Assert.True(PortEnd.Wait(() => st.GetFrequencyA() == "14074000", 15000));
            radio.SetFrequencyA("7074000");
            // The set frame is addressed to 6E from E0 and has command 0x00, followed by
            // Bcd(7074000) and FD.
            Assert.True(end.Received(PortEnd.Bytes.GetString(new byte[] { 0xFE, 0xFE, 0x6E, 0xE0, 0x00, 0x00, 0x40, 0x07, 0x07, 0x00, 0xFD })));
            Done(radio, end);
        }

        [Fact]
        public void PowerSdr_ReadsAndSetsFrequency()
        {
            PortEnd end;
            var radio = ConnectRadio(Radio.Drivers.Flex_PowerSdr, "<Radio><Type>Flex_PowerSdr</Type></Radio>", c => c == "ZZFA;" ? "ZZFA00014074000;" : c == "ZZFM;" ? "ZZFM1;" : null, out end);
            var st = radio.RadioState();
            // ZZAI1; is expected when the driver connects, before any poll has been answered.
            Assert.True(end.Received("ZZAI1;"));
            Assert.True(PortEnd.Wait(() => st.GetFrequencyA() == "14074000", 8000));
            radio.SetFrequencyA("7074000");
            Assert.True(end.Received("ZZFA00007074000;"));
            Done(radio, end);
        }

        [Fact]
        public void XmlAsciiDriver_FollowsTheShippedDriverFile()
        {
            PortEnd end;
            // This runs the XML driver that loading XmlDriver provides, whose name is "ASCII". The
            // device answers the ID, FA and MD polls in the same K3-style syntax as the first
            // test.
            var radio = ConnectRadio(Radio.Drivers.XmlDriver, null, c => c == "ID;" ? "ID017;" : c == "FA;" ? "FA00014074000;" : c == "MD;" ? "MD3;" : null, out end);
            var st = radio.RadioState();
            Assert.Equal("ASCII", radio.GetName());
            Assert.True(PortEnd.Wait(() => st.GetFrequencyA() == "14074000" && st.GetDropdown("Mode") == "CW", 8000));
            radio.SetFrequencyA("7074000");
            radio.SetDropdown("Mode", "USB");
            radio.SetButton("TX", "1");
            Assert.True(end.Received("FA00007074000;"));
            Assert.True(end.Received("MD2;"));
            Assert.True(end.Received("TX;"));
            Done(radio, end);

            // A driver file with set commands only: nothing is polled and the check falls back.
            var doc = new XmlDocument();
            doc.LoadXml("<Driver><Name>Set only</Name></Driver>");
            // No device end is ever opened on this name, so nothing on the other side answers.
            var name = PortEnd.NewName();
            var only = new RalsaRex.RCF.Drivers.XmlASCIIDriver(new VirtualComPort(), new RadioState(), doc);
            Exception ex;
            Assert.True(only.Connect(name, 38400, out ex), ex?.Message);
            // Waits long enough for any connection check to run. With nothing to poll, the driver
            // must still report that it is connected and that data is flowing.
            System.Threading.Thread.Sleep(300);
            Assert.True(only.IsConnected());
            Assert.True(only.IsDataFlowing());
            only.Disconnect();
        }

        [Fact]
        public void SimplePtt_KeysTheConfiguredPin()
        {
            PortEnd end;
            VirtualComPort port;
            // PTT-only driver: the device end never answers, and RXFreq from the config goes
            // straight into frequency A.
            var radio = ConnectRadio(Radio.Drivers.PttRadio, "<Radio><Type>PttRadio</Type><PttPin>DTR</PttPin><RXFreq>145500000</RXFreq></Radio>", null, 0, out end, out port);
            Assert.Equal("145500000", radio.RadioState().GetFrequencyA());
            // The port's DTR is the other end's DSR.
            radio.SetButton("TX", "1");
            // The test reads the line state from the port object's VPORT side, not from the device
            // end.
            Assert.True(port.VPORT.DSR);
            Assert.Equal("1", radio.RadioState().GetButton("TX"));
            // Test switched on while keyed still lets TX off unkey the line.
            radio.SetButton("Test", "1");
            radio.SetButton("TX", "0");
            Assert.False(port.VPORT.DSR);
            Done(radio, end);
        }

        [Fact]
        public void Dcu1_ReadsBearingAndTurns()
        {
            var name = PortEnd.NewName();
            var rotator = new Rotator(new VirtualComPort(), new RotatorState());
            Assert.True(rotator.LoadDriver(Rotator.Drivers.DCU1));
            // The rotator answers only the bearing query AI1; with a three-digit bearing followed
            // by ';'.
            var dev = Task.Run(() => PortEnd.Open(name).Answer(c => c == "AI1;" ? "123;" : null));
            Exception ex;
            Assert.True(rotator.Connect(name, 4800, out ex), ex?.Message);
            using (var end = dev.Result)
            {
                // Checked right away, before any answer can have arrived.
                Assert.True(rotator.IsDataFlowing());
                Assert.True(PortEnd.Wait(() => rotator.RotatorState().GetBearing() == 123));
                // SetBearing only stores the target. The move command goes out when Start is
                // pressed, padded to three digits as AP1045; and followed by AM1;.
                rotator.SetBearing("45");
                rotator.SetButton("Start", "1");
                Assert.True(end.Received("AP1045;"));
                Assert.True(end.Received("AM1;"));
                rotator.Disconnect();
            }
        }
    }
}
