/*
 * Carries a network clock state (a tick count, an update timeout and a distance) and writes or
 * reads it as uint, uint, byte in that order. A new instance starts at tick 0, with the timeout
 * and distance at the maxima of their types.
 */
using Tormeno.Net.Libs;

namespace Tormeno.Net.Driver.URB
{
    public class NetTime : iSerializable
    {
        public const uint MaxTickCount = 4233600000;

        public NetTime()
        {
            this.tick = 0;
            this.update_timeout = uint.MaxValue;
            this.distance = byte.MaxValue;
        }
        public uint tick;
        public uint update_timeout;
        public byte distance;

        public void save(SerialStream st)
        {
            SerialStreamStuff.push_uint(st, tick);
            SerialStreamStuff.push_uint(st, update_timeout);
            SerialStreamStuff.push_byte(st, distance);
        }

        public void load(SerialStream st)
        {
            tick = SerialStreamStuff.pop_uint(st);
            update_timeout = SerialStreamStuff.pop_uint(st);
            distance = SerialStreamStuff.pop_byte(st);
        }
    }
}
