/*
 * Drives the main window through FormHost, and most tests follow one pattern: write or choose a
 * ROM, open it from a menu or through the form's load method, then poll the running emulation
 * until a frame, title, port value or file shows the expected result. Embedded ROMs are read from
 * the Desktop assembly's resources and written beside the exe so that the form can load them by
 * path. Tests that write ROMs delete them, along with any .sav or .state, in a finally block.
 * Checks read the machine's frame buffer, memory and IO bus directly, and read the window's title,
 * bitmap and open forms through host.Ui.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Desktop;
using Xunit;

namespace Tests
{
    public class MainWindowTests
    {
        /// <summary>
        /// Titles are a system prefix ("TBC", "MS" or "GG" in these tests), then this text, then
        /// the ROM name or "No ROM". Tests use StartsWith once a ROM runs because a frame-rate
        /// counter is appended later.
        /// </summary>
        const string Title = " Welrano Master System 2026 - ";
        /// <summary>
        /// ToArgb gives the int with alpha 255 that is compared directly against frame buffer
        /// entries and GetPixel results.
        /// </summary>
        static readonly int Blue = Color.FromArgb(0, 0, 255).ToArgb();
        static readonly int Green = Color.FromArgb(0, 255, 0).ToArgb();

        /// <summary>
        /// Looks the ROM up as resource Desktop.ROMS.&lt;fileName&gt;. If that resource is missing,
        /// the null stream throws at CopyTo rather than here.
        /// </summary>
        static byte[] IncludedRom(string fileName)
        {
            using var stream = typeof(WelranoForm1).Assembly.GetManifestResourceStream("Desktop.ROMS." + fileName)!;
            using var copy = new MemoryStream();
            stream.CopyTo(copy);
            return copy.ToArray();
        }

        /// <summary>
        /// Index 96 * 256 + 128 is row 96, column 128 of a 256-wide buffer, the centre of a
        /// 192-line picture.
        /// </summary>
        static int CentrePixel(FormHost host) => host.Form._machine.VideoProcessor.FrameBuffer[96 * 256 + 128];

        /// <summary>
        /// The size of the area painted in the given colour, as the window shows it; empty while
        /// nothing is.
        /// </summary>
        static Size PaintedArea(FormHost host, int colour) => host.Ui(() =>
        {
            // Renders the whole window into a bitmap and bounds every pixel of exactly this
            // colour, so callers can compare width to height whatever size the window has.
            using var bitmap = new Bitmap(host.Form.Width, host.Form.Height);
            host.Form.DrawToBitmap(bitmap, new Rectangle(Point.Empty, bitmap.Size));
            var points = (from y in Enumerable.Range(0, bitmap.Height)
                          from x in Enumerable.Range(0, bitmap.Width)
                          where bitmap.GetPixel(x, y).ToArgb() == colour
                          select new Point(x, y)).ToList();
            // Nothing in that colour has been painted yet, so callers wait on Width > 0.
            if (points.Count == 0) return Size.Empty;
            // The bounds are inclusive: pixels 10 through 19 give a width of 10.
            return new Size(points.Max(p => p.X) - points.Min(p => p.X) + 1, points.Max(p => p.Y) - points.Min(p => p.Y) + 1);
        });

        [Fact]
        public void SelectRomRunsMasterSystemAndGameGearFiles()
        {
            // Copies are written under new names, so the title must show OpenTest rather than the
            // resource name.
            string smsPath = FormHost.WriteRom("OpenTest.sms", IncludedRom("BlueScreen.sms"));
            string ggPath = FormHost.WriteRom("OpenTest.gg", IncludedRom("GreenScreen.gg"));
            using var host = new FormHost();
            try
            {
                Assert.Equal("TBC" + Title + "No ROM", host.Ui(() => host.Form.Text));
                // A path that does not exist must leave the window as it was: still titled No ROM
                // and not running.
                host.OpenRomFile(Path.Combine(Application.StartupPath, "Missing.sms"));
                Assert.Equal("TBC" + Title + "No ROM", host.Ui(() => host.Form.Text));
                Assert.False(host.Form.IsRunning);

                host.OpenRomFile(smsPath);
                host.WaitUntil(() => host.Form.TotalFrameCount > 10 && CentrePixel(host) == Blue, "the blue frame is drawn");
                Assert.StartsWith("MS" + Title + "OpenTest", host.Ui(() => host.Form.Text));
                // The frame rate only appears in the title after some frames have run, hence a
                // wait rather than an assertion.
                host.WaitUntil(() => host.Ui(() => host.Form.Text).Contains("[FPS: "), "the title shows the frame rate");
                Size sms = PaintedArea(host, Blue);
                // The expected ratio is about 4:3; a 256x192 picture scaled evenly gives 1.333.
                Assert.InRange(sms.Width / (double)sms.Height, 1.32, 1.35);

                host.OpenRomFile(ggPath);
                host.WaitUntil(() => CentrePixel(host) == Green, "the green frame is drawn");
                Assert.True(host.Form._machine.VideoProcessor.IsGameGear);
                Assert.StartsWith("GG" + Title + "OpenTest", host.Ui(() => host.Form.Text));
                // The frame buffer can be green before the window repaints, so the painted area is
                // waited on separately.
                host.WaitUntil(() => PaintedArea(host, Green).Width > 0, "the green frame is painted");
                Size gg = PaintedArea(host, Green);
                // The expected ratio is close to a 160x144 picture, which gives 1.111.
                Assert.InRange(gg.Width / (double)gg.Height, 1.10, 1.13);
            }
            finally
            {
                // File.Delete does not throw for a .sav or .state that was never written.
                FormHost.Delete(smsPath);
                FormHost.Delete(ggPath);
            }
        }

        [Fact]
        public void IncludedMenusListAndRunTheEmbeddedRoms()
        {
            using var host = new FormHost();

            // MenuItem walks the captions down from the main menu strip; Single throws if a
            // caption is missing or appears twice.
            var masterSystem = host.MenuItem("File", "Open", "Included", "Master System");
            var gameGear = host.MenuItem("File", "Open", "Included", "Game Gear");
            // Each submenu lists exactly one embedded ROM, shown by its name without an extension.
            Assert.Equal(new[] { "BlueScreen" }, masterSystem.DropDownItems.Cast<ToolStripItem>().Select(i => i.Text));
            Assert.Equal(new[] { "GreenScreen" }, gameGear.DropDownItems.Cast<ToolStripItem>().Select(i => i.Text));

            host.Click("File", "Open", "Included", "Master System", "BlueScreen");
            host.WaitUntil(() => CentrePixel(host) == Blue, "the blue frame is drawn");
            Assert.False(host.Form._machine.VideoProcessor.IsGameGear);
            Assert.StartsWith("MS" + Title + "BlueScreen", host.Ui(() => host.Form.Text));

            host.Click("File", "Open", "Included", "Game Gear", "GreenScreen");
            host.WaitUntil(() => CentrePixel(host) == Green, "the green frame is drawn");
            Assert.True(host.Form._machine.VideoProcessor.IsGameGear);
            Assert.StartsWith("GG" + Title + "GreenScreen", host.Ui(() => host.Form.Text));
        }

        [Fact]
        public void KeyboardPadClearsPortDCBitsWhileHeld()
        {
            using var host = new FormHost();
            var io = host.Form._machine.IoBus;
            // Each key's index in this array is the bit it clears in port 0xDC.
            var keys = new[] { Keys.W, Keys.S, Keys.A, Keys.D, Keys.O, Keys.P };

            for (int bit = 0; bit < keys.Length; bit++)
            {
                host.Key(keys[bit], down: true);
                // Held inputs read as 0: the key at index 2 gives (byte)~4 = 0xFB.
                Assert.Equal((byte)~(1 << bit), io.ReadPort(0xDC));
                host.Key(keys[bit], down: false);
                // Releasing the key sets every bit back to 1 before the next key is pressed, so
                // only one bit is ever tested at a time.
                Assert.Equal(0xFF, io.ReadPort(0xDC));
            }
            // A key with no mapping leaves the port at 0xFF.
            host.Key(Keys.Space, down: true);
            Assert.Equal(0xFF, io.ReadPort(0xDC));
        }

        [Fact]
        public void XInputPadButtonsReachPortDC()
        {
            string romPath = FormHost.WriteRom("PadTest.sms", TestRoms.FrameCounter());
            // Set before the form is created and cleared in finally, so later tests see no pad
            // buttons.
            Environment.SetEnvironmentVariable("XINPUT_BUTTONS", "0x1008"); // A and right
            try
            {
                using var host = new FormHost();
                host.OpenRomFile(romPath);
                // 0xE7 is 0xFF with bits 3 and 4 cleared (0x08 + 0x10), the bits that D and O
                // clear in the keyboard test.
                host.WaitUntil(() => host.Form._machine.IoBus.Joypad1Gamepad == 0xE7, "the pad is read");
                Assert.Equal(0xE7, host.Form._machine.IoBus.ReadPort(0xDC));
            }
            finally
            {
                Environment.SetEnvironmentVariable("XINPUT_BUTTONS", null);
                FormHost.Delete(romPath);
            }
        }

        [Fact]
        public void ResetStartsTheGameAgain()
        {
            string romPath = FormHost.WriteRom("ResetTest.sms", TestRoms.FrameCounter());
            try
            {
                using var host = new FormHost();
                host.OpenRomFile(romPath);
                // FrameCounter adds one to the word at 0xC000 on each frame interrupt.
                host.WaitUntil(() => TestRoms.FramesCounted(host) >= 30, "30 frames are counted");

                host.Click("Machine", "Reset");

                // Checked straight after the click with no wait, because Click runs synchronously
                // on the UI thread, so Reset has already taken effect.
                Assert.True(TestRoms.FramesCounted(host) < 30, "the frame count went on after Reset");
                host.WaitUntil(() => TestRoms.FramesCounted(host) > 0, "the game counts again");
            }
            finally
            {
                FormHost.Delete(romPath);
            }
        }

        [Fact]
        public void SaveAndLoadStateReturnToTheSavedMoment()
        {
            string romPath = FormHost.WriteRom("StateTest.sms", TestRoms.FrameCounter());
            string statePath = Path.ChangeExtension(romPath, ".state");
            try
            {
                using var host = new FormHost();
                // With no ROM loaded both do nothing.
                host.Click("Machine", "Save State");
                host.Click("Machine", "Load State");
                Assert.False(host.Form.IsRunning);

                host.OpenRomFile(romPath);
                host.WaitUntil(() => TestRoms.FramesCounted(host) >= 10, "10 frames are counted");
                // With no state file Load State leaves the game running.
                host.Click("Machine", "Load State");
                int before = TestRoms.FramesCounted(host);
                host.WaitUntil(() => TestRoms.FramesCounted(host) > before, "the game keeps running");

                host.Click("Machine", "Save State");
                // The wait covers both the file being written and the game running again before
                // the count is taken.
                host.WaitUntil(() => File.Exists(statePath) && host.Form.IsRunning, "the state is saved");
                int saved = TestRoms.FramesCounted(host);
                // At the roughly 60 frames a second the turbo test expects, 60 frames is about one
                // second.
                host.WaitUntil(() => TestRoms.FramesCounted(host) >= saved + 60, "a second more is played");

                host.Click("Machine", "Load State");
                host.WaitUntil(() => TestRoms.FramesCounted(host) < saved + 60, "the state is loaded");
                // The range allows for frames counted between the save and reading saved (down to
                // saved - 10), and for frames run after the load (up to saved + 30).
                Assert.InRange(TestRoms.FramesCounted(host), saved - 10, saved + 30);
            }
            finally
            {
                FormHost.Delete(romPath);
            }
        }

        [Fact]
        public void TurboModeRunsMoreFramesInTheSameTime()
        {
            string romPath = FormHost.WriteRom("TurboTest.sms", TestRoms.FrameCounter());
            try
            {
                using var host = new FormHost();
                host.OpenRomFile(romPath);
                host.WaitUntil(() => TestRoms.FramesCounted(host) >= 10, "the game runs");
                // Counts frames over one second of wall-clock time, read straight from emulated
                // RAM.
                int FramesInOneSecond()
                {
                    int start = TestRoms.FramesCounted(host);
                    System.Threading.Thread.Sleep(1000);
                    return TestRoms.FramesCounted(host) - start;
                }

                int normal = FramesInOneSecond();
                host.Click("Machine", "Turbo Mode");
                Assert.True(host.MenuItem("Machine", "Turbo Mode").Checked);
                int turbo = FramesInOneSecond();
                host.Click("Machine", "Turbo Mode");

                Assert.False(host.MenuItem("Machine", "Turbo Mode").Checked);
                // Roughly 60 frames a second at normal speed, with slack for timing.
                Assert.InRange(normal, 50, 70);
                // Turbo must beat normal speed by more than half: with normal at 60, 60 * 3 / 2 =
                // 90, so turbo needs more than 90.
                Assert.True(turbo > normal * 3 / 2, $"{turbo} frames with Turbo Mode, {normal} without");
            }
            finally
            {
                FormHost.Delete(romPath);
            }
        }

        [Fact]
        public void CartridgeRamIsSavedOnLoadAndExitAndReadBack()
        {
            // The second ROM is only used to switch away from the first, which should write the
            // first ROM's .sav.
            string romPath = FormHost.WriteRom("SramTest.sms", TestRoms.BootCounter());
            string otherPath = FormHost.WriteRom("SramOther.sms", TestRoms.FrameCounter());
            string savPath = Path.ChangeExtension(romPath, ".sav");
            try
            {
                using var host = new FormHost();
                var memory = host.Form._machine.MemoryBus;
                // No .sav yet: cartridge RAM starts at 0xFF, so the first start makes it 0x00.
                host.OpenRomFile(romPath);
                // Waiting for SramUsed before switching away ensures there is cartridge RAM to
                // save.
                host.WaitUntil(() => memory.SramUsed, "the game writes its cartridge RAM");

                host.OpenRomFile(otherPath);
                host.WaitUntil(() => File.Exists(savPath), "the .sav is written");
                // The starting value 0xFF plus one wraps to 0x00.
                Assert.Equal(0x00, File.ReadAllBytes(savPath)[0]);

                host.OpenRomFile(romPath);
                // The byte read back from the .sav was 0x00, so the counter's increment makes it
                // 0x01.
                host.WaitUntil(() => memory.Read(0x8000) == 0x01, "the saved byte is read back and counted");

                // Exit must both dispose the window and write the .sav.
                host.Click("File", "Exit");
                Assert.True(host.Form.IsDisposed);
                Assert.Equal(0x01, File.ReadAllBytes(savPath)[0]);
            }
            finally
            {
                FormHost.Delete(romPath);
                FormHost.Delete(otherPath);
            }
        }

        [Fact]
        public void AboutShowsItsMessage()
        {
            using var host = new FormHost();

            // Queued with BeginInvoke so the test thread stays free to find and close the About
            // box while the click's handler has not yet returned.
            host.Form.BeginInvoke(new Action(() => host.MenuItem("Help", "About").PerformClick()));

            Form? about = null;
            // The assignment inside the condition keeps the found form so it can be closed
            // afterwards.
            host.WaitUntil(() => (about = host.Ui(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Welrano Master System 2026 v1.0"))) != null, "the About box opens");
            host.Ui(() => about!.Close());
        }
    }
}
