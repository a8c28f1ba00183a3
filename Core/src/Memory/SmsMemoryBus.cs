using System;
using System.IO;
using Core.Interfaces;

namespace Core.Memory;

public class SmsMemoryBus : IMemory
{
    // 8KB work RAM, mirrored across 0xC000-0xFFFF
    private readonly byte[] _workRam = new byte[0x2000];
    /// <summary>
    /// Starts empty; Read returns 0xFF for the cartridge area until a cartridge is loaded.
    /// </summary>
    private byte[] _cartridgeRom = Array.Empty<byte>();

    private int _romBank0 = 0;
    private int _romBank1 = 1;
    private int _romBank2 = 2;
    /// <summary>
    /// A 16KB window at 0x8000 reaches only the first half of this buffer.
    /// </summary>
    private byte[] _cartridgeRam = new byte[0x8000]; // 32KB SRAM

    private byte _mapperControl = 0;
    private bool _isCartridgeLoaded = false;

    public bool SramUsed { get; private set; }

    public void LoadCartridge(byte[] romData)
    {
        // The array is kept as is, not copied; changes made by the caller appear in emulation.
        _cartridgeRom = romData;
        _isCartridgeLoaded = true;

        // Loading resets the mapper registers and work RAM, but battery RAM is left alone.
        CleanRAMData();
    }

    public byte Read(ushort address)
    {
        if (address < 0xC000 && !_isCartridgeLoaded)
        {
            return 0xFF;
        }

        if (address < 0x4000)
        {
            // Cartridge ROM Bank 0 (Slot 0), with first 1KB fixed
            if (address < 0x0400)
            {
                // The first 1KB always comes from the start of the ROM, whatever bank 0 holds.
                return _cartridgeRom[address];
            }
            return ReadFromCartridge(_romBank0, address);
        }
        else if (address < 0x8000)
        {
            // Cartridge ROM Bank 1 (Slot 1)
            return ReadFromCartridge(_romBank1, address - 0x4000);
        }
        else if (address < 0xC000)
        {
            // Cartridge ROM Bank 2 (Slot 2) or SRAM
            if ((_mapperControl & 0x08) != 0)
            {
                // Bit 3 of the mapper control puts cartridge RAM at 0x8000-0xBFFF in place of ROM
                // bank 2.
                return _cartridgeRam[address - 0x8000];
            }
            return ReadFromCartridge(_romBank2, address - 0x8000);
        }
        else
        {
            // 8KB mirrored RAM loop (0xC000 - 0xFFFF)
            return _workRam[address & 0x1FFF];
        }
    }

    public void Write(ushort address, byte value)
    {
        // Writes to ROM space (0000-7FFF) are ignored
        if (address < 0x8000)
        {
            return; 
        }

        if (address < 0xC000)
        {
            if ((_mapperControl & 0x08) != 0)
            {
                // Writes while RAM is paged out are lost.
                _cartridgeRam[address - 0x8000] = value;
                SramUsed = true;
            }
            return;
        }

        // Mapper registers live at the top of work RAM, so the value is also stored there and can
        // be read back.
        _workRam[address & 0x1FFF] = value;

        // Memory Mapper hooks in RAM writes
        if (address >= 0xFFFC)
        {
            // Bank numbers wrap at the ROM size in 16KB banks; a ROM smaller than 16KB counts as
            // one bank.
            int romTotalBanks = _cartridgeRom.Length / 0x4000;
            if (romTotalBanks == 0) romTotalBanks = 1;

            if (address == 0xFFFC)
            {
                _mapperControl = value;
            }
            else if (address == 0xFFFD)
            {
                _romBank0 = value % romTotalBanks;
            }
            else if (address == 0xFFFE)
            {
                _romBank1 = value % romTotalBanks;
            }
            else if (address == 0xFFFF)
            {
                _romBank2 = value % romTotalBanks;
            }
        }
    }

    private byte ReadFromCartridge(int bankIndex, int offset)
    {
        if (!_isCartridgeLoaded) return 0xFF;

        int absoluteAddress = (bankIndex * 0x4000) + offset;
        
        // Fallback or wrap if ROM banks exceed file boundaries
        if (absoluteAddress >= _cartridgeRom.Length)
        {
            // This covers the tail of a ROM whose size is not a multiple of 16KB.
            absoluteAddress %= _cartridgeRom.Length;
        }

        return _cartridgeRom[absoluteAddress];
    }

    public void LoadSaveData(string filePath)
    {
        if (File.Exists(filePath))
        {
            var saveData = File.ReadAllBytes(filePath);
            // A shorter file fills only the start; the rest keeps its old contents.
            Array.Copy(saveData, _cartridgeRam, Math.Min(saveData.Length, _cartridgeRam.Length));
            SramUsed = true;
        }
        else
        {
            // Standard initial state for SRAM is filled 0xFF
            for (int i = 0; i < _cartridgeRam.Length; i++)
                _cartridgeRam[i] = 0xFF;
            // With no file, RAM is not marked used until the game writes to it, so SaveSaveData writes
            // nothing for a game that never does.
            SramUsed = false;
        }
    }

    public void SaveSaveData(string filePath)
    {
        if (SramUsed)
        {
            File.WriteAllBytes(filePath, _cartridgeRam);
        }
    }

    public void SaveState(System.IO.BinaryWriter bw)
    {
        bw.Write(_workRam);
        bw.Write(_cartridgeRam);
        bw.Write(SramUsed);
        bw.Write(_mapperControl);
        bw.Write(_romBank0);
        bw.Write(_romBank1);
        bw.Write(_romBank2);
    }

    public void LoadState(System.IO.BinaryReader br)
    {
        Array.Copy(br.ReadBytes(_workRam.Length), _workRam, _workRam.Length);
        Array.Copy(br.ReadBytes(_cartridgeRam.Length), _cartridgeRam, _cartridgeRam.Length);
        SramUsed = br.ReadBoolean();
        _mapperControl = br.ReadByte();
        _romBank0 = br.ReadInt32();
        _romBank1 = br.ReadInt32();
        _romBank2 = br.ReadInt32();
    }

    public void CleanRAMData()
    {
        Array.Clear(_workRam, 0, _workRam.Length);
        _mapperControl = 0;
        _romBank0 = 0;
        _romBank1 = 1;
        _romBank2 = 2;
    }
}
