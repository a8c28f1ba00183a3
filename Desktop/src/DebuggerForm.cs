/*
 * Shows the state of the emulated Z80 and of the machine around it. It renders register and flag
 * labels, run statistics, a 320-byte hex dump, up to five stack words, an eight-line disassembly
 * from PC and the sound chip's eight registers. The constructor takes the CPU, the memory bus and
 * the main form, and every view reads its values from these three. UpdateDisplay is the one
 * refresh path; the constructor, the run/stop and step buttons, the address box's TextChanged
 * event, the Refresh Memory button and each uiUpdateTimer tick all call it. The designer creates
 * the timer enabled, and CpuRun_Click stops it on pause and restarts it on resume.
 */
using Core.Cpu;
using Core.Memory;
using System.Text;

namespace Desktop
{
    public partial class DebuggerForm : Form
    {
        /// <summary>
        /// The CPU whose registers, flags, halt state and T-state count fill the labels. Its PC and
        /// SP are the starting points of the disassembly and stack views, and it is the object
        /// advanced by btnStep_Click.
        /// </summary>
        Z80 _cpu;
        /// <summary>
        /// Every byte in the hex dump, stack view and disassembly comes from Read on this bus. Each
        /// computed address is cast to ushort before the call, so addresses wrap at FFFF instead of
        /// going out of the 16-bit range.
        /// </summary>
        SmsMemoryBus _memoryBus;
        /// <summary>
        /// The main form holds the running state (IsRunning, StartEmulator, StopEmulator), the
        /// Breakpoint, the frame statistics and _machine with its audio processor. This form reads
        /// those members, and writes only Breakpoint and the start and stop requests.
        /// </summary>
        private WelranoForm1 _mainForm;

        /// <summary>
        /// Builds the controls, stores the three collaborators, then fills every view once, so the
        /// form shows current state before the first timer tick. All three references are used
        /// without null checks in each update, so none of them may be null.
        /// </summary>
        public DebuggerForm(Z80 cpu, SmsMemoryBus memoryBus, WelranoForm1 mainForm)
        {
            InitializeComponent();
            _cpu = cpu;
            _memoryBus = memoryBus;
            _mainForm = mainForm;

            // Setting this text fires TextChanged, which the designer wires to
            // btnRefreshMemory_Click, and that runs UpdateDisplay. That is why this line must come
            // after the three fields are assigned. It also replaces the designer placeholder
            // 'Memory Start', which is not hex and would make the dump show the invalid-address
            // message.
            txtMemoryStart.Text = "0000";
            UpdateDisplay();
            UpdateStackView();
            UpdateDisassemblyView();
            // The caption reflects the state when the form opens. If the emulator is already
            // running, the first click stops it instead of starting it again.
            CpuRun.Text = _mainForm.IsRunning ? "CPU Stop" : "CPU Run";
        }

        /// <summary>
        /// Toggles the emulator between running and paused through the main form. Pausing stops the
        /// polling timer so the views freeze on the paused state, and a single explicit refresh
        /// makes that frozen view current. Resuming restarts the timer without an immediate
        /// refresh, so the first new values arrive on the next tick.
        /// </summary>
        private void CpuRun_Click(object sender, EventArgs e)
        {
            if (_mainForm.IsRunning)
            {
                _mainForm.StopEmulator();
                uiUpdateTimer.Stop(); // Stop updating when paused
                UpdateDisplay();      // Ensure UI is up to date
            }
            else
            {
                _mainForm.StartEmulator();
                uiUpdateTimer.Start(); // Resume updating when running
            }
            // IsRunning is read again rather than the caption being flipped, so the text follows
            // whatever state StartEmulator or StopEmulator actually left behind.
            CpuRun.Text = _mainForm.IsRunning ? "CPU Stop" : "CPU Run";
        }

