/*
 * Finds the content area of a scanned page and returns the page cropped to it as TIFF bytes. Each
 * public AutoCrop entry turns its input into encoded bytes for Crop. Crop walks every page of the
 * image, runs ResizeGrayNormalize on it and reassembles the results into a single-page or
 * multipage TIFF. ResizeGrayNormalize shrinks, grays and thresholds a copy of the page, asks
 * AutoCropRect for a content rectangle on that small copy, then scales the rectangle back and cuts
 * it from the full-size page. AutoCropRect relies on the PixelsAndColors tone counts from GetRgb
 * to choose the background colour and decide how many differing pixels make a row or column count
 * as content.
 */
using System.Drawing;
using System.Drawing.Imaging;

using System.IO;
using System;
using System.Runtime.InteropServices;
using System.Linq;


namespace Syvirix.TratamientoImagen.Methods
{
    internal class Cropping
    {
        /// <summary>
        /// Reads the whole file into memory and crops it; the result is TIFF bytes whatever the
        /// input format.
        /// </summary>
        public static byte[] AutoCrop(string filepath
                                             , Double factor
                                             , Int32 threshold)
        {
            byte[] input = File.ReadAllBytes(filepath);

            return Crop(input, factor, threshold);
        }

        /// <summary>
        /// The bytes go straight to Crop, so they must be in a format Image.FromStream can decode.
        /// </summary>
        public static byte[] AutoCrop(byte[] bytes
                                            , Double factor
                                            , Int32 threshold)
        {
            return Crop(bytes, factor, threshold);
        }

        /// <summary>
        /// The bitmap is first encoded as JPEG, so its pixels pass through lossy compression, and
        /// because JPEG holds a single frame a multipage bitmap reaches Crop as one page.
        /// </summary>
        public static byte[] AutoCrop(Bitmap bm
                                            , Double factor
                                            , Int32 threshold)
        {
            using (MemoryStream msInput = new MemoryStream())
            {
                bm.Save(msInput, ImageFormat.Jpeg);
                byte[] bytes = msInput.ToArray();

                return Crop(bytes, factor, threshold);
            }
        }

