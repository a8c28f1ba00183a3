/*
 * Routes Z80 port accesses by the low byte of the port number. Reads of 0x7E/0x7F return the VDP's
 * V and H counters, 0x80-0xBF reach the VDP, and 0xDC/0xDD return joypad bytes. Writes to
 * 0x7E/0x7F go to the sound chip and 0x80-0xBF to the VDP. Unmapped reads give 0xFF and unmapped
 * writes are dropped. Both processor properties must be set before any port access.
 */
using Core.Video;
using Core.Audio;

namespace Core.Io;

public class SmsIoBus : Interfaces.IIoBus
{
    public byte Joypad1Keyboard = 0xFF;
    public byte Joypad1Gamepad = 0xFF;
    public byte Joypad2State = 0xFF;

    public SmsVdp VideoProcessor { get; set; } = null!;
    public SmsApu AudioProcessor { get; set; } = null!;

    public byte ReadPort(ushort port)
    {
        // Only the low byte decodes, so port 0x12BE acts as 0xBE, an even VDP port, and reads
        // data.
        byte p = (byte)(port & 0xFF);
        
        // V/H counters on 0x7E / 0x7F, VDP data/control mirrored across 0x80-0xBF
        if (p == 0x7E) return VideoProcessor.ReadVCounter();
        if (p == 0x7F) return VideoProcessor.ReadHCounter();
        if (p >= 0x80 && p <= 0xBF)
        {
            if ((p & 1) == 0) return VideoProcessor.ReadDataPort();
            return VideoProcessor.ReadControlPort();
        }
        
        // Joypad inputs
        if (p == 0xDC) return (byte)(Joypad1Keyboard & Joypad1Gamepad); // Combined input bits
        if (p == 0xDD) return Joypad2State;

        return 0xFF;
    }

    public void WritePort(ushort port, byte value)
    {
        byte p = (byte)(port & 0xFF);
        
        // SMS PSG port 7E / 7F
        if (p == 0x7E || p == 0x7F)
        {
            AudioProcessor.WritePort7F(value);
            return;
        }

        // VDP ports
        if (p >= 0x80 && p <= 0xBF)
        {
            if ((p & 1) == 0) VideoProcessor.WriteDataPort(value);
            else             VideoProcessor.WriteControlPort(value);
            return;
        }
    }
}
