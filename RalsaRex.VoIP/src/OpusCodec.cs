/*
 * Wraps an Opus encoder and decoder for 16-bit PCM at one sample rate and channel count, used for
 * both recording and playback. Encoding is push style. Encode cuts the incoming bytes into whole
 * frames, hands each encoded frame to EncodedSegmant, and keeps the remainder for the next call.
 * Callers must therefore subscribe to the event rather than use the return value. Decode turns one
 * packet back into interleaved 16-bit bytes.
 */
using System;
using NAudio.Wave;
using POpusCodec;
using POpusCodec.Enums;

namespace RalsaRex.VoIP
{
    public class OpusCodec : ICodec
    {
        OpusEncoder _encoder;
        OpusDecoder _decoder;
        WaveFormat _format;
        int _frameBytes;
        byte[] _notEncoded = new byte[0];

        /// <summary>
        /// Raised with each encoded 20 ms frame; the sender is the frame's byte[].
        /// </summary>
        public event EventHandler EncodedSegmant;

        public OpusCodec(int sampleRate, int channels, int bitrate)
        {
            _format = new WaveFormat(sampleRate, 16, channels);
            _encoder = new OpusEncoder((SamplingRate)sampleRate, (Channels)channels);
            _encoder.Bitrate = bitrate;
            _decoder = new OpusDecoder((SamplingRate)sampleRate, (Channels)channels);
            // Bytes per frame are samples per channel × channels × 2. For example, 960 samples in
            // stereo give 3840 bytes.
            _frameBytes = _encoder.FrameSizePerChannel * channels * 2;
        }

        public WaveFormat PlaybackFormat()
        {
            return _format;
        }

        public WaveFormat RecordFormat()
        {
            return _format;
        }

        /// <summary>
        /// Whole frames are encoded and raised through EncodedSegmant; the rest waits for the next
        /// buffer. Nothing is returned.
        /// </summary>
        public byte[] Encode(byte[] d, int offset, int len)
        {
            byte[] soundBuffer = new byte[len + _notEncoded.Length];
            Buffer.BlockCopy(_notEncoded, 0, soundBuffer, 0, _notEncoded.Length);
            Buffer.BlockCopy(d, offset, soundBuffer, _notEncoded.Length, len);

            // Integer division: 5000 bytes with 3840-byte frames gives one frame, and 1160 bytes
            // are kept.
            int frames = soundBuffer.Length / _frameBytes;
            short[] pcm = new short[_frameBytes / 2];
            // Frames are encoded in order, so EncodedSegmant receives them in the order they were
            // captured.
            for (int f = 0; f < frames; f++)
            {
                Buffer.BlockCopy(soundBuffer, f * _frameBytes, pcm, 0, _frameBytes);
                byte[] frame = _encoder.Encode(pcm);
                if (EncodedSegmant != null)
                {
                    EncodedSegmant(frame, new EventArgs());
                }
            }

            _notEncoded = new byte[soundBuffer.Length - frames * _frameBytes];
            Buffer.BlockCopy(soundBuffer, frames * _frameBytes, _notEncoded, 0, _notEncoded.Length);
            return null;
        }

        public byte[] Decode(byte[] d, int offset, int len)
        {
            // The slice is copied because DecodePacket takes a whole array rather than an offset
            // and length.
            byte[] packet = new byte[len];
            Buffer.BlockCopy(d, offset, packet, 0, len);
            short[] pcm = _decoder.DecodePacket(packet);
            byte[] result = new byte[pcm.Length * 2];
            // BlockCopy counts in bytes, so the length is twice the sample count.
            Buffer.BlockCopy(pcm, 0, result, 0, result.Length);
            return result;
        }
    }
}
