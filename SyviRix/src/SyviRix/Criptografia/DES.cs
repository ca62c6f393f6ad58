/*
 * DES encryption and decryption with the key and IV taken from ASCII strings. Failures come back
 * as a null result with the message in the ref Error string, and each call builds its own
 * provider.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace SyviRix.Criptografia
{
    public class DES
    {
        [Obsolete]
        public byte[] Encrypt(byte[] Input, string KeyPublic, string KeyPair, ref string Error)
        {
            try
            {
                DESCryptoServiceProvider DES = new DESCryptoServiceProvider();
                // DES needs an 8-byte key and an 8-byte IV, so both strings must be exactly 8
                // ASCII characters or the setter throws.
                DES.Key = Encoding.ASCII.GetBytes(KeyPublic);
                DES.IV = Encoding.ASCII.GetBytes(KeyPair);
                ICryptoTransform desencrypt = DES.CreateEncryptor();
                // Error is cleared before the transform runs, so if TransformFinalBlock fails, the
                // catch still overwrites it.
                Error = string.Empty;
                return desencrypt.TransformFinalBlock(Input, 0, Input.Length);
            }
            catch (Exception Ex)
            {
                Error = Ex.Message;
                return null;
            }
        }

        public byte[] Decrypt(byte[] Input, string KeyPublic, string KeyPair, ref string Error)
        {
            try
            {
                DESCryptoServiceProvider DES = new DESCryptoServiceProvider();
                DES.Key = Encoding.ASCII.GetBytes(KeyPublic);
                DES.IV = Encoding.ASCII.GetBytes(KeyPair);
                ICryptoTransform desdecrypt = DES.CreateDecryptor();
                Error = string.Empty;
                return desdecrypt.TransformFinalBlock(Input, 0, Input.Length);
            }
            catch (Exception Ex)
            {
                Error = Ex.Message;
                return null;
            }
        }
    }
}
