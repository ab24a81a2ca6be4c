// Stands in for NarrowBandSpeexLib (a narrowband Speex codec library): encoder and decoder that
// RalsaRex.VoIP.NarrowBandSpeexCodec uses, calling Debian's libspeex1 (libspeex.so.1) by P/Invoke.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace NarrowBandSpeexLib
{
    static class Native
    {
        const string Lib = "libspeex.so.1";
        internal const int SPEEX_GET_FRAME_SIZE = 3;
        internal const int SPEEX_SET_QUALITY = 4;
        internal const int SPEEX_MODEID_NB = 0;

        [DllImport(Lib)] internal static extern IntPtr speex_lib_get_mode(int mode);
        [DllImport(Lib)] internal static extern IntPtr speex_encoder_init(IntPtr mode);
        [DllImport(Lib)] internal static extern void speex_encoder_destroy(IntPtr state);
        [DllImport(Lib)] internal static extern int speex_encoder_ctl(IntPtr state, int request, ref int value);
        [DllImport(Lib)] internal static extern int speex_encode_int(IntPtr state, short[] input, IntPtr bits);
        [DllImport(Lib)] internal static extern IntPtr speex_decoder_init(IntPtr mode);
        [DllImport(Lib)] internal static extern void speex_decoder_destroy(IntPtr state);
        [DllImport(Lib)] internal static extern int speex_decoder_ctl(IntPtr state, int request, ref int value);
        [DllImport(Lib)] internal static extern int speex_decode_int(IntPtr state, IntPtr bits, short[] output);
        [DllImport(Lib)] internal static extern void speex_bits_init(IntPtr bits);
        [DllImport(Lib)] internal static extern void speex_bits_destroy(IntPtr bits);
        [DllImport(Lib)] internal static extern void speex_bits_reset(IntPtr bits);
        [DllImport(Lib)] internal static extern void speex_bits_read_from(IntPtr bits, byte[] bytes, int len);
        [DllImport(Lib)] internal static extern int speex_bits_write(IntPtr bits, byte[] bytes, int maxLen);
        [DllImport(Lib)] internal static extern int speex_bits_nbytes(IntPtr bits);
        [DllImport(Lib)] internal static extern void speex_bits_insert_terminator(IntPtr bits);

        internal static IntPtr NewBits()
        {
            // SpeexBits is a small struct (pointer and seven ints); 128 bytes leave room on any ABI.
            IntPtr bits = Marshal.AllocHGlobal(128);
            speex_bits_init(bits);
            return bits;
        }

        internal static void FreeBits(IntPtr bits)
        {
            speex_bits_destroy(bits);
            Marshal.FreeHGlobal(bits);
        }
    }

    public class SpeexEncoder
    {
        readonly IntPtr _state;
        readonly IntPtr _bits;
        readonly object _lock = new object();

        public SpeexEncoder(int quality)
        {
            _state = Native.speex_encoder_init(Native.speex_lib_get_mode(Native.SPEEX_MODEID_NB));
            Native.speex_encoder_ctl(_state, Native.SPEEX_SET_QUALITY, ref quality);
            int frameSize = 0;
            Native.speex_encoder_ctl(_state, Native.SPEEX_GET_FRAME_SIZE, ref frameSize);
            FrameSize = frameSize;
            _bits = Native.NewBits();
        }

        ~SpeexEncoder()
        {
            Native.FreeBits(_bits);
            Native.speex_encoder_destroy(_state);
        }

        /// <summary>Samples in one 20 ms frame (160 at 8 kHz).</summary>
        public int FrameSize { get; private set; }

        /// <summary>Encodes the whole frames in count samples from offset into one packet.</summary>
        public byte[] Encode(short[] pcm, int offset, int count)
        {
            lock (_lock)
            {
                short[] frame = new short[FrameSize];
                Native.speex_bits_reset(_bits);
                for (int pos = offset; pos + FrameSize <= offset + count; pos += FrameSize)
                {
                    Array.Copy(pcm, pos, frame, 0, FrameSize);
                    Native.speex_encode_int(_state, frame, _bits);
                }
                Native.speex_bits_insert_terminator(_bits);
                byte[] packet = new byte[Native.speex_bits_nbytes(_bits)];
                Native.speex_bits_write(_bits, packet, packet.Length);
                return packet;
            }
        }
    }

    public class SpeexDecoder
    {
        readonly IntPtr _state;
        readonly IntPtr _bits;
        readonly int _frameSize;
        readonly object _lock = new object();

        public SpeexDecoder()
        {
            _state = Native.speex_decoder_init(Native.speex_lib_get_mode(Native.SPEEX_MODEID_NB));
            Native.speex_decoder_ctl(_state, Native.SPEEX_GET_FRAME_SIZE, ref _frameSize);
            _bits = Native.NewBits();
        }

        ~SpeexDecoder()
        {
            Native.FreeBits(_bits);
            Native.speex_decoder_destroy(_state);
        }

        /// <summary>Decodes every frame of one packet.</summary>
        public short[] Decode(byte[] data, int offset, int count)
        {
            lock (_lock)
            {
                byte[] packet = new byte[count];
                Buffer.BlockCopy(data, offset, packet, 0, count);
                Native.speex_bits_read_from(_bits, packet, count);
                var pcm = new List<short>();
                short[] frame = new short[_frameSize];
                for (int i = 0; i < count * 2 && Native.speex_decode_int(_state, _bits, frame) == 0; i++)
                    pcm.AddRange(frame);
                return pcm.ToArray();
            }
        }
    }
}
