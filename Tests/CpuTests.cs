using System.IO;
using Core;
using Core.Cpu;
using Core.Interfaces;
using Xunit;

namespace Tests
{
    public class CpuTests
    {
        /// <summary>
        /// 64 KB of plain RAM; ports read 0xFF and ignore writes.
        /// </summary>
        private sealed class Ram : IMemory, IIoBus
        {
            public readonly byte[] M = new byte[0x10000];
            public byte Read(ushort address) => M[address];
            public void Write(ushort address, byte value) => M[address] = value;
            public byte ReadPort(ushort port) => 0xFF;
            public void WritePort(ushort port, byte value) { }
        }

        /// <summary>
        /// A reset CPU on RAM holding the program at 0.
        /// </summary>
        private static Z80 Load(out Ram ram, params byte[] program)
        {
            ram = new Ram();
            program.CopyTo(ram.M, 0);
            var cpu = new Z80(ram, ram);
            cpu.Reset();
            return cpu;
        }

        private static int[] Run(Z80 cpu, int instructions)
        {
            var tStates = new int[instructions];
            for (int i = 0; i < instructions; i++) tStates[i] = cpu.Step();
            return tStates;
        }

        [Fact]
        public void CartridgeProgramLeavesItsResultInWorkRam()
        {
            // Adds 100 + 99 + ... + 1 into HL through a subroutine and stores it at 0xC000.
            var rom = new byte[0x4000];
            new byte[]
            {
                0xF3,             // 00 DI
                0x31, 0xF0, 0xDF, // 01 LD SP,DFF0h
                0x21, 0x00, 0x00, // 04 LD HL,0
                0x06, 100,        // 07 LD B,100
                0xCD, 0x20, 0x00, // 09 CALL 0020h
                0x10, 0xFB,       // 0C DJNZ 09h
                0x22, 0x00, 0xC0, // 0E LD (C000h),HL
                0x76,             // 11 HALT
            }.CopyTo(rom, 0);
            new byte[] { 0x58, 0x16, 0x00, 0x19, 0xC9 }.CopyTo(rom, 0x20); // LD E,B; LD D,0; ADD HL,DE; RET

            var machine = new SmsMachine();
            machine.LoadCartridge(rom);
            machine.RunFrame();

            int sum = machine.MemoryBus.Read(0xC000) | (machine.MemoryBus.Read(0xC001) << 8);
            Assert.Equal(5050, sum);
            Assert.True(machine.Cpu.IsHalted);
        }

        [Theory]
        [InlineData(0xC6, 0x7F, 0x01, false, 0x80, 0x94)] // ADD: signed overflow, half-carry
        [InlineData(0xC6, 0xFF, 0x01, false, 0x00, 0x51)] // ADD: zero, half-carry, carry
        [InlineData(0xCE, 0x0F, 0x00, true, 0x10, 0x10)]  // ADC: the carry in makes the half-carry
        [InlineData(0xD6, 0x80, 0x01, false, 0x7F, 0x3E)] // SUB: overflow, half-borrow, Y and X from result
        [InlineData(0xDE, 0x00, 0x00, true, 0xFF, 0xBB)]  // SBC: the carry in borrows through every bit
        [InlineData(0xFE, 0x28, 0x28, false, 0x28, 0x6A)] // CP: A kept, Y and X from the operand
        public void AluSetsFlags(int opcode, int a, int operand, bool carryIn, int expectedA, int expectedF)
        {
            // LD A,a; SCF or OR A; op n
            var cpu = Load(out _, 0x3E, (byte)a, (byte)(carryIn ? 0x37 : 0xB7), (byte)opcode, (byte)operand);
            Run(cpu, 3);
            Assert.Equal(expectedA, cpu.AF.High);
            Assert.Equal(expectedF, cpu.AF.Low);
        }

