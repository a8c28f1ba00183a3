using System;
using System.Collections.Generic;

namespace Core.Video;

public class SmsVdp
{
    // VDP State Memory
    public byte[] VRAM { get; private set; } = new byte[0x4000]; // 16KB
    /// <summary>
    /// One byte per colour for 32 colours: 16 background, then 16 sprite.
    /// </summary>
    public byte[] smsCRAM { get; private set; } = new byte[32]; // 32 bytes for SMS
    /// <summary>
    /// Two bytes per colour for the same 32 colours.
    /// </summary>
    public byte[] ggCRAM { get; private set; } = new byte[64]; // 64 bytes for Game Gear

    public bool IsGameGear { get; set; } = false;

    private int _latchedHScroll = 0;
    private int _latchedVScroll = 0;
    public byte[] Registers { get; private set; } = new byte[16]; // 16 VDP registers

    // Rendered Framebuffer
    // 256 width x 192 height (NTSC)
    public int[] FrameBuffer { get; private set; } = new int[256 * 192];
    /// <summary>
    /// Marks background pixels that sprites must not cover; RenderScanline fills it for a line
    /// before drawing that line's sprites.
    /// </summary>
    private bool[] _priorityBuffer = new bool[256 * 192];

    // Interrupt and Control State
    private bool _isSecondControlByte = false;
    private ushort _controlWord = 0;
    private byte _readBuffer = 0;

    // Scanline and T-State timings
    private int _tStateCounter = 0;
    private int _currentScanline = 0;
    /// <summary>
    /// Counts down once per line up to line 192; when it goes below zero the line interrupt flag is
    /// set and it reloads from register 10.
    /// </summary>
    private int _lineCounter = 0;

    // Status Flags
    private byte _statusRegister = 0;

    // Interrupt Pending flag returning to the CPU
    public bool InterruptPending => ((_statusRegister & 0x80) != 0 && (Registers[1] & 0x20) != 0) || ((_statusRegister & 0x40) != 0 && (Registers[0] & 0x10) != 0);

    // VDP IO port interfaces

    public byte ReadDataPort()
    {
        // Any data or control port read ends a half-written control word, so the next control
        // write is taken as a first byte again.
        _isSecondControlByte = false;
        // Reads are one behind: the value returned was fetched earlier, and the byte at the
        // current address is buffered for the next read.
        byte retVal = _readBuffer;
        _readBuffer = VRAM[_controlWord & 0x3FFF];
        IncrementVdpAddress();
        return retVal;
    }

    public byte ReadControlPort()
    {
        _isSecondControlByte = false;
        byte retVal = _statusRegister;
        // Reading status clears both interrupt flags, which drops InterruptPending.
        _statusRegister = 0;
        return retVal;
    }

    public void WriteDataPort(byte value)
    {
        _isSecondControlByte = false;
        // A data write also replaces the read buffer, so a following read returns this value, not
        // VRAM.
        _readBuffer = value;
        int targetAddress = _controlWord & 0x3FFF;

        int codeReg = (_controlWord >> 14) & 3;
        if (codeReg == 3) // CRAM Access
        {
            if (IsGameGear)
            {
                // Only the low 6 bits of the address are used, so CRAM addresses wrap every 64
                // bytes.
                ggCRAM[targetAddress & 0x3F] = value;
            }
            else
            {
                smsCRAM[targetAddress & 0x1F] = value;
            }
        }
        else
        {
            VRAM[targetAddress] = value;
        }
        IncrementVdpAddress();
    }

    public void WriteControlPort(byte value)
    {
        if (!_isSecondControlByte)
        {
            // The first byte sets only the low 8 bits of the address; the code bits are kept until
            // the second byte.
            _controlWord = (ushort)((_controlWord & 0xFF00) | value);
            _isSecondControlByte = true;
        }
        else
        {
            _controlWord = (ushort)((_controlWord & 0x00FF) | (value << 8));
            _isSecondControlByte = false;

            int codeReg = (_controlWord >> 14) & 3;
            if (codeReg == 0) // Read Access
            {
                // Read setup prefetches at once, so the first data port read already returns the
                // byte at the new address.
                _readBuffer = VRAM[_controlWord & 0x3FFF];
                IncrementVdpAddress();
            }
            else if (codeReg == 2) // Register write
            {
                // Example: bytes 0x20 then 0x81 give code 2, register 1, value 0x20.
                int regIndex = value & 0x0F;
                byte regData = (byte)(_controlWord & 0xFF);
                if (regIndex < 16)
                {
                    Registers[regIndex] = regData;
                }
            }
        }
    }

