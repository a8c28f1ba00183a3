using System.Drawing;
using System.Windows.Forms;

namespace Desktop
{
    partial class WelranoForm1
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.MenuStrip menuStrip;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem openToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem viewToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem debuggerToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem machineToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem resetToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem includedToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem selectROMToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem vRAMViewerToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem saveStateToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem loadStateToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem turboModeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem masterSystemToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem gameGearToolStripMenuItem;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            menuStrip = new MenuStrip();
            fileToolStripMenuItem = new ToolStripMenuItem();
            openToolStripMenuItem = new ToolStripMenuItem();
            includedToolStripMenuItem = new ToolStripMenuItem();
            masterSystemToolStripMenuItem = new ToolStripMenuItem();
            gameGearToolStripMenuItem = new ToolStripMenuItem();
            selectROMToolStripMenuItem = new ToolStripMenuItem();
            exitToolStripMenuItem = new ToolStripMenuItem();
            viewToolStripMenuItem = new ToolStripMenuItem();
            debuggerToolStripMenuItem = new ToolStripMenuItem();
            vRAMViewerToolStripMenuItem = new ToolStripMenuItem();
            machineToolStripMenuItem = new ToolStripMenuItem();
            resetToolStripMenuItem = new ToolStripMenuItem();
            saveStateToolStripMenuItem = new ToolStripMenuItem();
            loadStateToolStripMenuItem = new ToolStripMenuItem();
            turboModeToolStripMenuItem = new ToolStripMenuItem();
            helpToolStripMenuItem = new ToolStripMenuItem();
            aboutToolStripMenuItem = new ToolStripMenuItem();
            menuStrip.SuspendLayout();
            SuspendLayout();
            // 
            // menuStrip
            // 
            menuStrip.ImageScalingSize = new Size(24, 24);
            menuStrip.Items.AddRange(new ToolStripItem[] { fileToolStripMenuItem, viewToolStripMenuItem, machineToolStripMenuItem, helpToolStripMenuItem });
            menuStrip.Location = new Point(0, 0);
            menuStrip.Name = "menuStrip";
            menuStrip.Padding = new Padding(5, 2, 0, 2);
            menuStrip.Size = new Size(633, 28);
            menuStrip.TabIndex = 2;
            menuStrip.Text = "menuStrip";
            // 
            // fileToolStripMenuItem
            // 
            fileToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { openToolStripMenuItem, exitToolStripMenuItem });
            fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            fileToolStripMenuItem.Size = new Size(46, 24);
            fileToolStripMenuItem.Text = "File";
            // 
            // openToolStripMenuItem
            // 
            openToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { includedToolStripMenuItem, selectROMToolStripMenuItem });
            openToolStripMenuItem.Name = "openToolStripMenuItem";
            openToolStripMenuItem.Size = new Size(128, 26);
            openToolStripMenuItem.Text = "Open";
            // 
            // includedToolStripMenuItem
            // 
            includedToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { masterSystemToolStripMenuItem, gameGearToolStripMenuItem });
            includedToolStripMenuItem.Name = "includedToolStripMenuItem";
            includedToolStripMenuItem.Size = new Size(178, 26);
            includedToolStripMenuItem.Text = "Included";
            // 
            // masterSystemToolStripMenuItem
            // 
            masterSystemToolStripMenuItem.Name = "masterSystemToolStripMenuItem";
            masterSystemToolStripMenuItem.Size = new Size(188, 26);
            masterSystemToolStripMenuItem.Text = "Master System";
            // 
            // gameGearToolStripMenuItem
            // 
            gameGearToolStripMenuItem.Name = "gameGearToolStripMenuItem";
            gameGearToolStripMenuItem.Size = new Size(188, 26);
            gameGearToolStripMenuItem.Text = "Game Gear";
            // 
            // selectROMToolStripMenuItem
            // 
            selectROMToolStripMenuItem.Name = "selectROMToolStripMenuItem";
            selectROMToolStripMenuItem.Size = new Size(178, 26);
            selectROMToolStripMenuItem.Text = "Select ROM...";
            selectROMToolStripMenuItem.Click += selectROMToolStripMenuItem_Click;
            // 
            // exitToolStripMenuItem
            // 
            exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            exitToolStripMenuItem.Size = new Size(128, 26);
            exitToolStripMenuItem.Text = "Exit";
            exitToolStripMenuItem.Click += exitToolStripMenuItem_Click;
            // 
            // viewToolStripMenuItem
            // 
            viewToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { debuggerToolStripMenuItem, vRAMViewerToolStripMenuItem });
            viewToolStripMenuItem.Name = "viewToolStripMenuItem";
            viewToolStripMenuItem.Size = new Size(55, 24);
            viewToolStripMenuItem.Text = "View";
            // 
            // debuggerToolStripMenuItem
            // 
            debuggerToolStripMenuItem.Name = "debuggerToolStripMenuItem";
            debuggerToolStripMenuItem.Size = new Size(182, 26);
            debuggerToolStripMenuItem.Text = "Debugger";
            debuggerToolStripMenuItem.Click += debuggerToolStripMenuItem_Click;
            // 
            // vRAMViewerToolStripMenuItem
            // 
            vRAMViewerToolStripMenuItem.Name = "vRAMViewerToolStripMenuItem";
            vRAMViewerToolStripMenuItem.Size = new Size(182, 26);
            vRAMViewerToolStripMenuItem.Text = "VRAM Viewer";
            vRAMViewerToolStripMenuItem.Click += vramViewerToolStripMenuItem_Click;
            // 
            // machineToolStripMenuItem
            // 
            machineToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { resetToolStripMenuItem, saveStateToolStripMenuItem, loadStateToolStripMenuItem, turboModeToolStripMenuItem });
            machineToolStripMenuItem.Name = "machineToolStripMenuItem";
            machineToolStripMenuItem.Size = new Size(79, 24);
            machineToolStripMenuItem.Text = "Machine";
            // 
            // resetToolStripMenuItem
            // 
            resetToolStripMenuItem.Name = "resetToolStripMenuItem";
            resetToolStripMenuItem.Size = new Size(174, 26);
            resetToolStripMenuItem.Text = "Reset";
            resetToolStripMenuItem.Click += resetToolStripMenuItem_Click;
            // 
            // saveStateToolStripMenuItem
            // 
            saveStateToolStripMenuItem.Name = "saveStateToolStripMenuItem";
            saveStateToolStripMenuItem.Size = new Size(174, 26);
            saveStateToolStripMenuItem.Text = "Save State";
            saveStateToolStripMenuItem.Click += saveStateToolStripMenuItem_Click;
            // 
            // loadStateToolStripMenuItem
            // 
            loadStateToolStripMenuItem.Name = "loadStateToolStripMenuItem";
            loadStateToolStripMenuItem.Size = new Size(174, 26);
            loadStateToolStripMenuItem.Text = "Load State";
            loadStateToolStripMenuItem.Click += loadStateToolStripMenuItem_Click;
            // 
            // turboModeToolStripMenuItem
            // 
            turboModeToolStripMenuItem.Name = "turboModeToolStripMenuItem";
            turboModeToolStripMenuItem.Size = new Size(174, 26);
            turboModeToolStripMenuItem.Text = "Turbo Mode";
            turboModeToolStripMenuItem.Click += turboModeToolStripMenuItem_Click;
            // 
            // helpToolStripMenuItem
            // 
            helpToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { aboutToolStripMenuItem });
            helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            helpToolStripMenuItem.Size = new Size(55, 24);
            helpToolStripMenuItem.Text = "Help";
            // 
            // aboutToolStripMenuItem
            // 
            aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            aboutToolStripMenuItem.Size = new Size(224, 26);
            aboutToolStripMenuItem.Text = "About";
            aboutToolStripMenuItem.Click += aboutToolStripMenuItem_Click;
            // 
            // WelranoForm1
            // 
            AutoScaleDimensions = new SizeF(8F, 20F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(633, 498);
            Controls.Add(menuStrip);
            MainMenuStrip = menuStrip;
            Name = "WelranoForm1";
            Text = "Form1";
            FormClosing += WelranoForm1_FormClosing;
            menuStrip.ResumeLayout(false);
            menuStrip.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
