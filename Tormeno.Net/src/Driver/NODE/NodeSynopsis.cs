/*
 * Holds a fixed set of per-node counters (a version byte, a back direction byte, five 16-bit
 * direction and echo counts and a 64-bit reserved value) and moves them through a SerialStream in
 * one fixed field order. copyFrom and the copy constructor duplicate every field, while Equals
 * compares every field except reserved.
 */
using System;

using Tormeno.Net.Libs;

namespace Tormeno.Net.Driver.NODE
{
    public class NodeSynopsis : iSerializable, IEquatable<NodeSynopsis>
    {
        public byte version;
        public byte back_direction;
        public ushort all_direction;
        public ushort online_direction;
        public ushort unpluged_direction;
        public ushort internal_direction;
        public ushort all_echos;
        public long reserved;

        public NodeSynopsis()
        {

        }

        /// <summary>
        /// Delegates to copyFrom, so a field added to the class is copied here only if copyFrom
        /// also copies it.
        /// </summary>
        public NodeSynopsis(NodeSynopsis ns)
        {
            copyFrom(ns);
        }

        public void copyFrom(NodeSynopsis o)
        {
            version = o.version;
            back_direction = o.back_direction;
            all_direction = o.all_direction;
            online_direction = o.online_direction;
            unpluged_direction = o.unpluged_direction;
            internal_direction = o.internal_direction;
            all_echos = o.all_echos;
            reserved = o.reserved;
        }


        /// <summary>
        /// The field order here is the wire layout: two bytes, five ushorts, then one long. load
        /// must read them back in exactly this order, or every later field shifts.
        /// </summary>
        public void save(SerialStream st)
        {
            SerialStreamStuff.push_byte(st, version);
            st.push(back_direction);
            SerialStreamStuff.push_ushort(st, all_direction);
            SerialStreamStuff.push_ushort(st, online_direction);
            SerialStreamStuff.push_ushort(st, unpluged_direction);
            SerialStreamStuff.push_ushort(st, internal_direction);
            SerialStreamStuff.push_ushort(st, all_echos);
            SerialStreamStuff.push_long(st, reserved);
        }

        public void load(SerialStream st)
        {
            version = SerialStreamStuff.pop_byte(st);
            back_direction = SerialStreamStuff.pop_byte(st);
            all_direction = SerialStreamStuff.pop_ushort(st);
            online_direction = SerialStreamStuff.pop_ushort(st);
            unpluged_direction = SerialStreamStuff.pop_ushort(st);
            internal_direction = SerialStreamStuff.pop_ushort(st);
            all_echos = SerialStreamStuff.pop_ushort(st);
            reserved = SerialStreamStuff.pop_long(st);
        }

        /// <summary>
        /// reserved is left out of the comparison, so two synopses that differ only in reserved
        /// count as equal.
        /// </summary>
        public bool Equals(NodeSynopsis o)
        {
            return (version == o.version) &&
                (back_direction == o.back_direction) &&
                (all_direction == o.all_direction) &&
                (online_direction == o.online_direction) &&
                (unpluged_direction == o.unpluged_direction) &&
                (internal_direction == o.internal_direction) &&
                (all_echos == o.all_echos);
        }
    }
}
