/*
 * Builds the console by giving the memory and I/O buses to the Z80 and the VDP and sound chip to
 * the I/O bus. RunFrame runs the CPU one instruction at a time and advances video and audio by the
 * same T-states. It serves any pending VDP interrupt and stops once a frame's T-states are spent
 * or PC reaches the breakpoint. The overshoot past 59736 starts the next frame. Save and load
 * stream the CPU, memory, VDP and audio in one fixed order.
 */
using System.IO;
using Core.Cpu;
using Core.Memory;
using Core.Io;
using Core.Video;
using Core.Audio;

namespace Core;

public class SmsMachine
{
    public const int TStatesPerFrame = 59736;

    public Z80 Cpu { get; private set; }
    public SmsMemoryBus MemoryBus { get; private set; }
    public SmsIoBus IoBus { get; private set; }
    public SmsVdp VideoProcessor { get; private set; }
    public SmsApu AudioProcessor { get; private set; }

    public ushort? Breakpoint { get; set; }

    public SmsMachine()
    {
        MemoryBus = new SmsMemoryBus();
        VideoProcessor = new SmsVdp();
        AudioProcessor = new SmsApu();
        IoBus = new SmsIoBus
        {
            VideoProcessor = VideoProcessor,
            AudioProcessor = AudioProcessor
        };
        Cpu = new Z80(MemoryBus, IoBus);
    }

    public void LoadCartridge(byte[] romData)
    {
        MemoryBus.LoadCartridge(romData);
        Reset();
    }

    private int _tStateCarryover = 0;

    public void Reset()
    {
        MemoryBus.CleanRAMData();
        VideoProcessor.Reset();
        Cpu.Reset();
        _tStateCarryover = 0;
    }

    public void RunFrame()
    {
        // If the last frame ended at 59740, this one starts at 4 and runs 59732 new T-states.
        int frameTStates = _tStateCarryover;

        while (frameTStates < TStatesPerFrame)
        {
            int instrTStates = Cpu.Step();
            frameTStates += instrTStates;
            
            VideoProcessor.Update(instrTStates);
            AudioProcessor.Update(instrTStates);

            if (VideoProcessor.InterruptPending)
            {
                // A positive return is the T-states spent entering the handler, so VDP, audio and
                // the frame count all advance by it too.
                int isrTStates = Cpu.RequestInterrupt();
                if (isrTStates > 0)
                {
                    frameTStates += isrTStates;
                    VideoProcessor.Update(isrTStates);
                    AudioProcessor.Update(isrTStates);
                }
            }

            if (Breakpoint.HasValue)
            {
                if (Cpu.PC == Breakpoint.Value)
                {
                    break;
                }
            }
        }
        // A frame cut short at a breakpoint carries nothing.
        _tStateCarryover = System.Math.Max(0, frameTStates - TStatesPerFrame);
    }

    public void SaveState(string filePath)
    {
        using var fs = new FileStream(filePath, FileMode.Create);
        using var bw = new BinaryWriter(fs);

        Cpu.SaveState(bw);
        MemoryBus.SaveState(bw);
        VideoProcessor.SaveState(bw);
        AudioProcessor.SaveState(bw);
    }

    /// <summary>
    /// Components read in the same order SaveState wrote them, and each consumes exactly its own
    /// bytes. Any change in order or size on either side misaligns every later read.
    /// </summary>
    public void LoadState(string filePath)
    {
        if (!File.Exists(filePath))
            return;

        using var fs = new FileStream(filePath, FileMode.Open);
        using var br = new BinaryReader(fs);

        Cpu.LoadState(br);
        MemoryBus.LoadState(br);
        VideoProcessor.LoadState(br);
        AudioProcessor.LoadState(br);
    }
}
