using System.IO;
using Core.Interfaces;

namespace Core.Cpu;

/// <summary>
/// The Zilog Z80: the whole instruction set, documented and undocumented, run one instruction per
/// Step with its T-states.
/// </summary>
public class Z80
{
    // Bits of the F register.
    private const int FlagC = 0x01;
    private const int FlagN = 0x02;
    private const int FlagPV = 0x04;
    private const int FlagX = 0x08; // copy of result bit 3
    private const int FlagH = 0x10;
    private const int FlagY = 0x20; // copy of result bit 5
    private const int FlagZ = 0x40;
    private const int FlagS = 0x80;

    // S, Z, Y and X for each byte value, and the same with P/V set for even parity.
    private static readonly byte[] SZ = new byte[256];
    private static readonly byte[] SZP = new byte[256];

    private readonly IMemory _memory;
    private readonly IIoBus _io;

    public RegisterPair AF { get; } = new RegisterPair();
    public RegisterPair BC { get; } = new RegisterPair();
    public RegisterPair DE { get; } = new RegisterPair();
    public RegisterPair HL { get; } = new RegisterPair();
    public RegisterPair IX { get; } = new RegisterPair();
    public RegisterPair IY { get; } = new RegisterPair();

    // The shadow set, swapped in by EX AF,AF' and EXX.
    private ushort _afShadow, _bcShadow, _deShadow, _hlShadow;

    private ushort _pc;
    private ushort _sp;
    private byte _i;

    public ushort PC => _pc;
    public ushort SP => _sp;

    /// <summary>
    /// The low 7 bits count opcode fetches; bit 7 only changes by LD R,A.
    /// </summary>
    public byte R { get; private set; }

    public bool IFF1 { get; private set; }
    public bool IFF2 { get; private set; }
    public int InterruptMode { get; private set; }
    public bool IsHalted { get; private set; }
    public long TotalTStates { get; private set; }

    /// <summary>
    /// Set when the instruction just run was EI: no interrupt is taken until one more instruction
    /// has run.
    /// </summary>
    private bool _eiJustRun;

    /// <summary>
    /// The register that stands for HL in the current instruction: HL, or IX or IY after a DD or
    /// FD prefix.
    /// </summary>
    private RegisterPair _idx;

    static Z80()
    {
        for (int i = 0; i < 256; i++)
        {
            SZ[i] = (byte)((i & (FlagS | FlagY | FlagX)) | (i == 0 ? FlagZ : 0));
            int bits = 0;
            for (int b = 0; b < 8; b++) bits += (i >> b) & 1;
            SZP[i] = (byte)(SZ[i] | ((bits & 1) == 0 ? FlagPV : 0));
        }
    }

    public Z80(IMemory memory, IIoBus io)
    {
        _memory = memory;
        _io = io;
        _idx = HL;
        Reset();
    }

    private byte A { get => AF.High; set => AF.High = value; }
    private byte F { get => AF.Low; set => AF.Low = value; }

    public void Reset()
    {
        _pc = 0;
        _sp = 0xFFFF;
        AF.Word = 0xFFFF;
        _i = 0;
        R = 0;
        IFF1 = false;
        IFF2 = false;
        InterruptMode = 0;
        IsHalted = false;
        _eiJustRun = false;
    }

    /// <summary>
    /// Runs one whole instruction, prefixes included, and returns its T-states. While halted it
    /// runs nothing and returns 4.
    /// </summary>
    public int Step()
    {
        _eiJustRun = false;
        int t;
        if (IsHalted)
        {
            // A halted Z80 keeps fetching NOPs, so R still counts.
            IncrementR();
            t = 4;
        }
        else
        {
            t = Execute();
        }
        TotalTStates += t;
        return t;
    }

