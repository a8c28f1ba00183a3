using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Core.Video;

namespace Desktop
{
    /// <summary>
    /// Shows all 512 tiles in VRAM as a 32 x 16 grid, in the background palette, redrawn by a timer
    /// so it follows the running game.
    /// </summary>
    public partial class VramViewerForm : Form
    {
        /// <summary>
        /// Each VRAM pixel is drawn as a PixelScale x PixelScale block.
        /// </summary>
        private const int PixelScale = 2;
        private const int ImageWidth = 32 * 8 * PixelScale;
        private const int ImageHeight = 16 * 8 * PixelScale;

        private readonly SmsVdp _vdp;
        private readonly Bitmap _tileBitmap = new Bitmap(ImageWidth, ImageHeight, PixelFormat.Format32bppArgb);

        public VramViewerForm(SmsVdp vdp)
        {
            InitializeComponent();
            _vdp = vdp;
            picTiles.Image = _tileBitmap;
            DrawTiles();
        }

        private void refreshTimer_Tick(object sender, EventArgs e)
        {
            DrawTiles();
        }

        private void DrawTiles()
        {
            var pixels = new int[ImageWidth * ImageHeight];
            for (int y = 0; y < ImageHeight; y++)
            {
                for (int x = 0; x < ImageWidth; x++)
                {
                    int tileX = x / PixelScale, tileY = y / PixelScale;
                    int tileNumber = (tileY / 8) * 32 + tileX / 8;
                    // 32 bytes a tile, 4 a row, one bit-plane a byte with bit 7 the left pixel,
                    // as SmsVdp.RenderScanline reads them.
                    int rowAddress = tileNumber * 32 + (tileY % 8) * 4;
                    int bit = 7 - tileX % 8;
                    int colourIndex = 0;
                    for (int plane = 0; plane < 4; plane++)
                        colourIndex |= ((_vdp.VRAM[rowAddress + plane] >> bit) & 1) << plane;
                    pixels[y * ImageWidth + x] = _vdp.GetRgbColour(0, colourIndex);
                }
            }

            BitmapData bmpData = _tileBitmap.LockBits(new Rectangle(0, 0, ImageWidth, ImageHeight), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            Marshal.Copy(pixels, 0, bmpData.Scan0, pixels.Length);
            _tileBitmap.UnlockBits(bmpData);
            picTiles.Invalidate();
        }
    }
}
