/*
 * Packs small fields into one 64-bit Value, least significant bits first, with push and pop
 * sharing Position. For example, push(5, 3) then push(2, 2) gives Value 21 and Position 5; after
 * setting Position back to 0, pop(3) returns 5 and pop(2) returns 2. push only ORs bits in, so
 * clear is needed before reuse.
 */
using System;

namespace Tormeno.Net.Libs
{
    public class BitStream
    {
        public BitStream() { }
        public int Position { get; set; }
        public UInt64 Value { get; set; }

        public void clear()
        {
            Position = 0;
            Value = 0;
        }

        public void push(UInt64 v, int bit_size)
        {
            // The mask keeps only the low bit_size bits of v, so push(-1, 4) adds 0xF.
            var mask = (UInt64)((1L << bit_size) - 1);

            Value |= (v & mask) << Position;
            Position += bit_size;
        }

        public void push(int v, int bit_size)
        {
            var mask = (UInt64)((1L << bit_size) - 1);

            Value |= ((UInt64)(v) & mask) << Position;
            Position += bit_size;
        }

        public UInt64 pop(int bit_size)
        {
            UInt64 mask = (UInt64)((1L << bit_size) - 1);

            // Reads from the current Position and then advances it, so pops come out in the order
            // the fields were pushed.
            var offset = Position;
            Position += bit_size;

            return (Value >> offset) & mask;
        }
    }
}
