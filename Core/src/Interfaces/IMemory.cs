namespace Core.Interfaces;

/// <summary>
/// The 64KB address space as the CPU sees it.
/// </summary>
public interface IMemory
{
    byte Read(ushort address);
    void Write(ushort address, byte value);
}
