using System;
using System.Security.Cryptography;
using Cifrado;

namespace SyviRix.Criptografia
{
    public class RSA_DER
    {
        public byte[] Encrypt(byte[] input, string privateKey)
        {
            SubjectPublicKeyInfo subjectPublicKeyInfo = new SubjectPublicKeyInfo(Convert.FromBase64String(privateKey));
            var publicKey = subjectPublicKeyInfo.GetPublicKey();
            RSACryptoServiceProvider rSACryptoServiceProvider = new RSACryptoServiceProvider();
            RSAParameters rSA = new RSAParameters {
                Modulus = publicKey.Item1,
                Exponent = publicKey.Item2
            };

            rSACryptoServiceProvider.ImportParameters(rSA);

            return rSACryptoServiceProvider.Encrypt(input, false);

        }
    }
}
