/*
 * Maps a description integer type's byte size and sign flag to a binary type. For example, Size 4
 * with Signed false gives U32, while any size other than 1, 2, 4 or 8 throws ArgumentException.
 */
namespace TELSAVEL.Net.Services.Probe.Data
{
    using System;
    using Tormeno.Net.Desc;

    public static class TypeExtension
    {
        public static eBinaryType getBinaryType(this Tormeno.Net.Desc.IntegerType t)
        {
            if (t.Size == 1) return t.Signed ? eBinaryType.S8 : eBinaryType.U8;
            if (t.Size == 2) return t.Signed ? eBinaryType.S16 : eBinaryType.U16;
            if (t.Size == 4) return t.Signed ? eBinaryType.S32 : eBinaryType.U32;
            if (t.Size == 8) return t.Signed ? eBinaryType.S64 : eBinaryType.U64;
            throw new ArgumentException("Unknown integer size");
        }
    }

}
