/*
 * Turns 16-bit PCM into Speex packets and packets back into PCM. Encode keeps the samples that
 * don't fill a whole encoder frame in _notEncoded and puts them ahead of the next buffer, so
 * callers may pass buffers of any length. Decode widens each sample to every playback channel.
 */
using System;
using NAudio.Wave;
using NarrowBandSpeexLib;

namespace RalsaRex.VoIP
{
    /// <summary>
    /// Narrowband Speex at 8 kHz mono. Each Encode returns one packet of the whole 20 ms frames it
    /// was given. With stereo the decoded audio is played on both channels.
    /// </summary>
    public class NarrowBandSpeexCodec : ICodec
    {
        SpeexEncoder _encoder = new SpeexEncoder(8);
        SpeexDecoder _decoder = new SpeexDecoder();
        WaveFormat _recordFormat = new WaveFormat(8000, 16, 1);
        WaveFormat _playbackFormat;
        bool _stereo;
        short[] _notEncoded = new short[0];

        public NarrowBandSpeexCodec(bool stereo)
        {
            _stereo = stereo;
            _playbackFormat = new WaveFormat(8000, 16, stereo ? 2 : 1);
        }

        public WaveFormat PlaybackFormat()
        {
            return _playbackFormat;
        }

        public WaveFormat RecordFormat()
        {
            return _recordFormat;
        }

        public byte[] Encode(byte[] d, int offset, int len)
        {
            // An odd trailing byte is dropped: len 321 gives 160 new samples.
            short[] pcm = new short[_notEncoded.Length + len / 2];
            Array.Copy(_notEncoded, pcm, _notEncoded.Length);
            Buffer.BlockCopy(d, offset, pcm, _notEncoded.Length * 2, len / 2 * 2);

            // Rounds down to whole frames. If FrameSize were 160 and 350 samples were buffered,
            // whole is 320 and 30 samples wait for the next call.
            int whole = pcm.Length / _encoder.FrameSize * _encoder.FrameSize;
            _notEncoded = new short[pcm.Length - whole];
            Array.Copy(pcm, whole, _notEncoded, 0, _notEncoded.Length);
            // Less than one frame gives null, so callers must skip null packets.
            if (whole == 0)
                return null;
            return _encoder.Encode(pcm, 0, whole);
        }

        public byte[] Decode(byte[] d, int offset, int len)
        {
            short[] pcm = _decoder.Decode(d, offset, len);
            int channels = _stereo ? 2 : 1;
            byte[] result = new byte[pcm.Length * 2 * channels];
            for (int i = 0; i < pcm.Length; i++)
            {
                for (int c = 0; c < channels; c++)
                {
                    // Little-endian: the low byte first, then the high byte, with the same sample
                    // written once for each channel.
                    result[(i * channels + c) * 2] = (byte)pcm[i];
                    result[(i * channels + c) * 2 + 1] = (byte)(pcm[i] >> 8);
                }
            }
            return result;
        }
    }
}
