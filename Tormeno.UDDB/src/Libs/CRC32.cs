/*
 * Computes a table-driven reflected CRC with the polynomial 0x04C11DB7, starting from SEED and
 * applying no final XOR. It can run over a byte range in one call or byte by byte through a
 * running value the caller keeps.
 */
namespace Tormeno.UDDB.Libs
{
    public static class CRC32
    {
        private const int
            CRC32_POLYNOMIAL = 0x04c11db7;
        public const uint
            SEED = 0x6a;
        private static uint[]
            table;

        static CRC32()
        {
            table = new uint[256];
            for(int i = 0; i < 256; i++)
            {
                // Each entry is built MSB-first from the bit-reversed index and then reversed
                // again, which gives the table for the reflected, LSB-first update that calc uses.
                table[i] = reflect(i, 8) << 24;
                for(int j = 0; j < 8; j++)
                    table[i] = (table[i] << 1) ^ (uint)(((table[i] & 0xffffffff80000000) != 0) ? CRC32_POLYNOMIAL : 0);
                table[i] = reflect((int)table[i], 32);
            }
        }

//calc---
public static uint calc(byte[] data)
{
    return calc(data, 0, (uint)data.Length);
}
public static uint calc(byte[] data, uint offset)
{
    return calc(data, offset, (uint)data.Length - offset);
}
public static uint calc(byte[] data, uint offset, uint len)
{
    uint crc = SEED;

    for(uint a = offset; a < offset + len; a++)
        crc = (crc >> 8) ^ table[(crc & 0xff) ^ data[a]];

    return crc;
}
/// <summary>
/// Feeding bytes in order into a crc that starts at SEED gives the same result as calc over those
/// bytes.
/// </summary>
public static uint stream_calc(ref uint crc, byte v)
{
    crc = (crc >> 8) ^ table[(crc & 0xff) ^ v];
    return crc;
}
public static uint stream_calc(ref uint crc, byte[] data, uint offset, uint len)
{
    for(uint a = offset; a < offset + len; a++)
        crc = (crc >> 8) ^ table[(crc & 0xff) ^ data[a]];
    return crc;
}
//calc---

        private static uint reflect(int v, int ch)
        {
            uint r = 0;
            for(int i = 1; i < (ch+1); i++)
            {
                if((v & 1) != 0)
                    r |= (uint)1 << (ch-i);
                v >>= 1;
            }

            return r;
        }
    }
}
