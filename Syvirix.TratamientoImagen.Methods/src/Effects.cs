using System.Drawing;


namespace Syvirix.TratamientoImagen.Methods
{
    internal class Effects
    {
        /// <summary>
        /// A grey Format24bppRgb copy; the source bitmap is left as it is.
        /// </summary>
        public static Bitmap EffectGrayScale(Bitmap bitmap)
        {
            return Utils.FromGreyLevels(bitmap.Width, bitmap.Height, Utils.GetGreyLevels(bitmap));
        }
    }
}
