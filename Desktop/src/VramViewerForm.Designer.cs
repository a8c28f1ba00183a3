namespace Desktop
{
    partial class VramViewerForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            picTiles = new PictureBox();
            refreshTimer = new System.Windows.Forms.Timer(components);
            ((System.ComponentModel.ISupportInitialize)picTiles).BeginInit();
            SuspendLayout();
            // 
            // picTiles
            // 
            picTiles.Location = new Point(0, 0);
            picTiles.Name = "picTiles";
            picTiles.Size = new Size(512, 256);
            picTiles.TabIndex = 0;
            picTiles.TabStop = false;
            // 
            // refreshTimer
            // 
            refreshTimer.Enabled = true;
            refreshTimer.Interval = 100;
            refreshTimer.Tick += refreshTimer_Tick;
            // 
            // VramViewerForm
            // 
            AutoScaleMode = AutoScaleMode.None;
            ClientSize = new Size(512, 256);
            Controls.Add(picTiles);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            Name = "VramViewerForm";
            Text = "VRAM Viewer";
            ((System.ComponentModel.ISupportInitialize)picTiles).EndInit();
            ResumeLayout(false);
        }

        private PictureBox picTiles;
        private System.Windows.Forms.Timer refreshTimer;
    }
}
