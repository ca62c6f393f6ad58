/*
 * Reads DER tag-length-value elements one at a time from a byte array, through a single
 * BinaryReader whose position moves forward with each ReadValue call. Nested structures are parsed
 * by wrapping a returned value's bytes in a new DER instance, so each instance walks only one
 * level of nesting.
 */
using System;
using System.IO;

namespace Cifrado
{
    public class DER : IDisposable
    {
        public BinaryReader reader;

        public DER(byte[] bytes)
        {
            MemoryStream ms = new MemoryStream(bytes);
            this.reader = new BinaryReader(ms);
        }

        public bool CanRead
        {
            get
            {
                // True while unread bytes remain, so callers can loop on ReadValue until this
                // turns false.
                return this.reader.BaseStream.Position < this.reader.BaseStream.Length;
            }
        }

        private ValueType ReadType()
        {
            // Any byte casts to ValueType, so a tag outside the enum comes back as its raw number
            // instead of throwing.
            return (ValueType)reader.ReadByte();
        }

        private int ReadLength()
        {
            var firstLengthByte = reader.ReadByte();

            int length = firstLengthByte;
            // When the high bit is set the length is in long form, and the low seven bits say how
            // many length bytes follow. For example, 0x82 0x01 0x0F means two bytes and a length
            // of 271, while a single 0x30 is short form with a length of 48.
            if ((firstLengthByte & 0x80) == 0x80)
            {
                var bytesForLength = firstLengthByte & 0x7F;
                var lengthBytes = new byte[bytesForLength];
                reader.Read(lengthBytes, 0, lengthBytes.Length);

                length = LengthBytesToInt(lengthBytes);
            }

            return length;
        }

        private int LengthBytesToInt(byte[] lengthBytes)
        {
            // Only one or two length bytes are accepted, so a length above 65535 throws.
            if (lengthBytes.Length > 2)
            {
                throw new ArgumentOutOfRangeException(string.Format("length {0} too big.", lengthBytes.Length));
            }

            int length = 0;

            for (int i = 0; i < lengthBytes.Length; i++)
            {
                // Builds the value big-endian: each new byte shifts the running total left by
                // eight bits.
                length = (length << 8) | lengthBytes[i];
            }

            return length;
        }

        public ValueTuple<ValueType, byte[]> ReadValue()
        {
            // Reads the tag, then the length, then that many content bytes. If the stream ends in
            // the middle of the tag or length, ReadByte throws EndOfStreamException.
            var type = ReadType();
            var length = ReadLength();
            var value = new byte[length];
            reader.Read(value, 0, value.Length);

            return new ValueTuple<ValueType, byte[]>(type, value);
        }

      
        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls harmless, and closing the reader also closes
            // its MemoryStream.
            if (!disposedValue)
            {
                if (disposing)
                {
                    reader.Close();
                }

                disposedValue = true;
            }
        }
    
        public void Dispose()
        {
            Dispose(true);            
            GC.SuppressFinalize(this);
        }

        public enum ValueType
        {
            BOOLEAN = 0x01,
            INTEGER = 0x02,
            BIT_STRING = 0x03,
            OCTET_STRING = 0x04,
            NULL = 0x05,
            OBJECT_IDENTIFIER = 0x06,
            UTF8String = 0x0C,
            PrintableString = 0x13,
            TeletexString = 0x14,
            IA5String = 0x16,
            BMPString = 0x1E,
            SEQUENCE = 0x30,
            SET = 0x31
        }
        #endregion
    }
}
