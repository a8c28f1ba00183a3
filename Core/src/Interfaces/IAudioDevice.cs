namespace Core.Interfaces;

/// <summary>
/// Where the sound chip hands its samples: 16-bit little-endian mono PCM at SmsApu.SampleRate.
/// </summary>
public interface IAudioDevice
{
    void AddSamples(byte[] buffer, int offset, int count);
}
