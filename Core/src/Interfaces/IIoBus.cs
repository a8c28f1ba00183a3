namespace Core.Interfaces;

/// <summary>
/// The I/O ports the CPU reaches with IN and OUT; the port is the full 16-bit address the Z80 puts
/// on the bus.
/// </summary>
public interface IIoBus
{
    byte ReadPort(ushort port);
    void WritePort(ushort port, byte value);
}