    /// <summary>
    /// Raises the maskable interrupt. Returns the T-states taken to accept it, or 0 when it is
    /// refused (interrupts disabled, or EI was the last instruction).
    /// </summary>
    public int RequestInterrupt()
    {
        if (!IFF1 || _eiJustRun) return 0;

        IFF1 = false;
        IFF2 = false;
        // PC already points past HALT, so the routine returns to the instruction after it.
        IsHalted = false;
        IncrementR();
        Push(_pc);

        int t;
        if (InterruptMode == 2)
        {
            // The data bus reads 0xFF, which gives the low byte of the vector table address.
            _pc = ReadWord((ushort)((_i << 8) | 0xFF));
            t = 19;
        }
        else
        {
            // In mode 0 the 0xFF on the data bus is taken as RST 38h, the same as mode 1.
            _pc = 0x0038;
            t = 13;
        }
        TotalTStates += t;
        return t;
    }

    /// <summary>
    /// The flags from bit 7 down, a letter for each set bit and '-' for each clear one.
    /// </summary>
    public string GetFlagsString()
    {
        const string letters = "SZYHXPNC";
        var chars = new char[8];
        for (int i = 0; i < 8; i++)
        {
            chars[i] = (F & (0x80 >> i)) != 0 ? letters[i] : '-';
        }
        return new string(chars);
    }

    public void SaveState(BinaryWriter bw)
    {
        // LoadState reads the same values in the same order.
        bw.Write(AF.Word);
        bw.Write(BC.Word);
        bw.Write(DE.Word);
        bw.Write(HL.Word);
        bw.Write(IX.Word);
        bw.Write(IY.Word);
        bw.Write(_afShadow);
        bw.Write(_bcShadow);
        bw.Write(_deShadow);
        bw.Write(_hlShadow);
        bw.Write(_sp);
        bw.Write(_pc);
        bw.Write(_i);
        bw.Write(R);
        bw.Write(IFF1);
        bw.Write(IFF2);
        bw.Write(InterruptMode);
        bw.Write(IsHalted);
        bw.Write(_eiJustRun);
        bw.Write(TotalTStates);
    }

    public void LoadState(BinaryReader br)
    {
        AF.Word = br.ReadUInt16();
        BC.Word = br.ReadUInt16();
        DE.Word = br.ReadUInt16();
        HL.Word = br.ReadUInt16();
        IX.Word = br.ReadUInt16();
        IY.Word = br.ReadUInt16();
        _afShadow = br.ReadUInt16();
        _bcShadow = br.ReadUInt16();
        _deShadow = br.ReadUInt16();
        _hlShadow = br.ReadUInt16();
        _sp = br.ReadUInt16();
        _pc = br.ReadUInt16();
        _i = br.ReadByte();
        R = br.ReadByte();
        IFF1 = br.ReadBoolean();
        IFF2 = br.ReadBoolean();
        InterruptMode = br.ReadInt32();
        IsHalted = br.ReadBoolean();
        _eiJustRun = br.ReadBoolean();
        TotalTStates = br.ReadInt64();
    }

    private int Execute()
    {
        int t = 0;
        _idx = HL;
        byte op = FetchOpcode();

        // Each DD or FD prefix costs 4 T-states; when several follow each other, the last one
        // chooses between IX and IY.
        while (op == 0xDD || op == 0xFD)
        {
            _idx = op == 0xDD ? IX : IY;
            t += 4;
            op = FetchOpcode();
        }

        if (op == 0xCB)
        {
            return t + (_idx == HL ? ExecuteCB() : ExecuteIndexedCB());
        }
        if (op == 0xED)
        {
            // ED instructions ignore a DD or FD before them.
            _idx = HL;
            return t + ExecuteED();
        }
        return t + ExecuteMain(op);
    }

    // Unprefixed opcodes are split into fields: x = bits 7-6, y = bits 5-3, z = bits 2-0.
    // In 8-bit register fields 0-7 are B, C, D, E, H, L, (HL), A.

