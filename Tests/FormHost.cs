using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Desktop;
using Xunit;

// The forms share one message loop thread at a time, so the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Shows the main window on a UI thread with a message loop, as Program.Main does, and lets a
    /// test click its menus, call into it on that thread, and wait for the emulation. All windows
    /// share one UI thread, since the Windows Forms synchronization context stays with the first.
    /// </summary>
    sealed class FormHost : IDisposable
    {
        private static readonly Control UiThreadControl = StartUiThread();

        public WelranoForm1 Form { get; }

        public FormHost()
        {
            Form = (WelranoForm1)UiThreadControl.Invoke(new Func<WelranoForm1>(() =>
            {
                var form = new WelranoForm1();
                form.Show();
                return form;
            }));
        }

        private static Control StartUiThread()
        {
            Control control = null!;
            var started = new ManualResetEventSlim();
            var uiThread = new Thread(() =>
            {
                control = new Control();
                control.CreateControl();
                started.Set();
                Application.Run();
            }) { IsBackground = true };
            uiThread.SetApartmentState(ApartmentState.STA);
            uiThread.Start();
            started.Wait();
            return control;
        }

        public T Ui<T>(Func<T> function) => (T)Form.Invoke(function);

        public void Ui(Action action) => Form.Invoke(action);

        /// <summary>
        /// Clicks a menu item by its path of captions, e.g. "File", "Open", "Included".
        /// </summary>
        public void Click(params string[] path) => Ui(() => MenuItem(path).PerformClick());

        public ToolStripMenuItem MenuItem(params string[] path)
        {
            ToolStripItemCollection items = Form.MainMenuStrip.Items;
            ToolStripMenuItem item = null!;
            foreach (string caption in path)
            {
                item = items.OfType<ToolStripMenuItem>().Single(i => i.Text == caption);
                items = item.DropDownItems;
            }
            return item;
        }

        /// <summary>
        /// Raises the window's KeyDown or KeyUp, as a key pressed or released on it does.
        /// </summary>
        public void Key(Keys key, bool down) => Ui(() =>
            typeof(Control).GetMethod(down ? "OnKeyDown" : "OnKeyUp", BindingFlags.NonPublic | BindingFlags.Instance)!
                .Invoke(Form, new object[] { new KeyEventArgs(key) }));

        /// <summary>
        /// Loads a ROM file the way File > Open > Select ROM... does once the dialog returns it.
        /// </summary>
        public void OpenRomFile(string path) => Ui(() =>
            typeof(WelranoForm1).GetMethod("LoadRomAndStart", BindingFlags.NonPublic | BindingFlags.Instance)!
                .Invoke(Form, new object[] { path }));

        public void WaitUntil(Func<bool> condition, string what, int seconds = 20)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(clock.Elapsed.TotalSeconds < seconds, "timed out waiting until " + what);
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Closes the main window and every window opened from it, as ending the program does.
        /// </summary>
        public void Dispose()
        {
            UiThreadControl.Invoke(new Action(() =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList()) form.Close();
            }));
        }

        /// <summary>
        /// A ROM file beside the exe, where its .sav and .state land too; Delete removes all three.
        /// </summary>
        public static string WriteRom(string fileName, byte[] rom)
        {
            string path = Path.Combine(Application.StartupPath, fileName);
            File.WriteAllBytes(path, rom);
            return path;
        }

        public static void Delete(string romPath)
        {
            foreach (string extension in new[] { "", ".sav", ".state" })
                File.Delete(extension == "" ? romPath : Path.ChangeExtension(romPath, extension));
        }
    }

    static class TestRoms
    {
        /// <summary>
        /// A 16KB ROM with code at 0 and, where given, an interrupt handler at 0x38.
        /// </summary>
        public static byte[] Build(byte[] code, byte[]? interruptHandler = null)
        {
            var rom = Enumerable.Repeat((byte)0xFF, 0x4000).ToArray();
            code.CopyTo(rom, 0);
            interruptHandler?.CopyTo(rom, 0x38);
            return rom;
        }

        /// <summary>
        /// Counts frames in the word at 0xC000 from the frame interrupt, halting in between.
        /// </summary>
        public static byte[] FrameCounter() => Build(
            new byte[]
            {
                0xF3,             // DI
                0xED, 0x56,       // IM 1
                0x31, 0xF0, 0xDF, // LD SP, 0xDFF0
                0x3E, 0x20,       // LD A, 0x20: frame interrupts on
                0xD3, 0xBF,       // OUT (0xBF), A
                0x3E, 0x81,       // LD A, 0x81: ... into register 1
                0xD3, 0xBF,       // OUT (0xBF), A
                0xFB,             // EI
                0x76,             // HALT
                0x18, 0xFD,       // JR to the HALT
            },
            new byte[]
            {
                0xDB, 0xBF,       // IN A, (0xBF): reading the status ends the interrupt
                0x2A, 0x00, 0xC0, // LD HL, (0xC000)
                0x23,             // INC HL
                0x22, 0x00, 0xC0, // LD (0xC000), HL
                0xFB,             // EI
                0xED, 0x4D,       // RETI
            });

        /// <summary>
        /// The word that FrameCounter counts frames in.
        /// </summary>
        public static int FramesCounted(FormHost host) =>
            host.Form._machine.MemoryBus.Read(0xC000) | (host.Form._machine.MemoryBus.Read(0xC001) << 8);

        /// <summary>
        /// Maps cartridge RAM in at 0x8000, adds one to its first byte at every start, and loops.
        /// </summary>
        public static byte[] BootCounter() => Build(new byte[]
        {
            0x3E, 0x08,       // LD A, 0x08
            0x32, 0xFC, 0xFF, // LD (0xFFFC), A: cartridge RAM at 0x8000
            0x21, 0x00, 0x80, // LD HL, 0x8000
            0x34,             // INC (HL)
            0x18, 0xFE,       // JR to itself
        });
    }
}
