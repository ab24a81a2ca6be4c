using NAudio.Wave;

namespace RalsaRex.VoIP
{
    /// <summary>
    /// A voice codec: 16-bit PCM in the record format is encoded, and packets are decoded to PCM
    /// in the playback format. Encode may return null when its frames are raised by an event.
    /// </summary>
    public interface ICodec
    {
        WaveFormat PlaybackFormat();
        WaveFormat RecordFormat();
        byte[] Encode(byte[] d, int offset, int len);
        byte[] Decode(byte[] d, int offset, int len);
    }
}
