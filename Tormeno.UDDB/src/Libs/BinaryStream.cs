/*
 * Keeps a fixed-size byte array with separate read and write indices and moves little-endian
 * integers, doubles, scaled fixed-point numbers and zero-padded code page 1251 strings in and out
 * of it. push methods write at the write index and advance it, and pop methods read at the read
 * index and advance it, so unread data lies between the two. The array never grows and no method
 * checks bounds, so going past Capacity throws IndexOutOfRangeException. The stream-to-stream
 * overloads move bytes from one object's read side to another's write side.
 */
namespace Tormeno.UDDB.Libs
{
    using System;
    using System.Text;

    public class BinaryStream
    {
        private int
            rw_inx,
            rd_inx;
        private byte[]
            pool;
        /// <summary>
        /// multipler[k] is 2 to the power 8k, so k is the number of fractional bytes in a
        /// fixed-point value: index 1 is 256, index 2 is 65536, and index 7 is 2^56; as powers of
        /// two these are exact in a double.
        /// </summary>
        private static double[]
            multipler;
        /// <summary>
        /// Code page 1251 maps each char to one byte, which pop_string relies on when it treats len
        /// bytes as len chars.
        /// </summary>
        private static Encoding
            encoder;

        static BinaryStream()
        {
            multipler = new double[]{
                        1,
                        2 << 07,
                        2 << 15,
                        2 << 23,
                        2L << 31,
                        2L << 39,
                        2L << 47,
                        2L << 55,
                            };
            encoder = Encoding.GetEncoding(1251);
        }