    private int ExecuteMain(byte op)
    {
        int y = (op >> 3) & 7, z = op & 7;
        switch (op >> 6)
        {
            case 0:
                return ExecuteQuarter0(y, z);
            case 1:
                if (op == 0x76)
                {
                    IsHalted = true;
                    return 4;
                }
                // With (IX+d) as one operand, the other H or L is the plain register.
                if (y == 6)
                {
                    Write(OperandAddress(), GetReg(z, HL));
                    return 7 + IndexCost;
                }
                if (z == 6)
                {
                    SetReg(y, Read(OperandAddress()), HL);
                    return 7 + IndexCost;
                }
                SetReg(y, GetReg(z, _idx), _idx);
                return 4;
            case 2:
                if (z == 6)
                {
                    Alu(y, Read(OperandAddress()));
                    return 7 + IndexCost;
                }
                Alu(y, GetReg(z, _idx));
                return 4;
            default:
                return ExecuteQuarter3(y, z);
        }
    }

    private int ExecuteQuarter0(int y, int z)
    {
        int p = y >> 1;
        bool q = (y & 1) != 0;
        switch (z)
        {
            case 0:
                switch (y)
                {
                    case 0: // NOP
                        return 4;
                    case 1: // EX AF,AF'
                    {
                        ushort swap = AF.Word;
                        AF.Word = _afShadow;
                        _afShadow = swap;
                        return 4;
                    }
                    case 2: // DJNZ d
                    {
                        sbyte d = (sbyte)Fetch();
                        BC.High--;
                        if (BC.High == 0) return 8;
                        _pc = (ushort)(_pc + d);
                        return 13;
                    }
                    case 3: // JR d
                    {
                        sbyte d = (sbyte)Fetch();
                        _pc = (ushort)(_pc + d);
                        return 12;
                    }
                    default: // JR NZ/Z/NC/C,d
                    {
                        sbyte d = (sbyte)Fetch();
                        if (!Condition(y - 4)) return 7;
                        _pc = (ushort)(_pc + d);
                        return 12;
                    }
                }
            case 1:
                if (!q)
                {
                    SetPair(p, FetchWord()); // LD rr,nn
                    return 10;
                }
                _idx.Word = Add16(_idx.Word, GetPair(p)); // ADD HL,rr
                return 11;
            case 2:
                switch (y)
                {
                    case 0: Write(BC.Word, A); return 7;
                    case 1: A = Read(BC.Word); return 7;
                    case 2: Write(DE.Word, A); return 7;
                    case 3: A = Read(DE.Word); return 7;
                    case 4: WriteWord(FetchWord(), _idx.Word); return 16;
                    case 5: _idx.Word = ReadWord(FetchWord()); return 16;
                    case 6: Write(FetchWord(), A); return 13;
                    default: A = Read(FetchWord()); return 13;
                }
            case 3: // INC rr, DEC rr: no flags
                SetPair(p, (ushort)(GetPair(p) + (q ? -1 : 1)));
                return 6;
            case 4:
            case 5: // INC r, DEC r
                if (y == 6)
                {
                    ushort address = OperandAddress();
                    byte v = Read(address);
                    Write(address, z == 4 ? Inc(v) : Dec(v));
                    return 11 + IndexCost;
                }
                SetReg(y, z == 4 ? Inc(GetReg(y, _idx)) : Dec(GetReg(y, _idx)), _idx);
                return 4;
            case 6: // LD r,n
                if (y == 6)
                {
                    // With IX or IY, n is read while d is added, so this costs 5 more, not 8.
                    ushort address = OperandAddress();
                    Write(address, Fetch());
                    return _idx == HL ? 10 : 15;
                }
                SetReg(y, Fetch(), _idx);
                return 7;
            default:
                AccumulatorOp(y);
                return 4;
        }
    }

