/*
 * Writes one tile row and one palette entry straight through the video processor's ports, then
 * opens View > VRAM Viewer and reads its picture box image on the UI thread. The test checks pixel
 * colours, that the viewer redraws after a VRAM write, and that the viewer can be reopened after
 * closing.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Desktop;
using Xunit;

namespace Tests
{
    public class VramViewerTests
    {
        [Fact]
        public void ViewerShowsTheTilesInVramInTheBackgroundPalette()
        {
            using var host = new FormHost();
            var vdp = host.Form._machine.VideoProcessor;
            // Row 2 of tile 33 (second tile row, second column): only its left pixel set, in
            // planes 0 and 2, so colour 5. Then colour 5 made red.
            const int rowAddress = 33 * 32 + 2 * 4;
            // Low address byte first, then the high bits with 0x40, which sets a VRAM write at 33
            // * 32 + 2 * 4 = 1064.
            vdp.WriteControlPort(rowAddress & 0xFF);
            vdp.WriteControlPort(0x40 | (rowAddress >> 8));
            // In each plane byte 0x80 sets the leftmost pixel, so planes 0 and 2 give colour 1 + 4
            // = 5.
            foreach (byte plane in new byte[] { 0x80, 0x00, 0x80, 0x00 }) vdp.WriteDataPort(plane);
            // Address 5 with 0xC0 selects colour RAM entry 5.
            vdp.WriteControlPort(0x05);
            vdp.WriteControlPort(0xC0);
            vdp.WriteDataPort(0x03);

            host.Click("View", "VRAM Viewer");
            var viewer = host.Ui(() => Application.OpenForms.OfType<VramViewerForm>().Single());
            Color Pixel(int x, int y) => host.Ui(() =>
            {
                var image = (Bitmap)viewer.Controls.OfType<PictureBox>().Single().Image;
                // The image holds 32 by 16 tiles of 8 pixels, scaled up by a whole-number factor.
                int scale = image.Width / 256;
                Assert.Equal(128 * scale, image.Height);
                return image.GetPixel(x * scale, y * scale);
            });

            // Tile 33 is at column 1, row 1, so row 2 of its leftmost pixel is at (8, 10).
            Assert.Equal(Color.FromArgb(255, 0, 0), Pixel(8, 10));
            Assert.Equal(Color.FromArgb(0, 0, 0), Pixel(9, 10));
            Assert.Equal(Color.FromArgb(0, 0, 0), Pixel(8, 11));

            // It follows VRAM while open.
            vdp.WriteControlPort(rowAddress & 0xFF);
            vdp.WriteControlPort(0x40 | (rowAddress >> 8));
            // Only plane 0 is cleared here; plane 2 remains, so the pixel becomes colour 4, which
            // is black.
            vdp.WriteDataPort(0x00);
            host.WaitUntil(() => Pixel(8, 10) == Color.FromArgb(0, 0, 0), "the viewer redraws");

            host.Ui(() => viewer.Close());
            host.Click("View", "VRAM Viewer");
            Assert.True(host.Ui(() => Application.OpenForms.OfType<VramViewerForm>().Single().Visible));
        }
    }
}
