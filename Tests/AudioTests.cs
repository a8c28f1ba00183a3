using System.Collections.Generic;
using System.Linq;
using Core;
using Core.Audio;
using Core.Interfaces;
using Xunit;

namespace Tests
{
    public class AudioTests
    {
        /// <summary>
        /// Keeps every sample the chip hands over.
        /// </summary>
        sealed class SampleCollector : IAudioDevice
        {
            public readonly List<short> Samples = new List<short>();

            public void AddSamples(byte[] buffer, int offset, int count)
            {
                for (int i = offset; i < offset + count; i += 2)
                    Samples.Add((short)(buffer[i] | (buffer[i + 1] << 8)));
            }

            public int RisingEdges() => Enumerable.Range(1, Samples.Count - 1).Count(i => Samples[i - 1] <= 0 && Samples[i] > 0);
        }

        static SampleCollector RunChip(SmsApu apu, int seconds, params byte[] writes)
        {
            var collector = new SampleCollector();
            apu.AudioDevice = collector;
            foreach (byte value in writes) apu.WritePort7F(value);
            for (int tStates = 0; tStates < SmsApu.CpuClock * seconds; tStates += 228) apu.Update(228);
            return collector;
        }

        [Fact]
        public void ProgramPlaysToneThroughPort7F()
        {
            var machine = new SmsMachine();
            var collector = new SampleCollector();
            machine.AudioProcessor.AudioDevice = collector;
            machine.LoadCartridge(TestRoms.Build(new byte[]
            {
                0x3E, 0x8E, 0xD3, 0x7F, // tone 0 period, low bits 0xE
                0x3E, 0x0F, 0xD3, 0x7F, // ... high bits 0x0F: period 0x0FE
                0x3E, 0x90, 0xD3, 0x7F, // tone 0 volume 0
                0x18, 0xFE,             // JR to itself
            }));

            for (int frame = 0; frame < 60; frame++) machine.RunFrame();

            // 3,579,545 / (32 * 254) = 440.4 Hz over 60 frames of 1/59.92 s.
            double seconds = collector.Samples.Count / (double)SmsApu.SampleRate;
            Assert.True(seconds > 0.9, $"only {seconds} s of sound");
            Assert.InRange(collector.RisingEdges() / seconds, 435, 446);
        }

        [Fact]
        public void LatchAndDataWritesLandInTheRegistersTheDebuggerShows()
        {
            var apu = new SmsApu();
            apu.WritePort7F(0x8E);  // latch tone 0, low bits 0xE
            apu.WritePort7F(0x0F);  // data: upper six bits
            apu.WritePort7F(0x81);  // a new latch changes only the low bits
            apu.WritePort7F(0xB5);  // tone 1 volume 5
            apu.WritePort7F(0xD0);  // tone 2 volume 0 ...
            apu.WritePort7F(0x07);  // ... then a data byte sets it to 7
            apu.WritePort7F(0xCA);  // tone 2 period low bits 0xA
            apu.WritePort7F(0x3F);  // ... upper bits all set
            apu.WritePort7F(0xEE);  // noise control takes three bits
            apu.WritePort7F(0xF3);  // noise volume 3

            Assert.Equal(new ushort[] { 0x0F1, 0x0F, 0, 0x5, 0x3FA, 0x7, 0x6, 0x3 }, apu.Registers);
        }

        [Fact]
        public void Volume15IsSilent()
        {
            var collector = RunChip(new SmsApu(), 1, 0x8E, 0x0F, 0x9F, 0xE4, 0xFF);

            Assert.NotEmpty(collector.Samples);
            Assert.All(collector.Samples, sample => Assert.Equal(0, sample));
        }

        [Theory]
        [InlineData(0x0, 437)]   // periodic, clock/512: one pulse in 16 shifts
        [InlineData(0x1, 218)]   // periodic, clock/1024
        [InlineData(0x2, 109)]   // periodic, clock/2048
        [InlineData(0x3, 54.6)]  // periodic at tone 2's rate, period 0x080
        [InlineData(0x4, 1748)]  // white, clock/512: about one rise in four shifts
        public void NoiseModesAndRates(int control, double risingEdgesPerSecond)
        {
            var collector = RunChip(new SmsApu(), 2, 0xC0, 0x08, 0xDF, (byte)(0xE0 | control), 0xF0);

            Assert.InRange(collector.RisingEdges() / 2.0, risingEdgesPerSecond * 0.9, risingEdgesPerSecond * 1.1);
        }

        [Fact]
        public void NoiseWriteResetsTheShiftRegister()
        {
            // Periodic noise at clock/512 shifts every 512 T-states and pulses on the 15th shift
            // after a reset, then every 16th. Writing the noise control after 23 shifts starts the
            // count again: the next pulse is at shift 38 (T-state 18960, sample 234), not 31.
            var apu = new SmsApu();
            var collector = new SampleCollector();
            apu.AudioDevice = collector;
            apu.WritePort7F(0xE0);
            apu.WritePort7F(0xF0);
            apu.Update(23 * 512);
            apu.WritePort7F(0xE0);
            for (int i = 0; i < 1000; i++) apu.Update(228);

            int writeSample = 23 * 512 * SmsApu.SampleRate / SmsApu.CpuClock;
            int nextPulse = Enumerable.Range(writeSample, 200).First(i => collector.Samples[i] > 0);
            Assert.InRange(nextPulse, 230, 238);
        }
    }
}
