/*
 * Hashes a string's ASCII bytes with SHA-512 and returns the 64-byte digest as an 88-character
 * Base64 string. It returns an empty string when hashing throws, as on null input.
 * AES.GenerateKeys and Cifrado.GetKeys slice this string into keys.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace SyviRix.Criptografia
{
    public class SHA2
    {
        private static byte[] convertStringToByteArray(string s)
        {
            var encoding = new ASCIIEncoding();
            return encoding.GetBytes(s);
        }

        public string Encrypt(string pwd)
        {
            try
            {
                using (SHA512 sha = SHA512.Create())
                {
                    return Convert.ToBase64String(sha.ComputeHash(convertStringToByteArray(pwd)));
                }
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
