/*
 * Overlays a float, an Int32 and four bytes on the same four bytes of memory, so a value written
 * through one field can be read back through the others.
 */
using System;
using System.Runtime.InteropServices;

namespace TELSAVEL.Net.Services.Probe.Lib
{
    /// <summary>
    /// Объединение для перевода чисел с плавающей точкой к массиву байт и обратно
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    internal struct FloatUnion
    {
        [FieldOffset(0)]
        public byte byte1;

        [FieldOffset(1)]
        public byte byte2;

        [FieldOffset(2)]
        public byte byte3;

        [FieldOffset(3)]
        public byte byte4;

        [FieldOffset(0)]
        public float f32;

        [FieldOffset(0)]
        public Int32 s32;

        public FloatUnion(float v)
        {
            s32 = 0;
            byte1 = 0;
            byte2 = 0;
            byte3 = 0;
            byte4 = 0;
            // All the fields overlap, so each must be assigned before the constructor ends; the
            // last write, f32, is the value that remains.
            f32 = v;
        }

        public FloatUnion(Int32 v)
        {
            f32 = 0;
            byte1 = 0;
            byte2 = 0;
            byte3 = 0;
            byte4 = 0;
            s32 = v;
        }
    }
}
