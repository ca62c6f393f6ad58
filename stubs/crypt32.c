/*
 * Stand-in for Windows' crypt32.dll (CryptoAPI), which does not exist outside Windows.
 * It implements only CryptDecodeObject, the one function SyviRix calls (CertUtil.GetCertPublicKey),
 * and only for RSA_CSP_PUBLICKEYBLOB: the DER RSAPublicKey (SEQUENCE of the modulus and exponent
 * INTEGERs) becomes a PUBLICKEYBLOB, i.e. the PUBKEYBLOBHEADERS fields followed by the modulus,
 * least significant byte first. Anything else it cannot decode gives FALSE.
 * Built by SyviRix/SyviRix.csproj into libcrypt32.so, which Mono loads for
 * DllImport("crypt32.dll").
 */
#include <stddef.h>
#include <stdint.h>
#include <string.h>

#define X509_ASN_ENCODING 0x00000001
#define RSA_CSP_PUBLICKEYBLOB 19
#define PUBLICKEYBLOB 0x06
#define CUR_BLOB_VERSION 0x02
#define CALG_RSA_KEYX 0x0000a400
#define RSA1_MAGIC 0x31415352 /* "RSA1" */
#define HEADER_SIZE 20        /* PUBLICKEYSTRUC (8) + RSAPUBKEY (12) */

/* Reads one DER tag and length at *pos; the value then starts at *pos. Returns its length or -1. */
static long read_tlv(const uint8_t *der, size_t size, size_t *pos, uint8_t tag)
{
    size_t length;

    if (*pos + 2 > size || der[*pos] != tag)
        return -1;
    length = der[*pos + 1];
    *pos += 2;
    if (length & 0x80) {
        size_t count = length & 0x7f;
        if (count == 0 || count > 4 || *pos + count > size)
            return -1;
        for (length = 0; count > 0; count--)
            length = (length << 8) | der[(*pos)++];
    }
    return length <= size - *pos ? (long)length : -1;
}

/* Reads an unsigned INTEGER, without its leading zero bytes. */
static long read_unsigned(const uint8_t *der, size_t size, size_t *pos, const uint8_t **value)
{
    long length = read_tlv(der, size, pos, 0x02);

    if (length <= 0 || (der[*pos] & 0x80))
        return -1;
    *value = der + *pos;
    *pos += length;
    for (; length > 1 && **value == 0; length--)
        (*value)++;
    return length;
}

static void put_uint32(uint8_t *out, uint32_t value)
{
    out[0] = value & 0xff;
    out[1] = (value >> 8) & 0xff;
    out[2] = (value >> 16) & 0xff;
    out[3] = (value >> 24) & 0xff;
}

int CryptDecodeObject(uint32_t encoding_type, uint32_t struct_type, const uint8_t *encoded,
                      uint32_t encoded_size, uint32_t flags, uint8_t *struct_info,
                      uint32_t *struct_info_size)
{
    size_t pos = 0;
    long length, modulus_size, exponent_size;
    const uint8_t *modulus, *exponent;
    uint32_t pubexp = 0, needed;
    long i;

    (void)flags;
    if (!(encoding_type & X509_ASN_ENCODING) || struct_type != RSA_CSP_PUBLICKEYBLOB
        || encoded == NULL || struct_info_size == NULL)
        return 0;

    length = read_tlv(encoded, encoded_size, &pos, 0x30);
    if (length < 0 || pos + length != encoded_size)
        return 0;
    modulus_size = read_unsigned(encoded, encoded_size, &pos, &modulus);
    exponent_size = read_unsigned(encoded, encoded_size, &pos, &exponent);
    if (modulus_size < 0 || exponent_size < 0 || exponent_size > 4 || pos != encoded_size)
        return 0;
    for (i = 0; i < exponent_size; i++)
        pubexp = (pubexp << 8) | exponent[i];

    needed = HEADER_SIZE + (uint32_t)modulus_size;
    if (struct_info == NULL) {
        *struct_info_size = needed;
        return 1;
    }
    if (*struct_info_size < needed) {
        *struct_info_size = needed;
        return 0;
    }

    memset(struct_info, 0, HEADER_SIZE);
    struct_info[0] = PUBLICKEYBLOB;
    struct_info[1] = CUR_BLOB_VERSION;
    put_uint32(struct_info + 4, CALG_RSA_KEYX);
    put_uint32(struct_info + 8, RSA1_MAGIC);
    put_uint32(struct_info + 12, (uint32_t)modulus_size * 8);
    put_uint32(struct_info + 16, pubexp);
    for (i = 0; i < modulus_size; i++)
        struct_info[HEADER_SIZE + i] = modulus[modulus_size - 1 - i];
    *struct_info_size = needed;
    return 1;
}