    private int ExecuteQuarter3(int y, int z)
    {
        int p = y >> 1;
        bool q = (y & 1) != 0;
        switch (z)
        {
            case 0: // RET cc
                if (!Condition(y)) return 5;
                _pc = Pop();
                return 11;
            case 1:
                if (!q)
                {
                    ushort value = Pop(); // POP rr (AF in place of SP)
                    if (p == 3) AF.Word = value;
                    else SetPair(p, value);
                    return 10;
                }
                switch (p)
                {
                    case 0: // RET
                        _pc = Pop();
                        return 10;
                    case 1: // EXX
                    {
                        ushort swap = BC.Word; BC.Word = _bcShadow; _bcShadow = swap;
                        swap = DE.Word; DE.Word = _deShadow; _deShadow = swap;
                        swap = HL.Word; HL.Word = _hlShadow; _hlShadow = swap;
                        return 4;
                    }
                    case 2: // JP (HL)
                        _pc = _idx.Word;
                        return 4;
                    default: // LD SP,HL
                        _sp = _idx.Word;
                        return 6;
                }
            case 2: // JP cc,nn
            {
                ushort target = FetchWord();
                if (Condition(y)) _pc = target;
                return 10;
            }
            case 3:
                switch (y)
                {
                    case 0: // JP nn
                        _pc = FetchWord();
                        return 10;
                    case 2: // OUT (n),A: A goes out on the top half of the address bus
                        _io.WritePort((ushort)((A << 8) | Fetch()), A);
                        return 11;
                    case 3: // IN A,(n)
                        A = _io.ReadPort((ushort)((A << 8) | Fetch()));
                        return 11;
                    case 4: // EX (SP),HL
                    {
                        ushort value = ReadWord(_sp);
                        WriteWord(_sp, _idx.Word);
                        _idx.Word = value;
                        return 19;
                    }
                    case 5: // EX DE,HL: never IX or IY
                    {
                        ushort swap = DE.Word;
                        DE.Word = HL.Word;
                        HL.Word = swap;
                        return 4;
                    }
                    case 6: // DI
                        IFF1 = false;
                        IFF2 = false;
                        return 4;
                    default: // EI (y = 1, CB, is handled before this)
                        IFF1 = true;
                        IFF2 = true;
                        _eiJustRun = true;
                        return 4;
                }
            case 4: // CALL cc,nn
            {
                ushort target = FetchWord();
                if (!Condition(y)) return 10;
                Push(_pc);
                _pc = target;
                return 17;
            }
            case 5:
                if (!q)
                {
                    Push(p == 3 ? AF.Word : GetPair(p)); // PUSH rr
                    return 11;
                }
                // CALL nn; the other opcodes here are the prefixes, handled before this.
                {
                    ushort target = FetchWord();
                    Push(_pc);
                    _pc = target;
                    return 17;
                }
            case 6: // ALU A,n
                Alu(y, Fetch());
                return 7;
            default: // RST
                Push(_pc);
                _pc = (ushort)(y << 3);
                return 11;
        }
    }

    /// <summary>
    /// RLCA, RRCA, RLA, RRA, DAA, CPL, SCF and CCF.
    /// </summary>
    private void AccumulatorOp(int y)
    {
        int keep = F & (FlagS | FlagZ | FlagPV);
        switch (y)
        {
            case 0:
            case 1:
            case 2:
            case 3:
                // The same rotations as CB 00-1F, but S, Z and P/V are left alone.
                A = Shift(y, A);
                F = (byte)(keep | (A & (FlagY | FlagX)) | (F & FlagC));
                break;
            case 4:
                Daa();
                break;
            case 5: // CPL
                A = (byte)~A;
                F = (byte)((F & (FlagS | FlagZ | FlagPV | FlagC)) | FlagH | FlagN | (A & (FlagY | FlagX)));
                break;
            case 6: // SCF
                F = (byte)(keep | FlagC | (A & (FlagY | FlagX)));
                break;
            default: // CCF: H takes the old carry
                F = (byte)(keep | ((F & FlagC) != 0 ? FlagH : FlagC) | (A & (FlagY | FlagX)));
                break;
        }
    }