        public BinaryStream() : this(0x100)
        {
        }
        public BinaryStream(int cap)
        {
            // The capacity chosen here is the hard limit for WritePosition, since nothing
            // reallocates pool.
            pool = new byte[cap];
            clear();
        }
        public void pop(byte[] dest, int offset)
        {
            // Copies every unread byte, which leaves the read index equal to the write index.
            pop(dest, offset, Length);
        }
        public void pop(byte[] dest, int offset, int count)
        {
            for(int a = 0; a < count; a++)
                dest[offset++] = pool[rd_inx++];
        }
        public void pop(BinaryStream dest)
        {
            int n = Length;
            // Writes straight into dest's array at its write index; the separate rw_inx step is
            // needed because the byte-array overload only moves this object's read index.
            pop(dest.pool, dest.WritePosition, n);
            dest.rw_inx += n;
        }
        public void pop(BinaryStream dest, int count)
        {
            pop(dest.pool, dest.WritePosition, count);
            dest.rw_inx += count;
        }
        public byte pop_byte()
        {
            return pool[rd_inx++];
        }
        public sbyte pop_sbyte()
        {
            return (sbyte)pool[rd_inx++];
        }
        public short pop_short()
        {
            // C# evaluates operands left to right, so the first increment fetches the low byte:
            // bytes 0x34 then 0x12 give 0x1234.
            return (short)(pool[rd_inx++] | (pool[rd_inx++] << 8));
        }
        public ushort pop_ushort()
        {
            return (ushort)(pool[rd_inx++] | (pool[rd_inx++] << 8));
        }
        public int pop_int()
        {
            return pool[rd_inx++] | (pool[rd_inx++] << 8) | (pool[rd_inx++] << 16) | (pool[rd_inx++] << 24);
        }
        public uint pop_uint()
        {
            // The top byte is widened to uint before shifting, so bit 31 comes out as an unsigned
            // bit.
            return (uint)(pool[rd_inx++] | (pool[rd_inx++] << 8) | (pool[rd_inx++] << 16)) | ((uint)pool[rd_inx++] << 24);
        }
        public long pop_long()
        {
            // The low seven bytes are combined as ulong, then the eighth is shifted in as long so
            // that its high bit becomes the sign.
            return (long)(pool[rd_inx++] | ((ulong)pool[rd_inx++] << 8) | ((ulong)pool[rd_inx++] << 16) | ((ulong)pool[rd_inx++] << 24) | ((ulong)pool[rd_inx++] << 32) | ((ulong)pool[rd_inx++] << 40) | ((ulong)pool[rd_inx++] << 48)) | ((long)pool[rd_inx++] << 56);
        }
        public ulong pop_ulong()
        {
            return (ulong)pool[rd_inx++] | ((ulong)pool[rd_inx++] << 8) | ((ulong)pool[rd_inx++] << 16) | ((ulong)pool[rd_inx++] << 24) | ((ulong)pool[rd_inx++] << 32) | ((ulong)pool[rd_inx++] << 40) | ((ulong)pool[rd_inx++] << 48) | ((ulong)pool[rd_inx++] << 56);
        }
        public double pop_double()
        {
            return BitConverter.Int64BitsToDouble(pop_long());
        }
        /// <summary>
        /// Sizes 3 and 4 both read four bytes and 5 to 8 read eight, so the size given must match
        /// what push_integer wrote; sizes above 8 read nothing and return 0, and sizes of 0 or less
        /// read four bytes.
        /// </summary>
        public long pop_integer(int bytesize, bool sign)
        {
            long n = 0;
            if(sign)
            {
                if(bytesize == 1) n = pop_sbyte();
                else if(bytesize == 2) n = pop_short();
                else if(bytesize <= 4) n = pop_int();
                else if(bytesize <= 8) n = pop_long();
            }
            else
            {
                if(bytesize == 1) n = pop_byte();
                else if(bytesize == 2) n = pop_ushort();
                else if(bytesize <= 4) n = pop_uint();
                else if(bytesize <= 8) n = (long)pop_ulong();
            }
            return n;
        }
        /// <summary>
        /// Reads a signed integer with the same width rules as pop_integer and divides it by
        /// 2^(8·mantissa_bytesize): bytes 0x80, 0x01 with one mantissa byte give 384 / 256 = 1.5.
        /// </summary>
        public double pop_fixedpoint(int bytesize, int mantissa_bytesize)
        {
            long n = 0;
            if(bytesize == 1) n = pop_sbyte();
            else if(bytesize == 2) n = pop_short();
            else if(bytesize <= 4) n = pop_int();
            else if(bytesize <= 8) n = pop_long();
            return (double)n/multipler[mantissa_bytesize];
        }
        public string pop_string(int len)
        {
            char[] cs = encoder.GetChars(pool, rd_inx, len);
            rd_inx += len;
            int n = len;
            // Walks back from the end and drops only the trailing '\0' padding, so 'A','B',0,0
            // with len 4 gives "AB"; a zero followed by a non-zero byte is kept.
            for(int i = 0; i < len; i++)
            {
                if(cs[len-i-1] != '\0') break;
                n--;
            }
            return new String(cs, 0, n);
        }
        public void push(byte[] src, int offset, int count)
        {
            for(int a = 0; a < count; a++)
                pool[rw_inx++] = src[offset++];
        }
        public void push(BinaryStream src)
        {
            // Reads src's unread bytes but leaves src's read index where it was, unlike
            // pop(BinaryStream).
            push(src.pool, src.ReadPosition, src.Length);
        }
        public void push(BinaryStream src, int count)
        {
            push(src.pool, src.ReadPosition, count);
        }
        public void push_byte(byte b)
        {
            pool[rw_inx++] = b;
        }
        public void push_sbyte(sbyte b)
        {
            pool[rw_inx++] = (byte)b;
        }
        public void push_short(short b)
        {
            pool[rw_inx++] = (byte)b;
            pool[rw_inx++] = (byte)(b >> 8);
        }
        public void push_ushort(ushort b)
        {
            pool[rw_inx++] = (byte)b;
            pool[rw_inx++] = (byte)(b >> 8);
        }
        public void push_int(int b)
        {
            pool[rw_inx++] = (byte)b;
            pool[rw_inx++] = (byte)(b >> 8);
            pool[rw_inx++] = (byte)(b >> 16);
            pool[rw_inx++] = (byte)(b >> 24);
        }
        public void push_uint(uint b)
        {
            pool[rw_inx++] = (byte)b;
            pool[rw_inx++] = (byte)(b >> 8);
            pool[rw_inx++] = (byte)(b >> 16);
            pool[rw_inx++] = (byte)(b >> 24);
        }
        public void push_long(long b)
        {
            pool[rw_inx++] = (byte)b;
            pool[rw_inx++] = (byte)(b >> 8);
            pool[rw_inx++] = (byte)(b >> 16);
            pool[rw_inx++] = (byte)(b >> 24);
            pool[rw_inx++] = (byte)(b >> 32);
            pool[rw_inx++] = (byte)(b >> 40);
            pool[rw_inx++] = (byte)(b >> 48);
            pool[rw_inx++] = (byte)(b >> 56);
        }
        public void push_ulong(ulong b)
        {
            pool[rw_inx++] = (byte)b;
            pool[rw_inx++] = (byte)(b >> 8);
            pool[rw_inx++] = (byte)(b >> 16);
            pool[rw_inx++] = (byte)(b >> 24);
            pool[rw_inx++] = (byte)(b >> 32);
            pool[rw_inx++] = (byte)(b >> 40);
            pool[rw_inx++] = (byte)(b >> 48);
            pool[rw_inx++] = (byte)(b >> 56);
        }
        public void push_double(double b)
        {
            push_long(BitConverter.DoubleToInt64Bits(b));
        }
        /// <summary>
        /// Width rules match pop_integer; the casts keep only the low bytes, so 300 written with
        /// size 1 stores 44.
        /// </summary>
        public void push_integer(long value, int bytesize, bool sign)
        {
            if(sign)
            {
                if(bytesize == 1) push_sbyte((sbyte)value);
                else if(bytesize == 2) push_short((short)value);
                else if(bytesize <= 4) push_int((int)value);
                else if(bytesize <= 8) push_long(value);
            }
            else
            {
                if(bytesize == 1) push_byte((byte)value);
                else if(bytesize == 2) push_ushort((ushort)value);
                else if(bytesize <= 4) push_uint((uint)value);
                else if(bytesize <= 8) push_ulong((ulong)value);
            }
        }
        public void push_fixedpoint(double value, int bytesize, int mantissa_bytelength)
        {
            // The cast truncates toward zero: 1.5 with one mantissa byte stores 384, while 0.001
            // stores 0. Sizes above 8 write nothing.
            long n = (long)(value*multipler[mantissa_bytelength]);
            if(bytesize == 1) push_sbyte((sbyte)n);
            else if(bytesize == 2) push_short((short)n);
            else if(bytesize <= 4) push_int((int)n);
            else if(bytesize <= 8) push_long(n);
        }
        public void push_string(string str, int len)
        {
            byte[] b = encoder.GetBytes(str);
            // Always writes exactly len bytes: shorter encodings are padded with zeros that
            // pop_string strips, and longer ones are cut at len.
            if(b.Length < len)
            {
                push(b, 0, b.Length);
                int n = len - b.Length;
                for(int i = 0; i < n; i++) push_byte(0);
            }
            else
                push(b, 0, len);
        }
        /// <summary>
        /// Resets only the indices; old bytes stay in pool and remain visible through the indexer.
        /// </summary>
        public void clear()
        {
            rw_inx = 0;
            rd_inx = 0;
        }
        /// <summary>
        /// Addresses the array directly and ignores both indices.
        /// </summary>
        public byte this[int inx]
        {
            get
            {
                return pool[inx];
            }
            set
            {
                pool[inx] = value;
            }
        }
        public int Capacity
        {
            get {return pool.Length;}
        }
        /// <summary>
        /// Bytes written but not yet read; this goes negative if ReadPosition is set past
        /// WritePosition.
        /// </summary>
        public int Length
        {
            get {return rw_inx - rd_inx;}	//valid between [RI, WI)
        }
        public int ReadPosition
        {
            get {return rd_inx;}
            set {rd_inx = value;}
        }
        /// <summary>
        /// The setters are unchecked, so moving WritePosition back lets earlier bytes be
        /// overwritten.
        /// </summary>
        public int WritePosition
        {
            get {return rw_inx;}
            set {rw_inx = value;}
        }
        public override string ToString()
        {
            var s = new System.Text.StringBuilder(0x3E8);
            s.Append('[');
            s.Append(Length);
            s.Append(']');
            s.Append(' ');
            s.Append('<');
            // Prints every byte from index 0 up to the write index, including bytes already read,
            // while the bracketed count shows only the unread length.
            for(int a = 0; a < rw_inx; a++)
            {
                s.Append(pool[a]);
                s.Append(' ');
            }
            s.Append('>');
            return s.ToString();
        }
    }

}
