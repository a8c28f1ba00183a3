using System;
using System.IO;
using Core.Interfaces;

namespace Core.Audio;

/// <summary>
/// The SN76489 sound chip: three square-wave tone channels and one noise channel, written through
/// port 0x7F and mixed down to 16-bit mono samples for AudioDevice.
/// </summary>
public class SmsApu
{
    public const int CpuClock = 3579545;
    public const int SampleRate = 44100;

    /// <summary>
    /// 0, 2 and 4 are the tone periods (10 bits), 1, 3 and 5 their volumes, 6 the noise control and
    /// 7 the noise volume. Volumes are attenuations, so 0 is loudest and 15 silent; all channels
    /// start silent.
    /// </summary>
    public ushort[] Registers { get; private set; } = { 0, 0x0F, 0, 0x0F, 0, 0x0F, 0, 0x0F };

    /// <summary>
    /// Receives the samples in blocks; while it is null they are dropped.
    /// </summary>
    public IAudioDevice? AudioDevice { get; set; }

    // 2 dB less per attenuation step from a full-scale channel of 8000, so four channels fit in 16
    // bits.
    private static readonly short[] VolumeTable = BuildVolumeTable();

    private int _latchedRegister = 0;
    /// <summary>
    /// Countdowns of the three tone channels and the noise channel, in chip clocks.
    /// </summary>
    private readonly int[] _counters = new int[4];
    private readonly bool[] _outputs = new bool[4];
    private ushort _noiseShift = 0x8000;

    // CPU clocks not yet worth a chip clock, and the mix since the last sample.
    private int _clockRemainder = 0;
    private int _sampleTimer = 0;
    private int _mixSum = 0;
    private int _mixCount = 0;

    private readonly byte[] _sampleBuffer = new byte[1024];
    private int _sampleBufferCount = 0;

    public void WritePort7F(byte value)
    {
        if ((value & 0x80) != 0)
        {
            // Latch byte 1cctdddd: bits 6-5 the channel, bit 4 volume rather than tone, so the
            // register index is bits 6-4. Its low bits go straight into that register.
            _latchedRegister = (value >> 4) & 0x07;
            if (IsTonePeriod(_latchedRegister))
                Registers[_latchedRegister] = (ushort)((Registers[_latchedRegister] & 0x3F0) | (value & 0x0F));
            else
                WriteLowBits(value);
        }
        else if (IsTonePeriod(_latchedRegister))
        {
            // A data byte gives a tone period its upper six bits.
            Registers[_latchedRegister] = (ushort)((Registers[_latchedRegister] & 0x00F) | ((value & 0x3F) << 4));
        }
        else
        {
            WriteLowBits(value);
        }
    }

    private static bool IsTonePeriod(int register) => register < 6 && (register & 1) == 0;

    private void WriteLowBits(byte value)
    {
        if (_latchedRegister == 6)
        {
            // Noise control has three bits, and writing it restarts the shift register.
            Registers[6] = (ushort)(value & 0x07);
            _noiseShift = 0x8000;
        }
        else
        {
            Registers[_latchedRegister] = (ushort)(value & 0x0F);
        }
    }

    public void Update(int tStates)
    {
        // The chip's counters step once per 16 CPU clocks; each of those steps is mixed into the
        // sample that is due next, so a sample is the average of the steps it covers.
        _clockRemainder += tStates;
        while (_clockRemainder >= 16)
        {
            _clockRemainder -= 16;
            ClockChannels();
            _mixSum += Mix();
            _mixCount++;

            _sampleTimer += SampleRate * 16;
            if (_sampleTimer >= CpuClock)
            {
                _sampleTimer -= CpuClock;
                AddSample((short)(_mixSum / _mixCount));
                _mixSum = 0;
                _mixCount = 0;
            }
        }
    }

    private void ClockChannels()
    {
        for (int channel = 0; channel < 3; channel++)
        {
            int period = Registers[channel * 2];
            if (period <= 1)
            {
                // A period of 0 or 1 holds the output high, which games use to play samples
                // through the volume.
                _outputs[channel] = true;
            }
            else if (--_counters[channel] <= 0)
            {
                _counters[channel] = period;
                _outputs[channel] = !_outputs[channel];
            }
        }

        if (--_counters[3] <= 0)
        {
            // Rates 0-2 reload 16, 32 or 64 (clock/512, /1024, /2048 after the flip-flop below);
            // rate 3 follows tone 2.
            int rate = Registers[6] & 0x03;
            _counters[3] = rate == 3 ? Registers[4] : 0x10 << rate;
            _outputs[3] = !_outputs[3];
            if (_outputs[3])
            {
                // The shift register moves on each rising edge. White noise feeds back bits 0 and
                // 3 together, periodic noise only bit 0.
                bool white = (Registers[6] & 0x04) != 0;
                int feedback = white ? (_noiseShift ^ (_noiseShift >> 3)) & 1 : _noiseShift & 1;
                _noiseShift = (ushort)((_noiseShift >> 1) | (feedback << 15));
            }
        }
    }

    private int Mix()
    {
        int sample = 0;
        for (int channel = 0; channel < 3; channel++)
        {
            int volume = VolumeTable[Registers[channel * 2 + 1]];
            sample += _outputs[channel] ? volume : -volume;
        }
        int noiseVolume = VolumeTable[Registers[7]];
        sample += (_noiseShift & 1) != 0 ? noiseVolume : -noiseVolume;
        return sample;
    }

    private void AddSample(short sample)
    {
        _sampleBuffer[_sampleBufferCount++] = (byte)sample;
        _sampleBuffer[_sampleBufferCount++] = (byte)(sample >> 8);
        if (_sampleBufferCount == _sampleBuffer.Length)
        {
            AudioDevice?.AddSamples(_sampleBuffer, 0, _sampleBufferCount);
            _sampleBufferCount = 0;
        }
    }

    private static short[] BuildVolumeTable()
    {
        var table = new short[16];
        for (int step = 0; step < 15; step++)
            table[step] = (short)(8000 * Math.Pow(10, -step / 10.0));
        return table;
    }

    public void SaveState(BinaryWriter bw)
    {
        // LoadState reads in this same order; both methods must change together.
        foreach (ushort register in Registers) bw.Write(register);
        bw.Write(_latchedRegister);
        foreach (int counter in _counters) bw.Write(counter);
        foreach (bool output in _outputs) bw.Write(output);
        bw.Write(_noiseShift);
        bw.Write(_clockRemainder);
        bw.Write(_sampleTimer);
    }

    public void LoadState(BinaryReader br)
    {
        for (int i = 0; i < Registers.Length; i++) Registers[i] = br.ReadUInt16();
        _latchedRegister = br.ReadInt32();
        for (int i = 0; i < _counters.Length; i++) _counters[i] = br.ReadInt32();
        for (int i = 0; i < _outputs.Length; i++) _outputs[i] = br.ReadBoolean();
        _noiseShift = br.ReadUInt16();
        _clockRemainder = br.ReadInt32();
        _sampleTimer = br.ReadInt32();
        _mixSum = 0;
        _mixCount = 0;
    }
}
