/*
 * RSA helpers that take keys in .NET XML form. Encrypt signs a SHA-1 hash, Decrypt unwraps a Sign
 * envelope and then decrypts, and Encrypt2/Decrypt2 check their inputs and the key size before
 * PKCS#1 v1.5 encryption or decryption. Every method catches exceptions, writes the message to the
 * ref error string and returns null.
 */
using System;
using System.Security.Cryptography;

namespace SyviRix.Criptografia
{
    public class RSA
    {
        /// <summary>
        /// False selects PKCS#1 v1.5 padding, both for Encrypt2/Decrypt2 and for the limit
        /// GetMaxDataLength computes.
        /// </summary>
        private bool optimalAsymmetricEncryptionPadding = false;
        /// <summary>
        /// Sets only the provider's initial key size, since FromXmlString then replaces that key.
        /// </summary>
        private int dwKeySize = 1024;

        [Obsolete]
        public byte[] Encrypt(byte[] Input, string PrivateKey, ref string Error)
        {
            try
            {
                RSACryptoServiceProvider RSA = new RSACryptoServiceProvider();
                RSA.FromXmlString(PrivateKey);
                // Returns a signature over the SHA-1 hash of Input, which requires the XML to
                // include private parameters. Error is left untouched on success.
                return RSA.SignData(Input, new SHA1CryptoServiceProvider());
            }
            catch (Exception Ex)
            {
                Error = Ex.Message;
                return null;
            }
        }

        public byte[] Decrypt(byte[] Input, string PublicKey, ref string Error)
        {
            try
            {
                string lstrMensaje = null;
                Sign lclsSign = new Sign();
                // Input that isn't a Sign envelope comes back from unSignData unchanged.
                Input = lclsSign.unSignData(Input, ref lstrMensaje);

                RSACryptoServiceProvider RSA = new RSACryptoServiceProvider();
                RSA.FromXmlString(PublicKey);
                Error = string.Empty;
                // Decryption needs the private parameters, so the XML must include them whatever
                // the argument is called. Passing false selects PKCS#1 v1.5.
                return RSA.Decrypt(Input, false);
            }
            catch (Exception Ex)
            {
                Error = Ex.Message;
                return null;
            }
        }

        public byte[] Encrypt2(byte[] input, string publicKey, ref string error)
        {
            try
            {
                if (input == null || input.Length <= 0)
                {
                    throw new ArgumentException("Parámetro nulo o vacío", "input");
                }

                if (string.IsNullOrEmpty(publicKey))
                {
                    throw new ArgumentException("Parámetro nulo o vacío", "publicKey");
                }

                using (var rsaProvider = new RSACryptoServiceProvider(dwKeySize))
                {
                    rsaProvider.FromXmlString(publicKey);

                    // The limit uses the key size loaded from the XML, not dwKeySize.
                    int maxDataLength = GetMaxDataLength(rsaProvider.KeySize);
                    if (input.Length > maxDataLength)
                    {
                        throw new ArgumentException(string.Format("Longitud máxima para el parámetro es: {0}", maxDataLength), "input");
                    }

                    if (!IsKeySizeValid(rsaProvider.KeySize))
                    {
                        throw new ArgumentException("El tamaño de la clave no es válido", "KeySize");
                    }

                    return rsaProvider.Encrypt(input, optimalAsymmetricEncryptionPadding);
                }
            }
            catch (Exception Ex)
            {
                error = Ex.Message;
                return null;
            }
        }

        public byte[] Decrypt2(byte[] input, string privateKey, ref string error)
        {
            try
            {
                if (input == null || input.Length <= 0)
                {
                    throw new ArgumentException("Parámetro nulo o vacío", "input");
                }

                if (string.IsNullOrEmpty(privateKey))
                {
                    throw new ArgumentException("Parámetro nulo o vacío", "publicKey");
                }

                using (var rsaProvider = new RSACryptoServiceProvider(dwKeySize))
                {
                    rsaProvider.FromXmlString(privateKey);

                    if (!IsKeySizeValid(rsaProvider.KeySize))
                    {
                        throw new ArgumentException("El tamaño de la clave no es válido", "KeySize");
                    }

                    return rsaProvider.Decrypt(input, optimalAsymmetricEncryptionPadding);
                }
            }
            catch (Exception Ex)
            {
                error = Ex.Message;
                return null;
            }
        }

        private int GetMaxDataLength(int keySize)
        {
            if (optimalAsymmetricEncryptionPadding)
            {
                // With OAEP, a 1024-bit key gives (1024 - 384) / 8 + 7 = 87 bytes.
                return ((keySize - 384) / 8) + 7;
            }

            // Without OAEP this equals keySize/8 minus 11. For a 1024-bit key, (1024 - 384) / 8 +
            // 37 = 117 bytes.
            return ((keySize - 384) / 8) + 37;
        }

        private bool IsKeySizeValid(int keySize)
        {
            // Accepts 384 to 16384 bits in steps of 8: 1024 and 2048 pass, 1020 fails.
            return keySize >= 384 &&
                    keySize <= 16384 &&
                    keySize % 8 == 0;
        }
    }
}