        private void btnStep_Click(object sender, EventArgs e)
        {
            // Runs one instruction on the stopped CPU, then refreshes. Any exception raised while
            // stepping or refreshing is shown in a dialog instead of escaping the click handler.
            try
            {
                // UpdateDisplay disables this button while IsRunning is true, so a step is
                // normally issued against a paused CPU. Nothing here checks the running state
                // again before calling Step.
                _cpu.Step();
                // Refreshes every view after the step, so PC, disassembly and stack show the new
                // state. If Step throws, this refresh is skipped and the views keep their pre-step
                // values until the next refresh.
                UpdateDisplay();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "CPU Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Parses the box as bare hex digits into a 16-bit address; NumberStyles.HexNumber accepts
        /// no 0x prefix. For example, '1A2B' sets Breakpoint to 0x1A2B. Empty text, a 0x prefix, a
        /// non-hex character or a value above FFFF all fail to parse, and the else branch then sets
        /// Breakpoint to null. The same button therefore both sets a breakpoint and removes it.
        /// </summary>
        private void btnSetBreakpoint_Click(object sender, EventArgs e)
        {
            if (ushort.TryParse(txtBreakpoint.Text, System.Globalization.NumberStyles.HexNumber, null, out ushort bp))
            {
                _mainForm.Breakpoint = bp;
            }
            else
            {
                _mainForm.Breakpoint = null;
            }
        }

        /// <summary>
        /// Shared by the Refresh Memory button and the address box's TextChanged event. It
        /// refreshes everything, not only the dump, so each keystroke in the address box runs a
        /// full UpdateDisplay and the dump follows the text as it is typed.
        /// </summary>
        private void btnRefreshMemory_Click(object sender, EventArgs e)
        {
            UpdateDisplay();
        }

        /// <summary>
        /// The designer sets this timer's Interval to 1 ms and Enabled to true. While the timer
        /// runs, each tick delivered by the message loop performs a complete refresh, including all
        /// the memory reads for the dump, the stack and the disassembly.
        /// </summary>
        public void uiUpdateTimer_Tick(object sender, EventArgs e)
        {
            UpdateDisplay();
        }

        /// <summary>
        /// Rebuilds every view from current state in a fixed order: button states, registers,
        /// statistics, memory dump, stack, disassembly, then audio. Nothing is cached between
        /// calls, so each call reads every value afresh from the CPU, the bus and the main form.
        /// </summary>
        private void UpdateDisplay()
        {
            CpuRun.Text = _mainForm.IsRunning ? "CPU Stop" : "CPU Run";
            // Stepping is offered only while the emulator is paused. Because this is re-evaluated
            // on every refresh, the button also follows start and stop changes made from the main
            // form.
            btnCpuStep.Enabled = !_mainForm.IsRunning;

            // CPU Registers
            lblAF.Text = $"AF: {_cpu.AF.Word:X4}";
            // Register pairs are printed through .Word as four uppercase hex digits; for example,
            // BC holding 0x01FF prints 'BC: 01FF'. PC and SP are read as plain 16-bit values with
            // the same X4 format.
            lblBC.Text = $"BC: {_cpu.BC.Word:X4}";
            lblDE.Text = $"DE: {_cpu.DE.Word:X4}";
            lblHL.Text = $"HL: {_cpu.HL.Word:X4}";
            lblPC.Text = $"PC: {_cpu.PC:X4}";
            lblSP.Text = $"SP: {_cpu.SP:X4}";
            lblIX.Text = $"IX: {_cpu.IX.Word:X4}";
            lblIY.Text = $"IY: {_cpu.IY.Word:X4}";
            // IFF1, IFF2 and InterruptMode use their default string form, not hex, so their exact
            // text depends on how the Z80 class declares them.
            lblIff1.Text = $"IFF1: {_cpu.IFF1}";
            lblIff2.Text = $"IFF2: {_cpu.IFF2}";
            lblIM.Text = $"IM: {_cpu.InterruptMode}";

            // The flag text is produced by the CPU itself through GetFlagsString and is only
            // prefixed here.
            lblFlags.Text = "Flags: " + _cpu.GetFlagsString();

            // Stats
            lblTStates.Text = $"T-States: {_cpu.TotalTStates}";
            // Frame statistics come from the main form. FrameTime is cast to float and shown with
            // one decimal, so 16.667 prints as '16.7ms'. FPS is shown with two decimals, for
            // example 'FPS: 59.94'.
            lblFrames.Text = $"Frames Rendered: {_mainForm.TotalFrameCount}";
            lblFrameTime.Text = $"Frame Time: {(float)_mainForm.FrameTime:F1}ms";
            lblFPS.Text = $"FPS: {_mainForm.FramesPerSecond:F2}";

            lblHalt.Text = $"CPU Halted: {_cpu.IsHalted}";
            // R is formatted as two hex digits, for example 0x7F prints 'R: 7F'.
            lblR.Text = $"R: {_cpu.R:X2}";

            // Memory View
            UpdateMemoryView();

            // Stack View
            UpdateStackView();

            // Disassembly View
            UpdateDisassemblyView();

            // The audio labels update only when both the machine and its audio processor exist.
            // Otherwise they keep whatever text they last had, which at first is the designer
            // caption such as 'Tone0'.
            if (_mainForm._machine != null && _mainForm._machine.AudioProcessor != null)
            {
                // The registers are read by index in pairs. Indexes 0, 2 and 4 are the three tone
                // values, printed with at least four hex digits; 1, 3 and 5 are their volumes; 6
                // and 7 are the noise value and its volume, printed with at least one digit. For
                // example, registers[0] = 0xFE and registers[1] = 0xF give 'Tone 0: 0x00FE  (Vol:
                // 0xF)'.
                var registers = _mainForm._machine.AudioProcessor.Registers;
                lblTone0.Text = $"Tone 0: 0x{registers[0]:X4}  (Vol: 0x{registers[1]:X1})";
                lblTone1.Text = $"Tone 1: 0x{registers[2]:X4}  (Vol: 0x{registers[3]:X1})";
                lblTone2.Text = $"Tone 2: 0x{registers[4]:X4}  (Vol: 0x{registers[5]:X1})";
                lblNoise.Text = $"Noise : 0x{registers[6]:X1}     (Vol: 0x{registers[7]:X1})";
            }
        }
        /// <summary>
        /// Hex dump of 20 rows of 16 bytes, 320 bytes in all, starting at the address typed in
        /// txtMemoryStart. For example, 'C000' gives rows C000, C010 and so on up to C130. Each row
        /// is 'C000: ' followed by 16 two-digit bytes, each with a trailing space.
        /// </summary>
        private void UpdateMemoryView()
        {
            var linesToView = 20;
            // Parsed as bare hex, like the breakpoint box. Invalid text, including an empty box or
            // a 0x prefix, replaces the whole dump with a message and returns before any bus read.
            if (!ushort.TryParse(txtMemoryStart.Text,
            System.Globalization.NumberStyles.HexNumber, null, out ushort startingAddress))
            {
                txtMemoryView.Text = "Invalid Hex Address!";
                return;
            }

            StringBuilder sb = new StringBuilder();
            for (int line = 0; line < linesToView; line++)
            {
                // The cast wraps each row start at 16 bits. Starting from FFF8, row 0 starts at
                // FFF8 and row 1 at 0x10008 truncated to 0008, so later rows continue from the
                // bottom of memory.
                ushort currentAddressStart = (ushort)(startingAddress + line * 16);
                sb.Append($"{currentAddressStart:X4}: ");
                for (int i = 0; i < 16; i++)
                {
                    // ushort plus int is computed as int, so this sum can exceed FFFF, and the row
                    // then ends early instead of wrapping. From FFF8, row 0 prints the eight bytes
                    // FFF8 to FFFF and breaks at i = 8.
                    if (currentAddressStart + i > 0xFFFF) break;
                    ushort currentAddress = (ushort)(currentAddressStart + i);
                    byte val = _memoryBus.Read(currentAddress);
                    sb.Append($"{val:X2} ");
                }
                sb.AppendLine();
            }
            // The text is built in a StringBuilder and assigned once, so the box content is
            // replaced in a single update rather than row by row.
            txtMemoryView.Text = sb.ToString();
        }

        /// <summary>
        /// Lists up to five 16-bit words, starting at SP and moving upward. Each entry pairs an
        /// address with the little-endian word stored there: low byte at the address, high byte at
        /// address + 1. For example, SP = DFF0 with bytes 34 12 gives 'DFF0: 1234', and the next
        /// entry is at DFF2.
        /// </summary>
        private void UpdateStackView()
        {
            // Cleared first, so each refresh replaces the entries instead of appending another
            // five.
            lstStack.Items.Clear();
            int stackEntries = 5;

            ushort tempSP = _cpu.SP;
            for (int i = 0; i < stackEntries; i++)
            {
                // Ends the walk before tempSP + 1 could pass FFFF. At FFFE or FFFF a marker line
                // is added instead of a word, and the loop stops. For example, SP = FFFA shows
                // FFFA and FFFC as words and then the marker for FFFE. SP = DFFA shows five words:
                // DFFA, DFFC, DFFE, E000 and E002.
                if (tempSP >= 0xFFFE)
                {
                    lstStack.Items.Add($"{tempSP:X4}: [End of Mem]");
                    break;
                }
                byte low = _memoryBus.Read(tempSP);
                byte high = _memoryBus.Read((ushort)(tempSP + 1));
                // Combines the two bytes in little-endian order; low = 0x34 and high = 0x12 give
                // 0x1234.
                ushort val = (ushort)((high << 8) | low);
                lstStack.Items.Add($"{tempSP:X4}: {val:X4}");
                // The compound addition on a ushort would wrap, but the FFFE check above only lets
                // values up to FFFD reach this line, so the result is at most FFFF.
                tempSP += 2;
            }
        }

        /// <summary>
        /// Linear disassembly of eight instructions starting at PC. Each pass reads one opcode byte
        /// and lets the switch choose the mnemonic text and the byte length. It then adds 'address:
        /// text' to the list and advances tempPC by that length, so the next line starts after this
        /// instruction's operands. Opcodes without a case keep the default text and length 1, so
        /// the next line starts at the very next byte.
        /// </summary>
        private void UpdateDisassemblyView()
        {
            lstDisassembly.Items.Clear();
            // Starts from PC on every refresh, so the first line is the instruction at PC.
            ushort tempPC = _cpu.PC;

            int instructionsToShow = 8;

            for (int i = 0; i < instructionsToShow; i++)
            {
                byte opcode = _memoryBus.Read(tempPC);
                // Text for any opcode that reaches no case below. The prefixed cases (CB, DD, ED,
                // FD) set their own text for second bytes they do not recognise.
                string instrText = "Unknown (extended?)";
                int instructionLength = 1;

                // Scratch values for CB-style decoding, shared by the plain CB case and the FD CB
                // case. They are declared inside the loop, so every instruction starts with them
                // reset.
                byte cbSub = 0;
                int cbGroup = 0;
                int cbBitNumber = 0;
                int cbRegister = 0;

                // The order matches the 3-bit register field of Z80 opcodes, where index 6 is the
                // memory operand (HL). The ADC group and the CB decoder index this table directly.
                string[] RegNames = ["B", "C", "D", "E", "H", "L", "(HL)", "A"];
                string regname = "";

                switch (opcode)
                {
                    case 0x00: instrText = "NOP"; break;
                    case 0x01:
                        {
                            // Sixteen-bit immediates are little-endian, with the low byte at PC+1
                            // and the high byte at PC+2. For example, 01 34 12 shows 'LD BC,
                            // 0x1234'. The operand addresses are cast to ushort, so an instruction
                            // at FFFF reads its operands from 0000 and 0001.
                            ushort targetAddress = (ushort)(_memoryBus.Read((ushort)(tempPC + 1)) | (_memoryBus.Read((ushort)(tempPC + 2))) << 8);
                            instrText = $"LD BC, 0x{targetAddress:X4}";
                            instructionLength = 3;
                            break;
                        }
                    case 0x02: instrText = "LD (BC), A"; break;
                    case 0x03: instrText = "INC BC"; break;
                    case 0x07: instrText = "RLCA"; break;
                    case 0x08: instrText = "EX AF, AF'"; break;
                    case 0x0A: instrText = "LD A, (BC)"; break;
                    case 0x12: instrText = "LD (DE), A"; break;
                    case 0x13: instrText = "INC DE"; break;
                    case 0x33: instrText = "INC SP"; break;
                    case 0x0B: instrText = "DEC BC"; break;
                    case 0x3B: instrText = "DEC SP"; break;
                    case 0x04: instrText = "INC B"; break;
                    case 0x0C: instrText = "INC C"; break;
                    case 0x14: instrText = "INC D"; break;
                    case 0x1C: instrText = "INC E"; break;
                    case 0x24: instrText = "INC H"; break;
                    case 0x2C: instrText = "INC L"; break;
                    case 0x34: instrText = "INC (HL)"; break;
                    case 0x3C: instrText = "INC A"; break;
                    case 0x05: instrText = "DEC B"; break;
                    case 0x0D: instrText = "DEC C"; break;
                    case 0x15: instrText = "DEC D"; break;
                    case 0x1D: instrText = "DEC E"; break;
                    case 0x25: instrText = "DEC H"; break;
                    case 0x2D: instrText = "DEC L"; break;
                    case 0x35: instrText = "DEC (HL)"; break;
                    case 0x3D: instrText = "DEC A"; break;
                    case 0x06:
                        {
                            // Eight-bit immediates sit in the single byte after the opcode, so
                            // these forms are two bytes long; 06 1F shows 'LD B, 0x1F'.
                            byte operand = _memoryBus.Read((ushort)(tempPC + 1));
                            instrText = $"LD B, 0x{operand:X2}";
                            instructionLength = 2;
                            break;
                        }
                    case 0x09: instrText = "ADD HL, BC"; break;
                    case 0x19: instrText = "ADD HL, DE"; break;
                    case 0x29: instrText = "ADD HL, HL"; break;
                    case 0x39: instrText = "ADD HL, SP"; break;
                    case 0x0E:
                        {
                            byte operand = _memoryBus.Read((ushort)(tempPC + 1));
                            instrText = $"LD C, 0x{operand:X2}";
                            instructionLength = 2; break;
                        }
                    case 0x0F: instrText = "RRCA"; break;
                    case 0x10:
                        {
                            // Relative jumps count the signed displacement from the address after
                            // the two-byte instruction. For example, DJNZ at 0x0200 with offset
                            // byte FC (-4) targets 0x0200 + 2 - 4 = 0x01FE, and offset 05 would
                            // target 0x0207. The ushort cast wraps targets near either end of
                            // memory.
                            sbyte offset = (sbyte)_memoryBus.Read((ushort)(tempPC + 1));
                            ushort target = (ushort)(tempPC + 2 + offset);
                            instrText = $"DJNZ 0x{target:X4}";
                            instructionLength = 2;
                            break;
                        }
                    case 0x11:
                        {
                            byte low = _memoryBus.Read((ushort)(tempPC + 1));
                            byte high = _memoryBus.Read((ushort)(tempPC + 2));
                            // The same little-endian operand is printed by writing the high byte
                            // before the low one, so 11 CD AB shows 'LD DE, 0xABCD'.
                            instrText = $"LD DE, 0x{high:X2}{low:X2}";
                            instructionLength = 3;
                            break;
                        }
                    case 0x16:
                        {
                            byte operand = _memoryBus.Read((ushort)(tempPC + 1));
                            instrText = $"LD D, 0x{operand:X2}";
                            instructionLength = 2;
                            break;
                        }
                    case 0x17:
                        {
                            instrText = "RLA";
                            instructionLength = 1;
                            break;
                        }
                    case 0x18:
                        {
                            // Unconditional form of the relative jump. 18 FE at 0x0100 targets
                            // 0x0100 + 2 - 2 = 0x0100, an instruction that jumps to itself.
                            sbyte offset = (sbyte)_memoryBus.Read((ushort)(tempPC + 1));
                            ushort target = (ushort)(tempPC + 2 + offset);
                            instrText = $"JR 0x{target:X4}";
                            instructionLength = 2;
                            break;
                        }
                    case 0x1A: instrText = "LD A, (DE)"; break;
                    case 0x1B: instrText = "DEC DE"; break;
                    case 0x1E:
                        {
                            byte operand = _memoryBus.Read((ushort)(tempPC + 1));
                            instrText = $"LD E, 0x{operand:X2}";
                            instructionLength = 2; break;
                        }
                    case 0x1F: instrText = "RRA"; break;
                    case 0x20:
                        {
                            sbyte offset = (sbyte)_memoryBus.Read((ushort)(tempPC + 1));
                            ushort target = (ushort)(tempPC + 2 + offset);
                            instrText = $"JR NZ, 0x{target:X4}";
                            instructionLength = 2;
                            break;
                        }
                    case 0x21:
                        {
                            ushort val = (ushort)(_memoryBus.Read((ushort)(tempPC + 1)) | (_memoryBus.Read((ushort)(tempPC + 2))) << 8);
                            instrText = $"LD HL, 0x{val:X4}";
                            instructionLength = 3; break;
                        }
                    case 0x22:
                        {
                            // Here the two bytes are an absolute address, shown in parentheses to
                            // mark a memory operand rather than an immediate value. For example,
                            // 22 00 C0 shows 'LD (0xC000), HL'.
                            ushort addr = (ushort)(_memoryBus.Read((ushort)(tempPC + 1)) | (_memoryBus.Read((ushort)(tempPC + 2))) << 8);
                            instrText = $"LD (0x{addr:X4}), HL";
                            instructionLength = 3; break;
                        }
                    case 0x23: instrText = "INC HL"; break;
                    case 0x26:
                        {
                            byte operand = _memoryBus.Read((ushort)(tempPC + 1));
                            instrText = $"LD H, 0x{operand:X2}";
                            instructionLength = 2;
                            break;
                        }
                    case 0x27: instrText = "DAA"; instructionLength = 1; break;
                    case 0x28:
                        {
                            sbyte offset = (sbyte)_memoryBus.Read((ushort)(tempPC + 1));
                            ushort target = (ushort)(tempPC + 2 + offset);
                            instrText = $"JR Z, 0x{target:X4}";
                            instructionLength = 2;
                            break;
                        }
                    case 0x2A:
                        {
                            ushort addr = (ushort)(_memoryBus.Read((ushort)(tempPC + 1)) | (_memoryBus.Read((ushort)(tempPC + 2))) << 8);
                            instrText = $"LD HL, (0x{addr:X4})"; instructionLength = 3;
                            break;
                        }
                    case 0x2B: instrText = "DEC HL"; break;
                    case 0x2E:
                        {
                            byte operand = _memoryBus.Read((ushort)(tempPC + 1));
                            instrText = $"LD L, 0x{operand:X2}";
                            instructionLength = 2; break;
                        }
                    case 0x2F: instrText = "CPL"; break;
                    case 0x30:
                        {
                            sbyte offset = (sbyte)_memoryBus.Read((ushort)(tempPC + 1));
                            ushort target = (ushort)(tempPC + 2 + offset);
                            instrText = $"JR NC, 0x{target:X4}";
                            instructionLength = 2;
                            break;
                        }
                    case 0x31:
                        {
                            instrText = "LD SP, nn"; instructionLength = 3; break;
                        }
                    case 0x32:
                        {
                            ushort addr = (ushort)(_memoryBus.Read((ushort)(tempPC + 1)) | (_memoryBus.Read((ushort)(tempPC + 2))) << 8);
                            instrText = $"LD (0x{addr:X4}), A"; instructionLength = 3; break;
                        }
                    case 0x36:
                        {
                            byte operand = _memoryBus.Read((ushort)(tempPC + 1));
                            instrText = $"LD (HL), 0x{operand:X2}";
                            instructionLength = 2;
                            break;
                        }
                    case 0x37: instrText = "SCF"; break;
                    case 0x38:
                        {
                            sbyte offset = (sbyte)_memoryBus.Read((ushort)(tempPC + 1));
                            ushort target = (ushort)(tempPC + 2 + offset);
                            instrText = $"JR C, 0x{target:X4}";
                            instructionLength = 2;
                            break;
                        }
                    case 0x3A:
                        {
                            ushort addr = (ushort)(_memoryBus.Read((ushort)(tempPC + 1)) | (_memoryBus.Read((ushort)(tempPC + 2))) << 8);
                            instrText = $"LD A, (0x{addr:X4})";
                            instructionLength = 3;
                            break;
                        }
                    case 0x3E:
                        {
                            byte operand = _memoryBus.Read((ushort)(tempPC + 1));
                            instrText = $"LD A, 0x{operand:X2}";
                            instructionLength = 2;
                            break;
                        }
                    case 0x3F: instrText = "CCF"; break;
                    // The 0x40-0x7F block (LD r, r') spells out each destination and source pair
                    // in RegNames order. 0x76 is not in this run because it has its own HALT case
                    // further down.
                    case 0x40: instrText = "LD B, B"; break;
                    case 0x41: instrText = "LD B, C"; break;
                    case 0x42: instrText = "LD B, D"; break;
                    case 0x43: instrText = "LD B, E"; break;
                    case 0x44: instrText = "LD B, H"; break;
                    case 0x45: instrText = "LD B, L"; break;
                    case 0x46: instrText = "LD B, (HL)"; break;
                    case 0x47: instrText = "LD B, A"; break;
                    case 0x48: instrText = "LD C, B"; break;
                    case 0x49: instrText = "LD C, C"; break;
                    case 0x4A: instrText = "LD C, D"; break;
                    case 0x4B: instrText = "LD C, E"; break;
                    case 0x4C: instrText = "LD C, H"; break;
                    case 0x4D: instrText = "LD C, L"; break;
                    case 0x4E: instrText = "LD C, (HL)"; break;
                    case 0x4F: instrText = "LD C, A"; break;
                    case 0x50: instrText = "LD D, B"; break;
                    case 0x51: instrText = "LD D, C"; break;
                    case 0x52: instrText = "LD D, D"; break;
                    case 0x53: instrText = "LD D, E"; break;
                    case 0x54: instrText = "LD D, H"; break;
                    case 0x55: instrText = "LD D, L"; break;
                    case 0x56: instrText = "LD D, (HL)"; break;
                    case 0x57: instrText = "LD D, A"; break;
                    case 0x58: instrText = "LD E, B"; break;
                    case 0x59: instrText = "LD E, C"; break;
                    case 0x5A: instrText = "LD E, D"; break;
                    case 0x5B: instrText = "LD E, E"; break;
                    case 0x5C: instrText = "LD E, H"; break;
                    case 0x5D: instrText = "LD E, L"; break;
                    case 0x5E: instrText = "LD E, (HL)"; break;
                    case 0x5F: instrText = "LD E, A"; break;
                    case 0x60: instrText = "LD H, B"; break;
                    case 0x61: instrText = "LD H, C"; break;
                    case 0x62: instrText = "LD H, D"; break;
                    case 0x63: instrText = "LD H, E"; break;
                    case 0x64: instrText = "LD H, H"; break;
                    case 0x65: instrText = "LD H, L"; break;
                    case 0x66: instrText = "LD H, (HL)"; break;
                    case 0x67: instrText = "LD H, A"; break;
                    case 0x68: instrText = "LD L, B"; break;
                    case 0x69: instrText = "LD L, C"; break;
                    case 0x6A: instrText = "LD L, D"; break;
                    case 0x6B: instrText = "LD L, E"; break;
                    case 0x6C: instrText = "LD L, H"; break;
                    case 0x6D: instrText = "LD L, L"; break;                    
                    case 0x6E: instrText = "LD L, (HL)"; break;
                    case 0x6F: instrText = "LD L, A"; break;
                    case 0x70: instrText = "LD (HL), B"; break;
                    case 0x71: instrText = "LD (HL), C"; break;
                    case 0x72: instrText = "LD (HL), D"; break;
                    case 0x73: instrText = "LD (HL), E"; break;
                    case 0x74: instrText = "LD (HL), H"; break;
                    case 0x75: instrText = "LD (HL), L"; break;
                    case 0x77: instrText = "LD (HL), A"; break;
                    case 0x78: instrText = "LD A, B"; break;
                    case 0x79: instrText = "LD A, C"; break;
                    case 0x7A: instrText = "LD A, D"; break;
                    case 0x7B: instrText = "LD A, E"; break;
                    case 0x7C: instrText = "LD A, H"; break;
                    case 0x7D: instrText = "LD A, L"; break;
                    case 0x7E: instrText = "LD A, (HL)"; break;
                    case 0x7F: instrText = "LD A, A"; break;
                    // 0x80-0xBF are eight ALU groups of eight opcodes, each group ordered like
                    // RegNames. Only the ADC group builds its text from the table; the other
                    // groups list every opcode explicitly.
                    case 0x80: instrText = "ADD A, B"; break;
                    case 0x81: instrText = "ADD A, C"; break;
                    case 0x82: instrText = "ADD A, D"; break;
                    case 0x83: instrText = "ADD A, E"; break;
                    case 0x84: instrText = "ADD A, H"; break;
                    case 0x85: instrText = "ADD A, L"; break;
                    case 0x86: instrText = "ADD A, (HL)"; break;
                    case 0x87: instrText = "ADD A, A"; break;
                    case 0x88:
                    case 0x89:
                    case 0x8A:
                    case 0x8B:
                    case 0x8C:
                    case 0x8D:
                    case 0x8E:
                    case 0x8F:
                        // In 0x88-0x8F the low three bits select the register, so opcode - 0x88 is
                        // always 0..7, an index into RegNames. Example: 0x8E gives index 6, ADC A,
                        // (HL).
                        instrText = $"ADC A, {RegNames[opcode - 0x88]}";
                        instructionLength = 1;
                        break;
                    case 0x90: instrText = "SUB B"; break;
                    case 0x91: instrText = "SUB C"; break;
                    case 0x92: instrText = "SUB D"; break;
                    case 0x93: instrText = "SUB E"; break;
                    case 0x94: instrText = "SUB H"; break;
                    case 0x95: instrText = "SUB L"; break;
                    case 0x96: instrText = "SUB (HL)"; break;
                    case 0x97: instrText = "SUB A"; break;
                    case 0x98: instrText = "SBC A, B"; break;
                    case 0x99: instrText = "SBC A, C"; break;
                    case 0x9A: instrText = "SBC A, D"; break;
                    case 0x9B: instrText = "SBC A, E"; break;
                    case 0x9C: instrText = "SBC A, H"; break;
                    case 0x9D: instrText = "SBC A, L"; break;
                    case 0x9E: instrText = "SBC A, (HL)"; break;
                    case 0x9F: instrText = "SBC A, A"; break;
                    case 0xA0: instrText = "AND B"; break;
                    case 0xA1: instrText = "AND C"; break;
                    case 0xA2: instrText = "AND D"; break;
                    case 0xA3: instrText = "AND E"; break;
                    case 0xA4: instrText = "AND H"; break;
                    case 0xA5: instrText = "AND L"; break;
                    case 0xA6: instrText = "AND (HL)"; break;
                    case 0xA7: instrText = "AND A"; break;
                    case 0xA8: instrText = "XOR B"; break;
                    case 0xA9: instrText = "XOR C"; break;
                    case 0xAA: instrText = "XOR D"; break;
                    case 0xAB: instrText = "XOR E"; break;
                    case 0xAC: instrText = "XOR H"; break;
                    case 0xAD: instrText = "XOR L"; break;
                    case 0xAE: instrText = "XOR (HL)"; break;
                    case 0xAF: instrText = "XOR A"; break;
                    case 0xB0: instrText = "OR B"; break;
                    case 0xB1: instrText = "OR C"; break;
                    case 0xB2: instrText = "OR D"; break;
                    case 0xB3: instrText = "OR E"; break;
                    case 0xB4: instrText = "OR H"; break;
                    case 0xB5: instrText = "OR L"; break;
                    case 0xB6: instrText = "OR (HL)"; break;
                    case 0xB7: instrText = "OR A"; break;
                    case 0xB8: instrText = "CP B"; break;
                    case 0xB9: instrText = "CP C"; break;
                    case 0xBA: instrText = "CP D"; break;
                    case 0xBB: instrText = "CP E"; break;
                    case 0xBC: instrText = "CP H"; break;
                    case 0xBD: instrText = "CP L"; break;
                    case 0xBE: instrText = "CP (HL)"; break;
                    case 0xBF: instrText = "CP A"; break;
                    case 0xC1: instrText = "POP BC"; break;
                    // Conditional absolute jumps. The nested switch on the same opcode picks the
                    // condition name, and the target is the little-endian word at PC+1. For
                    // example, CA 00 80 shows 'JP Z, 0x8000'. Every form is three bytes.
                    case 0xC2: // JP NZ, nn
                    case 0xCA: // JP Z, nn
                    case 0xD2: // JP NC, nn
                    case 0xDA: // JP C, nn
                    case 0xE2: // JP PO, nn
                    case 0xEA: // JP PE, nn
                    case 0xF2: // JP P, nn
                    case 0xFA: // JP M, nn
                        {
                            ushort addr = (ushort)(_memoryBus.Read((ushort)(tempPC + 1)) | (_memoryBus.Read((ushort)(tempPC + 2))) << 8);
                            string cond = "";
                            switch (opcode)
                            {
                                case 0xC2: cond = "NZ"; break;
                                case 0xCA: cond = "Z"; break;
                                case 0xD2: cond = "NC"; break;
                                case 0xDA: cond = "C"; break;
                                case 0xE2: cond = "PO"; break;
                                case 0xEA: cond = "PE"; break;
                                case 0xF2: cond = "P"; break;
                                case 0xFA: cond = "M"; break;
                            }
                            instrText = $"JP {cond}, 0x{addr:X4}";
                            instructionLength = 3;
                            break;
                        }
                    case 0xC0: instrText = "RET NZ"; break;
                    case 0xE0: instrText = "RET PO"; break;
                    case 0xE8: instrText = "RET PE"; break;
                    case 0xF0: instrText = "RET P"; break;
                    case 0xF8: instrText = "RET M"; break;
                    case 0xC3:
                        {
                            byte low = _memoryBus.Read((ushort)(tempPC + 1));
                            byte high = _memoryBus.Read((ushort)(tempPC + 2));
                            // The target is shown by writing the high byte before the low one, so
                            // C3 00 01 shows 'JP 0x0100'.
                            instrText = $"JP 0x{high:X2}{low:X2}";
                            instructionLength = 3;
                            break;
                        }
                    // Same layout as the conditional JP group: three bytes, the condition chosen
                    // from the opcode and a little-endian target. For example, C4 50 00 shows
                    // 'CALL NZ, 0x0050'.
                    case 0xC4: // CALL NZ, nn
                    case 0xCC: // CALL Z, nn
                    case 0xD4: // CALL NC, nn
                    case 0xDC: // CALL C, nn
                    case 0xE4: // CALL PO, nn
                    case 0xEC: // CALL PE, nn
                    case 0xF4: // CALL P, nn
                    case 0xFC: // CALL M, nn
                        {
                            ushort addr = (ushort)(_memoryBus.Read((ushort)(tempPC + 1)) | (_memoryBus.Read((ushort)(tempPC + 2))) << 8);
                            string cond = "";
                            switch (opcode)
                            {
                                case 0xC4: cond = "NZ"; break;
                                case 0xCC: cond = "Z"; break;
                                case 0xD4: cond = "NC"; break;
                                case 0xDC: cond = "C"; break;
                                case 0xE4: cond = "PO"; break;
                                case 0xEC: cond = "PE"; break;
                                case 0xF4: cond = "P"; break;
                                case 0xFC: cond = "M"; break;
                            }
                            instrText = $"CALL {cond}, 0x{addr:X4}";
                            instructionLength = 3;
                            break;
                        }
                    case 0xC5: instrText = "PUSH BC"; break;
                    case 0xC6:
                        {
                            byte operand = _memoryBus.Read((ushort)(tempPC + 1));
                            instrText = $"ADD A, 0x{operand:X2}";
                            instructionLength = 2;
                            break;
                        }
                    // RST opcodes carry their target in bits 5-3, so C7 + 8n means a restart to
                    // address 8n. The texts spell out 00h through 38h directly rather than
                    // computing them.
                    case 0xC7: instrText = "RST 00h"; break;
                    case 0xCF: instrText = "RST 08h"; break;
                    case 0xD7: instrText = "RST 10h"; break;
                    case 0xDF: instrText = "RST 18h"; break;
                    case 0xE7: instrText = "RST 20h"; break;
                    case 0xEF: instrText = "RST 28h"; break;
                    case 0xF7: instrText = "RST 30h"; break;
                    case 0xFF: instrText = "RST 38h"; break;
                    case 0xC8: instrText = "RET Z"; break;
                    case 0xC9: instrText = "RET"; break;
                    // 0x76 sits inside the LD r, r' block at the position where LD (HL), (HL)
                    // would be, so it is decoded as its own one-byte case.
                    case 0x76: instrText = "HALT!"; break;
                    case 0xCB:
                        {
                            // The sub-opcode is split into three fields. Bits 7-6 pick the group,
                            // bits 5-3 the operation or bit number, and bits 2-0 the register
                            // through RegNames. For example, CB 7E = 01 111 110 gives group 1, bit
                            // 7, register (HL): 'BIT 7, (HL)'. Since cbGroup comes from a byte
                            // shifted right by 6, it is always 0 to 3.
                            cbSub = _memoryBus.Read((ushort)(tempPC + 1));
                            cbGroup = cbSub >> 6;
                            cbBitNumber = (cbSub >> 3) & 7;
                            cbRegister = cbSub & 0x07;
                            regname = RegNames[cbRegister];

                            if (cbGroup == 0)
                            {
                                // Group 0 uses bits 5-3, the same value as cbBitNumber, as an
                                // index into the eight shift and rotate names. For example, CB 11
                                // = 00 010 001 gives index 2 (RL) on register 1 (C): 'RL C'.
                                instrText = new string[] { "RLC", "RRC", "RL", "RR", "SLA", "SRA", "SLL", "SRL" }[(cbSub >> 3) & 0x07] + " " + regname;
                            }
                            else if (cbGroup == 1)
                            {
                                instrText = $"BIT {cbBitNumber}, {regname}";
                            }
                            else if (cbGroup == 2)
                            {
                                instrText = $"RES {cbBitNumber}, {regname}";
                            }
                            else if (cbGroup == 3)
                            {
                                instrText = $"SET {cbBitNumber}, {regname}";
                            }
                            else
                            {
                                instrText = $"CB UNKNOWN (CB {cbSub:X2})";
                            }
                            // Every CB form is two bytes, the prefix plus the sub-opcode, because
                            // the register operand is encoded in the sub-opcode itself.
                            instructionLength = 2;
                            break;
                        }
                    case 0xCD:
                        {
                            ushort targetAddress = (ushort)(_memoryBus.Read((ushort)(tempPC + 1)) | (_memoryBus.Read((ushort)(tempPC + 2))) << 8);
                            // Unconditional call with the little-endian target at PC+1; CD 38 00
                            // shows 'CALL 0x0038'.
                            instrText = $"CALL 0x{targetAddress:X4}";
                            instructionLength = 3;
                            break;
                        }
                    case 0xCE:
                        {
                            byte operand = _memoryBus.Read((ushort)(tempPC + 1));
                            instrText = $"ADC A, 0x{operand:X2}";
                            instructionLength = 2;
                            break;
                        }
                    case 0xD0: instrText = "RET NC"; break;
                    case 0xD1: instrText = "POP DE"; break;
                    case 0xD3:
                        {
                            // The port number is the immediate byte, so D3 BE shows 'OUT (0xBE),
                            // A'. The IN A, (n) case below reads its port the same way.
                            byte port = _memoryBus.Read((ushort)(tempPC + 1));
                            instrText = $"OUT (0x{port:X2}), A";
                            instructionLength = 2;
                            break;
                        }
                    case 0xD9: instrText = "EXX"; break;
                    case 0xD5: instrText = "PUSH DE"; break;
                    case 0xD6:
                        {
                            byte operand = _memoryBus.Read((ushort)(tempPC + 1));
                            instrText = $"SUB 0x{operand:X2}";
                            instructionLength = 2;
                            break;
                        }
                    case 0xD8: instrText = "RET C"; break;
                    case 0xDB:
                        {
                            byte port = _memoryBus.Read((ushort)(tempPC + 1));
                            instrText = $"IN A, (0x{port:X2})";
                            instructionLength = 2;
                            break;
                        }
                    case 0xDD:
                        {
                            // IX-prefixed opcodes are decoded from the byte after DD. A length
                            // counts the prefix, the opcode, an optional signed displacement at
                            // PC+2 and an optional immediate. It is 2 with no operand, 3 with a
                            // displacement or 8-bit immediate, and 4 with a 16-bit value or a
                            // displacement plus immediate. An unrecognised second byte prints its
                            // value with length 2.
                            byte ddOpcode = _memoryBus.Read((ushort)(tempPC + 1));
                            if (ddOpcode == 0x09) { instrText = "ADD IX, BC"; instructionLength = 2; }
                            else if (ddOpcode == 0x19) { instrText = "ADD IX, DE"; instructionLength = 2; }
                            else if (ddOpcode == 0x29) { instrText = "ADD IX, IX"; instructionLength = 2; }
                            else if (ddOpcode == 0x39) { instrText = "ADD IX, SP"; instructionLength = 2; }
                            else if (ddOpcode == 0x21)
                            {
                                // The 16-bit value follows the DD and opcode pair, so it sits at
                                // PC+2 (low byte) and PC+3 (high byte), one byte later than in the
                                // unprefixed forms. For example, DD 21 00 C1 shows 'LD IX,
                                // 0xC100'.
                                ushort targetAddress = (ushort)(_memoryBus.Read((ushort)(tempPC + 2)) | (_memoryBus.Read((ushort)(tempPC + 3))) << 8);
                                instrText = $"LD IX, 0x{targetAddress:X4}"; instructionLength = 4;
                            }
                            else if (ddOpcode == 0x22)
                            {
                                ushort targetAddress = (ushort)(_memoryBus.Read((ushort)(tempPC + 2)) | (_memoryBus.Read((ushort)(tempPC + 3))) << 8);
                                instrText = $"LD (0x{targetAddress:X4}), IX"; instructionLength = 4;
                            }
                            else if (ddOpcode == 0x23) { instrText = "INC IX"; instructionLength = 2; }
                            else if (ddOpcode == 0x24) { instrText = "INC IXH"; instructionLength = 2; }
                            else if (ddOpcode == 0x25) { instrText = "DEC IXH"; instructionLength = 2; }
                            else if (ddOpcode == 0x26)
                            {
                                // One immediate byte follows the DD and opcode pair, three bytes
                                // in all; DD 26 40 shows 'LD IXH, 0x40'.
                                byte immediate = _memoryBus.Read((ushort)(tempPC + 2));
                                instrText = $"LD IXH, 0x{immediate:X2}";
                                instructionLength = 3;
                            }
                            else if (ddOpcode == 0x2A)
                            {
                                ushort targetAddress = (ushort)(_memoryBus.Read((ushort)(tempPC + 2)) | (_memoryBus.Read((ushort)(tempPC + 3))) << 8);
                                instrText = $"LD IX, (0x{targetAddress:X4})"; instructionLength = 4;
                            }
                            else if (ddOpcode == 0x2B) { instrText = "DEC IX"; instructionLength = 2; }
                            else if (ddOpcode == 0x2D) { instrText = "DEC IXL"; instructionLength = 2; }
                            else if (ddOpcode == 0x2E)
                            {
                                byte immediate = _memoryBus.Read((ushort)(tempPC + 2));
                                instrText = $"LD IXL, 0x{immediate:X2}";
                                instructionLength = 3;
                            }
                            else if (ddOpcode == 0x34)
                            {
                                // The displacement is signed and printed in decimal. Non-negative
                                // values get an explicit '+', and negative values carry their own
                                // minus sign. Byte 05 gives '(IX+5)', and byte FB (-5) gives
                                // '(IX-5)'.
                                sbyte offset = (sbyte)_memoryBus.Read((ushort)(tempPC + 2));
                                string offsetSign = (offset >= 0) ? "+" : "";
                                instrText = $"INC (IX{offsetSign}{offset})"; instructionLength = 3;
                            }
                            else if (ddOpcode == 0x35)
                            {
                                sbyte offset = (sbyte)_memoryBus.Read((ushort)(tempPC + 2));
                                string offsetSign = (offset >= 0) ? "+" : "";
                                instrText = $"DEC (IX{offsetSign}{offset})"; instructionLength = 3;
                            }
                            else if (ddOpcode == 0x36)
                            {
                                // The displacement comes before the immediate, so d is read from
                                // PC+2 and n from PC+3. offsetStr produces the same signed text as
                                // offsetSign plus offset in the other cases. For example, DD 36 02
                                // FF shows 'LD (IX+2), 0xFF'.
                                sbyte offset = (sbyte)_memoryBus.Read((ushort)(tempPC + 2));
                                byte immediate = _memoryBus.Read((ushort)(tempPC + 3));
                                string offsetStr = (offset >= 0) ? $"+{offset}" : $"{offset}";
                                instrText = $"LD (IX{offsetStr}), 0x{immediate:X2}"; instructionLength = 4;
                            }
                            else if (ddOpcode == 0x46)
                            {
                                sbyte offset = (sbyte)_memoryBus.Read((ushort)(tempPC + 2));
                                string offsetSign = (offset >= 0) ? "+" : "";
                                instrText = $"LD B, (IX{offsetSign}{offset})"; instructionLength = 3;
                            }
                            else if (ddOpcode == 0x4E)
                            {
                                sbyte offset = (sbyte)_memoryBus.Read((ushort)(tempPC + 2));
                                string offsetSign = (offset >= 0) ? "+" : "";
                                instrText = $"LD C, (IX{offsetSign}{offset})"; instructionLength = 3;
                            }
                            else if (ddOpcode == 0x56)
                            {
                                sbyte offset = (sbyte)_memoryBus.Read((ushort)(tempPC + 2));
                                string offsetSign = (offset >= 0) ? "+" : "";
                                instrText = $"LD D, (IX{offsetSign}{offset})"; instructionLength = 3;
                            }
                            else if (ddOpcode == 0x5E)
                            {
                                sbyte offset = (sbyte)_memoryBus.Read((ushort)(tempPC + 2));
                                string offsetSign = (offset >= 0) ? "+" : "";
                                instrText = $"LD E, (IX{offsetSign}{offset})"; instructionLength = 3;
                            }
                            else if (ddOpcode == 0x66)
                            {
                                sbyte offset = (sbyte)_memoryBus.Read((ushort)(tempPC + 2));
                                string offsetSign = (offset >= 0) ? "+" : "";
                                instrText = $"LD H, (IX{offsetSign}{offset})"; instructionLength = 3;
                            }
                            else if (ddOpcode == 0x67) { instrText = "LD IXH, A"; instructionLength = 2; }
                            else if (ddOpcode == 0x68) { instrText = "LD IXL, B"; instructionLength = 2; }
                            else if (ddOpcode == 0x69) { instrText = "LD IXL, C"; instructionLength = 2; }
                            else if (ddOpcode == 0x6A) { instrText = "LD IXL, D"; instructionLength = 2; }
                            else if (ddOpcode == 0x6E)
                            {
                                sbyte offset = (sbyte)_memoryBus.Read((ushort)(tempPC + 2));
                                string offsetSign = (offset >= 0) ? "+" : "";
                                instrText = $"LD L, (IX{offsetSign}{offset})"; instructionLength = 3;
                            }
                            else if (ddOpcode == 0x6F) { instrText = "LD IXL, A"; instructionLength = 2; }
                            else if (ddOpcode == 0x70)
                            {
                                sbyte offset = (sbyte)_memoryBus.Read((ushort)(tempPC + 2));
                                string offsetSign = (offset >= 0) ? "+" : "";
                                instrText = $"LD (IX{offsetSign}{offset}), B"; instructionLength = 3;
                            }
                            else if (ddOpcode == 0x71)
                            {
                                sbyte offset = (sbyte)_memoryBus.Read((ushort)(tempPC + 2));
                                string offsetSign = (offset >= 0) ? "+" : "";
                                instrText = $"LD (IX{offsetSign}{offset}), C"; instructionLength = 3;
                            }
                            else if (ddOpcode == 0x72)
                            {
                                sbyte offset = (sbyte)_memoryBus.Read((ushort)(tempPC + 2));
                                string offsetSign = (offset >= 0) ? "+" : "";
                                instrText = $"LD (IX{offsetSign}{offset}), D"; instructionLength = 3;
                            }
                            else if (ddOpcode == 0x73)
                            {
                                sbyte offset = (sbyte)_memoryBus.Read((ushort)(tempPC + 2));
                                string offsetSign = (offset >= 0) ? "+" : "";
                                instrText = $"LD (IX{offsetSign}{offset}), E"; instructionLength = 3;
                            }
                            else if (ddOpcode == 0x74)
                            {
                                sbyte offset = (sbyte)_memoryBus.Read((ushort)(tempPC + 2));
                                string offsetSign = (offset >= 0) ? "+" : "";
                                instrText = $"LD (IX{offsetSign}{offset}), H"; instructionLength = 3;
                            }
                            else if (ddOpcode == 0x75)
                            {
                                sbyte offset = (sbyte)_memoryBus.Read((ushort)(tempPC + 2));
                                string offsetSign = (offset >= 0) ? "+" : "";
                                instrText = $"LD (IX{offsetSign}{offset}), L"; instructionLength = 3;
                            }
                            else if (ddOpcode == 0x77)
                            {
                                sbyte offset = (sbyte)_memoryBus.Read((ushort)(tempPC + 2));
                                string offsetSign = (offset >= 0) ? "+" : "";
                                instrText = $"LD (IX{offsetSign}{offset}), A"; instructionLength = 3;
                            }
                            else if (ddOpcode == 0x7C) { instrText = "LD A, IXH"; instructionLength = 2; }
                            else if (ddOpcode == 0x7E)
                            {
                                sbyte offset = (sbyte)_memoryBus.Read((ushort)(tempPC + 2));
                                string offsetSign = (offset >= 0) ? "+" : "";
                                instrText = $"LD A, (IX{offsetSign}{offset})"; instructionLength = 3;
                            }
                            else if (ddOpcode == 0x86)
                            {
                                sbyte offset = (sbyte)_memoryBus.Read((ushort)(tempPC + 2));
                                string offsetSign = (offset >= 0) ? "+" : "";
                                instrText = $"ADD A, (IX{offsetSign}{offset})";
                                instructionLength = 3;
                            }
                            else if (ddOpcode == 0x96)
                            {
                                sbyte offset = (sbyte)_memoryBus.Read((ushort)(tempPC + 2));
                                string offsetSign = (offset >= 0) ? "+" : "";
                                instrText = $"SUB (IX{offsetSign}{offset})";
                                instructionLength = 3;
                            }
                            else if (ddOpcode == 0xCB) // DD CB d op extended instruction
                            {
                                // In the DD CB form the displacement precedes the final opcode
                                // byte, so d is at PC+2 and the operation at PC+3. All four bytes
                                // are counted even when only the raw byte is shown. For example,
                                // DD CB 03 46 has op 46 = 01 000 110, group 1 and bit 0, which
                                // gives 'BIT 0, (IX+3)'.
                                sbyte offset = (sbyte)_memoryBus.Read((ushort)(tempPC + 2));
                                byte op = _memoryBus.Read((ushort)(tempPC + 3));

                                byte opGroup = (byte)(op >> 6);
                                byte opBitNumber = (byte)((op >> 3) & 7);
                                string offsetSign = (offset >= 0) ? "+" : "";

                                if (opGroup == 1) // BIT b, (IX+d)
                                {
                                    instrText = $"BIT {opBitNumber}, (IX{offsetSign}{offset})";
                                }
                                else
                                {
                                    // Groups other than BIT (shifts, rotates, RES and SET) are
                                    // shown as the signed displacement followed by the raw op byte
                                    // in hex.
                                    instrText = $"DD CB (IX{offsetSign}{offset}) {op:X2}";
                                }
                                instructionLength = 4;
                            }
                            else if (ddOpcode == 0xBE)
                            {
                                sbyte offset = (sbyte)_memoryBus.Read((ushort)(tempPC + 2));
                                string offsetSign = (offset >= 0) ? "+" : "";
                                instrText = $"CP (IX{offsetSign}{offset})";
                                instructionLength = 3;
                            }
                            else if (ddOpcode == 0xE1) { instrText = "POP IX"; instructionLength = 2; }
                            else if (ddOpcode == 0xE5) { instrText = "PUSH IX"; instructionLength = 2; }
                            else if (ddOpcode == 0xE9) { instrText = "JP (IX)"; instructionLength = 2; }
                            else
                            {
                                instrText = $"DD PREFIX UNKNOWN (0x{ddOpcode:X2})";
                                instructionLength = 2;
                            }
                            break;
                        }
                    case 0xDE:
                        {
                            byte operand = _memoryBus.Read((ushort)(tempPC + 1));
                            instrText = $"SBC A, 0x{operand:X2}";
                            instructionLength = 2;
                            break;
                        }
                    case 0xE1: instrText = "POP HL"; break;

                    case 0xE3: instrText = "EX (SP), HL"; break;


                    case 0xE5: instrText = "PUSH HL"; break;
                    case 0xE6:
                        {
                            byte operand = _memoryBus.Read((ushort)(tempPC + 1));
                            instrText = $"AND 0x{operand:X2}";
                            instructionLength = 2;
                            break;
                        }
                    case 0xE9: instrText = "JP (HL)"; break;
                    case 0xEB: instrText = "EX DE, HL"; break;
                    case 0xED:
                        {
                            // ED-prefixed opcodes are decoded from the byte after the prefix. Most
                            // are two bytes; the four 16-bit memory loads and stores carry a
                            // little-endian address at PC+2 and PC+3 and are four bytes. Any other
                            // second byte prints 'EXT UNKNOWN' with its value and length 2.
                            byte edOpcode = _memoryBus.Read((ushort)(tempPC + 1));
                            switch (edOpcode)
                            {
                                case 0x42: // SBC HL, BC
                                    instrText = "SBC HL, BC";
                                    instructionLength = 2;
                                    break;
                                case 0x43: // LD (nn), BC
                                    {
                                        // For example, ED 43 00 C0 shows 'LD (0xC000), BC'. The
                                        // loads of BC, DE and SP from memory below read their
                                        // address the same way.
                                        ushort addr = (ushort)(_memoryBus.Read((ushort)(tempPC + 2)) | (_memoryBus.Read((ushort)(tempPC + 3))) << 8);
                                        instrText = $"LD (0x{addr:X4}), BC";
                                        instructionLength = 4;
                                        break;
                                    }
                                case 0x44: // NEG
                                    instrText = "NEG";
                                    instructionLength = 2;
                                    break;
                                case 0x47: // LD I, A
                                    instrText = "LD I, A";
                                    instructionLength = 2;
                                    break;
                                case 0x4A: // ADC HL, BC
                                    instrText = "ADC HL, BC";
                                    instructionLength = 2;
                                    break;
                                case 0x4B: // LD BC, (nn)
                                    {
                                        ushort addr = (ushort)(_memoryBus.Read((ushort)(tempPC + 2)) | (_memoryBus.Read((ushort)(tempPC + 3))) << 8);
                                        instrText = $"LD BC, (0x{addr:X4})";
                                        instructionLength = 4;
                                        break;
                                    }
                                case 0x4D: // RETI                                
                                    instrText = "RETI";
                                    instructionLength = 2;
                                    break;
                                case 0x52: // SBC HL, DE
                                    instrText = "SBC HL, DE";
                                    instructionLength = 2;
                                    break;
                                case 0x53: // LD (nn), DE
                                    {
                                        ushort addr = (ushort)(_memoryBus.Read((ushort)(tempPC + 2)) | (_memoryBus.Read((ushort)(tempPC + 3))) << 8);
                                        instrText = $"LD (0x{addr:X4}), DE";
                                        instructionLength = 4;
                                        break;
                                    }
                                case 0x56: // IM 1                                
                                    instrText = "IM 1";
                                    instructionLength = 2;
                                    break;
                                case 0x58: // IN E, (C)
                                    instrText = "IN E, (C)";
                                    instructionLength = 2;
                                    break;
                                case 0x5A: // ADC HL, DE
                                    instrText = "ADC HL, DE";
                                    instructionLength = 2;
                                    break;
                                case 0x5B: // LD DE, (nn)
                                    {
                                        ushort addr = (ushort)(_memoryBus.Read((ushort)(tempPC + 2)) | (_memoryBus.Read((ushort)(tempPC + 3))) << 8);
                                        instrText = $"LD DE, (0x{addr:X4})";
                                        instructionLength = 4;
                                        break;
                                    }
                                case 0x5E: // IM 2                                
                                    instrText = "IM 2";
                                    instructionLength = 2;
                                    break;
                                case 0x5F: // LD A, R
                                    instrText = "LD A, R";
                                    instructionLength = 2;
                                    break;
                                case 0x6A: // ADC HL, HL
                                    instrText = "ADC HL, HL";
                                    instructionLength = 2;
                                    break;
                                case 0x62: // SBC HL, HL
                                    instrText = "SBC HL, HL";
                                    instructionLength = 2;
                                    break;
                                case 0x73: // LD (nn), SP
                                    {
                                        ushort addr = (ushort)(_memoryBus.Read((ushort)(tempPC + 2)) | (_memoryBus.Read((ushort)(tempPC + 3))) << 8);
                                        instrText = $"LD (0x{addr:X4}), SP";
                                        instructionLength = 4;
                                        break;
                                    }
                                case 0x72: // SBC HL, SP
                                    instrText = "SBC HL, SP";
                                    instructionLength = 2;
                                    break;
                                case 0x78: // IN A, (C)
                                    instrText = "IN A, (C)";
                                    instructionLength = 2;
                                    break;
                                case 0x7A: // ADC HL, SP
                                    instrText = "ADC HL, SP";
                                    instructionLength = 2;
                                    break;
                                case 0x7B: // LD SP, (nn)
                                    {
                                        ushort addr = (ushort)(_memoryBus.Read((ushort)(tempPC + 2)) | (_memoryBus.Read((ushort)(tempPC + 3))) << 8);
                                        instrText = $"LD SP, (0x{addr:X4})";
                                        instructionLength = 4;
                                        break;
                                    }
                                case 0xA0: // LDI
                                    instrText = "LDI";
                                    instructionLength = 2;
                                    break;
                                case 0xB0: // LDIR
                                    instrText = "LDIR"; instructionLength = 2;
                                    break;
                                case 0xB1: // CPIR
                                    instrText = "CPIR"; instructionLength = 2;
                                    break;
                                case 0xB8: // LDDR
                                    instrText = "LDDR"; instructionLength = 2;
                                    break;

                                default:
                                    instrText = $"EXT UNKNOWN (ED {edOpcode:X2})";
                                    instructionLength = 2;
                                    break;
                            }
                            break;
                        }
                    case 0xEE:
                        {
                            byte operand = _memoryBus.Read((ushort)(tempPC + 1));
                            instrText = $"XOR 0x{operand:X2}";
                            instructionLength = 2;
                            break;
                        }
                    case 0xF1: instrText = "POP AF"; break;
                    case 0xF3: instrText = "DI"; break;
                    case 0xF5: instrText = "PUSH AF"; break;
                    case 0xF6:
                        {
                            byte operand = _memoryBus.Read((ushort)(tempPC + 1));
                            instrText = $"OR 0x{operand:X2}";
                            instructionLength = 2;
                            break;
                        }
                    case 0xF9: instrText = "LD SP, HL"; break;
                    case 0xFB: instrText = "EI"; break;
                    case 0xFD:
                        {
                            // IY-prefixed opcodes follow the same byte layout and length rules as
                            // the DD branch, with IY in place of IX. They have their own set of
                            // recognised second bytes and their own unknown text.
                            byte fdOpcode = _memoryBus.Read((ushort)(tempPC + 1));
                            if (fdOpcode == 0x09) { instrText = "ADD IY, BC"; instructionLength = 2; }
                            else if (fdOpcode == 0x19) { instrText = "ADD IY, DE"; instructionLength = 2; }
                            else if (fdOpcode == 0x21)
                            {
                                ushort targetAddress = (ushort)(_memoryBus.Read((ushort)(tempPC + 2)) | (_memoryBus.Read((ushort)(tempPC + 3))) << 8);
                                instrText = $"LD IY, 0x{targetAddress:X4}"; instructionLength = 4;
                            }
                            else if (fdOpcode == 0x29) { instrText = "ADD IY, IY"; instructionLength = 2; }
                            else if (fdOpcode == 0x23) { instrText = "INC IY"; instructionLength = 2; }
                            else if (fdOpcode == 0x34)
                            {
                                sbyte offset = (sbyte)_memoryBus.Read((ushort)(tempPC + 2));
                                string offsetSign = (offset >= 0) ? "+" : "";
                                instrText = $"INC (IY{offsetSign}{offset})"; instructionLength = 3;
                            }
                            else if (fdOpcode == 0x35)
                            {
                                sbyte offset = (sbyte)_memoryBus.Read((ushort)(tempPC + 2));
                                string offsetSign = (offset >= 0) ? "+" : "";
                                instrText = $"DEC (IY{offsetSign}{offset})"; instructionLength = 3;
                            }
                            else if (fdOpcode == 0x36)
                            {
                                // The same order as DD 36: displacement at PC+2, then the
                                // immediate at PC+3. For example, FD 36 FF 00 shows 'LD (IY-1),
                                // 0x00'.
                                sbyte offset = (sbyte)_memoryBus.Read((ushort)(tempPC + 2));
                                byte immediate = _memoryBus.Read((ushort)(tempPC + 3));
                                string offsetStr = (offset >= 0) ? $"+{offset}" : $"{offset}";
                                instrText = $"LD (IY{offsetStr}), 0x{immediate:X2}"; instructionLength = 4;
                            }
                            else if (fdOpcode == 0x46)
                            {
                                sbyte offset = (sbyte)_memoryBus.Read((ushort)(tempPC + 2));
                                string offsetSign = (offset >= 0) ? "+" : "";
                                instrText = $"LD B, (IY{offsetSign}{offset})"; instructionLength = 3;
                            }
                            else if (fdOpcode == 0x4E)
                            {
                                sbyte offset = (sbyte)_memoryBus.Read((ushort)(tempPC + 2));
                                string offsetSign = (offset >= 0) ? "+" : "";
                                instrText = $"LD C, (IY{offsetSign}{offset})"; instructionLength = 3;
                            }
                            else if (fdOpcode == 0x56)
                            {
                                sbyte offset = (sbyte)_memoryBus.Read((ushort)(tempPC + 2));
                                string offsetSign = (offset >= 0) ? "+" : "";
                                instrText = $"LD D, (IY{offsetSign}{offset})"; instructionLength = 3;
                            }
                            else if (fdOpcode == 0x5E)
                            {
                                sbyte offset = (sbyte)_memoryBus.Read((ushort)(tempPC + 2));
                                string offsetSign = (offset >= 0) ? "+" : "";
                                instrText = $"LD E, (IY{offsetSign}{offset})"; instructionLength = 3;
                            }
                            else if (fdOpcode == 0x66)
                            {
                                sbyte offset = (sbyte)_memoryBus.Read((ushort)(tempPC + 2));
                                string offsetSign = (offset >= 0) ? "+" : "";
                                instrText = $"LD H, (IY{offsetSign}{offset})"; instructionLength = 3;
                            }
                            else if (fdOpcode == 0x6E)
                            {
                                sbyte offset = (sbyte)_memoryBus.Read((ushort)(tempPC + 2));
                                string offsetSign = (offset >= 0) ? "+" : "";
                                instrText = $"LD L, (IY{offsetSign}{offset})"; instructionLength = 3;
                            }
                            else if (fdOpcode == 0x72)
                            {
                                sbyte offset = (sbyte)_memoryBus.Read((ushort)(tempPC + 2));
                                string offsetSign = (offset >= 0) ? "+" : "";
                                instrText = $"LD (IY{offsetSign}{offset}), D"; instructionLength = 3;
                            }
                            else if (fdOpcode == 0x73)
                            {
                                sbyte offset = (sbyte)_memoryBus.Read((ushort)(tempPC + 2));
                                string offsetSign = (offset >= 0) ? "+" : "";
                                instrText = $"LD (IY{offsetSign}{offset}), E"; instructionLength = 3;
                            }
                            else if (fdOpcode == 0x74)
                            {
                                sbyte offset = (sbyte)_memoryBus.Read((ushort)(tempPC + 2));
                                string offsetSign = (offset >= 0) ? "+" : "";
                                instrText = $"LD (IY{offsetSign}{offset}), H"; instructionLength = 3;
                            }
                            else if (fdOpcode == 0x77)
                            {
                                sbyte offset = (sbyte)_memoryBus.Read((ushort)(tempPC + 2));
                                string offsetSign = (offset >= 0) ? "+" : "";
                                instrText = $"LD (IY{offsetSign}{offset}), A"; instructionLength = 3;
                            }
                            else if (fdOpcode == 0x7E)
                            {
                                sbyte offset = (sbyte)_memoryBus.Read((ushort)(tempPC + 2));
                                string offsetSign = (offset >= 0) ? "+" : "";
                                instrText = $"LD A, (IY{offsetSign}{offset})"; instructionLength = 3;
                            }
                            else if (fdOpcode == 0x84) { instrText = "ADD A, IYH"; instructionLength = 2; }
                            else if (fdOpcode == 0x85) { instrText = "ADD A, IYL"; instructionLength = 2; }
                            else if (fdOpcode == 0x86)
                            {
                                sbyte offset = (sbyte)_memoryBus.Read((ushort)(tempPC + 2));
                                string offsetSign = (offset >= 0) ? "+" : "";
                                instrText = $"ADD A, (IY{offsetSign}{offset})";
                                instructionLength = 3;
                            }
                            else if (fdOpcode == 0x96)
                            {
                                sbyte offset = (sbyte)_memoryBus.Read((ushort)(tempPC + 2));
                                string offsetSign = (offset >= 0) ? "+" : "";
                                instrText = $"SUB (IY{offsetSign}{offset})";
                                instructionLength = 3;
                            }
                            else if (fdOpcode == 0xA6)
                            {
                                sbyte offset = (sbyte)_memoryBus.Read((ushort)(tempPC + 2));
                                string offsetSign = (offset >= 0) ? "+" : "";
                                instrText = $"AND (IY{offsetSign}{offset})";
                                instructionLength = 3;
                            }
                            else if (fdOpcode == 0xCB) // FD CB d op
                            {
                                // Reuses the CB scratch fields, but the operand is always the
                                // indexed memory location. regname is therefore replaced by the
                                // '(IY±d)' text, and the register field of the op byte is not
                                // read. Group 0 prints the raw op byte. For example, FD CB FE CE
                                // has offset -2 and op CE = 11 001 110, group 3 and bit 1, giving
                                // 'SET 1, (IY-2)'.
                                sbyte offset = (sbyte)_memoryBus.Read((ushort)(tempPC + 2));
                                cbSub = _memoryBus.Read((ushort)(tempPC + 3));
                                cbGroup = cbSub >> 6;
                                cbBitNumber = (cbSub >> 3) & 7;
                                string offsetSign = (offset >= 0) ? "+" : "";
                                regname = $"(IY{offsetSign}{offset})";

                                if (cbGroup == 1)
                                {
                                    instrText = $"BIT {cbBitNumber}, {regname}";
                                }
                                else if (cbGroup == 2)
                                {
                                    instrText = $"RES {cbBitNumber}, {regname}";
                                }
                                else if (cbGroup == 3)
                                {
                                    instrText = $"SET {cbBitNumber}, {regname}";
                                }
                                else
                                {
                                    instrText = $"CB SHIFT/ROTATE (0x{cbSub:X2})";
                                }
                                instructionLength = 4;
                            }
                            else if (fdOpcode == 0x71)
                            {
                                sbyte offset = (sbyte)_memoryBus.Read((ushort)(tempPC + 2));
                                string offsetSign = (offset >= 0) ? "+" : "";
                                instrText = $"LD (IY{offsetSign}{offset}), C"; instructionLength = 3;
                            }
                            else if (fdOpcode == 0x75)
                            {
                                sbyte offset = (sbyte)_memoryBus.Read((ushort)(tempPC + 2));
                                string offsetSign = (offset >= 0) ? "+" : "";
                                instrText = $"LD (IY{offsetSign}{offset}), L"; instructionLength = 3;
                            }
                            else if (fdOpcode == 0xE1) { instrText = "POP IY"; instructionLength = 2; }
                            else if (fdOpcode == 0xE5) { instrText = "PUSH IY"; instructionLength = 2; }
                            else
                            {
                                instrText = $"FD PREFIX UNKNOWN (0x{fdOpcode:X2})";
                                instructionLength = 2;
                            }
                            break;
                        }
                    case 0xFE:
                        {
                            byte operand = _memoryBus.Read((ushort)(tempPC + 1));
                            // Immediate compare against A; FE 10 shows 'CP 0x10'.
                            instrText = $"CP 0x{operand:X2}";
                            instructionLength = 2;
                            break;
                        }
                }
                // Each line is the instruction's address as four hex digits, a colon, then the
                // decoded text.
                lstDisassembly.Items.Add($"{tempPC:X4}: {instrText}");
                // Adding the length as ushort wraps at FFFF, so a listing near the top of memory
                // continues at 0000. For example, a three-byte instruction at FFFE makes the next
                // line start at 0001.
                tempPC += (ushort)instructionLength;
            }

        }
    }
}