        /// <summary>
        /// Decodes the image, crops every page through ResizeGrayNormalize and re-encodes the pages
        /// with the TIFF codec, so both branches return TIFF. Exceptions are passed on to the
        /// caller, and the finally block runs after either outcome.
        /// </summary>
        private static byte[] Crop(byte[] bytesImage
                                  , Double factor
                                  , Int32 threshold)
        {
            try
            {
                // Image.FromStream needs its stream to stay open for the image's whole life, so
                // msOriginal wraps every use of original.
                using (MemoryStream msOriginal = new MemoryStream(bytesImage))
                {

                    using (Image original = Image.FromStream(msOriginal))
                    {
                        ImageCodecInfo codec = Utils.GetEncoderInfo("image/tiff");

                        // One parameter slot is reused, and its SaveFlag is replaced before each
                        // save.
                        EncoderParameters parameters = new EncoderParameters(1);


                        // The page count decides between the multipage loop and the single-page
                        // path.
                        int NumberOfFrames = original.GetFrameCount(FrameDimension.Page);


                        if (NumberOfFrames > 1)
                        {

                            Image img = null;
                            Bitmap bitmap = new Bitmap(1, 1);


                            // msFin holds the first page that img is decoded from and must outlive
                            // img; msTiff receives the assembled multipage file.
                            using (MemoryStream msFin = new MemoryStream())
                            using (MemoryStream msTiff = new MemoryStream())
                            {
                                for (var i = 0; i < NumberOfFrames; i++)
                                {
                                    // Selecting the frame makes the following reads of original,
                                    // including the copy made in ResizeGrayNormalize, see page i.
                                    original.SelectActiveFrame(FrameDimension.Page, i);

                                    // The source DPI is read before processing and reapplied to
                                    // the result, so the cropped page keeps the source resolution
                                    // instead of that of a freshly created bitmap.
                                    float dpiX = original.HorizontalResolution;
                                    float dpiY = original.VerticalResolution;


                                    bitmap = ResizeGrayNormalize(original, factor, threshold);
                                    bitmap.SetResolution(dpiX, dpiY);


                                    // GDI+ builds a multipage TIFF in a fixed order. The first
                                    // page is saved with MultiFrame to open the file, each later
                                    // page is appended with SaveAdd and FrameDimensionPage, and a
                                    // final Flush closes it. Reordering or skipping a step leaves
                                    // msTiff without a complete file.
                                    if (i == 0)
                                    {
                                        //Guardar el frame en memoria
                                        bitmap.Save(msFin, ImageFormat.Tiff);
                                        // The first page is round-tripped through a TIFF stream,
                                        // and img becomes the image that every later page is
                                        // appended to with SaveAdd.
                                        img = Image.FromStream(msFin);

                                        //Guardarlo como tiff mutipágina y en memoria
                                        parameters.Param[0] = new EncoderParameter(Encoder.SaveFlag, (long)EncoderValue.MultiFrame);
                                        img.Save(msTiff, codec, parameters);
                                    }
                                    else
                                    {
                                        //Guardar el frame en la instancia de la imagen como paginación
                                        parameters.Param[0] = new EncoderParameter(Encoder.SaveFlag, (long)EncoderValue.FrameDimensionPage);
                                        img.SaveAdd(bitmap, parameters);
                                    }

                                }

                                parameters.Param[0] = new EncoderParameter(Encoder.SaveFlag, (long)EncoderValue.Flush);
                                img.SaveAdd(parameters);

                                bitmap.Dispose();
                                img.Dispose();

                                bitmap = null;
                                img = null;


                                // msTiff holds the complete multipage file only after the Flush,
                                // so its bytes are taken last.
                                return msTiff.ToArray();
                            }
                        }
                        else
                        {
                            // A single page still goes through the same TIFF round trip and
                            // MultiFrame save, giving a one-page TIFF.
                            using (MemoryStream msFin = new MemoryStream())
                            {
                                using (MemoryStream msTiff = new MemoryStream())
                                {
                                    float dpiX = original.HorizontalResolution;
                                    float dpiY = original.VerticalResolution;

                                    using (Bitmap bitmap = ResizeGrayNormalize(original, factor, threshold))
                                    {
                                        bitmap.SetResolution(dpiX, dpiY);
                                        bitmap.Save(msFin, ImageFormat.Tiff);
                                        using (Image img = Image.FromStream(msFin))
                                        {                                            

                                            parameters.Param[0] = new EncoderParameter(Encoder.SaveFlag, (long)EncoderValue.MultiFrame);
                                            img.Save(msTiff, codec, parameters);

                                            bitmap.Dispose();
                                            img.Dispose();
                                            return msTiff.ToArray();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Runs after both returns and after a rethrow, forcing a collection and waiting
                // for pending finalizers before control leaves Crop.
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }



        }

        /// <summary>
        /// Works out the crop on a small analysis copy and applies it to the full-size page. The
        /// page is copied, fitted into 1000×1000, grayscaled, normalized with factor and
        /// thresholded with threshold. AutoCropRect then runs on that copy with its own default
        /// threshold of 128, not with the threshold passed here. The returned bitmap is new and
        /// belongs to the caller.
        /// </summary>
        private static Bitmap ResizeGrayNormalize(Image image
                                                                          , Double factor
                                                                          , Int32 threshold)
        {
            using (Bitmap original = new Bitmap(image))
            {
                // ResizeFit keeps the aspect ratio, so a 2480×3508 page becomes 706×1000 and one
                // analysis pixel stands for about 3.5 source pixels.
                Bitmap bitmap = Reziser.ResizeFit(original, 1000);
                bitmap = Processor.EffectNormalize(Effects.EffectGrayScale(bitmap), factor);
                bitmap = Processor.EffectThreshold(bitmap, threshold);

                // When no content rectangle is found, the page is kept whole.
                var rec = AutoCropRect(bitmap);
                if (rec == Rectangle.Empty)
                {
                    return new Bitmap(image);
                }
                // One ratio scales all four values, which relies on ResizeFit having kept the
                // aspect ratio. Example: ar = 2480 / 706 ≈ 3.513, so an analysis rectangle at X 50
                // with width 600 becomes X 175 and width 2107 once the int casts truncate.
                double ar = (double)image.Width / bitmap.Width;
                rec.X = (int)(ar * rec.X);
                rec.Y = (int)(ar * rec.Y);
                rec.Height = (int)(ar * rec.Height);
                rec.Width = (int)(ar * rec.Width);

                int newWidth = rec.Width;
                int newHeight = rec.Height;
                Bitmap newBitmap = new Bitmap(newWidth, newHeight);
                using (Graphics g = Graphics.FromImage(newBitmap))
                {
                    // newWidth equals rec.Width and newHeight equals rec.Height, so the centring
                    // terms are zero. The page is drawn shifted by (-rec.X, -rec.Y), which puts
                    // the rectangle's corner at the origin.
                    Point cornerToStartDrawingImage = new Point(
                            -(rec.X + (rec.Width - newWidth) / 2),
                            -(rec.Y + (rec.Height - newHeight) / 2));

                    // The white fill shows wherever the drawn page does not cover the new bitmap.
                    g.FillRectangle(Brushes.White, new Rectangle(new Point(0, 0), new Size(newWidth, newHeight)));
                    g.DrawImage(original, cornerToStartDrawingImage);

                    g.Dispose();
                    original.Dispose();
                    bitmap.Dispose();

                    return newBitmap;
                }
            }
        }
        /// <summary>
        /// Reads every pixel as 24bpp, with LockBits converting other formats, and sorts each pixel
        /// into one of six tone bands. It counts each band and keeps a low sample for four of them.
        /// It also returns the pixels as separate R, G and B planes in row order, without row
        /// padding.
        /// </summary>
        public static PixelsAndColors GetRgb(Bitmap bmp)
        {
            var p = new PixelsAndColors();
            // Lock the bitmap's bits.  

            BitmapData bmpData =
                         bmp.LockBits(new Rectangle(0, 0,
                         bmp.Width, bmp.Height),
                         ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);

            // Get the address of the first line.
            System.IntPtr ptr = bmpData.Scan0;

            // Declare an array to hold the bytes of the bitmap.
            int pixelLength = bmp.Width * bmp.Height;
            // Example: for a 5-pixel-wide row with a Stride of 16, the pixel data takes 15 bytes
            // and diff is 1 padding byte per row.
            int bytes = bmpData.Stride * bmp.Height;
            int diff = (bmpData.Stride) - (bmp.Width * 3);
            int pixels = 0;
            int strideCount = 1;


            byte[] arrayB = new byte[pixelLength];
            byte[] arrayG = new byte[pixelLength];
            byte[] arrayR = new byte[pixelLength];
            byte[] rgbValues = new byte[bytes];




            // Copy the RGB values into the array.
            Marshal.Copy(ptr, rgbValues, 0, bytes);

            // The bound leaves out the last row's padding, so counter + 2 stays inside rgbValues.
            for (int counter = 0; counter < rgbValues.Length - diff; counter += 3)
            {
                // When counter reaches the end of a row's pixel bytes, it jumps over the padding
                // to the start of the next row. With the 5-pixel, stride-16 example, counter 15
                // equals 16 × 1 − 1, so it moves to 16 and strideCount becomes 2.
                if (counter == (bmpData.Stride * strideCount) - diff)
                {
                    counter += diff;
                    strideCount++;

                }

                // 24bpp pixels are stored as B, G, R.
                arrayB[pixels] = rgbValues[counter];
                arrayG[pixels] = rgbValues[counter + 1];
                arrayR[pixels] = rgbValues[counter + 2];



                //Super Blanco
                if (arrayB[pixels] >= 201 && arrayG[pixels] >= 201 && arrayR[pixels] >= 201)
                {
                    // Every band tests all three channels: above 200, 151–200, 101–150, 51–100 and
                    // up to 50. A pixel whose channels fall in different bands, such as (30, 120,
                    // 220), matches none of them and is counted as Color.
                    p.TooWhite += 1;
                    // The stored triplet is replaced only when all three channels are below it at
                    // once. It therefore follows a darker pixel of the band, but not necessarily
                    // the lowest value of each channel.
                    if (arrayB[pixels] < p.TooWhiteByte[0] &&
                        arrayG[pixels] < p.TooWhiteByte[1] &&
                        arrayR[pixels] < p.TooWhiteByte[2])
                    {
                        p.TooWhiteByte[0] = arrayB[pixels];
                        p.TooWhiteByte[1] = arrayG[pixels];
                        p.TooWhiteByte[2] = arrayR[pixels];
                    }

                }//Blanco
                else if (arrayB[pixels] >= 151
                    && arrayG[pixels] >= 151
                    && arrayR[pixels] >= 151
                    && arrayB[pixels] <= 200
                    && arrayG[pixels] <= 200
                    && arrayR[pixels] <= 200)
                {
                    p.White += 1;
                    if (arrayB[pixels] < p.WhiteByte[0] &&
                        arrayG[pixels] < p.WhiteByte[1] &&
                        arrayR[pixels] < p.WhiteByte[2])
                    {
                        p.WhiteByte[0] = arrayB[pixels];
                        p.WhiteByte[1] = arrayG[pixels];
                        p.WhiteByte[2] = arrayR[pixels];
                    }

                }//Gris
                else if
                    (arrayB[pixels] >= 101
                    && arrayG[pixels] >= 101
                    && arrayR[pixels] >= 101
                    && arrayB[pixels] <= 150
                    && arrayG[pixels] <= 150
                    && arrayR[pixels] <= 150)
                {
                    // Grey is only counted; it has no sample triplet.
                    p.Grey += 1;
                }
                //Negro
                else if (arrayB[pixels] >= 51
                    && arrayG[pixels] >= 51
                    && arrayR[pixels] >= 51
                    && arrayB[pixels] <= 100
                    && arrayG[pixels] <= 100
                    && arrayR[pixels] <= 100)
                {
                    p.Black += 1;
                    if (arrayB[pixels] < p.BlackByte[0] &&
                                            arrayG[pixels] < p.BlackByte[1] &&
                                            arrayR[pixels] < p.BlackByte[2])
                    {
                        p.BlackByte[0] = arrayB[pixels];
                        p.BlackByte[1] = arrayG[pixels];
                        p.BlackByte[2] = arrayR[pixels];
                    }
                }//Super Negro
                else if (arrayB[pixels] <= 50
                    && arrayG[pixels] <= 50
                    && arrayR[pixels] <= 50)
                {
                    p.TooBlack += 1;
                    if (arrayB[pixels] < p.TooBlackByte[0] &&
                                            arrayG[pixels] < p.TooBlackByte[1] &&
                                            arrayR[pixels] < p.TooBlackByte[2])
                    {
                        p.TooBlackByte[0] = arrayB[pixels];
                        p.TooBlackByte[1] = arrayG[pixels];
                        p.TooBlackByte[2] = arrayR[pixels];
                    }
                }//Color
                else
                {
                    p.Color += 1;
                }

                // pixels advances once per pixel, so it indexes the planes in row-major order.
                pixels++;

            }
            // Unlock the bits.
            bmp.UnlockBits(bmpData);



            if (p.TooWhiteByte[0] == 0 && p.TooWhiteByte[1] == 0 && p.TooWhiteByte[2] == 0)
            {
                p.TooWhiteByte = new byte[3] { 255, 255, 255 };
            }
            if (p.WhiteByte[0] == 0 && p.WhiteByte[1] == 0 && p.WhiteByte[2] == 0)
            {
                p.WhiteByte = new byte[3] { 255, 255, 255 };
            }

            // Pixels are R, G and B.
            p.Pixels = new byte[3][]
                        {
                                arrayR,
                                arrayG,
                                arrayB,
                        };

            // Pixels[0] is the R plane, and AutoCropRect uses its length as the pixel count.
            return p;
        }

        /// <summary>
        /// Returns the bounding rectangle around all pixels that are different than the 
        /// reference color in the source bitmap
        /// </summary>
        /// <param name="bitmap">Bitmap to autocrop</param>
        /// <param name="threshold">How much does a pixel need to differ to be considered different? In 
        /// unit of absolute difference in R, G and B value</param>
        /// <returns>Bounding rectangle around all pixels that are different thant the reference color
        /// in the source bitmap</returns>
        private static unsafe Rectangle AutoCropRect(Bitmap bitmap, int threshold = 128)
        {

            // Any exception ends in the catch, which returns Rectangle.Empty, so the caller keeps
            // the whole page. The method scans rows from the top and from the bottom, then columns
            // from the left and from the right. Each scan looks for a run of consecutive lines
            // that differ enough from the background colour.
            try
            {
                // The tone counts from GetRgb set the background colour and the per-line limits
                // below.
                PixelsAndColors p = GetRgb(bitmap);

                // lock the bitmap to memory so we can really scan the image quickly
                BitmapData data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly, bitmap.PixelFormat);

                // supporting Bgr24, Bgra32 and Argb32 pixel formats only
                int pixelDepth;
                // In both accepted formats, byte 0 of a pixel is blue, byte 1 green and byte 2
                // red; pixelDepth is the step from one pixel to the next.
                if (bitmap.PixelFormat == PixelFormat.Format32bppArgb)
                    pixelDepth = 4;
                else if (bitmap.PixelFormat == PixelFormat.Format24bppRgb)
                    pixelDepth = 3;
                else
                {
                    bitmap.UnlockBits(data);
                    return Rectangle.Empty;
                }

                // x and y pixel location of the bounding rectangle around the pixels that differ 
                // from the reference color
                int top = bitmap.Height;
                // These start values are ones no scan can produce. If nothing differs, top stays
                // at Height and left at Width, and the checks after the scans treat that as no
                // content.
                int left = bitmap.Width;
                int right = 0;
                int bottom = 0;

                // The size of the largest of the four black and white bands, taken as the
                // background's share.
                var levelImage = new long[] { p.Black, p.TooBlack, p.White, p.TooWhite }.Max();



                // The percentage of pixels outside that band. Example: 600000 of 706000 pixels in
                // one band gives (106000 × 100) / 706000 ≈ 15.01.
                decimal maxRelation = ((decimal)(p.Pixels[0].Length - levelImage)) * 100 / p.Pixels[0].Length;
                // A row needs this many differing pixels, and a column needs relationHigh: 30% of
                // that percentage of the line length. For a 706×1000 copy at 15.01, 15.01 × 0.3 ×
                // 706 / 100 ≈ 31.8, so 32 pixels in a row, and ≈ 45.04, so 46 in a column.
                var relationWide = maxRelation * 0.3m * bitmap.Width / 100;
                var relationHigh = maxRelation * 0.3m * bitmap.Height / 100;


                // The number of consecutive qualifying columns or rows that make an edge: 0.5% of
                // the shorter side and 0.4% of the longer one, or 0.5% of both for a square. For
                // 706×1000 that is 3.53 columns, so 4, and 4.0 rows, so 4.
                decimal limitPix = bitmap.Width <= bitmap.Height ? 0.5m : 0.4m;//si el ancho es menor igual que el alto, hacer limitref =0.5 sino 0.4
                var limitRefWide = limitPix * bitmap.Width / 100;

                limitPix = bitmap.Height <= bitmap.Width ? 0.5m : 0.4m;//si el alto es menor igual quel ancho, hacer limitref = 0.5 sino 0.4
                var limitRefHigh = limitPix * bitmap.Height / 100;

                // TooWhite stands for white only if it outnumbers White and White is no larger
                // than Grey plus Color; otherwise White is used. pixLevelBlack picks between
                // TooBlack and Black the same way.
                long pixLevel = p.TooWhite > p.White && p.White <= (p.Grey + p.Color) ? p.TooWhite : p.White;
                long pixLevelBlack = p.TooBlack > p.Black && p.Black <= (p.Grey + p.Color) ? p.TooBlack : p.Black;

                // The background is either pure black or pure white, with black chosen on a tie,
                // and every pixel is then compared with it.
                Color levelRef = pixLevel <= pixLevelBlack ? Color.Black : Color.White;


                #region Detectar Zona Blanca TOP


                int referenceR = levelRef.R;
                int referenceG = levelRef.G;
                int referenceB = levelRef.B;

                int r;
                int g;
                int b;

                int stride = data.Stride;
                bool found = false;
                byte* scanner = (byte*)data.Scan0.ToPointer();
                int lineScan = 0;


                //totalvalorPix * (0-40%) / 100
                //Cuantos pixeles de la fila respecto al total de pixeles en una fila se analizarán según el tipo de tinta


                for (int y = 0; y < bitmap.Height; ++y)
                {
                    // Each row starts at Scan0 plus y strides, so row padding is never read as a
                    // pixel.
                    scanner = ((byte*)data.Scan0.ToPointer()) + (stride) * y;
                    int countInRow = 0;
                    for (int x = 0; x < bitmap.Width; ++x)
                    {
                        r = scanner[2] - referenceR;
                        g = scanner[1] - referenceG;
                        b = scanner[0] - referenceB;

                        // A pixel counts as content when any channel differs from the background
                        // by more than threshold. With the default of 128 and a white background,
                        // that means a channel below 127.
                        if (r > threshold || r < -threshold ||
                            g > threshold || g < -threshold ||
                            b > threshold || b < -threshold)
                        {
                            // top takes every row that holds any differing pixel, even one that
                            // never reaches relationWide. After the loop it is therefore below
                            // Height whenever the copy has at least one such pixel.
                            top = y;
                            countInRow++;

                            // Once the row qualifies, the loop stops instead of reading the rest
                            // of it.
                            if (countInRow >= relationWide)//Si se llega al limite se detiene
                            {
                                found = true;
                                break;
                            }
                        }

                        scanner += pixelDepth;
                    }

                    if (found)
                    {
                        // lineScan counts consecutive qualifying rows; a row that fails resets it
                        // to zero.
                        lineScan++;

                        if (lineScan >= limitRefHigh)
                        {
                            // Moves top back to the first row of the run. Example: rows 120 to 123
                            // qualify with limitRefHigh 4, so at y 123 lineScan is 4 and top
                            // becomes 120.
                            top = top - lineScan + 1;

                            if (top < 0)
                            {
                                top = 0;
                            }

                            break;
                        }
                        else
                        {
                            // found is cleared so the next row is judged on its own.
                            found = false;
                        }
                    }
                    else
                    {
                        lineScan = 0;
                    }
                }

                //Si llega hasta el final no existen planos blancos
                if (top == bitmap.Height)
                {
                    // Every return path unlocks the bits first, because the bitmap would stay
                    // locked otherwise. This path is reached when no row held a differing pixel.
                    bitmap.UnlockBits(data);
                    return Rectangle.Empty;
                }

                #endregion


                #region Detectar Zona Blanca Bottom


                // The bottom scan mirrors the top scan, moving from the last row upward.
                found = false;

                int lineScanBottom = 0;

                //Desplazar desde la parte inferior hacia arriba
                for (int y = bitmap.Height - 1; y >= 0; y--)
                {
                    scanner = ((byte*)data.Scan0.ToPointer()) + (stride) * y;
                    int countInRow = 0;
                    for (int x = 0; x < bitmap.Width; ++x)
                    {
                        r = scanner[2] - referenceR;
                        g = scanner[1] - referenceG;
                        b = scanner[0] - referenceB;

                        if (r > threshold || r < -threshold ||
                            g > threshold || g < -threshold ||
                            b > threshold || b < -threshold)
                        {
                            bottom = y;
                            countInRow++;

                            if (countInRow >= relationWide)//si se llega al limite se detiene
                            {
                                found = true;
                                break;
                            }

                        }

                        scanner += pixelDepth;
                    }

                    if (found)
                    {
                        lineScanBottom++;

                        if (lineScanBottom >= limitRefHigh)
                        {
                            // Moves bottom down to the last row of the run. Rows 900 down to 897
                            // qualifying with a run of 4 give 897 + 4 − 1 = 900.
                            bottom = bottom + lineScanBottom - 1;

                            if (bottom > bitmap.Height)
                            {

                                bottom = bitmap.Height;
                            }

                            break;
                        }
                        else
                        {
                            found = false;
                        }
                    }
                    else
                    {
                        lineScanBottom = 0;

                    }

                    // Reaching top without finding a run sets bottom to that row, and the check
                    // below then returns Empty.
                    if (y <= top)
                    {
                        bottom = y;
                        break;
                    }
                }

                //Si llega hasta el principio no existen planos blancos
                if (top >= bottom)
                {
                    bitmap.UnlockBits(data);
                    return Rectangle.Empty;
                }

                #endregion


                #region Detectar Zona Blanca LEFT


                found = false;
                int columnScan = 0;

                // Columns are scanned only between top and bottom inclusive, with relationHigh
                // pixels needed per column and limitRefWide consecutive columns needed for an
                // edge.
                for (int x = 0; x < bitmap.Width; ++x)
                {


                    scanner = ((byte*)data.Scan0.ToPointer()) + (stride) * top;
                    int countInColumn = 0;


                    for (int y = top; y <= bottom; ++y)
                    {
                        // Column x sits x × pixelDepth bytes into the row.
                        r = scanner[(x * pixelDepth) + 2] - referenceR;
                        g = scanner[(x * pixelDepth) + 1] - referenceG;
                        b = scanner[(x * pixelDepth)] - referenceB;

                        if (r > threshold || r < -threshold ||
                            g > threshold || g < -threshold ||
                            b > threshold || b < -threshold)
                        {
                            left = x;
                            countInColumn++;

                            if (countInColumn >= relationHigh)
                            {
                                found = true;
                                break;
                            }
                        }

                        // Adding one stride moves the pointer to the same column in the next row.
                        scanner += stride;
                    }

                    if (found)
                    {
                        columnScan++;

                        if (columnScan >= limitRefWide)
                        {
                            // Moves left back to the first column of the run, in the same way as
                            // top.
                            left = left - columnScan + 1;

                            if (left < 0)
                            {
                                left = 0;
                            }
                            break;
                        }
                        else
                        {
                            found = false;
                        }


                    }
                    else
                    {
                        columnScan = 0;
                    }
                }

                //Si llega hasta el final no existen planos blancos
                if (left == bitmap.Width)
                {
                    bitmap.UnlockBits(data);
                    return Rectangle.Empty;
                }

                #endregion

                #region Detectar Zona Blanca RIGHT

                found = false;
                int columnScanRight = 0;

                // Mirrors the left scan, starting from the last column and stopping at left.
                for (int x = bitmap.Width - 1; x >= 0; --x)
                {

                    scanner = ((byte*)data.Scan0.ToPointer()) + (stride) * top;
                    int countInColumn = 0;


                    for (int y = top; y <= bottom; ++y)
                    {
                        r = scanner[(x * pixelDepth) + 2] - referenceR;
                        g = scanner[(x * pixelDepth) + 1] - referenceG;
                        b = scanner[(x * pixelDepth)] - referenceB;

                        if (r > threshold || r < -threshold ||
                            g > threshold || g < -threshold ||
                            b > threshold || b < -threshold)
                        {
                            right = x;
                            countInColumn++;

                            if (countInColumn >= relationHigh)
                            {
                                found = true;
                                break;
                            }
                        }

                        scanner += stride;
                    }

                    if (found)
                    {
                        columnScanRight++;

                        if (columnScanRight >= limitRefWide)
                        {
                            // Moves right out to the last column of the run, in the same way as
                            // bottom.
                            right = right + columnScanRight - 1;

                            if (right > bitmap.Width)
                            {
                                right = bitmap.Width;
                            }
                            break;
                        }
                        else
                        {
                            found = false;
                        }

                    }
                    else
                    {
                        columnScanRight = 0;
                    }

                    // Meeting left without finding a run makes right equal to left, which the
                    // check below turns into Empty.
                    if (x <= left)
                    {
                        right = x;
                        break;
                    }
                }

                //Si llega hasta el principio no existen planos blancos
                if (left >= right)
                {
                    bitmap.UnlockBits(data);
                    return Rectangle.Empty;
                }

                #endregion

                bitmap.UnlockBits(data);


                // The edges are inclusive, hence the + 1. Left 120 and right 600 give a width of
                // 481.
                return new Rectangle(left, top, (right - left) + 1, (bottom - top) + 1);

            }
            catch
            {

                return Rectangle.Empty;
            }

        }
    }


    /// <summary>
    /// Tone statistics filled by GetRgb: a count for each band and, for four of the bands, a B, G,
    /// R sample triplet.
    /// </summary>
    public class PixelsAndColors
    {
        /// <summary>
        /// Three planes in R, G, B order, each holding one byte per pixel in row order.
        /// </summary>
        public byte[][] Pixels { get; set; }

        public Int64 TooWhite { get; set; }
        /// <summary>
        /// Each triplet starts at its band's upper limit and is stored as B, G, R.
        /// </summary>
        public Byte[] TooWhiteByte = new byte[3] { 255, 255, 255 };
          
        public Int64 White { get; set; }
        public Byte[] WhiteByte = new byte[3] { 200, 200, 200 };

        /// <summary>
        /// Pixels whose channels fall in different bands are counted here, not only coloured ones.
        /// </summary>
        public Int64 Color { get; set; }

        public Int64 Grey { get; set; }

        public Int64 Black { get; set; }
        public Byte[] BlackByte = new byte[3] { 100, 100, 100 };

        public Int64 TooBlack { get; set; }
        public Byte[] TooBlackByte = new byte[3] { 50, 50, 50 };


    }
}
