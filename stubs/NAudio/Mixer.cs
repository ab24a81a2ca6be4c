// Stands in for NAudio's NAudio.Mixer (Windows WinMM mixer): the stand-in capture device's mixer,
// whose microphone volume control scales the captured samples.
using System.Collections.Generic;
using NAudio.Wave;

namespace NAudio.Mixer
{
    public enum MixerLineComponentType
    {
        DestinationWaveIn,
        SourceMicrophone
    }

    public enum MixerControlType
    {
        Volume
    }

    public class MixerControl
    {
        public MixerControlType ControlType { get; internal set; }
    }

    public class UnsignedMixerControl : MixerControl
    {
        /// <summary>
        /// Reads and writes the single static WaveIn.Level, clamped to 0..100, rather than a device
        /// control, so every instance shares one value that scales captured samples.
        /// </summary>
        public double Percent
        {
            get { return WaveIn.Level; }
            set { WaveIn.Level = System.Math.Min(System.Math.Max(value, 0), 100); }
        }
    }

    public class MixerLine
    {
        internal MixerLine(MixerLineComponentType type, params MixerLine[] sources)
        {
            ComponentType = type;
            Sources = sources;
            Controls = sources.Length == 0 ? new MixerControl[] { new UnsignedMixerControl { ControlType = MixerControlType.Volume } } : new MixerControl[0];
        }

        public MixerLineComponentType ComponentType { get; private set; }
        public IEnumerable<MixerLine> Sources { get; private set; }
        public IEnumerable<MixerControl> Controls { get; private set; }
    }

    public class Mixer
    {
        public Mixer(int mixerIndex)
        {
            WaveIn.GetCapabilities(mixerIndex);
            Destinations = new[] { new MixerLine(MixerLineComponentType.DestinationWaveIn, new WaveIn().GetMixerLine()) };
        }

        public IEnumerable<MixerLine> Destinations { get; private set; }
    }
}
