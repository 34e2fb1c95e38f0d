namespace Tormeno.Net.Driver.Flow
{
    /// <summary>
    /// Single-bit masks of the flow protocol's packed words: BitN is bit N (BitN - 1 masks the
    /// N bits below it).
    /// </summary>
    public static class eBit
    {
        public const uint Bit4 = 1u << 4;
        public const uint Bit16 = 1u << 16;
    }
}
