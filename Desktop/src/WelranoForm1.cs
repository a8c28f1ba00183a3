using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Core;
using Desktop.Audio;

namespace Desktop
{
    public partial class WelranoForm1 : Form
    {
        public SmsMachine _machine;
        private DebuggerForm? _debugger;
        private VramViewerForm? _vramViewer;
        /// <summary>
        /// Always the full 256x192 frame; in Game Gear mode OnPaint crops the visible part out of
        /// it.
        /// </summary>
        private Bitmap _screenBitmap = new Bitmap(256, 192, PixelFormat.Format32bppArgb);
        private NAudioPlayer? _audioPlayer;
        /// <summary>
        /// "No ROM" is the sentinel that GetSaveFilePath and the state handlers treat as no game
        /// loaded.
        /// </summary>
        private string _currentRomName = "No ROM";
        private string _currentRomPath = "";
        private Task? _emulatorTask;
        private Stopwatch _stopwatch = new Stopwatch();
        public double FrameTime { get; private set; }
        public int TotalFrameCount = 0;
        public double FramesPerSecond { get; private set; }
        public bool IsRunning { get; private set; } = false;
        /// <summary>
        /// Reads give null and writes are ignored until _machine exists.
        /// </summary>
        public ushort? Breakpoint { get => _machine?.Breakpoint; set { if (_machine != null) _machine.Breakpoint = value; } }
        private string _romType = "TBC";
        private bool isTurboMode = false;

        public WelranoForm1()
        {
            InitializeComponent();
            // Make sure the form gets the key presses
            this.KeyPreview = true;
            this.KeyDown += WelranoForm1_KeyDown;
            this.KeyUp += WelranoForm1_KeyUp;

            // Turn on Hardware Double Buffering! (Stops the MS-DOS screen tear)
            this.DoubleBuffered = true;

            // Optional: Ensure the form repaints properly if resized
            this.ResizeRedraw = true;

        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            this.Text = _romType + " Welrano Master System 2026 - " + _currentRomName;
            this.BackColor = Color.Black;

            // We do NOT start the emulator or background task here anymore.
            // We wait for the user to select a ROM file.
            _machine = new SmsMachine();
            _audioPlayer = new NAudioPlayer();
            _machine.AudioProcessor.AudioDevice = _audioPlayer;
            IsRunning = false;
            PopulateIncludedRomsMenu();
        }


        /// <summary>
        /// Runs on the UI thread via BeginInvoke. The copy assumes a 256-pixel stride and a frame
        /// of at most 256*192 = 49152 ARGB ints; a longer array would overrun the locked bitmap.
        /// </summary>
        private void DrawScreen(int[] safeFrame)
        {
            // 1. Get exclusive access to Windows GDI+ bitmap memory
            BitmapData bmpData = _screenBitmap.LockBits(
                new Rectangle(0, 0, 256, 192),
                ImageLockMode.WriteOnly,
                PixelFormat.Format32bppArgb);

            // 2. Copy the data directly into Windows' memory
            Marshal.Copy(safeFrame, 0, bmpData.Scan0, safeFrame.Length);

            // 3. Release the lock so Windows can draw it
            _screenBitmap.UnlockBits(bmpData);

            // 4. Ask Windows to refresh the window
            this.Invalidate();

            TotalFrameCount++;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e); // Critical: Let MenuStrip draw its part first

