/*
 * Drives the image cropping and resizing helpers with bitmaps built in memory, so every expected
 * size follows from known geometry. Page draws a solid block on a page of another colour. AutoCrop
 * is fed that page as PNG bytes, as a temp file, or as a Bitmap, and AssertCroppedToBlock checks
 * that the TIFF it returns is roughly the block's size. Other tests hand-set a few pixel colours
 * for GetRgb, or trace aspect-ratio arithmetic through the Reziser methods. WindowsFact skips the
 * Bitmap overload under Mono.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Syvirix.TratamientoImagen.Methods;
using Xunit;

namespace Tests
{
    public class ImageTests
    {
        /// <summary>A 1200x1600 page of one colour with a 600x500 block at 300,400.</summary>
        private static Bitmap Page(Color paper, Color ink)
        {
            var page = new Bitmap(1200, 1600);
            using (var g = Graphics.FromImage(page))
            {
                g.Clear(paper);
                using (var brush = new SolidBrush(ink))
                {
                    g.FillRectangle(brush, 300, 400, 600, 500);
                }
            }
            return page;
        }

        /// <summary>
        /// Encodes to PNG bytes so the byte-array and file overloads get real image data.
        /// </summary>
        private static byte[] Png(Bitmap bitmap)
        {
            using (var ms = new MemoryStream())
            {
                bitmap.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }

        /// <summary>The TIFF is cut to the block, give or take the shrunk copy's rounding.</summary>
        private static void AssertCroppedToBlock(byte[] tiff)
        {
            using (var image = Image.FromStream(new MemoryStream(tiff)))
            {
                Assert.Equal(ImageFormat.Tiff.Guid, image.RawFormat.Guid);
                // The ±10 pixel range around 600x500 absorbs rounding in the shrunk copy.
                Assert.InRange(image.Width, 590, 610);
                Assert.InRange(image.Height, 490, 510);
            }
        }

        [Fact]
        public void AutoCropOfBytesCutsTheMargins()
        {
            // Every crop test passes the same 1.0 and 128, so only the page colours vary between
            // them.
            AssertCroppedToBlock(Cropping.AutoCrop(Png(Page(Color.White, Color.Black)), 1.0, 128));

            // A page where no content is found comes back whole.
            using (var image = Image.FromStream(new MemoryStream(Cropping.AutoCrop(Png(Page(Color.Black, Color.Black)), 1.0, 128))))
            {
                Assert.Equal(new Size(1200, 1600), image.Size);
            }
        }

        [Fact]
        public void AutoCropOfAFileCutsTheMargins()
        {
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, Png(Page(Color.White, Color.Black)));
            try
            {
                AssertCroppedToBlock(Cropping.AutoCrop(path, 1.0, 128));
            }
            finally
            {
                // Deleting in finally removes the temp file even when the assertion fails.
                File.Delete(path);
            }
        }

        [WindowsFact]
        public void AutoCropOfABitmapCutsTheMargins()
        {
            // Marked WindowsFact because this overload encodes through JPEG.
            AssertCroppedToBlock(Cropping.AutoCrop(Page(Color.White, Color.Black), 1.0, 128));
        }

        [Fact]
        public void WhiteContentOnABlackPageIsFoundAgainstABlackReference()
        {
            // Inverting paper and ink shows that detection does not assume dark content on light
            // paper.
            AssertCroppedToBlock(Cropping.AutoCrop(Png(Page(Color.Black, Color.White)), 1.0, 128));
        }

        [Fact]
        public void NormalizeStretchesALowContrastScanBeforeTheThreshold()
        {
            // Paper 220 and ink 160 are both above the threshold until the levels are stretched.
            AssertCroppedToBlock(Cropping.AutoCrop(Png(Page(Color.FromArgb(220, 220, 220), Color.FromArgb(160, 160, 160))), 1.0, 128));
        }

        [Fact]
        public void GetRgbCountsEachPixelInItsBand()
        {
            // Width 4 leaves no row padding, and the last pixel is read too.
            var bitmap = new Bitmap(4, 2);
            Color[] colors =
            {
                Color.FromArgb(230, 230, 230), Color.FromArgb(180, 180, 180), Color.FromArgb(120, 120, 120), Color.FromArgb(80, 80, 80),
                Color.FromArgb(230, 120, 40), Color.FromArgb(210, 210, 210), Color.FromArgb(30, 30, 30), Color.FromArgb(10, 10, 10),
            };
            for (int i = 0; i < colors.Length; i++)
            {
                bitmap.SetPixel(i % 4, i / 4, colors[i]);
            }

            PixelsAndColors p = Cropping.GetRgb(bitmap);

            // Traced from colors: 230 and 210 are too white, 180 white, 120 grey, 80 black, 30 and
            // 10 too black, and (230,120,40) the only colour.
            Assert.Equal(new long[] { 2, 1, 1, 1, 2, 1 }, new[] { p.TooWhite, p.White, p.Grey, p.Black, p.TooBlack, p.Color });
            // 210 and 10 are the second grey of each two-pixel band, 230/210 and 30/10.
            Assert.Equal(new byte[] { 210, 210, 210 }, p.TooWhiteByte);
            Assert.Equal(new byte[] { 10, 10, 10 }, p.TooBlackByte);
            // Pixels holds the planes in R, G, B order.
            Assert.Equal(new byte[] { 230, 120, 40 }, new[] { p.Pixels[0][4], p.Pixels[1][4], p.Pixels[2][4] });
            // Index 7 is the bottom-right pixel, proving the last byte of each plane is filled.
            Assert.Equal(10, p.Pixels[0][7]);
        }

        [Fact]
        public void ResizeFitKeepsTheAspectRatioInsideTheBox()
        {
            var bitmap = new Bitmap(300, 200);
            // Width is the limiting side: 200 * 100 / 300 = 66.67, truncated to 66. In the 100x50
            // box height limits: 50 / 200 = 0.25, giving 75x50.
            Assert.Equal(new Size(100, 66), Reziser.ResizeFit(bitmap, 100).Size);
            Assert.Equal(new Size(75, 50), Reziser.ResizeFit(bitmap, 100, 50).Size);
        }

        [Fact]
        public void ResizeFillStretchesToTheSize()
        {
            // The 3:2 source becomes 50x120, so the ratio is not kept.
            Assert.Equal(new Size(50, 120), Reziser.ResizeFill(new Bitmap(300, 200), 50, 120).Size);
        }

        [Fact]
        public void ResizeHeightAndWidthFollowTheOneSideGiven()
        {
            var bitmap = new Bitmap(300, 200);
            // Height 1000 is five times 200, so width becomes 1500; width 30 scales height by 0.1
            // to 20.
            Assert.Equal(new Size(1500, 1000), Reziser.ResizeHeight(bitmap, 1000).Size);
            Assert.Equal(new Size(30, 20), Reziser.ResizeWidth(bitmap, 30).Size);
        }

        [Fact]
        public void GetThumbnailOfAFileOrABitmapHasTheMaximumHeight()
        {
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, Png(new Bitmap(300, 200)));
            try
            {
                // Only the height is bounded: 50 / 200 = 0.25 gives 75x50. The Bitmap overload
                // below does the same with 20, giving 30x20.
                Assert.Equal(new Size(75, 50), Reziser.GetThumbnail(path, 50).Size);
            }
            finally
            {
                File.Delete(path);
            }
            Assert.Equal(new Size(30, 20), Reziser.GetThumbnail(new Bitmap(300, 200), 20).Size);
        }
    }

    /// <summary>
    /// Runs where System.Drawing is Windows' GDI+. Under Mono, libgdiplus encodes a JPEG with no
    /// resolution and decodes it as 0 dpi, which Crop's SetResolution refuses (see README).
    /// </summary>
    public sealed class WindowsFactAttribute : FactAttribute
    {
        public WindowsFactAttribute()
        {
            // The Mono.Runtime type exists only under Mono, so its presence decides whether the
            // test is skipped.
            if (Type.GetType("Mono.Runtime") != null)
            {
                // Setting Skip makes xUnit report the test as skipped rather than run it.
                Skip = "libgdiplus decodes the JPEG this overload encodes as 0 dpi";
            }
        }
    }
}
