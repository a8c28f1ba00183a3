using Core.Audio;
using Core.Interfaces;
using NAudio.Wave;

namespace Desktop.Audio
{
    /// <summary>
    /// Plays the sound chip's samples on the default output device.
    /// </summary>
    public class NAudioPlayer : IAudioDevice
    {
        private readonly BufferedWaveProvider _waveProvider;
        private readonly WaveOutEvent _waveOut;

        public NAudioPlayer()
        {
            _waveProvider = new BufferedWaveProvider(new WaveFormat(SmsApu.SampleRate, 16, 1))
            {
                // Turbo Mode makes samples faster than they play; the excess is dropped so the
                // emulator never waits on the sound card.
                DiscardOnBufferOverflow = true
            };
            _waveOut = new WaveOutEvent();
            _waveOut.Init(_waveProvider);
            _waveOut.Play();
        }

        public void AddSamples(byte[] buffer, int offset, int count)
        {
            _waveProvider.AddSamples(buffer, offset, count);
        }

        public void Stop()
        {
            _waveOut.Stop();
            _waveOut.Dispose();
        }
    }
}
