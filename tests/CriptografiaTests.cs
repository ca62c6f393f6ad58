/*
 * Exercises the cryptography classes end to end against fixed keys and inputs: string and byte
 * ciphers, hashes, RSA with XML, DER and certificate keys, and the envelope Sign wraps around
 * data. Most tests round-trip data through an encrypt call and back. Several also pass the
 * ciphertext through Envelope first, to show that the decrypt methods unwrap it before decrypting.
 * Every RSA test uses one key pair, given as private XML, as a DER public key and inside a
 * certificate, so a value made with one form is checked with another. The last test changes
 * machine-wide state: a registry value under HKLM and a CSP key container.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Microsoft.Win32;
using SyviRix.Criptografia;
using Xunit;

namespace Tests
{
    public class CriptografiaTests
    {
        // A 1024-bit RSA key: its private half as XML, its public half as a DER SubjectPublicKeyInfo
        // and in a self-signed certificate, and a certificate whose key is EC.
        private const string PrivateKeyXml =
            "<RSAKeyValue><Modulus>7vk+v//AUpKBylsvbyOonaGGRoGoGsJDNFv5lUo/KUJXAgeSWvESfp6N5OWNGAy5eMk+Gyn9rizKG1"
            + "hSUlLCYFrOyFEt9+3b/IA5zGDSVhr7BVHCZuVxqRS6xtIJmEygYsATCiyZh5ckl898vD9t3vjDip7LepOwBxmKVPXrZoE=</Modu"
            + "lus><Exponent>AQAB</Exponent><P>//Ep1yjcrKBXLaxu45fAqsktjhutINEazmJPVU2vGxxN468K8o+oak359Up3f/A/rpmQ"
            + "W/o6wb+Sj0hINWxgww==</P><Q>7wcZGXAblaqulBB20F6v603Q/bM1dp2KxyR79IgOtmm1faLqdoIk1Ikt2hSDOhnsPq+fSOefL"
            + "h18ovrlG4Xnaw==</Q><DP>6Hidn2/fGPE+nh68Tf89oiK/PQ/IbkFgTsue8YVxInfQC5mnoPB5ca1H99PevRd0UFvtco3Tpr4iG"
            + "gD2jYfWTw==</DP><DQ>mDd19WweNO6P5HyjnUhfUUKp75YbWuEyymTihzPJ4sJosIx6MWPpnmuJhpJ/ixWNC9J9ZkkSZqSihYuv"
            + "MRrR5w==</DQ><InverseQ>FOPAQ9HgPPxe7BKO7m0bXKWp7f0eByHVPreLdNskKaPUk2mE0MajzTMGqbnSpYn+VkllxaiPcZnEb"
            + "tfL13rhxg==</InverseQ><D>Pudm6B1HH7Um6wAzrTqisNOKx9ZrTJfkHs0zFmQT2iV3R7Z8hOm+J4xO53ixOipnS+8VJQtZllZ"
            + "94NLP4JGeTkJulm9E6UPdBcZAlGvd+j2P1GSY5DOwwWPjaAuDMriCyaXkhzWs7ZU+1QOC0aTuCHw1+eqc38cfylebuEjJtn0=</D"
            + "></RSAKeyValue>";
        private const string PublicKeyDer =
            "MIGfMA0GCSqGSIb3DQEBAQUAA4GNADCBiQKBgQDu+T6//8BSkoHKWy9vI6idoYZGgagawkM0W/mVSj8pQlcCB5Ja8RJ+no3k5Y0Y"
            + "DLl4yT4bKf2uLMobWFJSUsJgWs7IUS337dv8gDnMYNJWGvsFUcJm5XGpFLrG0gmYTKBiwBMKLJmHlySXz3y8P23e+MOKnst6k7AH"
            + "GYpU9etmgQIDAQAB";
        private const string RsaCertificate =
            "MIIBjTCB96ADAgECAgEBMA0GCSqGSIb3DQEBCwUAMAwxCjAIBgNVBAMMAXQwIBcNMjYwMTAxMDAwMDAwWhgPMjEyNjAxMDEwMDAw"
            + "MDBaMAwxCjAIBgNVBAMMAXQwgZ8wDQYJKoZIhvcNAQEBBQADgY0AMIGJAoGBAO75Pr//wFKSgcpbL28jqJ2hhkaBqBrCQzRb+ZVK"
            + "PylCVwIHklrxEn6ejeTljRgMuXjJPhsp/a4syhtYUlJSwmBazshRLfft2/yAOcxg0lYa+wVRwmblcakUusbSCZhMoGLAEwosmYeX"
            + "JJfPfLw/bd74w4qey3qTsAcZilT162aBAgMBAAEwDQYJKoZIhvcNAQELBQADgYEAaIEFAEv3RUS8AAluS3un+AIxh9wXZ9ZSUAxU"
            + "0qLHKrhrd+MGm/xC4GRthR81UTK8GbSHNuyWr8ESIgAsP3BPLCugX/FausvXc1RFy4s7x6xY4w8NIi3Lulx3T5MaTUF1gf5pAGY3"
            + "+9JMOXnG1hNHFpH7CnfZqO+xKY6Iaw+gizg=";
        private const string Modulus =
            "7vk+v//AUpKBylsvbyOonaGGRoGoGsJDNFv5lUo/KUJXAgeSWvESfp6N5OWNGAy5eMk+Gyn9rizKG1hSUlLCYFrOyFEt9+3b/IA5"
            + "zGDSVhr7BVHCZuVxqRS6xtIJmEygYsATCiyZh5ckl898vD9t3vjDip7LepOwBxmKVPXrZoE=";
        private const string EcCertificate =
            "MIIBBzCBraADAgECAgEBMAoGCCqGSM49BAMCMAwxCjAIBgNVBAMMAXQwIBcNMjYwMTAxMDAwMDAwWhgPMjEyNjAxMDEwMDAwMDBa"
            + "MAwxCjAIBgNVBAMMAXQwWTATBgcqhkjOPQIBBggqhkjOPQMBBwNCAATDQGbP03ZOTyfo7WD11XKUPbj665ZSAcJVERnYarzhToEc"
            + "uZ64CODfJQ0CaY/nPeOgy8knPdzrxRbTlSWHLfuzMAoGCCqGSM49BAMCA0kAMEYCIQDVmeTM3tk1Rd2pYUeUl/w4XamS83Lfrcou"
            + "/ArJ3c05MQIhALeHFWWViqkPtxVq3ly3xP6HjWYsbCwFhm58OwirVe6j";

        /// <summary>
        /// The same UTF-8 plaintext is used by every byte-level test, so a failed equality points
        /// at the cipher rather than the input.
        /// </summary>
        private static readonly byte[] Data = Encoding.UTF8.GetBytes("Datos de la sucursal");

        /// <summary>
        /// Loads the private XML and exports it again with false, which keeps only Modulus and
        /// Exponent, so the public key always matches PrivateKeyXml.
        /// </summary>
        private static string PublicKeyXml()
        {
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(PrivateKeyXml);
                return rsa.ToXmlString(false);
            }
        }

        /// <summary>
        /// Wraps bytes in the Sign envelope with fixed origin and destination names; the error text
        /// is dropped, so a failed wrap surfaces only as a later assertion failure.
        /// </summary>
        private static byte[] Envelope(byte[] input)
        {
            string error = null;
            return new Sign().SignData(input, "central", "sucursal", "", "", true, ref error);
        }

        [Fact]
        public void CifraCadenaThenDescifraCadenaGivesTheTextBack()
        {
            var cifrado = new SyviRix.Criptografia.Cifrado();
            string cifrada = cifrado.CifraCadena("semilla", "Hola, señor", out bool ok);
            Assert.True(ok);
            // AES-256-CBC, key = chars 16..47 and IV = chars 0..15 of Base64(SHA-512("semilla")).
            Assert.Equal("SQTvJvSq0A/Mm92B7gZcxw==", cifrada);

            Assert.Equal("Hola, señor", cifrado.DescifraCadena("semilla", cifrada, out ok));
            Assert.True(ok);
        }

        [Fact]
        public void DescifradoURLTakesSpacesForPlusSigns()
        {
            var cifrado = new SyviRix.Criptografia.Cifrado();
            string url = "https://syvirix.local/doc?id=2";
            // The URL round trip is checked with the same seed that CifraCadena uses above.
            string cifrada = cifrado.CifradoURL("semilla", url, out bool ok);
            Assert.True(ok);
            // Without a '+' in the Base64 text, the Replace below would change nothing and the
            // test would prove nothing.
            Assert.Contains("+", cifrada);

            // Query-string decoding turns '+' into a space; DescifradoURL must accept the spaced
            // form and still return the original URL.
            Assert.Equal(url, cifrado.DescifradoURL("semilla", cifrada.Replace("+", " "), out ok));
            Assert.True(ok);
        }

        [Fact]
        public void AWrongSeedGivesTheErrorText()
        {
            var cifrado = new SyviRix.Criptografia.Cifrado();
            string cifrada = cifrado.CifraCadena("semilla", "Hola, señor", out bool ok);

            // With the wrong seed the method does not throw: it returns a message in place of the
            // plaintext and reports the failure through ok.
            string error = cifrado.DescifraCadena("otra semilla", cifrada, out ok);
            Assert.False(ok);
            Assert.NotEqual("Hola, señor", error);
            Assert.NotEmpty(error);
        }

        [Fact]
        public void AesDecryptsThroughTheEnvelopeWithTheClientKeys()
        {
            var aes = new AES();
            // GenerateKeys derives the key and IV from the given name; the same Keys object is
            // reused for every call below.
            Keys keys = aes.GenerateKeys("cliente");
            string error = null;
            byte[] cifrado = aes.Encrypt(Data, keys.key, keys.iv, ref error);
            Assert.NotEqual(Data, cifrado);

            Assert.Equal(Data, aes.Decrypt(cifrado, keys.key, keys.iv, ref error));
            // The enveloped ciphertext must decrypt to the same bytes as the bare ciphertext. The
            // check after it shows that neither call wrote to error.
            Assert.Equal(Data, aes.Decrypt(Envelope(cifrado), keys.key, keys.iv, ref error));
            Assert.Null(error);
        }

        [Fact]
        public void SignDataWrapsAndUnSignDataUnwraps()
        {
            string error = null;
            byte[] sobre = Envelope(Data);
            // The first four bytes of the envelope are skipped; the message-ID constant must start
            // right after them.
            Assert.StartsWith(Sign.mstr_ID_MENSAJE, Encoding.UTF8.GetString(sobre, 4, sobre.Length - 4));

            Assert.Equal(Data, new Sign().unSignData(sobre, ref error));
            // Bytes that are no envelope come back as they are.
            Assert.Equal(Data, new Sign().unSignData(Data, ref error));
            Assert.Null(error);
        }

        [Fact]
        public void DesEncryptThenDecryptGivesTheDataBack()
        {
            var des = new SyviRix.Criptografia.DES();
            string error = null;
            byte[] cifrado = des.Encrypt(Data, "clave123", "vector12", ref error);
            Assert.NotEqual(Data, cifrado);

            Assert.Equal(Data, des.Decrypt(cifrado, "clave123", "vector12", ref error));
            // DES reports success as an empty string, not null, unlike the AES and Sign tests
            // above.
            Assert.Equal(string.Empty, error);
        }

        [Fact]
        public void Md5AndSha2HashTheText()
        {
            // Both hashes are checked against fixed values: MD5 as uppercase hex, SHA2 as Base64.
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", new SyviRix.Criptografia.MD5().Encrypt("abc"));
            Assert.Equal("3a81oZNherrMQXNJriBBMRLm+k6JqX6iCp7u5ktV05ohkpkqJ0/BqDa6PCOj/uu9RU1EI2Q86A4qmslPpUyknw==",
                         new SHA2().Encrypt("abc"));
        }

        [Fact]
        public void RsaEncryptSignsWithThePrivateKey()
        {
            string error = null;
            // The private key given to Encrypt produces a signature rather than a ciphertext. It
            // is checked below as a SHA-1 signature over Data, using only the public half.
            byte[] firma = new SyviRix.Criptografia.RSA().Encrypt(Data, PrivateKeyXml, ref error);

            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(PublicKeyXml());
                Assert.True(rsa.VerifyData(Data, new SHA1CryptoServiceProvider(), firma));
            }
        }

        [Fact]
        public void RsaEncrypt2ThenDecryptOrDecrypt2GivesTheDataBack()
        {
            var rsa = new SyviRix.Criptografia.RSA();
            string error = null;
            byte[] cifrado = rsa.Encrypt2(Data, PublicKeyXml(), ref error);
            // A 1024-bit modulus gives 1024 / 8 = 128 bytes of output, whatever the input length.
            Assert.Equal(128, cifrado.Length);

            Assert.Equal(Data, rsa.Decrypt2(cifrado, PrivateKeyXml, ref error));
            // Decrypt first takes the data out of an envelope.
            Assert.Equal(Data, rsa.Decrypt(Envelope(cifrado), PrivateKeyXml, ref error));
            Assert.Equal(string.Empty, error);
        }

        [Fact]
        public void RsaEncrypt2RefusesEmptyOrTooLongInput()
        {
            var rsa = new SyviRix.Criptografia.RSA();
            string error = null;
            // 117 bytes is the largest input the 128-byte key takes once PKCS#1 v1.5 padding adds
            // its 11 bytes; null error shows no limit was hit.
            Assert.NotNull(rsa.Encrypt2(new byte[117], PublicKeyXml(), ref error));
            Assert.Null(error);

            // One byte over the limit returns null and names the limit in the error text.
            Assert.Null(rsa.Encrypt2(new byte[118], PublicKeyXml(), ref error));
            Assert.StartsWith("Longitud máxima para el parámetro es: 117", error);

            Assert.Null(rsa.Encrypt2(new byte[0], PublicKeyXml(), ref error));
            Assert.StartsWith("Parámetro nulo o vacío", error);
            // error is reset so the next assertion proves that Decrypt2 wrote its own message
            // rather than one left from Encrypt2.
            error = null;
            Assert.Null(rsa.Decrypt2(null, PrivateKeyXml, ref error));
            Assert.StartsWith("Parámetro nulo o vacío", error);
        }

        [Fact]
        public void RsaDerEncryptsWithADerPublicKey()
        {
            // The DER public key and PrivateKeyXml are two halves of one pair, so the private XML
            // decrypts what RSA_DER produced.
            byte[] cifrado = new RSA_DER().Encrypt(Data, PublicKeyDer);

            string error = null;
            Assert.Equal(Data, new SyviRix.Criptografia.RSA().Decrypt2(cifrado, PrivateKeyXml, ref error));
        }

        [Fact]
        public void RsaDerRefusesAKeyThatIsNotRsaOrTooLong()
        {
            // SEQUENCE { SEQUENCE { OID 1.2.840.10045.2.1 (EC public key) } }
            byte[] ec = { 0x30, 0x0B, 0x30, 0x09, 0x06, 0x07, 0x2A, 0x86, 0x48, 0xCE, 0x3D, 0x02, 0x01 };
            // A well-formed key whose algorithm is not RSA is refused with InvalidDataException.
            Assert.Throws<InvalidDataException>(() => new RSA_DER().Encrypt(Data, Convert.ToBase64String(ec)));

            // A length written in three bytes.
            byte[] tooLong = { 0x30, 0x83, 0x01, 0x00, 0x00 };
            // A length needing three bytes is refused with ArgumentOutOfRangeException, not
            // InvalidDataException.
            Assert.Throws<ArgumentOutOfRangeException>(() => new RSA_DER().Encrypt(Data, Convert.ToBase64String(tooLong)));
        }

        [Fact]
        public void CertUtilReadsTheCertificatesRsaKey()
        {
            var certificate = new X509Certificate(Convert.FromBase64String(RsaCertificate));
            // The certificate key must equal the pair above: Modulus matches the XML's Modulus,
            // and { 1, 0, 1 } is the exponent 65537, Base64 AQAB in the XML.
            RSAParameters key = CertUtil.GetCertPublicKey(certificate).ExportParameters(false);

            Assert.Equal(Convert.FromBase64String(Modulus), key.Modulus);
            Assert.Equal(new byte[] { 1, 0, 1 }, key.Exponent);

            var ec = new X509Certificate(Convert.FromBase64String(EcCertificate));
            // Assert.Throws requires the exact type, so an EC key must raise a plain Exception,
            // not a subclass.
            Exception e = Assert.Throws<Exception>(() => CertUtil.GetCertPublicKey(ec));
            Assert.Equal("Could not decode publickeyblob from certificate publickey", e.Message);
        }

        [Fact]
        public void FirmarDatosSignsWithTheBranchKeyNamedInTheRegistry()
        {
            const string container = "SyviRixTestsSucursal";
            // The registry value must be written before FirmarDatos runs; it names the key
            // container that FirmarDatos signs with.
            using (RegistryKey hive = Registry.LocalMachine.CreateSubKey(@"Software\IDCertificateStorage"))
            {
                hive.SetValue("KeyRingSucursal", container);
            }

            string error = null;
            byte[] firma = new Sign().FirmarDatos(Data, true, ref error);

            // KeyNumber 2 selects the container's signature key; PersistKeyInCsp false removes
            // that key when rsa is disposed.
            var parameters = new CspParameters { KeyContainerName = container, KeyNumber = 2 };
            using (var rsa = new RSACryptoServiceProvider(parameters) { PersistKeyInCsp = false })
            {
                // Verifying with the container's key proves that FirmarDatos used the key named in
                // the registry.
                Assert.True(rsa.VerifyData(Data, new SHA1CryptoServiceProvider(), firma));
            }
            Assert.Null(error);
        }
    }
}