            if (_screenBitmap != null && menuStrip != null)
            {
                // Use high-quality scaling
                e.Graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
                e.Graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;

                // 1. Calculate available space under the menu
                int menuHeight = menuStrip.Height;
                int availableWidth = this.ClientSize.Width;
                int availableHeight = this.ClientSize.Height - menuHeight;

                // 2. Identify active screen area and scale factor
                bool isGG = _machine?.VideoProcessor?.IsGameGear == true;
                int activeScreenWidth = isGG ? 160 : 256;
                int activeScreenHeight = isGG ? 144 : 192;

                // If Game Gear, the visible window is from X=48 to X=208, Y=24 to Y=168
                int sourceX = isGG ? 48 : 0;
                int sourceY = isGG ? 24 : 0;
                Rectangle sourceRect = new Rectangle(sourceX, sourceY, activeScreenWidth, activeScreenHeight);

                // With the designer's 633x498 client and a 28-pixel menu, 633x470 is available. A
                // 256x192 frame gives min(2.47, 2.448) = 2.448, drawn 626x470 at x=3. A 160x144
                // frame gives 3.264, drawn 522x470 at x=55.
                float scaleX = availableWidth / (float)activeScreenWidth;
                float scaleY = availableHeight / (float)activeScreenHeight;
                float scale = Math.Min(scaleX, scaleY); // Maintain aspect ratio

                // 3. Calculate resulting size and offset
                int drawWidth = (int)(activeScreenWidth * scale);
                int drawHeight = (int)(activeScreenHeight * scale);

                int x = (availableWidth - drawWidth) / 2;
                int y = menuHeight + (availableHeight - drawHeight) / 2;

                // 4. Paint only the SMS pixels
                Rectangle destRect = new Rectangle(x, y, drawWidth, drawHeight);
                e.Graphics.DrawImage(_screenBitmap, destRect, sourceRect, GraphicsUnit.Pixel);
            }
        }
        public void StartEmulator()
        {
            // Guard against a second loop task driving the same machine.
            if (IsRunning) return;
            IsRunning = true;
            TotalFrameCount = 0;

            // Point the runner to our new method at the bottom of the file
            _emulatorTask = Task.Run(RunEmulatorLoop);
        }

        public void StopEmulator()
        {
            // Only clears the flag. The loop notices it at the top of its next pass, so callers
            // await _emulatorTask before touching _machine.
            IsRunning = false;
        }

        /// <summary>
        /// Order matters: stop and await the loop so RunFrame is no longer touching the machine,
        /// then save SRAM while _currentRomName still names the old game, then rename. Renaming
        /// first would write the old game's SRAM into the new game's .sav.
        /// </summary>
        private async void LoadRomDataAndStart(byte[] romData, string fileName, string uniqueId)
        {
            // 1. Stop whatever is currently running
            StopEmulator();
            if (_emulatorTask != null) await _emulatorTask;

            // 2. Save current game's SRAM if we were playing
            SaveCurrentSram();

            // 3. Load the new Cartridge
            _machine.LoadCartridge(romData);

            // Auto-detect Game Gear by extension
            bool isGG = fileName.EndsWith(".gg", StringComparison.OrdinalIgnoreCase);
            // Handheld mode follows the extension only, for chosen files and bundled resources
            // alike.
            _machine.VideoProcessor.IsGameGear = isGG;

            // A file path for chosen files, the manifest resource name for bundled ones.
            _currentRomPath = uniqueId;
            _currentRomName = Path.GetFileNameWithoutExtension(fileName);
            _romType = isGG ? "GG" : "MS";
            this.Text = _romType + " Welrano Master System 2026 - " + _currentRomName;

            // 4. Load the corresponding .sav file if it exists
            string savePath = GetSaveFilePath();
            if (savePath != null)
            {
                _machine.MemoryBus.LoadSaveData(savePath);
            }

            // 5. Start running!
            StartEmulator();
        }
        private void LoadRomAndStart(string filePath)
        {
            if (!File.Exists(filePath)) return;
            byte[] romData = File.ReadAllBytes(filePath);
            LoadRomDataAndStart(romData, Path.GetFileName(filePath), filePath);
        }

        /// <summary>
        /// The path depends only on the ROM name without extension, so "X.sms" and "X.gg" share
        /// "X.sav" and "X.state". Returns null while no game is loaded.
        /// </summary>
        private string? GetSaveFilePath()
        {
            if (string.IsNullOrEmpty(_currentRomName) || _currentRomName == "No ROM")
                return null;

            // Store the .sav next to the executable
            return Path.Combine(Application.StartupPath, _currentRomName + ".sav");
        }