    private void Daa()
    {
        int a = A;
        int correction = 0;
        int carry = F & FlagC;
        if ((F & FlagH) != 0 || (a & 0x0F) > 9) correction = 0x06;
        if (carry != 0 || a > 0x99)
        {
            correction |= 0x60;
            carry = FlagC;
        }

        int half;
        if ((F & FlagN) != 0)
        {
            // After a subtraction H is set only when a borrow came from the low digit.
            half = (F & FlagH) != 0 && (a & 0x0F) < 6 ? FlagH : 0;
            a -= correction;
        }
        else
        {
            half = (a & 0x0F) > 9 ? FlagH : 0;
            a += correction;
        }
        A = (byte)a;
        F = (byte)(SZP[A] | half | (F & FlagN) | carry);
    }

    private int ExecuteCB()
    {
        byte op = FetchOpcode();
        int y = (op >> 3) & 7, z = op & 7;
        bool isBit = (op >> 6) == 1;
        if (z == 6)
        {
            ushort address = HL.Word;
            byte v = Read(address);
            if (isBit)
            {
                Bit(y, v, v);
                return 12;
            }
            Write(address, BitOp(op, v));
            return 15;
        }

        byte value = GetReg(z, HL);
        if (isBit) Bit(y, value, value);
        else SetReg(z, BitOp(op, value), HL);
        return 8;
    }

    /// <summary>
    /// DD CB d op and FD CB d op. The op byte is read as data, not fetched as an opcode, so R counts
    /// only the two prefixes. Except for BIT, the result also goes to the register in the low bits
    /// of op unless that is (HL).
    /// </summary>
    private int ExecuteIndexedCB()
    {
        ushort address = (ushort)(_idx.Word + (sbyte)Fetch());
        byte op = Fetch();
        byte v = Read(address);
        if ((op >> 6) == 1)
        {
            // X and Y come from the high byte of the address.
            Bit((op >> 3) & 7, v, address >> 8);
            return 16;
        }

        byte result = BitOp(op, v);
        Write(address, result);
        if ((op & 7) != 6) SetReg(op & 7, result, HL);
        return 19;
    }

    /// <summary>
    /// The CB rotations and shifts (op 00-3F), RES (80-BF) and SET (C0-FF).
    /// </summary>
    private byte BitOp(byte op, byte v)
    {
        int y = (op >> 3) & 7;
        switch (op >> 6)
        {
            case 0: return Shift(y, v);
            case 2: return (byte)(v & ~(1 << y));
            default: return (byte)(v | (1 << y));
        }
    }

    /// <summary>
    /// RLC, RRC, RL, RR, SLA, SRA, SLL (shifts in a 1) and SRL, with their flags.
    /// </summary>
    private byte Shift(int y, byte v)
    {
        int result;
        int carry;
        if ((y & 1) == 0)
        {
            carry = v >> 7;
            result = y switch
            {
                0 => (v << 1) | carry,
                2 => (v << 1) | (F & FlagC),
                4 => v << 1,
                _ => (v << 1) | 1,
            };
        }
        else
        {
            carry = v & 1;
            result = y switch
            {
                1 => (v >> 1) | (carry << 7),
                3 => (v >> 1) | ((F & FlagC) << 7),
                5 => (v >> 1) | (v & 0x80),
                _ => v >> 1,
            };
        }
        byte r = (byte)result;
        F = (byte)(SZP[r] | carry);
        return r;
    }

    private void Bit(int bit, byte v, int xySource)
    {
        int f = (F & FlagC) | FlagH | (xySource & (FlagY | FlagX));
        if ((v & (1 << bit)) == 0) f |= FlagZ | FlagPV;
        else if (bit == 7) f |= FlagS;
        F = (byte)f;
    }