    private void IncrementVdpAddress()
    {
        ushort addr = (ushort)((_controlWord & 0x3FFF) + 1);
        addr &= 0x3FFF; // within VRAM wrap
        // The code bits in the top two bits are kept; only the 14-bit address advances.
        _controlWord = (ushort)((_controlWord & 0xC000) | addr);
    }

    public byte ReadVCounter()
    {
        // NTSC: 0-218 are linear scanlines, after that the counter jumps back by 6
        if (_currentScanline <= 218)
        {
            return (byte)_currentScanline;
        }
        // Lines 219 to 261 give counts 213 to 255, so the count never passes 255.
        return (byte)(_currentScanline - 6);
    }

    public byte ReadHCounter()
    {
        // Scaled t-states back to pixel counting
        int pixelRead = (int)(_tStateCounter * 0.75);
        if (pixelRead <= 147)
        {
            return (byte)pixelRead;
        }
        return (byte)((pixelRead - 148) + 233);
    }

    // --- Main Stepping & Scanline Triggers ---

    public void Update(int tStates)
    {
        _tStateCounter += tStates;

        // An NTSC scanline takes approx 228 t-states
        if (_tStateCounter >= 228)
        {
            // Only one line is taken per call; this holds while one call adds fewer than 228
            // T-states.
            _tStateCounter -= 228;

            if (_currentScanline < 192)
            {
                RenderScanline(_currentScanline);
            }

            // Frame Interrupts handling
            if (_currentScanline <= 192)
            {
                _lineCounter--;
                if (_lineCounter < 0)
                {
                    // Loading 0 makes the interrupt fire on every line up to line 192.
                    _lineCounter = Registers[10];
                    _statusRegister |= 0x40; // HBlank Line IRQ flag
                }
            }
            else
            {
                // Below the active area the counter is reloaded each line, so counting begins
                // again at line 0.
                _lineCounter = Registers[10];
            }

            _currentScanline++;

            int totalScanlines = 262;
            if (_currentScanline > totalScanlines - 1)
            {
                _currentScanline = 0;
            }

            if (_currentScanline == 192)
            {
                _statusRegister |= 0x80; // VBlank IRQ flag
            }
        }
    }

