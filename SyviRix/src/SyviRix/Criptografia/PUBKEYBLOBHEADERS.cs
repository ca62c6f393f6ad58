/*
 * The field order mirrors the CryptoAPI public-key blob header, so Marshal.PtrToStructure can read
 * it from the blob's first 20 bytes.
 */
namespace SyviRix.Criptografia
{
    public struct PUBKEYBLOBHEADERS
    {
        public byte bType;
        public byte bVersion;
        public short reserved;
        public uint aiKeyAlg;
        public uint magic;
        public uint bitlen;
        public uint pubexp;
    }
}
