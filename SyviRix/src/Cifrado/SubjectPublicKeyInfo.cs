/*
 * Extracts an RSA modulus and public exponent from a DER-encoded SubjectPublicKeyInfo by stepping
 * down through nested DER readers. It throws InvalidDataException whenever a tag, the algorithm
 * identifier or the bit-string prefix doesn't match. The outer reader is a field that GetPublicKey
 * consumes, so each instance serves one call.
 */
using System;
using System.Linq;
using System.IO;

namespace Cifrado
{
    public class SubjectPublicKeyInfo
    {
        private DER der;

        /// <summary>
        /// The expected algorithm identifier, compared byte for byte with the OBJECT_IDENTIFIER
        /// content.
        /// </summary>
        private readonly byte[] RSA_OID = new byte[9] { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x01 };

        public SubjectPublicKeyInfo(byte[] derBytes)
        {
            der = new DER(derBytes);
        }

        public ValueTuple<byte[], byte[]> GetPublicKey()
        {
            ValueTuple<DER.ValueType, byte[]> response = der.ReadValue();

            if(response.Item1 != DER.ValueType.SEQUENCE)
            {
                throw new InvalidDataException();
            }

            // Reads the outer sequence's contents: first the algorithm sequence, then, later and
            // from this same reader, the key bit string.
            DER der1 = new DER(response.Item2);
            ValueTuple<DER.ValueType, byte[]> response1 = der1.ReadValue();

            if(response1.Item1 != DER.ValueType.SEQUENCE)
            {
               throw new InvalidDataException();
            }

            DER der11 = new DER(response1.Item2);
            ValueTuple<DER.ValueType, byte[]> response11 = der11.ReadValue();
            if(response11.Item1 != DER.ValueType.OBJECT_IDENTIFIER)
            {
                throw new InvalidDataException();
            }

            if(!response11.Item2.SequenceEqual(RSA_OID))
            {
                throw new InvalidDataException();
            }

            ValueTuple<DER.ValueType, byte[]> response2 = der1.ReadValue();
            // A DER BIT STRING starts with a count of unused bits. Only zero is accepted, and that
            // byte is skipped to reach the embedded key sequence.
            if(response2.Item2.First() != 0x00)
            {
                throw new InvalidDataException();
            }

            DER der2 = new DER(response2.Item2.Skip(1).ToArray());
            ValueTuple<DER.ValueType, byte[]> response21 = der2.ReadValue();
            if(response21.Item1 != DER.ValueType.SEQUENCE)
            {
                throw new InvalidDataException();
            }

            DER der211 = new DER(response21.Item2);
            ValueTuple<DER.ValueType, byte[]> response211 = der211.ReadValue();
            if(response211.Item1 != DER.ValueType.INTEGER)
            {
                throw new InvalidDataException();
            }

            // A leading 0x00 marks a positive INTEGER whose top bit is set. It is dropped so the
            // modulus length matches the key size: 257 encoded bytes become 256 for a 2048-bit
            // key. An empty value makes First() throw.
            var modulus = response211.Item2.First() == 0x00 ? response211.Item2.Skip(1).ToArray() : response211.Item2;

            ValueTuple<DER.ValueType, byte[]> response212 = der211.ReadValue();
            if(response212.Item1 != DER.ValueType.INTEGER)
            {
                throw new InvalidDataException();
            }

            // The exponent is returned exactly as encoded, with no bytes stripped.
            var exponent = response212.Item2;

            return new ValueTuple<byte[], byte[]>(modulus, exponent);
        }
    }
}
