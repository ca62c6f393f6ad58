/*
 * Turns an X.509 certificate's public key into an RSACryptoServiceProvider. It asks CryptoAPI to
 * decode the key into a public-key blob, reads the blob header, and reverses the little-endian
 * modulus and exponent into the big-endian form that RSAParameters expects. All members are
 * static, and the private constructor prevents instances.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace SyviRix.Criptografia
{
    public sealed class CertUtil
    {
        #region Constants
        private const uint CERT_SYSTEM_STORE_CURRENT_USER = 1 << 16;
        /// <summary>
        /// Declared static rather than const, but built only from constants, so its value is fixed
        /// when the type initializes.
        /// </summary>
        private static uint ENCODING_TYPE = X509_ASN_ENCODING | PKCS_7_ASN_ENCODING;
        private const uint CERT_STORE_READONLY_FLAG = 0x00008000;
        private const uint CERT_STORE_OPEN_EXISTING_FLAG = 0x00004000;
        private const uint CERT_FIND_SUBJECT_STR = (0x00080000 | 7);
        private const uint X509_ASN_ENCODING = 0x00000001;
        private const uint PKCS_7_ASN_ENCODING = 0x00010000;
        private const uint RSA_CSP_PUBLICKEYBLOB = 19;
        private const int AT_KEYEXCHANGE = 1;
        private const int AT_SIGNATURE = 2;
        #endregion

        private CertUtil()
        {
        }

        public static RSACryptoServiceProvider GetCertPublicKey(X509Certificate cert)
        {
            byte[] encodedPublicKey = cert.GetPublicKey();
            byte[] publicKeyBlob = null;

            uint cbDecoded = 0;

            // The first call passes a null buffer so CryptoAPI only reports the required blob size
            // in cbDecoded. The second call fills a buffer of exactly that size.
            if (Win32.CryptDecodeObject
            (
                ENCODING_TYPE,           // dwEncodingType
                RSA_CSP_PUBLICKEYBLOB,   // lpszStructType
                encodedPublicKey,         // pbEncoded
                (uint)encodedPublicKey.Length,// cbEncoded
                0,                       // dwFlags
                null,                    // pvStructInfo
                ref cbDecoded          // pcbStructInfo
            ))
            {
                // Size of decoded publickeyblob known now
                // Allocate enough buffer in managed memory
                publicKeyBlob = new byte[cbDecoded];

                // Decode again to get actual bytes
                Win32.CryptDecodeObject
                (
                    ENCODING_TYPE,        // dwEncodingType = X509_ASN_ENCODING | PKCS_7_ASN_ENCODING
                    RSA_CSP_PUBLICKEYBLOB,   // lpszStructType
                    encodedPublicKey,        // pbEncoded
                    (uint)encodedPublicKey.Length,// cbEncoded
                    0,                       // dwFlags
                    publicKeyBlob,             // pvStructInfo
                    ref cbDecoded          // pcbStructInfo
                );
            }
            else
            {
                // Only the sizing call's result is checked, so a failure there is the only way to
                // reach this exception.
                throw new Exception("Could not decode publickeyblob from certificate publickey");
            }

            // Determine start of actual publickey structure beyond the header
            Int32 lenHeader = Marshal.SizeOf(new PUBKEYBLOBHEADERS());

            // Allocate buffer in unmanaged memory to store Header
            // and Publickeystruct defined by cbStructInfo
            IntPtr ptrMem = Marshal.AllocHGlobal(lenHeader);

            // Copy bytes to unmanaged memory
            Marshal.Copy(publicKeyBlob, 0, ptrMem, lenHeader);

            // Get Header
            PUBKEYBLOBHEADERS PubKeyBlobHeaders = (PUBKEYBLOBHEADERS)Marshal.PtrToStructure(ptrMem, typeof(PUBKEYBLOBHEADERS));

            // Free Buffer
            Marshal.FreeHGlobal(ptrMem);

            // Publickeystruct directly follows header
            byte[] exponent = BitConverter.GetBytes(PubKeyBlobHeaders.pubexp);
            // BitConverter returns the uint's bytes in machine order, which is little-endian on
            // common platforms. Reversing them gives big-endian, so 65537 becomes 00 01 00 01.
            Array.Reverse(exponent);
            // bitlen counts bits, so a 2048-bit key gives a 256-byte modulus that starts right
            // after the header.
            int byteCount = (int)PubKeyBlobHeaders.bitlen / 8;
            byte[] modulus = new byte[byteCount];

            try
            {
                Array.Copy(publicKeyBlob, lenHeader, modulus, 0, byteCount);
                // The blob stores the modulus least significant byte first, and RSAParameters
                // wants the opposite order.
                Array.Reverse(modulus);
            }
            catch (Exception)
            {
                throw new Exception("Problem getting modulus from publickeyblob");
            }

            // Put to .NET RSA publickey structure
            RSAParameters RSAKeyInfo = new RSAParameters();
            RSAKeyInfo.Modulus = modulus;
            RSAKeyInfo.Exponent = exponent;

            CspParameters _param = new CspParameters();
            // The provider's key container lives in the machine key store rather than the user
            // profile.
            _param.Flags = CspProviderFlags.UseMachineKeyStore;
            RSACryptoServiceProvider RSAKey = new RSACryptoServiceProvider(_param);
            RSAKey.ImportParameters(RSAKeyInfo);
            return RSAKey;
        }

    }
}
