// Stands in for NAudio's WaveIn / WaveInEvent (Windows WinMM capture): one capture device that
// delivers buffers at real-time pace, read from the WAV file named by the environment variable
// RCFORB_CAPTURE_WAV (converted to the requested format, silence after its end), else silence.
using System;
using System.Diagnostics;
using System.Threading;
using NAudio.Mixer;
using NAudio.Wave.SampleProviders;

namespace NAudio.Wave
{
    public struct WaveInCapabilities
    {
        public string ProductName { get; internal set; }
    }

    public class WaveIn
    {
        internal static double Level = 100;
        static readonly MixerLine line = new MixerLine(MixerLineComponentType.SourceMicrophone);

        public static int DeviceCount { get { return 1; } }

        /// <summary>
        /// Only device 0 exists here, and any other number throws ArgumentOutOfRangeException,
        /// where NAudio reports a failed device query with MmException.
        /// </summary>
        public static WaveInCapabilities GetCapabilities(int devNumber)
        {
            if (devNumber != 0)
                throw new ArgumentOutOfRangeException("devNumber");
            return new WaveInCapabilities { ProductName = "Microphone (stand-in capture device)" };
        }

        public MixerLine GetMixerLine()
        {
            return line;
        }
    }

    public class WaveInEvent : WaveIn, IWaveIn
    {
        Thread thread;
        volatile bool recording;

        public int DeviceNumber { get; set; }
        public int NumberOfBuffers { get; set; } = 2;
        public int BufferMilliseconds { get; set; } = 100;
        public WaveFormat WaveFormat { get; set; } = new WaveFormat(8000, 16, 1);
        public event EventHandler<WaveInEventArgs> DataAvailable;
        public event EventHandler<StoppedEventArgs> RecordingStopped;

        public void StartRecording()
        {
            if (recording)
                throw new InvalidOperationException("Already recording");
            GetCapabilities(DeviceNumber);
            IWaveProvider source = null;
            string path = Environment.GetEnvironmentVariable("RCFORB_CAPTURE_WAV");
            if (!string.IsNullOrEmpty(path))
            {
                ISampleProvider s = new WaveFileReader(path).ToSampleProvider();
                if (s.WaveFormat.Channels != WaveFormat.Channels)
                    s = WaveFormat.Channels == 1 ? (ISampleProvider)new StereoToMonoSampleProvider(s) : new MonoToStereoSampleProvider(s);
                if (s.WaveFormat.SampleRate != WaveFormat.SampleRate)
                    s = new WdlResamplingSampleProvider(s, WaveFormat.SampleRate);
                source = new SampleToWaveProvider16(s);
            }
            recording = true;
            thread = new Thread(() => Run(source)) { IsBackground = true, Name = "Capture device" };
            thread.Start();
        }

        public void StopRecording()
        {
            recording = false;
            if (thread != null && thread != Thread.CurrentThread)
                thread.Join(1000);
            thread = null;
        }

        void Run(IWaveProvider source)
        {
            Exception error = null;
            try
            {
                int bytes = WaveFormat.AverageBytesPerSecond * BufferMilliseconds / 1000;
                bytes -= bytes % WaveFormat.BlockAlign;
                var clock = Stopwatch.StartNew();
                long sent = 0;
                while (recording)
                {
                    // Buffer k is sent once (k + 1) × BufferMilliseconds have passed. With the
                    // defaults (8 kHz, 16-bit mono, 100 ms) that is 1,600 bytes every 100 ms, and
                    // NumberOfBuffers plays no part.
                    if (clock.ElapsedMilliseconds < (sent + 1) * BufferMilliseconds)
                    {
                        Thread.Sleep(5);
                        continue;
                    }
                    byte[] buffer = new byte[bytes];
                    int n = source == null ? 0 : source.Read(buffer, 0, bytes);
                    if (n < bytes)
                        source = null;
                    // Every 16-bit pair is scaled whatever the format's bit depth, and at 100 the
                    // buffer passes untouched.
                    if (Level < 100)
                        for (int i = 0; i + 1 < bytes; i += 2)
                        {
                            short v = (short)(BitConverter.ToInt16(buffer, i) * Level / 100);
                            buffer[i] = (byte)v;
                            buffer[i + 1] = (byte)(v >> 8);
                        }
                    DataAvailable?.Invoke(this, new WaveInEventArgs(buffer, bytes));
                    sent++;
                }
            }
            catch (Exception ex)
            {
                error = ex;
                recording = false;
            }
            RecordingStopped?.Invoke(this, new StoppedEventArgs(error));
        }

        public void Dispose()
        {
            StopRecording();
        }
    }
}