    private void RenderScanline(int screenY)
    {
        // Display Disable
        if ((Registers[1] & 0x40) == 0)
        {
            for (int i = 0; i < 256; i++)
                FrameBuffer[(screenY * 256) + i] = unchecked((int)0xFF000000);
            return;
        }

        // Bits 1-3 of register 2 choose a 2KB-aligned name table: 0x0E gives 0x3800.
        var nameTableBase = (ushort)(((Registers[2] & 0x0E) << 10));
        int hScroll = Registers[8];
        int vScroll = Registers[9];

        bool vScrollLock = (Registers[0] & 0x80) != 0;
        bool hScrollLock = (Registers[0] & 0x40) != 0;
        bool col0Mask = (Registers[0] & 0x20) != 0;

        // Render background layer
        for (int screenX = 0; screenX < 256; screenX++)
        {
            // Mask column 0: fills the left 8 pixels with the sprite palette colour selected by Register 7
            if (col0Mask && screenX < 8)
            {
                // Colour taken from the sprite half of the palette, as with sprites.
                int maskIdx = Registers[7] & 0x0F;
                int bgColour = GetRgbColour(16, maskIdx);
                FrameBuffer[(screenY * 256) + screenX] = bgColour;
                _priorityBuffer[(screenY * 256) + screenX] = true; // Masked column stays opaque to sprites
                continue;
            }

            // No vertical scroll in the right-hand columns if lock bit is on
            int scrollY = vScrollLock && screenX >= 192 ? 0 : vScroll;
            
            // Line row adjusts screen coordinate by Vertical scroll (Mod 224)
            int scrolledY = (screenY + scrollY) % 224;

            // Tile row: 8 pixels high, tiles 32 columns = 256 width x 64 bytes per 8 rows
            int tileRow = scrolledY / 8;
            int pixelRow = scrolledY % 8;

            // No horizontal scroll in the top rows if lock bit is on
            int scrolledX = hScrollLock && screenY < 16 ? 0 : hScroll;
            // In SMS mapping, position of pixel screenX is subtracted by scroll modulo 256
            int mappedX = (screenX - scrolledX) & 0xFF; // Modulo 256
            
            int tileColIndex = mappedX / 8;
            int pixelCol = mappedX % 8;

            // Each name table row is 32 entries of 2 bytes, so a tile row takes 64 bytes.
            ushort addr = (ushort)(nameTableBase + (tileRow * 64) + (tileColIndex * 2));
            ushort entry = (ushort)((VRAM[addr + 1] << 8) | VRAM[addr]);

            int tileNumber = entry & 0x1FF;
            bool hFlip = (entry & 0x200) != 0;
            bool vFlip = (entry & 0x400) != 0;
            bool paletteBit = (entry & 0x800) != 0;
            bool priority = (entry & 0x1000) != 0;

            int actualPixelRow = vFlip ? (7 - pixelRow) : pixelRow;
            // Each tile is 8 rows of 4 bytes, so 32 bytes; tile 0x1FF starts at 0x3FE0, the last
            // in VRAM.
            ushort tileDataAddr = (ushort)(tileNumber * 32);

            // Bit planes store 8-pixels of width per plane
            byte plane0 = VRAM[tileDataAddr + (actualPixelRow * 4) + 0];
            byte plane1 = VRAM[tileDataAddr + (actualPixelRow * 4) + 1];
            byte plane2 = VRAM[tileDataAddr + (actualPixelRow * 4) + 2];
            byte plane3 = VRAM[tileDataAddr + (actualPixelRow * 4) + 3];

            // Bit 7 of each plane is the left pixel, so without flipping column 0 reads bit 7.
            int bitMask = hFlip ? pixelCol : (7 - pixelCol);

            int colourIndex = ((plane0 >> bitMask) & 1) |
                              (((plane1 >> bitMask) & 1) << 1) |
                              (((plane2 >> bitMask) & 1) << 2) |
                              (((plane3 >> bitMask) & 1) << 3);

            int paletteOffset = paletteBit ? 16 : 0;
            
            int colour = GetRgbColour(paletteOffset, colourIndex);
            int outIndex = (screenY * 256) + screenX;
            FrameBuffer[outIndex] = colour;
            // Colour 0 in a priority tile lets sprites through, since it counts as transparent.
            _priorityBuffer[outIndex] = priority && colourIndex != 0;
        }

        // --- Sprite rendering ---
        ushort spriteTableBase = (ushort)((Registers[5] & 0x7E) << 7); // Sprite Attribute Table address
        // Bit 2 of register 6 chooses sprite tiles at 0x0000 or 0x2000.
        ushort spriteTileBase = (ushort)((Registers[6] & 0x04) << 11); // Sprite Tile bank
        bool sprite8x16 = (Registers[1] & 0x02) != 0;
        bool spriteShiftLeft = (Registers[0] & 0x08) != 0; // Register 0 Bit 3: Shift sprites left by 8

        int spriteHeight = sprite8x16 ? 16 : 8;

        // SMS VDP supports a maximum of 8 sprites per scanline.
        var spritesOnLine = new List<int>();
        for (int s = 0; s < 64; s++)
        {
            byte spriteYRaw = VRAM[spriteTableBase + s];
            // A Y of 0xD0 ends the sprite list; sprites after it are never drawn.
            if (spriteYRaw == 0xD0) break;

            // Sprites are displayed one line below their stored Y
            int spriteYModified = spriteYRaw + 1;
            
            // A Y near 0xFF puts spriteYModified past 255, so such sprites are never drawn at the
            // top of the screen.
            if (screenY >= spriteYModified && screenY < spriteYModified + spriteHeight)
            {
                spritesOnLine.Add(s);
                if (spritesOnLine.Count == 8)
                    break;
            }
        }

        // Draw sprites backwards so lower-indexed sprites draw on top
        for (int i = spritesOnLine.Count - 1; i >= 0; i--)
        {
            int s = spritesOnLine[i];

            byte spriteYRaw = VRAM[spriteTableBase + s];
            int spriteY = spriteYRaw + 1;
            // The table keeps 64 Y bytes, then X and tile pairs starting at offset 128.
            byte spriteX = VRAM[spriteTableBase + 128 + (s * 2)];
            byte spriteTileN = VRAM[spriteTableBase + 128 + (s * 2) + 1];

            if (sprite8x16)
            {
                // In 8x16 mode the pair starts on an even tile and the lower half is the next
                // tile, 32 bytes on.
                spriteTileN &= 0xFE; // Clear LSB for 8x16 sprites
            }

            // Row of the sprite pattern for the current line
            int relativeY = screenY - spriteY;

            ushort tileBase = (ushort)(spriteTileBase + (spriteTileN * 32) + (relativeY * 4));
            
            byte p0 = VRAM[tileBase];
            byte p1 = VRAM[tileBase + 1];
            byte p2 = VRAM[tileBase + 2];
            byte p3 = VRAM[tileBase + 3];

            // Decode pixels
            for (int spriteX_rel = 0; spriteX_rel < 8; spriteX_rel++)
            {
                int localX = spriteX + spriteX_rel;
                if (spriteShiftLeft) localX -= 8;

                if (localX < 0 || localX >= 256) continue;
                // Sprites lose priority against mapped active background tiles
                if (_priorityBuffer[screenY * 256 + localX]) continue;

                // Sprites have no flip bits, so bit 7 is always the leftmost pixel.
                int bitMask = 7 - spriteX_rel;
                int colourIndex = ((p0 >> bitMask) & 1) |
                                  (((p1 >> bitMask) & 1) << 1) |
                                  (((p2 >> bitMask) & 1) << 2) |
                                  (((p3 >> bitMask) & 1) << 3);

                // Colour 0 is transparent, so what lies behind stays.
                if (colourIndex != 0)
                {
                    FrameBuffer[(screenY * 256) + localX] = GetRgbColour(16, colourIndex);
                }
            }
        }
    }

