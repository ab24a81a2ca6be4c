/*
 * Tests the VoIP audio code: the Opus and narrow-band Speex codecs on their own, AudioManager's
 * playback, capture and VOX paths, and the CW paddle decoder. AudioManager and CwPaddleDecoder are
 * static, so the constructor and Dispose, which xUnit runs around each test, set the audio levels
 * and then undo every flag, device, environment variable and decoder thread a test may leave
 * behind. Tests that use devices point RCFORB_PLAYBACK_WAV or RCFORB_CAPTURE_WAV at WAV files in a
 * per-instance temp folder before calling CreateDevices, then read the sound back with the Tone,
 * Shorts and Measure helpers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using NAudio.Wave;
using RalsaRex.VoIP;
using Xunit;

namespace RalsaRex.Tests
{
    public class VoipTests : IDisposable
    {
        /// <summary>
        /// A fresh GUID folder for each test instance keeps concurrent runs from sharing WAV files.
        /// Dispose deletes the folder and ignores any failure.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "rcforb-voip-" + Guid.NewGuid().ToString("N"));

        public VoipTests()
        {
            Directory.CreateDirectory(dir);
            AudioManager.MicrophoneLevel = 100;
            AudioManager.Volume = 0.5f;
        }

        public void Dispose()
        {
            AudioManager.RaiseMicrophoneDataEvents = false;
            AudioManager.VoxDetection = false;
            // Devices are destroyed before the environment variables are cleared, so an open
            // device does not outlive its configuration.
            AudioManager.DestroyDevices();
            Environment.SetEnvironmentVariable("RCFORB_PLAYBACK_WAV", null);
            Environment.SetEnvironmentVariable("RCFORB_CAPTURE_WAV", null);
            CwPaddleDecoder.StopPaddleDecodeThread();
            try { Directory.Delete(dir, true); } catch { }
        }

        /// <summary>
        /// Builds interleaved 16-bit samples. i / channels is the frame index, so every channel of
        /// a frame gets the same value. For example, 48000 Hz, 1 channel and 1.0 s give 48000
        /// samples, with amplitude 0.5 peaking near 16383.
        /// </summary>
        private static short[] Tone(int rate, int channels, double seconds, double amplitude, double freq = 440)
        {
            var pcm = new short[(int)(rate * seconds) * channels];
            for (int i = 0; i < pcm.Length; i++)
            {
                pcm[i] = (short)(Math.Sin(2 * Math.PI * freq * (i / channels) / rate) * amplitude * short.MaxValue);
            }
            return pcm;
        }

        /// <summary>
        /// Copies the shorts as raw memory, two bytes each in machine byte order, which is the
        /// layout the codecs and WAV writer are given here.
        /// </summary>
        private static byte[] Bytes(short[] pcm)
        {
            var b = new byte[pcm.Length * 2];
            Buffer.BlockCopy(pcm, 0, b, 0, b.Length);
            return b;
        }

        private static short[] Shorts(IEnumerable<byte[]> chunks)
        {
            var b = chunks.SelectMany(c => c).ToArray();
            // Integer division drops a trailing odd byte.
            var pcm = new short[b.Length / 2];
            Buffer.BlockCopy(b, 0, pcm, 0, pcm.Length * 2);
            return pcm;
        }

        /// <summary>Peak level (0..1) and the frequency from zero crossings of one channel's loud part.</summary>
        private static void Measure(short[] pcm, int rate, int channels, out double peak, out double freq)
        {
            // Only channel 0 is measured: every channels-th sample. An empty input gives peak 0
            // and freq 0.
            var ch = pcm.Where((s, i) => i % channels == 0).ToArray();
            peak = ch.Length == 0 ? 0 : ch.Max(s => Math.Abs((int)s)) / (double)short.MaxValue;
            // Samples below a quarter of the peak are not counted as loud, so quiet lead-in and
            // tail are left out of the frequency span.
            double floor = peak * short.MaxValue / 4;
            var loud = ch.Select((s, i) => new { s, i }).Where(x => Math.Abs((int)x.s) > floor).ToArray();
            freq = 0;
            if (loud.Length > 1)
            {
                int first = loud.First().i, last = loud.Last().i;
                int crossings = 0;
                // Sign changes are counted between the first and last loud sample. Zero counts as
                // non-negative.
                for (int i = first + 1; i <= last; i++)
                {
                    if ((ch[i - 1] < 0) != (ch[i] < 0)) crossings++;
                }
                // Two crossings make one cycle. For example, 880 crossings over 48000 samples at
                // 48000 Hz give 880 / 2 / 1.0 = 440 Hz.
                freq = crossings / 2.0 / ((last - first) / (double)rate);
            }
        }

        /// <summary>
        /// Polls every 2 ms until the deadline. The final return evaluates the condition once more,
        /// so a condition that turns true right at the deadline still passes.
        /// </summary>
        private static bool WaitFor(Func<bool> done, int ms)
        {
            var end = DateTime.Now.AddMilliseconds(ms);
            while (!done() && DateTime.Now < end)
            {
                Thread.Sleep(2);
            }
            return done();
        }

        private string WriteWav(string name, short[] pcm, int rate)
        {
            var path = Path.Combine(dir, name);
            // Always mono and 16-bit, at the given rate.
            using (var w = new WaveFileWriter(path, new WaveFormat(rate, 16, 1)))
            {
                w.Write(Bytes(pcm), 0, pcm.Length * 2);
            }
            return path;
        }

        [Fact]
        public void Opus_RoundTrip_RaisesOneSegmentPer20msFrame()
        {
            var codec = new OpusCodec(48000, 1, 24000);
            var frames = new List<byte[]>();
            // Encode returns null for every call here. Encoded frames arrive only through
            // EncodedSegmant, one for each whole 20 ms frame.
            codec.EncodedSegmant += (s, e) => frames.Add((byte[])s);
            var input = Bytes(Tone(48000, 1, 1.0, 0.5));
            // Odd-sized buffers: what is left over waits for the next one.
            for (int pos = 0; pos < input.Length; pos += 1400)
            {
                Assert.Null(codec.Encode(input, pos, Math.Min(1400, input.Length - pos)));
            }

            // 96000 / 1920 = 50 frames, with nothing left over at the end.
            Assert.Equal(50, frames.Count);
            // The encoded total must be under a tenth of the PCM size, below 9600 bytes.
            Assert.True(frames.Sum(f => f.Length) < input.Length / 10);
            var decoded = frames.Select(f => codec.Decode(f, 0, f.Length)).ToList();
            Assert.All(decoded, d => Assert.Equal(960 * 2, d.Length));
            double peak, freq;
            Measure(Shorts(decoded), 48000, 1, out peak, out freq);
            Assert.InRange(peak, 0.3, 0.8);
            Assert.InRange(freq, 420, 460);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Speex_RoundTrip_DecodesEveryFrameOfAPacket(bool stereo)
        {
            var codec = new NarrowBandSpeexCodec(stereo);
            // Speex here always records at 8000 Hz. The stereo flag only changes the playback
            // format.
            Assert.Equal(8000, codec.RecordFormat().SampleRate);
            Assert.Equal(stereo ? 2 : 1, codec.PlaybackFormat().Channels);
            var input = Bytes(Tone(8000, 1, 1.0, 0.5));
            var decoded = new List<byte[]>();
            // 40 ms buffers: two frames to a packet.
            for (int pos = 0; pos < input.Length; pos += 640)
            {
                var packet = codec.Encode(input, pos, 640);
                Assert.True(packet.Length > 0 && packet.Length < 100);
                decoded.Add(codec.Decode(packet, 0, packet.Length));
            }

            // Each packet decodes to 320 samples, with each sample doubled when stereo.
            Assert.All(decoded, d => Assert.Equal(640 * (stereo ? 2 : 1), d.Length));
            var pcm = Shorts(decoded);
            if (stereo)
            {
                // Stereo output must carry the mono signal on both channels, with left equal to
                // right in every frame.
                Assert.True(Enumerable.Range(0, pcm.Length / 2).All(i => pcm[2 * i] == pcm[2 * i + 1]));
            }
            double peak, freq;
            Measure(pcm, 8000, stereo ? 2 : 1, out peak, out freq);
            Assert.InRange(peak, 0.25, 0.9);
            Assert.InRange(freq, 420, 460);
        }

        [Fact]
        public void PushPlaybackAudio_ReachesThePlaybackDevice()
        {
            var wav = Path.Combine(dir, "out.wav");
            // The playback device writes what it plays to this WAV file. The variable must be set
            // before CreateDevices.
            Environment.SetEnvironmentVariable("RCFORB_PLAYBACK_WAV", wav);
            Assert.Equal(AudioManager.VoipAbilities.PlaybackAndCapture, AudioManager.CreateDevices(false, AudioManager.VoipCodec.Opus));

            var remote = new OpusCodec(48000, 1, 24000);
            var frames = new List<byte[]>();
            remote.EncodedSegmant += (s, e) => frames.Add((byte[])s);
            var tone = Bytes(Tone(48000, 1, 0.6, 0.5));
            // 0.6 s of 48 kHz mono is 28800 samples, giving 30 whole frames pushed as if they came
            // from a remote station.
            remote.Encode(tone, 0, tone.Length);
            foreach (var f in frames)
            {
                AudioManager.PushPlaybackAudio(f, f.Length);
            }
            // Gives the playback device time to play the 600 ms out. DestroyDevices must then
            // close the device before the WAV file can be read.
            Thread.Sleep(1200);
            AudioManager.DestroyDevices();

            short[] played;
            using (var r = new WaveFileReader(wav))
            {
                Assert.Equal(48000, r.WaveFormat.SampleRate);
                var b = new byte[r.Length];
                r.Read(b, 0, b.Length);
                played = Shorts(new[] { b });
            }
            double peak, freq;
            // The output is read as 48 kHz stereo, and only its first channel is measured.
            Measure(played, 48000, 2, out peak, out freq);
            // Volume 0.5 of a 0.5 tone.
            Assert.InRange(peak, 0.15, 0.4);
            Assert.InRange(freq, 420, 460);
        }

        [Theory]
        [InlineData(AudioManager.VoipCodec.Opus)]
        [InlineData(AudioManager.VoipCodec.Speex)]
        public void MicrophoneData_CarriesTheCapturedAudio(AudioManager.VoipCodec codec)
        {
            // The capture device reads its input from this WAV file, a 1 s tone at 48 kHz, instead
            // of a microphone.
            Environment.SetEnvironmentVariable("RCFORB_CAPTURE_WAV", WriteWav("mic.wav", Tone(48000, 1, 1.0, 0.5), 48000));
            var packets = new List<byte[]>();
            // The handler locks the list because it may run on another thread. Every read of
            // packets below takes the same lock.
            EventHandler onData = (s, e) => { lock (packets) packets.Add((byte[])s); };
            AudioManager.MicrophoneData += onData;
            try
            {
                AudioManager.RaiseMicrophoneDataEvents = true;
                Assert.Equal(AudioManager.VoipAbilities.PlaybackAndCapture, AudioManager.CreateDevices(false, codec));
                // With 20 ms Opus frames, 40 packets cover 800 ms of the 1 s file. Speex needs
                // only half as many packets.
                Assert.True(WaitFor(() => { lock (packets) return packets.Count >= (codec == AudioManager.VoipCodec.Opus ? 40 : 20); }, 3000));
            }
            finally
            {
                // Unsubscribing and destroying the devices in finally keeps a timed-out wait from
                // leaving the handler on the static event.
                AudioManager.MicrophoneData -= onData;
                AudioManager.DestroyDevices();
            }

            // A fresh decoder of the same codec decodes the packets. Its playback rate, 48000 for
            // Opus or 8000 for Speex, sets the time base for Measure.
            ICodec decoder = codec == AudioManager.VoipCodec.Opus ? (ICodec)new OpusCodec(48000, 1, 24000) : new NarrowBandSpeexCodec(false);
            int rate = decoder.PlaybackFormat().SampleRate;
            double peak, freq;
            lock (packets)
            {
                Measure(Shorts(packets.Select(p => decoder.Decode(p, 0, p.Length))), rate, 1, out peak, out freq);
            }
            Assert.InRange(peak, 0.25, 0.9);
            Assert.InRange(freq, 420, 460);
        }

        [Fact]
        public void Vox_OnAboveGain_OffAfterDelayOfQuiet()
        {
            // The input is 0.5 s at 0.05, then 0.6 s at 0.5, then 2 s of silence (96000 samples).
            // Only the loud part is above the 0.15 activate gain.
            var quiet = Tone(48000, 1, 0.5, 0.05);
            var loud = Tone(48000, 1, 0.6, 0.5);
            var silence = new short[48000 * 2];
            Environment.SetEnvironmentVariable("RCFORB_CAPTURE_WAV", WriteWav("vox.wav", quiet.Concat(loud).Concat(silence).ToArray(), 48000));
            var events = new List<Tuple<bool, DateTime>>();
            EventHandler onVox = (s, e) => { lock (events) events.Add(Tuple.Create((bool)s, DateTime.Now)); };
            AudioManager.VoxChanged += onVox;
            try
            {
                AudioManager.VoxActivateGain = 0.15f;
                AudioManager.VoxDelay = TimeSpan.FromMilliseconds(400);
                AudioManager.VoxDetection = true;
                var start = DateTime.Now;
                AudioManager.CreateDevices(false, AudioManager.VoipCodec.Opus);
                // The wait of up to 4 s covers the whole 3.1 s file.
                Assert.True(WaitFor(() => { lock (events) return events.Count >= 2; }, 4000));
                // The extra 300 ms catches any third event that would break the exact on/off
                // sequence below.
                Thread.Sleep(300);
                lock (events)
                {
                    Assert.Equal(new[] { true, false }, events.Select(e => e.Item1));
                    Assert.True((events[0].Item2 - start).TotalMilliseconds > 400, "the quiet part must not trigger VOX");
                    // Off is expected about 600 ms of loud tone plus the 400 ms delay after on,
                    // near 1000 ms, within the 850 to 2000 ms window.
                    Assert.InRange((events[1].Item2 - events[0].Item2).TotalMilliseconds, 850, 2000);
                }
            }
            finally
            {
                AudioManager.VoxChanged -= onVox;
            }
        }

        [Fact]
        public void PaddleDecoder_TurnsDitAndDahIntoElementsAndCharacters()
        {
            var elements = new List<char>();
            var chars = new List<string>();
            EventHandler onElement = (s, e) => { lock (elements) elements.Add((char)s); };
            EventHandler onChar = (s, e) => { lock (chars) chars.Add((string)s); };
            CwPaddleDecoder.ElementDecoded += onElement;
            CwPaddleDecoder.CharDecoded += onChar;
            try
            {
                CwPaddleDecoder.Mode = CwPaddleDecoder.IambicMode.A;
                CwPaddleDecoder.CwWeight = 1.0f;
                // At 10 WPM a dit is 1200 / 10 = 120 ms, and a dah is three dits.
                CwPaddleDecoder.WordsPerMinute = 10; // 120 ms dit, 360 ms dah
                CwPaddleDecoder.BeginPaddleDecodeThread();
                Thread.Sleep(50);

                // A dah released during its tone is sent whole.
                CwPaddleDecoder.DAH = true;
                // The dah element is raised while the paddle is still held. Releasing early must
                // not cut it short.
                Assert.True(WaitFor(() => { lock (elements) return elements.Count == 1; }, 2000));
                CwPaddleDecoder.DAH = false;
                Assert.True(WaitFor(() => { lock (chars) return chars.Count == 1; }, 2000));

                // A held dit repeats; released in the third tone, it gives three.
                CwPaddleDecoder.DIT = true;
                // Count 5 means three dits after the dah and the space that followed it.
                Assert.True(WaitFor(() => { lock (elements) return elements.Count == 5; }, 2000));
                CwPaddleDecoder.DIT = false;
                // Releasing the dit gives the character S, and then, after the pause, a " " word
                // character.
                Assert.True(WaitFor(() => { lock (chars) return chars.Count == 3; }, 3000));
            }
            finally
            {
                CwPaddleDecoder.ElementDecoded -= onElement;
                CwPaddleDecoder.CharDecoded -= onChar;
                CwPaddleDecoder.StopPaddleDecodeThread();
            }
            Assert.Equal(new[] { "T", "S", " " }, chars);
            // Elements hold a space after each letter's elements and end with '0', in the order
            // they were raised.
            Assert.Equal("- ... 0", new string(elements.ToArray()));
        }

        [Fact]
        public void PaddleDecoder_StraightKeyRaisesKeyOnAndKeyOffWithDuration()
        {
            var keyed = new List<string>();
            EventHandler onKeyOn = (s, e) => { lock (keyed) keyed.Add("on"); };
            EventHandler onKeyOff = (s, e) => { lock (keyed) keyed.Add("off " + (double)s); };
            CwPaddleDecoder.KeyOn += onKeyOn;
            CwPaddleDecoder.KeyOff += onKeyOff;
            try
            {
                CwPaddleDecoder.BeginPaddleDecodeThread();
                Thread.Sleep(50);
                // KEY is held for about 200 ms. KeyOff carries the held time in milliseconds as
                // its sender.
                CwPaddleDecoder.KEY = true;
                Thread.Sleep(200);
                CwPaddleDecoder.KEY = false;
                Assert.True(WaitFor(() => { lock (keyed) return keyed.Count == 2; }, 2000));

                // Stopping while the key is held turns the sidetone off.
                CwPaddleDecoder.KEY = true;
                Assert.True(WaitFor(() => AudioManager.CwSideToneKey, 2000));
                // Stopping the thread is expected to clear CwSideToneKey before it returns,
                // because the check right after it does not wait.
                CwPaddleDecoder.StopPaddleDecodeThread();
                Assert.False(AudioManager.CwSideToneKey);
            }
            finally
            {
                CwPaddleDecoder.KeyOn -= onKeyOn;
                CwPaddleDecoder.KeyOff -= onKeyOff;
                CwPaddleDecoder.StopPaddleDecodeThread();
            }
            Assert.Equal("on", keyed[0]);
            // Substring(4) skips "off " to read the duration, which must lie near the 200 ms hold,
            // within 150 to 400.
            Assert.InRange(double.Parse(keyed[1].Substring(4)), 150, 400);
        }
    }
}
