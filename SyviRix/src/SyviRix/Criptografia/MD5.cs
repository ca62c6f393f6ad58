/*
 * Hashes a string's ASCII bytes with MD5 and returns 32 uppercase hex characters. It returns an
 * empty string whenever anything throws, for example on null input.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace SyviRix.Criptografia
{
    public class MD5
    {
        private static byte[] convertStringToByteArray(string s)
        {
            var encoding = new ASCIIEncoding();
            // ASCIIEncoding replaces characters outside 0–127 with '?', so strings that differ
            // only in those characters hash the same.
            return encoding.GetBytes(s);
        }

        [Obsolete]
        public string Encrypt(string pwd)
        {
            try
            {
                var md5 = new MD5CryptoServiceProvider();
                var bHash = md5.ComputeHash(convertStringToByteArray(pwd));
                pwd = BitConverter.ToString(bHash).Replace("-", "");
                return pwd;
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
