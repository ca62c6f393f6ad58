/*
 * String and URL encryption helpers. They derive an AES key and IV from a seed, then convert
 * between UTF-8 text, AES ciphertext and Base64. Each public method returns either the result or
 * AES's error message, and success says which one it is, so callers must check success before
 * using the string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SyviRix.Criptografia
{
    public class Cifrado
    {
        #region utils

        /// <summary>
        /// generacion de llaves con seed unico como base
        /// </summary>
        public List<string> GetKeys(string seed)
        {
            // Takes the Base64 SHA-512 of the seed, which is 88 characters. Characters 16–47 give
            // a 32-character key and characters 0–15 a 16-character IV. The list holds the key
            // first and the IV last, and callers read them with First() and Last().
            var sha2 = new SHA2().Encrypt(seed);
            // keyPublic
            var keyPublic = sha2.Substring(16, 32);
            // keyPair
            var keyPair = sha2.Substring(0, 16);

            return new List<string>() {
                keyPublic,
                keyPair
            };
        }


        #endregion

        #region url

        #region cifra

        public string CifradoURL(string seed, string inputURL, out bool success)
        {
            success = false;

            var keys = GetKeys(seed);
            string lstrMensaje = string.Empty;

            // en byte
            // valor a cifrar
            Byte[] lbytInput = System.Text.Encoding.UTF8.GetBytes(inputURL);

            var lbytCifrado = (new AES()).Encrypt(lbytInput, keys.First(), keys.Last(), ref lstrMensaje);

            // AES reports failure only through lstrMensaje, so a non-empty message means
            // lbytCifrado is null.
            if (!string.IsNullOrEmpty(lstrMensaje))
            {
                return lstrMensaje;
            }

            // en base 64 o string
            var cifradoURL = Convert.ToBase64String(lbytCifrado);
            success = true;

            return cifradoURL;
        }

        #endregion

        #region descifrado

        public string DescifradoURL(string seed, string inputURL, out bool success)
        {
            success = false;

            var lstrMensaje = string.Empty;
            var keys = GetKeys(seed);
            // Spaces are turned back into '+', which is how a Base64 '+' looks after URL form
            // decoding. FromBase64String still throws FormatException on other malformed input,
            // and that exception is not caught here.
            inputURL = inputURL.Replace(" ", "+");

            Byte[] lbytInput = Convert.FromBase64String(inputURL);

            // Decrypt also strips a Sign envelope if one wraps the ciphertext.
            var lbytDecifrado = (new AES()).Decrypt(lbytInput, keys.First(), keys.Last(), ref lstrMensaje);

            if (!string.IsNullOrEmpty(lstrMensaje))
            {
                return lstrMensaje;
            }

            var decifradoURL = System.Text.Encoding.UTF8.GetString(lbytDecifrado);
            success = true;

            return decifradoURL;
        }
        #endregion

        #endregion

        #region string

        #region cifrado

        public string CifraCadena(string seed, string inputstring, out bool success)
        {
            success = false;

            var keys = GetKeys(seed);
            string lstrMensaje = string.Empty;
            Byte[] lbytInput = System.Text.Encoding.UTF8.GetBytes(inputstring);

            var lbytCifrado = (new AES()).Encrypt(lbytInput, keys.First(), keys.Last(), ref lstrMensaje);

            if (!string.IsNullOrEmpty(lstrMensaje))
            {
                return lstrMensaje;
            }

            var strcifrado = Convert.ToBase64String(lbytCifrado);
            success = true;
            return strcifrado;
        }
        #endregion

        #region descifrado

        public string DescifraCadena(string seed, string inputstring, out bool success)
        {
            success = false;

            var keys = GetKeys(seed);
            string lstrMensaje = string.Empty;
            // Unlike DescifradoURL, this does no space replacement, so the input must be exact
            // Base64.
            Byte[] lbytInput = Convert.FromBase64String(inputstring);
            var lbytDecifrado = (new AES()).Decrypt(lbytInput, keys.First(), keys.Last(), ref lstrMensaje);

            if (!string.IsNullOrEmpty(lstrMensaje))
            {
                return lstrMensaje;
            }

            var strdecifrado = System.Text.Encoding.UTF8.GetString(lbytDecifrado);
            success = true;
            return strdecifrado;
        }
        #endregion

        #endregion

    }
}
