// Stand-in for NAudio.WinMM's WaveOutEvent, i.e. the Windows sound device (winmm.dll), which Mono
// on Linux lacks. Desktop.csproj compiles it in place of NAudio.WinMM when not built on Windows.
// It plays as a device would: a background thread reads the provider in real time and, when the
// environment variable WAVEOUT_FILE names a file, writes what it read there as a WAV file;
// otherwise the sound is dropped.
using System;
using System.Diagnostics;
using System.Threading;

namespace NAudio.Wave
{
    public class WaveOutEvent : IDisposable
    {
        private IWaveProvider? _provider;
        private Thread? _playbackThread;
        private volatile bool _playing;

        public void Init(IWaveProvider waveProvider)
        {
            _provider = waveProvider;
        }

        public void Play()
        {
            if (_provider == null || _playing) return;
            _playing = true;
            _playbackThread = new Thread(PlaybackLoop) { IsBackground = true };
            _playbackThread.Start();
        }

        public void Stop()
        {
            _playing = false;
            _playbackThread?.Join();
            _playbackThread = null;
        }

        public void Dispose()
        {
            Stop();
        }

        private void PlaybackLoop()
        {
            var format = _provider!.WaveFormat;
            // 10 ms a read, whole sample frames only.
            var buffer = new byte[format.AverageBytesPerSecond / 100 / format.BlockAlign * format.BlockAlign];
            string? path = Environment.GetEnvironmentVariable("WAVEOUT_FILE");
            using var writer = string.IsNullOrEmpty(path) ? null : new WaveFileWriter(path, format);
            var clock = Stopwatch.StartNew();
            long bytesPlayed = 0;
            while (_playing)
            {
                int read = _provider.Read(buffer, 0, buffer.Length);
                writer?.Write(buffer, 0, read);
                bytesPlayed += read;
                // Wait until the device would have played what was read.
                long due = bytesPlayed * 1000 / format.AverageBytesPerSecond;
                int wait = (int)(due - clock.ElapsedMilliseconds);
                if (wait > 0) Thread.Sleep(wait);
            }
        }
    }
}
