/*
 * AES encryption and decryption with the key and IV passed as ASCII strings, plus a way to derive
 * a key/IV pair from a client name through SHA2. Failures are caught, and the caller gets a null
 * result with the message in the ref Error string.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace SyviRix.Criptografia
{
    public class AES
    {
        public byte[] Encrypt(byte[] Input, string KeyPublic, string KeyPair, ref string Error)
        {
            try
            {
                using (AesCryptoServiceProvider AES = new AesCryptoServiceProvider())
                {
                    // The ASCII bytes are used directly, so the IV string must be 16 characters
                    // and the key 16, 24 or 32. Any other size throws and lands in the catch.
                    AES.IV = Encoding.ASCII.GetBytes(KeyPair);
                    AES.Key = Encoding.ASCII.GetBytes(KeyPublic);
                    ICryptoTransform aesencrypt = AES.CreateEncryptor();
                    return aesencrypt.TransformFinalBlock(Input, 0, Input.Length);
                }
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
                using (AesCryptoServiceProvider AES = new AesCryptoServiceProvider())
                {
                    string lstrMensaje = null;
                    Sign lclsSign = new Sign();
                    // An envelope made by Sign.SignData is unwrapped first; any other input passes
                    // through unchanged.
                    Input = lclsSign.unSignData(Input, ref lstrMensaje);
                    AES.IV = Encoding.ASCII.GetBytes(KeyPair);
                    AES.Key = Encoding.ASCII.GetBytes(KeyPublic);
                    ICryptoTransform aesdecrypt = AES.CreateDecryptor();
                    return aesdecrypt.TransformFinalBlock(Input, 0, Input.Length);
                }
            }
            catch (Exception Ex)
            {
                Error = Ex.Message;
                return null;
            }
        }

        public Keys GenerateKeys(string client)
        {
            // SHA2.Encrypt returns an 88-character Base64 string. Characters 0–31 become the
            // 32-byte key and characters 32–47 the 16-byte IV. A null client throws outside any
            // catch.
            string sha2 = (new SHA2()).Encrypt(client.ToUpper() + "SYVIRIX" + client.ToLower());
            return new Keys(sha2.Substring(0, 32), sha2.Substring(32, 16));
        }
    }
}