    private int ExecuteED()
    {
        byte op = FetchOpcode();
        int x = op >> 6, y = (op >> 3) & 7, z = op & 7, p = y >> 1;
        if (x == 2 && y >= 4 && z <= 3) return BlockInstruction(y, z);

        // ED 00-3F, 80-FF other than the block instructions, and the gaps below do nothing.
        if (x != 1) return 8;
        switch (z)
        {
            case 0: // IN r,(C); ED 70 only sets the flags
            {
                byte v = _io.ReadPort(BC.Word);
                if (y != 6) SetReg(y, v, HL);
                F = (byte)((F & FlagC) | SZP[v]);
                return 12;
            }
            case 1: // OUT (C),r; ED 71 sends 0
                _io.WritePort(BC.Word, y == 6 ? (byte)0 : GetReg(y, HL));
                return 12;
            case 2: // SBC HL,rr and ADC HL,rr
                HL.Word = AddWithCarry16(HL.Word, GetPair(p), (y & 1) == 0);
                return 15;
            case 3: // LD (nn),rr and LD rr,(nn)
            {
                ushort address = FetchWord();
                if ((y & 1) == 0) WriteWord(address, GetPair(p));
                else SetPair(p, ReadWord(address));
                return 20;
            }
            case 4: // NEG and its mirrors: 0 - A
            {
                byte v = A;
                A = 0;
                Alu(2, v);
                return 8;
            }
            case 5: // RETN, RETI and mirrors; all copy IFF2 into IFF1
                IFF1 = IFF2;
                _pc = Pop();
                return 14;
            case 6: // IM 0/1/2 and mirrors; the undefined "IM 0/1" acts as IM 0
                InterruptMode = (y & 3) switch { 2 => 1, 3 => 2, _ => 0 };
                return 8;
            default:
                switch (y)
                {
                    case 0: // LD I,A
                        _i = A;
                        return 9;
                    case 1: // LD R,A
                        R = A;
                        return 9;
                    case 2: // LD A,I
                    case 3: // LD A,R
                        A = y == 2 ? _i : R;
                        F = (byte)((F & FlagC) | SZ[A] | (IFF2 ? FlagPV : 0));
                        return 9;
                    case 4: // RRD
                    {
                        byte v = Read(HL.Word);
                        Write(HL.Word, (byte)((A << 4) | (v >> 4)));
                        A = (byte)((A & 0xF0) | (v & 0x0F));
                        F = (byte)((F & FlagC) | SZP[A]);
                        return 18;
                    }
                    case 5: // RLD
                    {
                        byte v = Read(HL.Word);
                        Write(HL.Word, (byte)((v << 4) | (A & 0x0F)));
                        A = (byte)((A & 0xF0) | (v >> 4));
                        F = (byte)((F & FlagC) | SZP[A]);
                        return 18;
                    }
                    default:
                        return 8;
                }
        }
    }

    /// <summary>
    /// LDI, CPI, INI, OUTI (y = 4), the D forms (5), the repeating IR (6) and DR (7) forms. A
    /// repeating form that has not finished moves PC back onto itself to run again.
    /// </summary>
    private int BlockInstruction(int y, int z)
    {
        int step = (y & 1) == 0 ? 1 : -1;
        bool again;
        switch (z)
        {
            case 0: // LDI
            {
                byte v = Read(HL.Word);
                Write(DE.Word, v);
                HL.Word = (ushort)(HL.Word + step);
                DE.Word = (ushort)(DE.Word + step);
                BC.Word--;
                again = BC.Word != 0;
                // X is bit 3 and Y bit 1 of A plus the byte moved.
                int n = A + v;
                F = (byte)((F & (FlagS | FlagZ | FlagC)) | (again ? FlagPV : 0) | (n & FlagX) | ((n << 4) & FlagY));
                break;
            }
            case 1: // CPI
            {
                byte v = Read(HL.Word);
                int r = A - v;
                HL.Word = (ushort)(HL.Word + step);
                BC.Word--;
                int half = (A ^ v ^ r) & FlagH;
                int n = r - (half >> 4);
                F = (byte)((F & FlagC) | FlagN | (SZ[r & 0xFF] & (FlagS | FlagZ)) | half |
                    (BC.Word != 0 ? FlagPV : 0) | (n & FlagX) | ((n << 4) & FlagY));
                again = BC.Word != 0 && (r & 0xFF) != 0;
                break;
            }
            case 2: // INI: the port is BC before B counts down
            {
                byte v = _io.ReadPort(BC.Word);
                Write(HL.Word, v);
                HL.Word = (ushort)(HL.Word + step);
                BC.High--;
                BlockIoFlags(v, v + (byte)(BC.Low + step));
                again = BC.High != 0;
                break;
            }
            default: // OUTI: B counts down before it goes on the bus
            {
                byte v = Read(HL.Word);
                BC.High--;
                _io.WritePort(BC.Word, v);
                HL.Word = (ushort)(HL.Word + step);
                BlockIoFlags(v, v + HL.Low);
                again = BC.High != 0;
                break;
            }
        }

        if (y >= 6 && again)
        {
            _pc = (ushort)(_pc - 2);
            return 21;
        }
        return 16;
    }