        private void SaveCurrentSram()
        {
            if (_machine != null)
            {
                string? savePath = GetSaveFilePath();
                if (savePath != null)
                {
                    _machine.MemoryBus.SaveSaveData(savePath);
                }
            }
        }
        private void PopulateIncludedRomsMenu()
        {
            string[] roms = GetFilesInResourceDirectory("Desktop.ROMS");

            foreach (var resourceName in roms)
            {
                string menuName = Path.GetFileNameWithoutExtension(resourceName.Replace("Desktop.ROMS.", ""));
                var item = new ToolStripMenuItem(menuName);

                // Each foreach pass captures its own resourceName, so every item loads its own
                // ROM.
                item.Click += (sender, e) => LoadEmbeddedRom(resourceName);

                // Route to the correct submenu based on extension
                if (resourceName.EndsWith(".gg", StringComparison.OrdinalIgnoreCase))
                {
                    gameGearToolStripMenuItem.DropDownItems.Add(item);
                }
                else if (resourceName.EndsWith(".sms", StringComparison.OrdinalIgnoreCase))
                {
                    masterSystemToolStripMenuItem.DropDownItems.Add(item);
                }
            }
        }
        private void LoadEmbeddedRom(string resourceName)
        {
            // The extension is kept so LoadRomDataAndStart can detect ".gg".
            string fileName = resourceName.Replace("Desktop.ROMS.", "");

            using (Stream stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                if (stream == null) return;

                using (MemoryStream ms = new MemoryStream())
                {
                    stream.CopyTo(ms);
                    byte[] romData = ms.ToArray();

                    LoadRomDataAndStart(romData, fileName, resourceName);
                }
            }
        }
        public static string[] GetFilesInResourceDirectory(string directoryPrefix)
        {
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            // A trailing dot keeps "Desktop.ROMS" from also matching names such as
            // "Desktop.ROMSX.a.sms".
            if (!directoryPrefix.EndsWith("."))
                directoryPrefix += ".";

            return assembly.GetManifestResourceNames()
                           .Where(resource => resource.StartsWith(directoryPrefix, StringComparison.OrdinalIgnoreCase))
                           .ToArray();
        }

