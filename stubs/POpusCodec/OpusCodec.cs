// Stands in for POpusCodec (a wrapper around the native Opus library): the encoder and decoder
// that RalsaRex.VoIP.OpusCodec uses, handing the work to the Concentus package.
using System;
using POpusCodec.Enums;

namespace POpusCodec.Enums
{
    public enum SamplingRate
    {
        Sampling08000 = 8000,
        Sampling12000 = 12000,
        Sampling16000 = 16000,
        Sampling24000 = 24000,
        Sampling48000 = 48000
    }

    public enum Channels
    {
        Mono = 1,
        Stereo = 2
    }
}

namespace POpusCodec
{
    public class OpusEncoder
    {
        readonly Concentus.Structs.OpusEncoder _encoder;
        readonly int _channels;
        readonly byte[] _packet = new byte[4000];

        public OpusEncoder(SamplingRate inputSamplingRateHz, Channels numChannels)
        {
            _encoder = new Concentus.Structs.OpusEncoder((int)inputSamplingRateHz, (int)numChannels, Concentus.Enums.OpusApplication.OPUS_APPLICATION_VOIP);
            _channels = (int)numChannels;
            FrameSizePerChannel = (int)inputSamplingRateHz / 50;
        }

        /// <summary>Samples per channel in one 20 ms frame.</summary>
        public int FrameSizePerChannel { get; private set; }

        public int Bitrate
        {
            get { return _encoder.Bitrate; }
            set { _encoder.Bitrate = value; }
        }

        public byte[] Encode(short[] pcmSamples)
        {
            int len = _encoder.Encode(pcmSamples, 0, pcmSamples.Length / _channels, _packet, 0, _packet.Length);
            byte[] result = new byte[len];
            Buffer.BlockCopy(_packet, 0, result, 0, len);
            return result;
        }
    }

    public class OpusDecoder
    {
        readonly Concentus.Structs.OpusDecoder _decoder;
        readonly int _channels;
        readonly short[] _pcm;

        public OpusDecoder(SamplingRate outputSamplingRateHz, Channels numChannels)
        {
            _decoder = new Concentus.Structs.OpusDecoder((int)outputSamplingRateHz, (int)numChannels);
            _channels = (int)numChannels;
            _pcm = new short[(int)outputSamplingRateHz * 120 / 1000 * _channels];
        }

        public short[] DecodePacket(byte[] packetData)
        {
            int samples = _decoder.Decode(packetData, 0, packetData.Length, _pcm, 0, _pcm.Length / _channels, false);
            short[] result = new short[samples * _channels];
            Array.Copy(_pcm, result, result.Length);
            return result;
        }
    }
}