    private void BlockIoFlags(byte v, int k)
    {
        byte b = BC.High;
        F = (byte)(SZ[b] | ((v >> 6) & FlagN) | (k > 0xFF ? FlagH | FlagC : 0) | (SZP[(k & 7) ^ b] & FlagPV));
    }

    /// <summary>
    /// The 8-bit ALU operations on A: ADD, ADC, SUB, SBC, AND, XOR, OR, CP (op 0-7).
    /// </summary>
    private void Alu(int op, byte v)
    {
        int a = A;
        int r;
        switch (op)
        {
            case 0:
            case 1:
                r = a + v + (op == 1 ? F & FlagC : 0);
                F = (byte)(SZ[r & 0xFF] | ((a ^ v ^ r) & FlagH) | (((a ^ ~v) & (a ^ r) & 0x80) >> 5) | (r >> 8));
                A = (byte)r;
                break;
            case 2:
            case 3:
            case 7:
                r = a - v - (op == 3 ? F & FlagC : 0);
                // CP leaves A alone and takes X and Y from the operand.
                int szxy = op == 7 ? (SZ[r & 0xFF] & (FlagS | FlagZ)) | (v & (FlagY | FlagX)) : SZ[r & 0xFF];
                F = (byte)(szxy | ((a ^ v ^ r) & FlagH) | (((a ^ v) & (a ^ r) & 0x80) >> 5) | FlagN | ((r >> 8) & FlagC));
                if (op != 7) A = (byte)r;
                break;
            case 4:
                A = (byte)(a & v);
                F = (byte)(SZP[A] | FlagH);
                break;
            case 5:
                A = (byte)(a ^ v);
                F = SZP[A];
                break;
            default:
                A = (byte)(a | v);
                F = SZP[A];
                break;
        }
    }

    private byte Inc(byte v)
    {
        byte r = (byte)(v + 1);
        F = (byte)((F & FlagC) | SZ[r] | ((r & 0x0F) == 0 ? FlagH : 0) | (v == 0x7F ? FlagPV : 0));
        return r;
    }

    private byte Dec(byte v)
    {
        byte r = (byte)(v - 1);
        F = (byte)((F & FlagC) | FlagN | SZ[r] | ((v & 0x0F) == 0 ? FlagH : 0) | (v == 0x80 ? FlagPV : 0));
        return r;
    }

    /// <summary>
    /// ADD HL,rr: S, Z and P/V are kept; H is the carry out of bit 11.
    /// </summary>
    private ushort Add16(ushort a, ushort b)
    {
        int r = a + b;
        F = (byte)((F & (FlagS | FlagZ | FlagPV)) | (((a ^ b ^ r) >> 8) & FlagH) | ((r >> 8) & (FlagY | FlagX)) | (r >> 16));
        return (ushort)r;
    }

