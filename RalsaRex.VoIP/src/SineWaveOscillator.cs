/*
 * Plays a continuous sine through DirectSoundOut. Callers key the tone by changing Volume, and the
 * provider glides toward it sample by sample. Pitch is read on every buffer, so a change is heard
 * without a restart. PlaySineWave tears down any earlier output and starts a new one under the
 * same lock that Dispose takes, so the two never overlap.
 */
using System;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;

namespace RalsaRex.VoIP
{
    /// <summary>
    /// The CW sidetone: a sine wave at Pitch played on the playback device all the time, heard at
    /// Volume (0 while the key is up).
    /// </summary>
    public static class SineWaveOscillator
    {
        public static int Pitch = 540;
        public static float Volume = 0f;
        public static bool LowLatencySideTone = true;
        public static Guid PlaybackDevice = DirectSoundOut.DSDEVID_DefaultPlayback;

        static object _lock = new object();
        static DirectSoundOut _waveOut;

        public static void PlaySineWave(int pitch)
        {
            lock (_lock)
            {
                Dispose();
                Pitch = pitch;
                // Latency is 40 ms with LowLatencySideTone, otherwise 100 ms. PlaybackDevice and
                // the latency are read only here, so changing either needs another PlaySineWave.
                _waveOut = new DirectSoundOut(PlaybackDevice, LowLatencySideTone ? 40 : 100);
                _waveOut.Init(new SampleToWaveProvider(new SineWaveProvider()));
                _waveOut.Play();
            }
        }

        public static void Dispose()
        {
            lock (_lock)
            {
                if (_waveOut != null)
                {
                    _waveOut.Stop();
                    _waveOut.Dispose();
                    _waveOut = null;
                }
            }
        }

        class SineWaveProvider : ISampleProvider
        {
            double _phase;
            float _level;

            public WaveFormat WaveFormat { get; } = WaveFormat.CreateIeeeFloatWaveFormat(48000, 1);

            public int Read(float[] buffer, int offset, int count)
            {
                // The phase step per sample: 540 Hz at 48000 samples per second gives about 0.0707
                // radians.
                double step = 2 * Math.PI * Pitch / WaveFormat.SampleRate;
                for (int i = 0; i < count; i++)
                {
                    // Follow Volume over about 2 ms so keying does not click.
                    _level += (Volume - _level) * 0.01f;
                    buffer[offset + i] = (float)Math.Sin(_phase) * _level;
                    // Wrapping keeps the phase small, so its precision holds over long playback.
                    _phase = (_phase + step) % (2 * Math.PI);
                }
                // The whole request is always filled, so the stream never ends on its own.
                return count;
            }
        }
    }
}
