/*
 * Drives the desktop form's debugger through FormHost and checks that its labels, memory view,
 * stack and disassembly lists match the live machine. Every control is found by name and read, set
 * or pressed through host.Ui. Each test writes its ROM to a file first and deletes it in a finally
 * block, so the file goes even when an assertion fails. OpenAtBreakpoint sets a breakpoint at 0000
 * before loading, so the game stops on its first instruction.
 */
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Desktop;
using Xunit;

namespace Tests
{
    public class DebuggerTests
    {
        /// <summary>
        /// Goes through the View &gt; Debugger menu, then takes the one open DebuggerForm; Single
        /// throws if none or several are open.
        /// </summary>
        static DebuggerForm OpenDebugger(FormHost host)
        {
            host.Click("View", "Debugger");
            return host.Ui(() => Application.OpenForms.OfType<DebuggerForm>().Single());
        }

        /// <summary>
        /// Opens the debugger, sets a breakpoint at 0000 and loads the ROM, which stops there.
        /// </summary>
        static DebuggerForm OpenAtBreakpoint(FormHost host, string romPath)
        {
            var debugger = OpenDebugger(host);
            SetText(host, debugger, "txtBreakpoint", "0000");
            Press(host, debugger, "btnSetBreakpoint");
            host.OpenRomFile(romPath);
            host.WaitUntil(() => !host.Form.IsRunning && host.Form.TotalFrameCount > 0, "the breakpoint is reached");
            return debugger;
        }

        /// <summary>
        /// Find searches nested controls too, and Single needs exactly one control of that name, so
        /// a renamed or duplicated control fails here.
        /// </summary>
        static string Text(FormHost host, Form form, string control) => host.Ui(() => form.Controls.Find(control, true).Single().Text);

        static void SetText(FormHost host, Form form, string control, string text) => host.Ui(() => form.Controls.Find(control, true).Single().Text = text);

        static void Press(FormHost host, Form form, string button) => host.Ui(() => ((Button)form.Controls.Find(button, true).Single()).PerformClick());

        static string[] Rows(FormHost host, Form form, string list) => host.Ui(() => ((ListBox)form.Controls.Find(list, true).Single()).Items.Cast<string>().ToArray());

        [Fact]
        public void DebuggerFollowsTheMachine()
        {
            string romPath = FormHost.WriteRom("DebuggerTest.sms", TestRoms.FrameCounter());
            try
            {
                using var host = new FormHost();
                var machine = host.Form._machine;
                int Counter() => TestRoms.FramesCounted(host);
                host.OpenRomFile(romPath);
                host.WaitUntil(() => Counter() >= 10, "the game runs");
                var debugger = OpenDebugger(host);
                Assert.Equal("CPU Stop", Text(host, debugger, "CpuRun"));
                host.WaitUntil(() => Text(host, debugger, "lblIM") == "IM: 1", "the debugger shows the interrupt mode");

                Press(host, debugger, "CpuRun");
                Assert.Equal("CPU Run", Text(host, debugger, "CpuRun"));
                // The machine counts as stopped once TotalTStates stays the same across a 100 ms
                // sleep, polled by WaitUntil.
                host.WaitUntil(() => { long t = machine.Cpu.TotalTStates; Thread.Sleep(100); return t == machine.Cpu.TotalTStates; }, "the machine stops");
                Press(host, debugger, "btnRefreshMemory");

                var cpu = machine.Cpu;
                Assert.Equal($"PC: {cpu.PC:X4}", Text(host, debugger, "lblPC"));
                Assert.Equal($"AF: {cpu.AF.Word:X4}", Text(host, debugger, "lblAF"));
                // HL is expected to hold the same frame count that TestRoms.FramesCounted reads.
                Assert.Equal($"HL: {Counter():X4}", Text(host, debugger, "lblHL"));
                Assert.Equal("Flags: " + cpu.GetFlagsString(), Text(host, debugger, "lblFlags"));
                Assert.Equal($"T-States: {cpu.TotalTStates}", Text(host, debugger, "lblTStates"));
                Assert.Equal("IFF1: True", Text(host, debugger, "lblIff1"));
                Assert.Equal("CPU Halted: True", Text(host, debugger, "lblHalt"));
                Assert.Equal($"R: {cpu.R:X2}", Text(host, debugger, "lblR"));
                // One frame drawn for each frame the game counted.
                Assert.InRange(host.Form.TotalFrameCount, Counter() - 3, Counter() + 1);
                Assert.Equal($"Frames Rendered: {host.Form.TotalFrameCount}", Text(host, debugger, "lblFrames"));
                Assert.Equal("Tone 0: 0x0000  (Vol: 0xF)", Text(host, debugger, "lblTone0"));

                SetText(host, debugger, "txtMemoryStart", "C000");
                // The counter is stored low byte first at C000; a count of 0x012C would show as
                // "C000: 2C 01 ".
                Assert.StartsWith($"C000: {Counter() & 0xFF:X2} {Counter() >> 8:X2} ", Text(host, debugger, "txtMemoryView"));
                // G is not a hex digit, so the memory view shows the error text in place of a
                // dump.
                SetText(host, debugger, "txtMemoryStart", "C0G0");
                Assert.Equal("Invalid Hex Address!", Text(host, debugger, "txtMemoryView"));

                // The top stack word is read low byte at SP and high byte at SP + 1, then expected
                // as the first stack row.
                int returnAddress = machine.MemoryBus.Read(cpu.SP) | (machine.MemoryBus.Read((ushort)(cpu.SP + 1)) << 8);
                Assert.Equal($"{cpu.SP:X4}: {returnAddress:X4}", Rows(host, debugger, "lstStack")[0]);
                // The disassembly list starts at PC, where the stopped game sits on a JR 0x000F.
                Assert.Equal($"{cpu.PC:X4}: JR 0x000F", Rows(host, debugger, "lstDisassembly")[0]);

                // A breakpoint on the interrupt handler stops the next frame there.
                SetText(host, debugger, "txtBreakpoint", "0038");
                Press(host, debugger, "btnSetBreakpoint");
                Press(host, debugger, "CpuRun");
                host.WaitUntil(() => !host.Form.IsRunning && Text(host, debugger, "lblPC") == "PC: 0038", "the breakpoint is reached");
                // The first row shows the handler's opening instruction at 0038.
                Assert.Equal("0038: IN A, (0xBF)", Rows(host, debugger, "lstDisassembly")[0]);

                // Text that is not hex clears it, and the game runs on.
                SetText(host, debugger, "txtBreakpoint", "no");
                Press(host, debugger, "btnSetBreakpoint");
                // Invalid text leaves no breakpoint at all, not a stale 0038.
                Assert.Null(host.Form.Breakpoint);
                Press(host, debugger, "CpuRun");
                int before = Counter();
                // Thirty more counted frames show that the interrupt handler now runs without
                // stopping.
                host.WaitUntil(() => Counter() > before + 30, "the game runs past the old breakpoint");
                Assert.True(host.Form.IsRunning);
            }
            finally
            {
                FormHost.Delete(romPath);
            }
        }

