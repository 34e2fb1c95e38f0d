/*
 * Pairs two network paths, down and up, and takes new paths from a neighbour's Point by prepending
 * the direction they arrived on to the neighbour's up path. The front of the up path names the
 * uplink direction. On the wire each path is stored as its 64-bit Raw value, down first.
 */
using System;

using Tormeno.Net.Libs;

namespace Tormeno.Net.Driver.URB
{
    public class Point : iSerializable, IEquatable<Point>
    {
        public NetPath down;
        public NetPath up;

        public Point()
        {
            down = new NetPath();
            up = new NetPath();
        }

        public Point(string _down, string _up)
        {
            this.down = new NetPath(_down);
            this.up = new NetPath(_up);
        }

        public void copyFrom(Point o)
        {
            down.copyFrom(o.down);
            up.copyFrom(o.up);
        }

        /// <summary>
        /// The neighbour's paths are accepted only if, after the prepend, neither path exceeds 14
        /// entries and both have the same length. On rejection this Point keeps its old paths; it
        /// returns true only when the new paths were adopted.
        /// </summary>
        public bool update(int directionID, Point pnt)
        {
            var t_up = pnt.up;
            t_up.push_front(directionID);

            if ((pnt.down.Length > 14) || (t_up.Length > 14))
                return false;
            else
            {
                if (pnt.down.Length != t_up.Length)
                    return false;

                down.copyFrom(pnt.down);
                up.copyFrom(t_up);
                return true;
            }
        }

        public void clear()
        {
            up.clear();
            down.clear();
        }

        public bool isUplinkDirection(int dir_id)
        {
            if (up.Length == 0)
                return false;
            return up.Front == dir_id;
        }

        /// <summary>
        /// Gives -1 when the up path is empty, which callers can use as a no-uplink marker.
        /// </summary>
        public int UplinkDirection
        {
            get
            {
                if (up.Length == 0)
                    return -1;
                return up.Front;
            }
        }

        public void save(SerialStream st)
        {
            SerialStreamStuff.push_ulong(st, down.Raw);
            SerialStreamStuff.push_ulong(st, up.Raw);
        }

        public void load(SerialStream st)
        {
            down.Raw = SerialStreamStuff.pop_ulong(st);
            up.Raw = SerialStreamStuff.pop_ulong(st);
        }

        public bool Equals(Point o)
        {
            return down.Equals(o.down) && up.Equals(o.up);
        }

        public override string ToString()
        {
            return "down:" + down + " up:" + up;
        }
    }
}