        [Theory]
        [InlineData(0xC6, 0x15, 0x27, 0x42, 0x14)] // 15 + 27 = 42, digit carry from a low digit over 9
        [InlineData(0xC6, 0x99, 0x01, 0x00, 0x55)] // 99 + 1 = 100: zero and carry
        [InlineData(0xD6, 0x42, 0x15, 0x27, 0x26)] // 42 - 15 = 27, after a half-borrow
        [InlineData(0xD6, 0x10, 0x20, 0x90, 0x87)] // 10 - 20 = 90 with borrow
        public void DaaCorrectsBcdResults(int opcode, int a, int operand, int expectedA, int expectedF)
        {
            // LD A,a; op n; DAA
            var cpu = Load(out _, 0x3E, (byte)a, (byte)opcode, (byte)operand, 0x27);
            Run(cpu, 3);
            Assert.Equal(expectedA, cpu.AF.High);
            Assert.Equal(expectedF, cpu.AF.Low);
        }

        [Theory]
        [InlineData(0x5A, 0x7FFF, 0x0000, true, 0x8000, 0x94)]  // ADC: overflow, half-carry out of bit 11
        [InlineData(0x5A, 0xFFFF, 0x0001, false, 0x0000, 0x51)] // ADC: zero and carry from all 16 bits
        [InlineData(0x52, 0x8000, 0x0001, false, 0x7FFF, 0x3E)] // SBC: overflow, Y and X from the high byte
        [InlineData(0x52, 0x1000, 0x0FFF, true, 0x0000, 0x52)]  // SBC: the carry in makes zero
        public void AdcSbc16SetFlags(int opcode, int hl, int de, bool carryIn, int expectedHl, int expectedF)
        {
            // LD HL,hl; LD DE,de; SCF or OR A; ADC/SBC HL,DE
            var cpu = Load(out _, 0x21, (byte)hl, (byte)(hl >> 8), 0x11, (byte)de, (byte)(de >> 8),
                (byte)(carryIn ? 0x37 : 0xB7), 0xED, (byte)opcode);
            Run(cpu, 4);
            Assert.Equal(expectedHl, cpu.HL.Word);
            Assert.Equal(expectedF, cpu.AF.Low);
        }

        [Fact]
        public void LdirRepeatsFromItsOwnAddressUntilBcIsZero()
        {
            // LD HL,0100h; LD DE,0200h; LD BC,3; LDIR
            var cpu = Load(out var ram, 0x21, 0x00, 0x01, 0x11, 0x00, 0x02, 0x01, 0x03, 0x00, 0xED, 0xB0);
            new byte[] { 7, 8, 9 }.CopyTo(ram.M, 0x100);
            Run(cpu, 3);

            Assert.Equal(21, cpu.Step());
            Assert.Equal(0x0009, cpu.PC);
            Assert.Equal(new[] { 21, 16 }, Run(cpu, 2));
            Assert.Equal(0x000B, cpu.PC);
            Assert.Equal(0, cpu.BC.Word);
            Assert.Equal(0x0103, cpu.HL.Word);
            Assert.Equal(0x0203, cpu.DE.Word);
            Assert.Equal(new byte[] { 7, 8, 9 }, new[] { ram.M[0x200], ram.M[0x201], ram.M[0x202] });
            Assert.Equal(0, cpu.AF.Low & 0x04); // P/V clear once BC is 0
        }

        [Fact]
        public void InterruptIsRefusedAfterDiAndRightAfterEi()
        {
            // DI; IM 1; EI; NOP
            var cpu = Load(out _, 0xF3, 0xED, 0x56, 0xFB, 0x00);
            Run(cpu, 2);
            Assert.Equal(0, cpu.RequestInterrupt());
            cpu.Step();
            Assert.Equal(0, cpu.RequestInterrupt());
            Assert.Equal(0x0004, cpu.PC);
            cpu.Step();
            Assert.Equal(13, cpu.RequestInterrupt());
        }

        [Theory]
        [InlineData(0x56, 13, 0x0038)] // IM 1: RST 38h
        [InlineData(0x5E, 19, 0x1234)] // IM 2: the word at (I << 8) | FFh
        public void InterruptIsAccepted(int imOpcode, int expectedTStates, int expectedPc)
        {
            // LD SP,F000h; LD A,80h; LD I,A; IM n; EI; NOP
            var cpu = Load(out var ram, 0x31, 0x00, 0xF0, 0x3E, 0x80, 0xED, 0x47, 0xED, (byte)imOpcode, 0xFB, 0x00);
            ram.M[0x80FF] = 0x34;
            ram.M[0x8100] = 0x12;
            Run(cpu, 6);
            long before = cpu.TotalTStates;

            Assert.Equal(expectedTStates, cpu.RequestInterrupt());
            Assert.Equal(expectedPc, cpu.PC);
            Assert.Equal(before + expectedTStates, cpu.TotalTStates);
            Assert.False(cpu.IFF1);
            Assert.Equal(0xEFFE, cpu.SP);
            Assert.Equal(0x0B, ram.M[0xEFFE]); // return address: after the NOP
        }