        private void selectROMToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (var ofd = new OpenFileDialog())
            {
                ofd.Title = "Select Master System ROM";
                ofd.Filter = "SMS ROMs (*.sms)|*.sms|GG ROMs (*.gg)|*.gg|All Files (*.*)|*.*";

                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    LoadRomAndStart(ofd.FileName);
                }
            }
        }

        private void resetToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _machine.Reset();
        }

        private void debuggerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // A closed modeless form is disposed and cannot be shown again, so a new one is built.
            if (_debugger == null || _debugger.IsDisposed)
            {
                _debugger = new DebuggerForm(_machine.Cpu, _machine.MemoryBus, this);
            }
            _debugger.Show();
        }

        private void vramViewerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // If the form doesn't exist or was closed, create a new one
            if (_vramViewer == null || _vramViewer.IsDisposed)
            {
                _vramViewer = new VramViewerForm(_machine.VideoProcessor);
            }
            _vramViewer.Show();
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.Close(); // This closes the form and stops the app
        }


        // --- KEYBOARD CONTROLLER HANDLERS ---

        private void WelranoForm1_KeyDown(object sender, KeyEventArgs e)
        {
            UpdateJoypad(e.KeyCode, true);
        }

        private void WelranoForm1_KeyUp(object sender, KeyEventArgs e)
        {
            UpdateJoypad(e.KeyCode, false);
        }

        private void UpdateJoypad(Keys key, bool isPressed)
        {
            if (_machine == null) return;

            byte maskToChange = 0;

            // Map PC keys to SMS I/O Port 0xDC bits
            switch (key)
            {
                case Keys.W: maskToChange = 0x01; break;     // Up (Bit 0)
                case Keys.S: maskToChange = 0x02; break;     // Down (Bit 1)
                case Keys.A: maskToChange = 0x04; break;     // Left (Bit 2)
                case Keys.D: maskToChange = 0x08; break;     // Right (Bit 3)
                case Keys.O: maskToChange = 0x10; break;     // Button 1 (Bit 4)
                case Keys.P: maskToChange = 0x20; break;     // Button 2 (Bit 5)
                default: return; // Ignore unmapped keys
            }

            // Bits are active low. ~ widens the byte to int, so the result is cast back: mask 0x10
            // gives 0xEF.
            if (isPressed)
            {
                // Remember inputs are "Active Low" (0 means pressed!). 
                // We clear the bit down to 0 using an inverse AND mask.
                _machine.IoBus.Joypad1Keyboard &= (byte)~maskToChange;
            }
            else
            {
                // When released, we set the bit back to 1.
                _machine.IoBus.Joypad1Keyboard |= maskToChange;
            }
        }

        /// <summary>
        /// The flag is cleared and the loop task waited for before SRAM is written, so the save
        /// is not taken while a frame still runs.
        /// </summary>
        private void WelranoForm1_FormClosing(object sender, FormClosingEventArgs e)
        {
            // We MUST stop the background loop, or the app will never fully close!
            IsRunning = false;
            _emulatorTask?.Wait();

            // Save SRAM if needed...
            SaveCurrentSram();

            _audioPlayer?.Stop();
        }

        private async void saveStateToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(_currentRomName) || _currentRomName == "No ROM") return;

            // Pause the emulator safely
            StopEmulator();
            // Paused so the state is not written mid-frame. StartEmulator below resumes even if
            // the loop had stopped at a breakpoint.
            if (_emulatorTask != null) await _emulatorTask;

            // Save next to the ROM with .state extension
            string statePath = Path.ChangeExtension(GetSaveFilePath(), ".state");
            _machine.SaveState(statePath);

            // Resume emulation
            StartEmulator();
        }

        private async void loadStateToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(_currentRomName) || _currentRomName == "No ROM") return;

            string statePath = Path.ChangeExtension(GetSaveFilePath(), ".state");
            // Checked before pausing, so a missing state file leaves the game running.
            if (!File.Exists(statePath)) return; // No save state exists!

            // Pause the emulator
            StopEmulator();
            if (_emulatorTask != null) await _emulatorTask;

            // Load and resume
            _machine.LoadState(statePath);
            StartEmulator();
        }

        private void turboModeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            turboModeToolStripMenuItem.Checked = !turboModeToolStripMenuItem.Checked;
            isTurboMode = turboModeToolStripMenuItem.Checked;
        }

        // Emulation loop, run on a background task
        private void RunEmulatorLoop()
        {
            double targetFps = 59.94;
            // 1000/59.94 = 16.683 ms per frame.
            double targetFrameTime = 1000.0 / targetFps;

            // Start the high-precision clock
            _stopwatch.Restart();

            // Schedule our first frame deadline based on the clock
            double nextFrameDeadline = _stopwatch.Elapsed.TotalMilliseconds + targetFrameTime;
            double lastCheckTime = _stopwatch.Elapsed.TotalMilliseconds;
            int frameCount = 0;

            try
            {
                while (IsRunning)
                {
                    // Tell the timing loop exactly how fast we want to run!
                    this.BeginInvoke(new MethodInvoker(() =>
                    {
                        targetFps = isTurboMode ? 1000.0 : 59.94;
                        targetFrameTime = 1000.0 / targetFps;                        
                    }));

                    var frameStartTime = _stopwatch.Elapsed.TotalMilliseconds;

                    // --- POLL CONTROLLER (XINPUT) MAPPED TO PORT 0xDC ---
                    if (XInput.XInputGetState(0, out var state) == 0) // 0 means Player 1 Controller
                    {
                        ushort w = state.Gamepad.wButtons;
                        // Rebuilt from all ones each poll, so released buttons return to 1 and
                        // bits 6 and 7 stay set.
                        byte joypad = 0xFF; // 1 = Released

                        // SMS Port 0xDC mappings:
                        if ((w & XInput.XINPUT_GAMEPAD_DPAD_UP) != 0) joypad &= unchecked((byte)~0x01);      // Up (Bit 0)
                        if ((w & XInput.XINPUT_GAMEPAD_DPAD_DOWN) != 0) joypad &= unchecked((byte)~0x02);    // Down (Bit 1)
                        if ((w & XInput.XINPUT_GAMEPAD_DPAD_LEFT) != 0) joypad &= unchecked((byte)~0x04);    // Left (Bit 2)
                        if ((w & XInput.XINPUT_GAMEPAD_DPAD_RIGHT) != 0) joypad &= unchecked((byte)~0x08);   // Right (Bit 3)
                        if ((w & XInput.XINPUT_GAMEPAD_A) != 0) joypad &= unchecked((byte)~0x10);            // Btn 1 (A) -> Bit 4
                        if ((w & XInput.XINPUT_GAMEPAD_B) != 0) joypad &= unchecked((byte)~0x20);            // Btn 2 (B) -> Bit 5

                        _machine.IoBus.Joypad1Gamepad = joypad;
                    }

                    // 1. Run the math
                    _machine.RunFrame();
                    
                    // 2. Take a safe snapshot of the frame
                    int[] frozenFrame = (int[])_machine.VideoProcessor.FrameBuffer.Clone();
                    this.BeginInvoke(new MethodInvoker(() => DrawScreen(frozenFrame)));

                    // --- BREAKPOINT CHECK ---
                    if (_machine.Breakpoint != null)
                    {
                        if (_machine.Cpu.PC == _machine.Breakpoint.Value)
                        {
                            // Clearing IsRunning lets _emulatorTask finish, so StartEmulator can
                            // launch a new loop later. The debugger refresh is marshalled because
                            // its controls belong to the UI thread.
                            IsRunning = false; // Stop the loop
                            this.BeginInvoke(new MethodInvoker(() => _debugger?.uiUpdateTimer_Tick(null, EventArgs.Empty)));
                            break;
                        }
                    }

                    // 3. Calculate how long the CPU actually worked
                    FrameTime = _stopwatch.Elapsed.TotalMilliseconds - frameStartTime;


                    // --- HYBRID ACCURATE TIMING GOVERNOR ---
                    // Instead of Sleep(1), we spin the CPU until the exact millisecond for the next frame
                    while (_stopwatch.Elapsed.TotalMilliseconds < nextFrameDeadline)
                    {
                        // If we have more than 2ms left, we yield our timeslice (saves CPU)
                        if ((nextFrameDeadline - _stopwatch.Elapsed.TotalMilliseconds) > 2.0)
                        {
                            Thread.Sleep(1);
                        }
                        else
                        {
                            // Microsecond precision spin for the final 2ms
                            Thread.SpinWait(10);
                        }
                    }

                    // 4. FPS Counter logic
                    double currentTime = _stopwatch.Elapsed.TotalMilliseconds;
                    frameCount++;

                    // The rate is measured over at least one second: 60 frames in 1001 ms gives
                    // 59.94.
                    if (currentTime - lastCheckTime >= 1000.0)
                    {
                        FramesPerSecond = frameCount / ((currentTime - lastCheckTime) / 1000.0);
                        frameCount = 0;
                        lastCheckTime = currentTime;

                        this.BeginInvoke(new MethodInvoker(() =>
                        {
                            this.Text = $"{_romType} Welrano Master System 2026 - {_currentRomName} [FPS: {FramesPerSecond:F0}]";
                        }));
                    }

                    // Move the deadline forward by exactly one frame time so there is zero drift
                    nextFrameDeadline += targetFrameTime;

                    // Safety Catch: If the CPU totally choked, don't try to play catch-up.
                    if (currentTime > nextFrameDeadline + targetFrameTime)
                    {
                        nextFrameDeadline = currentTime + targetFrameTime;
                    }
                }
            }
            catch (Exception ex)
            {
                IsRunning = false;
                // Invoke blocks this task until the message box is dismissed.
                this.Invoke(new MethodInvoker(() =>
                {
                    MessageBox.Show(
                        "The Z80 CPU Panicked!\n\n" +
                        $"PC Address: 0x{_machine.Cpu.PC:X4}\n" +
                        $"Error: {ex.Message}\n\n" +
                        $"Stack Trace:\n{ex.StackTrace}",
                        "Fatal Emulator Crash",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error
                    );
                }));
            }
        }
        private void UpdateDebugger()
        {
            _debugger?.uiUpdateTimer_Tick(null, EventArgs.Empty);
        }

        private void UpdateTitle()
        {
            this.Text = $"{_romType} Welrano Master System 2026 - {_currentRomName} [FPS: {FramesPerSecond:F0}]";
        }

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            MessageBox.Show(
                "First full release of Welrano Master System Emulator 2026!\r\n\r\n" +
                "Features (v1.0):\r\n\r\n"+
                "    *Full compatibility with all Master System and Game Gear ROMs\r\n" +
                "    *Full window scaling with fixed aspect ratio (SMS & GG)\r\n" +
                "    *Full 4 channel SN76489 implememtation using NAudio\r\n"+
                "    *SRAM auto save and load (Battery Backed RAM)\r\n"+
                "    *Keyboard and XInput control pad support\r\n"+
                "    *Comprehensive Debugger\r\n" +
                "    *VRAM Viewer\r\n" +
                "    *Single point Save State\r\n"+
                "    *Turbo mode\r\n"+
                "    *Includes a selection of commercial ROMs\r\n\r\n"+
                "Planned updates (v1.1):\r\n\r\n"+
                "    *Architectural double buffering (prevent screen tear)\r\n"+
                "    *Graphics shaders (scanlines etc...)\r\n"+
                "    *Add multiple Save States per game\r\n\r\n\r\n"+
                "(c) Sam Carter 2026",
                "Welrano Master System 2026 v1.0",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information
            );
        }
    }
}
