// Stands in for NAudio's DirectSoundOut (Windows DirectSound output): one playback device that
// mixes every playing output at real-time pace and writes it to the WAV file named by the
// environment variable RCFORB_PLAYBACK_WAV, or into nothing when it is unset.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using NAudio.Wave.SampleProviders;

namespace NAudio.Wave
{
    public class DirectSoundOut : IWavePlayer
    {
        public static readonly Guid DSDEVID_DefaultPlayback = new Guid("DEF00000-9C6D-47ED-AAF1-4DDA8F2B5C03");

        /// <summary>
        /// Returns one fixed device whatever sound hardware the machine has, while NAudio
        /// enumerates the system's DirectSound devices.
        /// </summary>
        public static IEnumerable<DirectSoundDeviceInfo> Devices
        {
            get
            {
                return new[] { new DirectSoundDeviceInfo { Guid = DSDEVID_DefaultPlayback, Description = "Speakers (stand-in playback device)", ModuleName = "" } };
            }
        }

        internal ISampleProvider Input;

        public DirectSoundOut(Guid device, int latency)
        {
            if (device != DSDEVID_DefaultPlayback && device != Guid.Empty)
                throw new ArgumentException("No such playback device: " + device);
        }

        public void Init(IWaveProvider waveProvider)
        {
            ISampleProvider s = waveProvider.ToSampleProvider();
            // NAudio plays the given format as is, but here every input is turned into 48 kHz
            // stereo floats so the one shared device can mix it.
            if (s.WaveFormat.Channels == 1)
                s = new MonoToStereoSampleProvider(s);
            if (s.WaveFormat.SampleRate != PlaybackDevice.Rate)
                s = new WdlResamplingSampleProvider(s, PlaybackDevice.Rate);
            OutputWaveFormat = waveProvider.WaveFormat;
            Input = s;
            PlaybackDevice.Open(this);
        }

        public void Play()
        {
            if (Input == null)
                throw new InvalidOperationException("Must call Init first");
            PlaybackState = PlaybackState.Playing;
            PlaybackDevice.Open(this);
        }

        public void Pause()
        {
            if (PlaybackState == PlaybackState.Playing)
                PlaybackState = PlaybackState.Paused;
        }

        public void Stop()
        {
            if (PlaybackState != PlaybackState.Stopped)
            {
                PlaybackState = PlaybackState.Stopped;
                PlaybackStopped?.Invoke(this, new StoppedEventArgs());
            }
        }

        public void Dispose()
        {
            Stop();
            PlaybackDevice.Close(this);
        }

        /// <summary>
        /// NAudio's DirectSoundOut reports a volume of 1 and throws when set to anything else,
        /// while here the value is stored and multiplies this output's samples in the mix.
        /// </summary>
        public float Volume { get; set; } = 1f;
        public PlaybackState PlaybackState { get; private set; } = PlaybackState.Stopped;
        public WaveFormat OutputWaveFormat { get; private set; }
        public event EventHandler<StoppedEventArgs> PlaybackStopped;
    }

    internal static class PlaybackDevice
    {
        internal const int Rate = 48000;
        const int Channels = 2;
        static readonly object sync = new object();
        static readonly List<DirectSoundOut> outputs = new List<DirectSoundOut>();
        static Thread thread;
        static volatile bool running;
        static WaveFileWriter wav;

        internal static void Open(DirectSoundOut output)
        {
            lock (sync)
            {
                if (!outputs.Contains(output))
                    outputs.Add(output);
                if (thread == null)
                {
                    string path = Environment.GetEnvironmentVariable("RCFORB_PLAYBACK_WAV");
                    wav = string.IsNullOrEmpty(path) ? null : new WaveFileWriter(path, new WaveFormat(Rate, 16, Channels));
                    running = true;
                    thread = new Thread(Run) { IsBackground = true, Name = "Playback device" };
                    thread.Start();
                }
            }
        }

        internal static void Close(DirectSoundOut output)
        {
            Thread t = null;
            lock (sync)
            {
                outputs.Remove(output);
                if (outputs.Count == 0 && thread != null)
                {
                    running = false;
                    t = thread;
                    thread = null;
                }
            }
            if (t != null && t != Thread.CurrentThread)
                t.Join(1000);
        }

        static void Run()
        {
            WaveFileWriter file = wav;
            var clock = Stopwatch.StartNew();
            long done = 0;
            float[] mix = new float[Rate * Channels / 10];
            float[] buf = new float[mix.Length];
            try
            {
                while (running)
                {
                    Thread.Sleep(10);
                    // This is the number of frames owed since the device started. For example,
                    // after 250 ms with 10,000 frames done it owes 12,000 - 10,000 = 2,000. One
                    // pass is capped at the 4,800 frames (100 ms) that mix holds, and later passes
                    // work off the rest.
                    int frames = (int)Math.Min(clock.ElapsedMilliseconds * Rate / 1000 - done, mix.Length / Channels);
                    if (frames <= 0)
                        continue;
                    int count = frames * Channels;
                    Array.Clear(mix, 0, count);
                    DirectSoundOut[] playing;
                    lock (sync)
                        playing = outputs.FindAll(o => o.PlaybackState == PlaybackState.Playing).ToArray();
                    foreach (var o in playing)
                    {
                        int n = o.Input.Read(buf, 0, count);
                        for (int i = 0; i < n; i++)
                            mix[i] += buf[i] * o.Volume;
                    }
                    if (file != null)
                    {
                        file.WriteSamples(mix, 0, count);
                        file.Flush();
                    }
                    done += frames;
                }
            }
            finally
            {
                if (file != null)
                    file.Dispose();
            }
        }
    }
}
