using Core;
using Xunit;

namespace Tests
{
    public class MachineTests
    {
        [Fact]
        public void FrameStartsWithTheTStatesThePreviousOneRanPast()
        {
            var machine = new SmsMachine();
            machine.LoadCartridge(TestRoms.Build(new byte[] { 0xE3, 0x18, 0xFD })); // EX (SP), HL (19) and JR back (12)

            for (int frame = 0; frame < 100; frame++) machine.RunFrame();

            // Without the carry-over every frame would run up to 18 T-states long.
            long pastEnd = machine.Cpu.TotalTStates - 100L * SmsMachine.TStatesPerFrame;
            Assert.InRange(pastEnd, 0, 18);
        }
    }
}