    public int GetRgbColour(int paletteOffset, int colourIndex)
    {
        int r, g, b;

        if (IsGameGear)
        {
            // Two bytes per colour, little-endian: bits 0-3 red, 4-7 green, 8-11 blue.
            int addr = (paletteOffset + colourIndex) * 2;
            ushort gg_col = (ushort)(ggCRAM[addr] | (ggCRAM[addr + 1] << 8));

            // 4-bit to 8-bit scale: 15 * 17 = 255.
            r = (gg_col & 0x0F) * 17;
            g = ((gg_col >> 4) & 0x0F) * 17;
            b = ((gg_col >> 8) & 0x0F) * 17;
        }
        else
        {
            byte sms_col = smsCRAM[paletteOffset + colourIndex];

            // Unpack 6-bit SMS format (RRGGBB where RR, GG, BB are bits 0-1, 2-3, 4-5)
            r = (sms_col & 0x03) * 85;
            g = ((sms_col >> 2) & 0x03) * 85;
            b = ((sms_col >> 4) & 0x03) * 85;
        }

        // Packed as ARGB with alpha always 0xFF.
        return unchecked((int)0xFF000000) | (r << 16) | (g << 8) | b;
    }

    public void Reset()
    {
        _tStateCounter = 0;
        _currentScanline = 0;
        _lineCounter = 0;
        _statusRegister = 0;
        _controlWord = 0;
        _isSecondControlByte = false;
        _readBuffer = 0;
    }

    public void SaveState(System.IO.BinaryWriter bw)
    {
        // LoadState reads in this same order and sizes; both methods must change together.
        bw.Write(VRAM);
        bw.Write(smsCRAM);
        bw.Write(ggCRAM);
        bw.Write(Registers);
        bw.Write(_isSecondControlByte);
        bw.Write(_controlWord);
        bw.Write(_readBuffer);
        bw.Write(_tStateCounter);
        bw.Write(_currentScanline);
        bw.Write(_lineCounter);
        bw.Write(_statusRegister);
        bw.Write(_latchedHScroll);
        bw.Write(_latchedVScroll);
        bw.Write(IsGameGear);
    }

    public void LoadState(System.IO.BinaryReader br)
    {
        Array.Copy(br.ReadBytes(VRAM.Length), VRAM, VRAM.Length);
        Array.Copy(br.ReadBytes(smsCRAM.Length), smsCRAM, smsCRAM.Length);
        Array.Copy(br.ReadBytes(ggCRAM.Length), ggCRAM, ggCRAM.Length);
        Array.Copy(br.ReadBytes(Registers.Length), Registers, Registers.Length);
        _isSecondControlByte = br.ReadBoolean();
        _controlWord = br.ReadUInt16();
        _readBuffer = br.ReadByte();
        _tStateCounter = br.ReadInt32();
        _currentScanline = br.ReadInt32();
        _lineCounter = br.ReadInt32();
        _statusRegister = br.ReadByte();
        _latchedHScroll = br.ReadInt32();
        _latchedVScroll = br.ReadInt32();
        IsGameGear = br.ReadBoolean();
    }
}
