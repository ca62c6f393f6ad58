using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;


namespace Syvirix.TratamientoImagen.Methods
{
    internal class Utils
    {
        /// <summary>
        /// The installed encoder for that MIME type, e.g. "image/tiff"; null when there is none.
        /// </summary>
        public static ImageCodecInfo GetEncoderInfo(string mimeType)
        {
            return ImageCodecInfo.GetImageEncoders().FirstOrDefault(codec => codec.MimeType == mimeType);
        }

        /// <summary>
        /// Loads the image into a Bitmap of its own, so the file is not kept open.
        /// </summary>
        public static Bitmap FromFile(string filename)
        {
            using (Image image = Image.FromFile(filename))
            {
                return new Bitmap(image);
            }
        }

        /// <summary>
        /// One grey level a pixel, row by row without padding: 0.299 R + 0.587 G + 0.114 B, read
        /// through GetRgb. A grey pixel keeps its own level.
        /// </summary>
        public static byte[] GetGreyLevels(Bitmap bitmap)
        {
            // GetRgb's Pixels are R, G and B.
            byte[][] rgb = Cropping.GetRgb(bitmap).Pixels;
            byte[] levels = new byte[rgb[0].Length];

            for (int i = 0; i < levels.Length; i++)
            {
                levels[i] = (byte)((299 * rgb[0][i] + 587 * rgb[1][i] + 114 * rgb[2][i]) / 1000);
            }

            return levels;
        }

        /// <summary>
        /// A new Format24bppRgb bitmap whose pixels have R, G and B set to their level.
        /// </summary>
        public static Bitmap FromGreyLevels(int width, int height, byte[] levels)
        {
            Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            BitmapData bmpData = bitmap.LockBits(new Rectangle(0, 0, width, height),
                                                 ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            byte[] rgbValues = new byte[bmpData.Stride * height];

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int counter = (bmpData.Stride * y) + (x * 3);
                    rgbValues[counter] = rgbValues[counter + 1] = rgbValues[counter + 2] = levels[(y * width) + x];
                }
            }

            Marshal.Copy(rgbValues, 0, bmpData.Scan0, rgbValues.Length);
            bitmap.UnlockBits(bmpData);

            return bitmap;
        }
    }
}
