/*
 * Encrypts bytes with PKCS#1 v1.5 under an RSA public key given as Base64 DER
 * SubjectPublicKeyInfo, using the Cifrado parser for the modulus and exponent. Nothing is caught,
 * so bad Base64, bad DER or oversized input throws to the caller.
 */
using System;
using System.Security.Cryptography;
using Cifrado;

namespace SyviRix.Criptografia
{
    public class RSA_DER
    {
        public byte[] Encrypt(byte[] input, string publicKey)
        {
            SubjectPublicKeyInfo subjectPublicKeyInfo = new SubjectPublicKeyInfo(Convert.FromBase64String(publicKey));
            var modulusAndExponent = subjectPublicKeyInfo.GetPublicKey();
            RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider();
            RSAParameters rsaParameters = new RSAParameters {
                Modulus = modulusAndExponent.Item1,
                Exponent = modulusAndExponent.Item2
            };

            rsaProvider.ImportParameters(rsaParameters);

            return rsaProvider.Encrypt(input, false);

        }
    }
}
