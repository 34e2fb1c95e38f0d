/*
 * Wraps a carrier Stream and XORs each byte passing through with a 4096-byte key table, picking
 * the key byte by the byte's absolute position in the carrier. The same XOR masks on write and
 * unmasks on read, and seeking stays consistent because the key depends only on position. Setting
 * MagicWord hashes it into a seed and rebuilds the table. CheckSum keeps a running CRC of the
 * masked bytes as stored in the carrier, on reads and writes alike. Position, length, seek and
 * flush pass straight to Carrier, which must be set before use.
 */
namespace Tormeno.UDDB.Libs
{
    using System.IO;

    public class EntropyStream : Stream
    {
        private const int
            MASK = 0xfff;
        private byte[]
            table;
        private byte[]
            buff;
        private string
            magic_word;
        private uint
            check_sum;

        public EntropyStream(Stream carrier = null)
        {
            Carrier = carrier;
            table = new byte[MASK + 1];
            buff = new byte[1024];
        }

        protected virtual void randomize(uint seed)
        {
            // Each index is fed through the CRC state, and the byte kept is taken after a shift of
            // 0 to 3 bits that cycles with i.
            uint s = seed ^ 0xdeadbeef;
            for(int i = 0; i < table.Length; i++)
            {
                CRC32.stream_calc(ref s, (byte)i);
                table[i] = (byte)(s >> (i & 3));
            }
        }

        public static uint fold(string magicword)
        {
            uint r = CRC32.SEED;

            if(string.IsNullOrEmpty(magicword)) return r;

            // Hashes both bytes of each UTF-16 char, low byte first; null or empty gives SEED.
            for(int i = 0; i < magicword.Length; i++)
            {
                CRC32.stream_calc(ref r, (byte)magicword[i]);
                CRC32.stream_calc(ref r, (byte)(magicword[i] >> 8));
            }

            return r;
        }

        public Stream Carrier
        {
            get;
            set;
        }
        public string MagicWord
        {
            get{return magic_word;}
            set
            {
                magic_word = value;
                randomize(EntropyStream.fold(value));
            }
        }
        public uint CheckSum
        {
            get{return check_sum;}
            set{check_sum = value;}
        }

        public override bool CanRead
        {
            get { return Carrier.CanRead; }
        }

        public override bool CanSeek
        {
            get { return Carrier.CanSeek; }
        }

        public override bool CanWrite
        {
            get { return Carrier.CanWrite; }
        }

        public override void Flush()
        {
            Carrier.Flush();
        }

        public override long Length
        {
            get { return Carrier.Length; }
        }

        public override long Position
        {
            get
            {
                return Carrier.Position;
            }
            set
            {
                Carrier.Position = value;
            }
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return Carrier.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            Carrier.SetLength(value);
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // The position is taken before reading because the carrier advances. The checksum then
            // covers the raw stored byte, and the key is applied after it.
            long p = Position;
            int n = Carrier.Read(buffer, offset, count);

            for(int i = 0; i < n; i++)
            {
                CRC32.stream_calc(ref check_sum, buffer[offset]);
                buffer[offset++] ^= table[p++ & MASK];
            }

            return n;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            long p = Position;

            // Masks through the 1024-byte buff so the caller's array is left unchanged, and p
            // carries over between chunks; with count 0 the loop still runs once and writes zero
            // bytes.
            do
            {
                int t = count;
                if(t > buff.Length) t = buff.Length;

                for(int i = 0; i < t; i++)
                {
                    buff[i] = (byte)(buffer[offset++] ^ table[p++ & MASK]);
                    CRC32.stream_calc(ref check_sum, buff[i]);
                }

                Carrier.Write(buff, 0, t);
                count -= t;
            } while(count > 0);
        }

        public override void WriteByte(byte value)
        {
            byte b = (byte)(value ^ table[Carrier.Position & MASK]);
            CRC32.stream_calc(ref check_sum, b);
            Carrier.WriteByte(b);
        }

        public override int ReadByte()
        {
            long p = Carrier.Position;
            int r = Carrier.ReadByte();
            // End of stream (-1) is returned without touching the checksum.
            if(r < 0) return r;
            byte b = (byte)r;
            CRC32.stream_calc(ref check_sum, b);
            return b ^ table[p & MASK];
        }
    }
}