        [Fact]
        public void CpuStepRunsOneInstruction()
        {
            // Two instructions loop forever, so each step's T-state cost can be checked on its
            // own.
            string romPath = FormHost.WriteRom("StepTest.sms", TestRoms.Build(new byte[]
            {
                0x3E, 0x12, // LD A, 0x12: 2 bytes, 7 T-states
                0x18, 0xFC, // JR 0x0000: 12 T-states
            }));
            try
            {
                using var host = new FormHost();
                var debugger = OpenAtBreakpoint(host, romPath);
                // The stop at the 0000 breakpoint gives the baseline that the step counts are
                // added to.
                long tStates = host.Form._machine.Cpu.TotalTStates;

                Press(host, debugger, "btnCpuStep");
                Assert.Equal("PC: 0002", Text(host, debugger, "lblPC"));
                Assert.Equal($"T-States: {tStates + 7}", Text(host, debugger, "lblTStates"));
                Assert.Equal("0002: JR 0x0000", Rows(host, debugger, "lstDisassembly")[0]);

                Press(host, debugger, "btnCpuStep");
                Assert.Equal("PC: 0000", Text(host, debugger, "lblPC"));
                // 7 for LD A,n plus 12 for the taken JR makes 19; JR FC at 0002 lands at 0004 - 4
                // = 0000.
                Assert.Equal($"T-States: {tStates + 19}", Text(host, debugger, "lblTStates"));
            }
            finally
            {
                FormHost.Delete(romPath);
            }
        }

        [Fact]
        public void DisassemblyReadsFdCbInstructionsWhole()
        {
            // The FD CB form puts the displacement before the final opcode byte; FE is -2, and JR
            // F6 at 0008 jumps to 000A - 10 = 0000.
            string romPath = FormHost.WriteRom("FdCbTest.sms", TestRoms.Build(new byte[]
            {
                0xFD, 0xCB, 0x05, 0x46, // BIT 0, (IY+5)
                0xFD, 0xCB, 0xFE, 0xC6, // SET 0, (IY-2)
                0x18, 0xF6,             // JR 0x0000
            }));
            try
            {
                using var host = new FormHost();
                var debugger = OpenAtBreakpoint(host, romPath);

                // Each FD CB instruction is four bytes long, so the rows must start at 0000, 0004
                // and 0008. A shorter read would put a row in the middle of an instruction.
                Assert.Equal(new[] { "0000: BIT 0, (IY+5)", "0004: SET 0, (IY-2)", "0008: JR 0x0000" }, Rows(host, debugger, "lstDisassembly").Take(3));
            }
            finally
            {
                FormHost.Delete(romPath);
            }
        }
    }
}
