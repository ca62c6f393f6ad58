/*
 * Resizes bitmaps with GDI+. ResizeFit keeps the aspect ratio inside a box, ResizeFill stretches
 * to an exact size with bicubic sampling, and the height, width and thumbnail helpers are fits
 * with the other side left unbounded. Each resize returns a new bitmap.
 */
using System.Drawing;
using System.Drawing.Drawing2D;



namespace Syvirix.TratamientoImagen.Methods
{
    internal class Reziser
    {
        public static Bitmap ResizeFit(Bitmap bitmap, int destWidthOrHeight)
        {
            return ResizeFit(bitmap, destWidthOrHeight, destWidthOrHeight);
        }

        public static Bitmap ResizeFit(Bitmap bitmap, int destWidth, int destHeight)
        {
            if (bitmap == null)
                return null;

            var w = bitmap.Width;
            var h = bitmap.Height;

            // Comparing aspect ratios picks the limiting side. A 2480×3508 page in a 1000×1000 box
            // has ratio 0.71 ≤ 1, so its height becomes 1000 and its width 1000 × 2480 / 3508 =
            // 706 after integer division.
            if ((double)w / h <= (double)destWidth / destHeight)
            {
                return ResizeFill(bitmap, destHeight * w / h, destHeight);
            }
            return ResizeFill(bitmap, destWidth, destWidth * h / w);
        }


        public static Bitmap ResizeFill(Bitmap bitmap, int destWidthOrHeight)
        {
            return ResizeFill(bitmap, destWidthOrHeight, destWidthOrHeight);
        }

        public static Bitmap ResizeFill(Bitmap bitmap, int destWidth, int destHeight)
        {
            if (bitmap == null)
                return null;


            Bitmap temp = new Bitmap(destWidth, destHeight);
            Graphics g = Graphics.FromImage(temp);
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;

            g.DrawImage(bitmap, 0, 0, destWidth, destHeight);
            g.Dispose();

            return temp;
        }

        public static Bitmap ResizeHeight(Bitmap bitmap, int destHeight)
        {
            // The huge width never limits the fit, so only the height is fitted.
            return ResizeFit(bitmap, 9999999, destHeight);
        }

        public static Bitmap ResizeWidth(Bitmap bitmap, int destWidth)
        {
            return ResizeFit(bitmap, destWidth, 9999999);
        }

        public static Bitmap GetThumbnail(string filename, int maxHeight)
        {
            // The using disposes only the loaded file; the thumbnail is a separate bitmap.
            using (Bitmap bitmap = Utils.FromFile(filename))
            {
                return ResizeHeight(bitmap, maxHeight);
            }
        }

        public static Bitmap GetThumbnail(Bitmap bitmap, int maxHeight)
        {
            return ResizeHeight(bitmap, maxHeight);
        }
    }
}
