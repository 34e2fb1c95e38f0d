/*
 * Reads little-endian integers and bit fields out of a byte buffer for the query runtime, and
 * reports out-of-range access as a QueryRuntimeException with a WrongDataAccess or UnknownField
 * code. DataReader holds the buffer, which can be replaced through Data, along with a list of
 * field descriptors that give each field's bit offset and length. readField looks a field up by
 * index and hands its position to readRaw, which assembles the bits chunk by chunk with push_bits.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Tormeno.Net.Data.Query.VM
{
    public class QueryRuntimeException : Exception
    {
        /// <summary>
        /// The message is the error code's name, and the optional inner exception is kept as
        /// InnerException.
        /// </summary>
        public QueryRuntimeException(eRuntimeErrors rc, Exception inner_exc = null) : base(rc.ToString(), inner_exc)
        { }

        /// <summary>
        /// Stays 0 unless a caller sets it.
        /// </summary>
        public Int32 SourcePosition { get; set; }
    }


    public class Field
    {
        public Int32 BitOffset { get; private set; }
        public Int32 BitLength { get; private set; }


        public void invalidateCache()
        {
            throw new NotImplementedException();
        }
    }


    public class Expression
    {
        public Int64 CachedValue;
        public bool CacheValid;
        public Int32 SourceOffset;
    }


    /// <summary>
    /// Читальня данных. Читальня имеет ссылку на данные и описание всех полей
    /// </summary>
    public class DataReader
    {
        List<Field> fields = new List<Field>();

        /// <summary>
        /// Data may be left null here, but it must be set before any read, since every read starts
        /// from Data.Length.
        /// </summary>
        public DataReader(byte[] data = null)
        {
            Data = data;
        }

        public byte[] Data { get; set; }


        public Byte readByte(int byte_offset)
        {
            if (byte_offset >= Data.Length)
                throw new QueryRuntimeException(eRuntimeErrors.WrongDataAccess);

            return Data[byte_offset];
        }


        /// <summary>
        /// Little-endian: the byte at byte_offset is the low half, so bytes 0x34, 0x12 give 0x1234.
        /// The check needs both bytes to be present: with a 2-byte buffer, offset 0 passes and
        /// offset 1 throws.
        /// </summary>
        public UInt16 readUShort(int byte_offset)
        {
            if (byte_offset + 1 >= Data.Length)
                throw new QueryRuntimeException(eRuntimeErrors.WrongDataAccess);

            UInt16 unsigned_16_value = (UInt16)(Data[byte_offset++] + (Data[byte_offset] << 8));

            return unsigned_16_value;
        }


        /// <summary>
        /// Same little-endian order over four bytes; offset + 3 must still fall inside the buffer.
        /// </summary>
        public UInt32 readUInt(int byte_offset)
        {
            if (byte_offset + 3 >= Data.Length)
                throw new QueryRuntimeException(eRuntimeErrors.WrongDataAccess);

            UInt32 unsigned_32_value = (UInt32)(
                Data[byte_offset++] +
                (Data[byte_offset++] << 8) +
                (Data[byte_offset++] << 16) +
                (Data[byte_offset] << 24)
             );

            return unsigned_32_value;
        }


        public UInt64 readULong(int byte_offset)
        {
            if (byte_offset + 7 >= Data.Length)
                throw new QueryRuntimeException(eRuntimeErrors.WrongDataAccess);

            // Each byte is widened to UInt64 before shifting. An int shift takes only the low five
            // bits of the count, so without the widening the shifts of 32 and above would wrap.
            UInt64 unsigned_64_value = (
                (UInt64)Data[byte_offset++] +
                ((UInt64)Data[byte_offset++] << 8) +
                ((UInt64)Data[byte_offset++] << 16) +
                ((UInt64)Data[byte_offset++] << 24) +
                ((UInt64)Data[byte_offset++] << 32) +
                ((UInt64)Data[byte_offset++] << 40) +
                ((UInt64)Data[byte_offset++] << 48) +
                ((UInt64)Data[byte_offset] << 56)
             );

            return unsigned_64_value;
        }


        /// <summary>
        /// Builds the value from its least significant bit upward. It takes whole bytes after any
        /// leading partial byte, then the low bits of one final byte.
        /// </summary>
        public Int64 readRaw(Int32 bit_offset, Int32 bit_length)
        {
            if (bit_length + bit_offset >= Data.Length * 8)
                throw new QueryRuntimeException(eRuntimeErrors.WrongDataAccess);


            Int64 accamulator = 0;
            Int32 position = 0;

            // The byte index is bit_offset / 8 and bit_ptr is bit_offset % 8, so offset 19 gives
            // byte 2, bit 3.
            Int32 byte_idx = bit_offset >> 3;
            Int32 bit_ptr = bit_offset & 0b111;

            if (bit_ptr != 0)
            {
                push_bits(ref accamulator, ref position, Data[byte_idx++], bit_ptr);
                bit_length -= bit_ptr;
            }


            // Example with bit_offset 16 and bit_length 12: bit_ptr is 0, this loop takes all of
            // byte 2 as bits 0–7, and the step below adds the low 4 bits of byte 3 as bits 8–11.
            for (; bit_length >= 8; bit_length -= 8)
            {
                push_bits(ref accamulator, ref position, Data[byte_idx++], 8);
            }

            if (bit_length > 0)
            {
                push_bits(ref accamulator, ref position, Data[byte_idx], bit_length);
            }


            return accamulator;
        }


        public Int64 readField(Int32 field_index)
        {
            // Indexes past the end of the field list throw UnknownField; otherwise the field's
            // stored bit range is read through readRaw.
            if (field_index >= fields.Count)
                throw new QueryRuntimeException(eRuntimeErrors.UnknownField);

            var f = fields[field_index];
            return readRaw(f.BitOffset, f.BitLength);
        }



        /// <summary>
        /// Электронный микроскоп (тм) - добавляем к ACC длинной POSITION длинну LENGTH из V
        /// ACC += (V & [LENGTH x 1s]) << POSITION 
        /// </summary>
        /// <param name="acc"></param>
        /// <param name="position"></param>
        /// <param name="v"></param>
        /// <param name="length"></param>
        private void push_bits(ref Int64 acc, ref Int32 position, Int64 v, Int32 length)
        {
            // Length 3 gives mask 0b111. With v = 0xAD and position 8, this adds 0b101 << 8, which
            // is 0x500, to acc.
            Int64 e_mask = ((1L << length) - 1);
            acc |= (v & e_mask) << position;
            // Moving position up places the next chunk directly above this one.
            position += length;
        }
    }

    public class QueryReader
    {
        public QueryReader(byte[] query)
        {

        }

        public void reset()
        { }
    }


    public class QueryStack
    {
        public QueryStack()
        {
        }
    }


    public class StoreAPI
    {
        private void pushFieldDescription()
        {
        }

        private void pushExpression()
        {
        }
    }
}