    /// <summary>
    /// ADC HL,rr, or SBC HL,rr when subtract is set, with all flags from the 16-bit result.
    /// </summary>
    private ushort AddWithCarry16(ushort a, ushort b, bool subtract)
    {
        int carry = F & FlagC;
        int r = subtract ? a - b - carry : a + b + carry;
        int overflow = subtract ? (a ^ b) & (a ^ r) : ~(a ^ b) & (a ^ r);
        F = (byte)(((r >> 8) & (FlagS | FlagY | FlagX)) | ((r & 0xFFFF) == 0 ? FlagZ : 0) |
            (((a ^ b ^ r) >> 8) & FlagH) | ((overflow >> 13) & FlagPV) | ((r >> 16) & FlagC) | (subtract ? FlagN : 0));
        return (ushort)r;
    }

    /// <summary>
    /// Condition codes 0-7: NZ, Z, NC, C, PO, PE, P, M.
    /// </summary>
    private bool Condition(int cc)
    {
        int flag = (cc >> 1) switch { 0 => FlagZ, 1 => FlagC, 2 => FlagPV, _ => FlagS };
        return ((F & flag) != 0) == ((cc & 1) != 0);
    }

    /// <summary>
    /// 8-bit register by its 3-bit code, except 6 ((HL)); hl gives H and L, so IXH and IXL are
    /// reached by passing IX.
    /// </summary>
    private byte GetReg(int r, RegisterPair hl)
    {
        switch (r)
        {
            case 0: return BC.High;
            case 1: return BC.Low;
            case 2: return DE.High;
            case 3: return DE.Low;
            case 4: return hl.High;
            case 5: return hl.Low;
            default: return AF.High;
        }
    }

    private void SetReg(int r, byte value, RegisterPair hl)
    {
        switch (r)
        {
            case 0: BC.High = value; break;
            case 1: BC.Low = value; break;
            case 2: DE.High = value; break;
            case 3: DE.Low = value; break;
            case 4: hl.High = value; break;
            case 5: hl.Low = value; break;
            default: AF.High = value; break;
        }
    }

    /// <summary>
    /// Register pair by its 2-bit code: BC, DE, HL (or IX, IY), SP.
    /// </summary>
    private ushort GetPair(int p) => p switch
    {
        0 => BC.Word,
        1 => DE.Word,
        2 => _idx.Word,
        _ => _sp,
    };

    private void SetPair(int p, ushort value)
    {
        switch (p)
        {
            case 0: BC.Word = value; break;
            case 1: DE.Word = value; break;
            case 2: _idx.Word = value; break;
            default: _sp = value; break;
        }
    }

    /// <summary>
    /// The address of the (HL) operand; after DD or FD it is IX or IY plus the signed displacement
    /// that follows the opcode.
    /// </summary>
    private ushort OperandAddress()
    {
        if (_idx == HL) return HL.Word;
        return (ushort)(_idx.Word + (sbyte)Fetch());
    }

    /// <summary>
    /// Extra T-states of an (IX+d) or (IY+d) operand over (HL), besides the prefix's 4.
    /// </summary>
    private int IndexCost => _idx == HL ? 0 : 8;

    private void IncrementR() => R = (byte)((R & 0x80) | ((R + 1) & 0x7F));

    private byte FetchOpcode()
    {
        IncrementR();
        return Fetch();
    }

    private byte Fetch() => _memory.Read(_pc++);

    private ushort FetchWord()
    {
        byte low = Fetch();
        return (ushort)(low | (Fetch() << 8));
    }

    private byte Read(ushort address) => _memory.Read(address);

    private void Write(ushort address, byte value) => _memory.Write(address, value);

    private ushort ReadWord(ushort address) => (ushort)(Read(address) | (Read((ushort)(address + 1)) << 8));

    private void WriteWord(ushort address, ushort value)
    {
        Write(address, (byte)value);
        Write((ushort)(address + 1), (byte)(value >> 8));
    }

    private void Push(ushort value)
    {
        // The high byte is written first, at SP - 1.
        _sp--;
        Write(_sp, (byte)(value >> 8));
        _sp--;
        Write(_sp, (byte)value);
    }

    private ushort Pop()
    {
        ushort value = ReadWord(_sp);
        _sp += 2;
        return value;
    }
}