        [Fact]
        public void HaltWaitsUntilAnInterruptThenResumesAfterIt()
        {
            // LD SP,F000h; IM 1; EI; HALT; INC A; at 38h: EI; RET
            var cpu = Load(out var ram, 0x31, 0x00, 0xF0, 0xED, 0x56, 0xFB, 0x76, 0x3C);
            ram.M[0x38] = 0xFB;
            ram.M[0x39] = 0xC9;
            Run(cpu, 4);
            Assert.True(cpu.IsHalted);

            Assert.Equal(new[] { 4, 4 }, Run(cpu, 2));
            Assert.Equal(0x0007, cpu.PC);
            Assert.Equal(13, cpu.RequestInterrupt());
            Assert.False(cpu.IsHalted);
            Run(cpu, 3);
            Assert.Equal(0x0008, cpu.PC);
            Assert.Equal(0x00, cpu.AF.High); // INC A from FFh ran once
        }

        [Fact]
        public void IndexedOperandTakesANegativeDisplacement()
        {
            // LD IX,0110h; LD A,(IX-2); LD (IX-3),55h; SET 0,(IX-1)
            var cpu = Load(out var ram, 0xDD, 0x21, 0x10, 0x01, 0xDD, 0x7E, 0xFE, 0xDD, 0x36, 0xFD, 0x55,
                0xDD, 0xCB, 0xFF, 0xC6);
            ram.M[0x010E] = 0x42;

            Assert.Equal(new[] { 14, 19, 19, 23 }, Run(cpu, 4));
            Assert.Equal(0x42, cpu.AF.High);
            Assert.Equal(0x55, ram.M[0x010D]);
            Assert.Equal(0x01, ram.M[0x010F]);
            Assert.Equal(0x000F, cpu.PC);
        }

        [Fact]
        public void SavedStateResumesIdentically()
        {
            // Sums 100..1 into HL while the shadow HL and A count the passes; the swaps at the end
            // bring the shadow set back.
            byte[] program =
            {
                0x31, 0x00, 0xF0, // 00 LD SP,F000h
                0x21, 0x00, 0x00, // 03 LD HL,0
                0x06, 100,        // 06 LD B,100
                0xD9, 0x23, 0xD9, // 08 EXX; INC HL; EXX
                0x08, 0x3C, 0x08, // 0B EX AF,AF'; INC A; EX AF,AF'
                0x58, 0x16, 0x00, // 0E LD E,B; LD D,0
                0x19,             // 11 ADD HL,DE
                0x10, 0xF4,       // 12 DJNZ 08h
                0xD9, 0x08, 0x76, // 14 EXX; EX AF,AF'; HALT
            };
            var cpu = Load(out var ram, program);
            Run(cpu, 150);
            var saved = new MemoryStream();
            cpu.SaveState(new BinaryWriter(saved));
            var copy = Load(out var copyRam);
            ram.M.CopyTo(copyRam.M, 0);
            saved.Position = 0;
            copy.LoadState(new BinaryReader(saved));

            Run(cpu, 900);
            Run(copy, 900);
            Assert.Equal(Snapshot(cpu), Snapshot(copy));
            Assert.True(copy.IsHalted);
            Assert.Equal(100, copy.HL.Word);
        }

        private static string Snapshot(Z80 cpu) =>
            $"{cpu.AF.Word:X4} {cpu.BC.Word:X4} {cpu.DE.Word:X4} {cpu.HL.Word:X4} {cpu.IX.Word:X4} {cpu.IY.Word:X4} " +
            $"{cpu.PC:X4} {cpu.SP:X4} {cpu.R:X2} {cpu.IFF1} {cpu.InterruptMode} {cpu.IsHalted} {cpu.TotalTStates}";
    }
}
