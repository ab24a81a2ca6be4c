/*
 * Tests for the virtual serial port and the emulators built on it, run against dummy radio and
 * rotator drivers. Each port test opens a VirtualComPort under a fresh name and drives the other
 * side through PortEnd. Each test then checks both the text replies and the state the commands
 * leave in the radio or rotator. The HRD server tests pick a free loopback port and talk to it in
 * one of two framings. For v4 that is newline-ended text, and for v5 it is length-prefixed binary
 * frames. Teardown disposes the emulator, then closes the port, then disconnects the radio.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using RalsaRex.RCF;
using RalsaRex.VSP;
using Xunit;

namespace RalsaRex.Tests
{
    public class VspTests
    {
        /// <summary>
        /// Builds a connected dummy radio with an empty host and port 0. It waits until its state
        /// is ready so that later reads return driver values, and fails the test if that never
        /// happens.
        /// </summary>
        private static Radio DummyRadio()
        {
            var radio = new Radio(null, new RadioState());
            radio.LoadDriver(Radio.Drivers.Dummy);
            Exception ex;
            Assert.True(radio.Connect("", 0, out ex));
            Assert.True(PortEnd.Wait(() => radio.RadioState().IsStateReady()));
            return radio;
        }

        [Fact]
        public void VirtualComPort_MakesALinkedPortBothWays()
        {
            var name = PortEnd.NewName();
            var port = new VirtualComPort();
            Exception ex;
            Assert.True(port.Open(name, 9600, out ex));
            int count = 0;
            // The sender is cast to int; the test only needs it to be positive once data has
            // arrived.
            port.DataAvailable += (s, e) => count = (int)s;
            using (var end = PortEnd.Open(name))
            {
                end.Write("abc;def");
                // The delimiter read returns the text before ';' without it, which leaves "def"
                // buffered for the three-byte read. The one-byte read after that finds nothing and
                // returns null once its 100 ms timeout ends.
                Assert.Equal("abc", port.Read(';', 2000));
                Assert.True(count > 0);
                Assert.Equal("def", Encoding.ASCII.GetString(port.Read(3, 1000)));
                Assert.Null(port.Read(1, 100));
                Assert.True(port.Send("xyz;"));
                // The far end receives the sent text byte for byte, terminator included.
                Assert.Equal("xyz;", Encoding.ASCII.GetString(end.ReadFrame((byte)';', 2000)));
            }
            // Closing removes the named entry from PortEnd.Folder, and any Send made afterwards
            // returns false.
            port.Close();
            Assert.False(port.IsOpen());
            Assert.False(File.Exists(Path.Combine(PortEnd.Folder, name)));
            Assert.False(port.Send("late;"));
        }

        [Fact]
        public void VirtualRadio_AnswersK3Cat()
        {
            var radio = DummyRadio();
            var name = PortEnd.NewName();
            var port = new VirtualComPort();
            Exception ex;
            Assert.True(port.Open(name, 38400, out ex));
            // MD is answered only for a radio that has a sub receiver mode.
            radio.SetDropdown("Sub Mode", "LSB");
            // M1 starts at "0" so that the later SWT21 can be seen setting it to "1".
            radio.SetButton("M1", "0");
            var vr = new VirtualRadio(port, radio);
            vr.Start();
            using (var end = PortEnd.Open(name))
            {
                Assert.Equal("ID017;", end.Ask("ID;"));
                // Frequencies come back as eleven zero-padded digits in Hz, so 50125000 becomes
                // 00050125000.
                Assert.Equal("FA00050125000;", end.Ask("FA;"));
                Assert.Equal("FB00052525000;", end.Ask("FB;"));
                Assert.Equal("MD2;", end.Ask("MD;"));
                // MD$ reports the sub receiver mode, which was set to LSB above.
                Assert.Equal("MD$1;", end.Ask("MD$;"));
                Assert.StartsWith("IF00050125000", end.Ask("IF;"));
                // The S-meter "S0,100,255" reads 100 of 255, 8 on the K30 scale of 21.
                Assert.Equal("SM0008;", end.Ask("SM;"));

                // Two commands sent in one write are both applied, and the lowercase "fa;" query
                // that follows is still answered.
                end.Write("FA00014074000;TX;");
                Assert.True(PortEnd.Wait(() => radio.RadioState().GetFrequencyA() == "14074000"));
                Assert.True(PortEnd.Wait(() => radio.RadioState().GetButton("TX") == "1"));
                Assert.Equal("FA00014074000;", end.Ask("fa;"));
                end.Write("RX;");
                Assert.True(PortEnd.Wait(() => radio.RadioState().GetButton("TX") == "0"));
                end.Write("SWT21;");
                Assert.True(PortEnd.Wait(() => radio.RadioState().GetButton("M1") == "1"));
            }
            // The emulator is disposed before its port is closed.
            vr.Dispose();
            port.Close();
            radio.Disconnect();
        }

        [Fact]
        public void VirtualRotator_ServesDcu1()
        {
            var rotator = new Rotator(null, new RotatorState());
            rotator.LoadDriver(Rotator.Drivers.Dummy);
            Exception ex;
            Assert.True(rotator.Connect("", 0, out ex));
            var name = PortEnd.NewName();
            var port = new VirtualComPort();
            Assert.True(port.Open(name, 4800, out ex));
            using (var vrot = new VirtualRotator(port, rotator))
            using (var end = PortEnd.Open(name))
            {
                // The bearing comes back as three zero-padded digits plus ';', so 45 reads "045;".
                var reply = end.Ask("AI1;");
                int bearing = rotator.RotatorState().GetBearing();
                Assert.Equal(bearing.ToString().PadLeft(3, '0') + ";", reply);

                // The dummy rotator reports the bearing one 5-degree step behind its position.
                int step = bearing < 180 ? 5 : -5;
                end.Write("AP1" + (bearing + 2 * step).ToString().PadLeft(3, '0') + ";AM1;");
                // The pause gives the written commands time to reach the rotator before Start is
                // set.
                Thread.Sleep(300);
                rotator.SetButton("Start", "1");
                Assert.True(PortEnd.Wait(() => end.Ask("AI1;") == (bearing + step).ToString().PadLeft(3, '0') + ";", 8000));
            }
            port.Close();
        }

        /// <summary>
        /// Binding port 0 lets the system choose a free port, which is read back and released for
        /// the server.
        /// </summary>
        private static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int p = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return p;
        }

        /// <summary>
        /// Sends one newline-ended line and reads bytes up to the next newline or the end of the
        /// stream. It returns the reply without the newline.
        /// </summary>
        private static string Hrd4(NetworkStream s, string line)
        {
            var b = Encoding.ASCII.GetBytes(line + "\n");
            s.Write(b, 0, b.Length);
            var sb = new StringBuilder();
            int c;
            while ((c = s.ReadByte()) >= 0 && c != '\n')
            {
                sb.Append((char)c);
            }
            return sb.ToString();
        }

        private static string Hrd5(NetworkStream s, string line)
        {
            var client = new VirtualHrdIpServerClient(VirtualHrdIpServer.EmulateVersion.v5);
            var b = client.GetBytes_HRD5(line);
            s.Write(b, 0, b.Length);
            var head = new byte[4];
            Assert.Equal(4, s.Read(head, 0, 4));
            // The first four bytes hold the whole frame length, header included, so the copy puts
            // them back at offset 0.
            int len = BitConverter.ToInt32(head, 0);
            var frame = new byte[len];
            Array.Copy(head, frame, 4);
            // A stream read can return fewer bytes than asked, so the loop runs until the frame is
            // full.
            for (int got = 4; got < len; )
            {
                got += s.Read(frame, got, len - got);
            }
            Assert.Equal(new byte[] { 0xCD, 0xAB, 0x34, 0x12, 0x34, 0x12, 0xCD, 0xAB }, new ArraySegment<byte>(frame, 4, 8));
            // Bytes 4 to 11 must match a fixed marker. The reply is UTF-16 text from offset 16,
            // cut at its first NUL.
            return Encoding.Unicode.GetString(frame, 16, len - 16).Split('\0')[0];
        }

        [Theory]
        [InlineData(VirtualHrdIpServer.EmulateVersion.v4)]
        [InlineData(VirtualHrdIpServer.EmulateVersion.v5)]
        public void VirtualHrdIpServer_GetsAndSetsFrequency(VirtualHrdIpServer.EmulateVersion version)
        {
            var radio = DummyRadio();
            var server = new VirtualHrdIpServer(radio, version);
            int port = FreePort();
            Assert.True(server.Start(port));
            try
            {
                using (var tcp = new TcpClient())
                {
                    tcp.Connect(IPAddress.Loopback, port);
                    tcp.ReceiveTimeout = 5000;
                    var s = tcp.GetStream();
                    // The same assertions run for both versions; only the framing differs.
                    Func<string, string> ask = l => version == VirtualHrdIpServer.EmulateVersion.v4 ? Hrd4(s, l) : Hrd5(s, l);
                    Assert.Equal("RCForb", ask("[1] get id"));
                    Assert.Equal("50125000", ask("[1] get frequency"));
                    Assert.Equal("OK", ask("[1] set frequency-hz 7074000"));
                    Assert.Equal("7074000", radio.RadioState().GetFrequencyA());
                    // "frequencies-hz" also sets frequency A, and an unknown command gets
                    // "UNKNOWN".
                    Assert.Equal("OK", ask("[1] set frequencies-hz 14074000"));
                    Assert.Equal("14074000", radio.RadioState().GetFrequencyA());
                    Assert.Equal("UNKNOWN", ask("[1] tune up"));
                }
            }
            finally
            {
                // Runs even when an assertion fails, so the server and radio are always released.
                server.Stop();
                radio.Disconnect();
            }
        }
    }
}
