using System;
using System.Drawing.Imaging;
using System.IO;
using Syvirix.TratamientoImagen.Methods;

namespace Example
{
    /// <summary>
    /// Example.exe image [seed text]: writes image.tif, the page with its margins cut, and
    /// image.thumb.png, a thumbnail 200 pixels high; with a seed and a text, it also encrypts the
    /// text with the seed and decrypts it again.
    /// </summary>
    internal class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 1 && args.Length != 3)
            {
                Console.Error.WriteLine("usage: Example.exe image [seed text]");
                return 2;
            }

            string image = args[0];
            File.WriteAllBytes(image + ".tif", Cropping.AutoCrop(image, 1.0, 128));
            Console.WriteLine("cropped: " + image + ".tif");
            Reziser.GetThumbnail(image, 200).Save(image + ".thumb.png", ImageFormat.Png);
            Console.WriteLine("thumbnail: " + image + ".thumb.png");

            if (args.Length == 3)
            {
                var cifrado = new SyviRix.Criptografia.Cifrado();
                string cifrada = cifrado.CifraCadena(args[1], args[2], out bool ok);
                Console.WriteLine("encrypted: " + cifrada);
                Console.WriteLine("decrypted: " + cifrado.DescifraCadena(args[1], cifrada, out ok));
            }
            return 0;
        }
    }
}
