using System;
using System.Drawing;
using System.Linq;


namespace Syvirix.TratamientoImagen.Methods
{
    internal class Processor
    {
        /// <summary>
        /// Stretches the grey levels so the darkest becomes 0 and the lightest 255, then multiplies
        /// every level by factor, clipped to 0..255. Factor 1.0 gives the plain stretch; above 1 it
        /// lightens, pushing the greyish paper of a scan to white before the threshold, and below 1
        /// it darkens. An image of one level only is returned as a grey copy.
        /// </summary>
        public static Bitmap EffectNormalize(Bitmap bitmap, Double factor)
        {
            byte[] levels = Utils.GetGreyLevels(bitmap);
            int min = levels.Min();
            int max = levels.Max();

            if (max > min)
            {
                for (int i = 0; i < levels.Length; i++)
                {
                    levels[i] = (byte)Math.Min(255.0, Math.Max(0.0, (levels[i] - min) * 255.0 * factor / (max - min)));
                }
            }

            return Utils.FromGreyLevels(bitmap.Width, bitmap.Height, levels);
        }

        /// <summary>
        /// A Format24bppRgb copy in which each pixel whose grey level is below threshold is black
        /// and every other pixel is white.
        /// </summary>
        public static Bitmap EffectThreshold(Bitmap bitmap, Int32 threshold)
        {
            byte[] levels = Utils.GetGreyLevels(bitmap);

            for (int i = 0; i < levels.Length; i++)
            {
                levels[i] = levels[i] < threshold ? (byte)0 : (byte)255;
            }

            return Utils.FromGreyLevels(bitmap.Width, bitmap.Height, levels);
        }
    }
}
