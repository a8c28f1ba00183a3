namespace Core.Cpu;

/// <summary>
/// A 16-bit register pair whose halves are also used as 8-bit registers (for example B and C of
/// BC).
/// </summary>
public class RegisterPair
{
    public byte High { get; set; }
    public byte Low { get; set; }

    public ushort Word
    {
        get => (ushort)((High << 8) | Low);
        set
        {
            High = (byte)(value >> 8);
            Low = (byte)value;
        }
    }
}
