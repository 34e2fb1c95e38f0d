/*
 * Stores a set of enum members as the bits of one uint, with bit n standing for the member whose
 * integer value is n. Add, remove, intersect and mask operations change the set in place and
 * return it for chaining. The constructor counts the enum's members and refuses more than 32, and
 * that count also defines the full set. RawData exposes the bits without any check.
 */
namespace Tormeno.UDDB.Libs
{
    using System;
    using System.Text;

    public class Set<Enumeration> where Enumeration : struct, IConvertible, IComparable, IFormattable
    {
        private uint
            map;
        private readonly int
            max_count;

    //ctors---
        public Set()
        {
            var s = Enum.GetValues(default(Enumeration).GetType());
            max_count = s.Length;

            // Only the number of members is checked; each bit position comes from a member's
            // integer value.
            if(max_count > 32)
                throw new Exception("Число элементов перечисления для Set<enum> не может быть больше 32.");

            clear();
        }
        public Set(Set<Enumeration> o) : this()
        {
            copyFrom(o);
        }
        public Set(params Enumeration[] en) : this()
        {
            add(en);
        }
    //ctors---

        public bool Equals(Set<Enumeration> o)
        {
            return map == o.map;
        }
        public Set<Enumeration> copyFrom(Set<Enumeration> src)
        {
            map = src.map;
            return this;
        }
        public Set<Enumeration> clone()
        {
            return new Set<Enumeration>(this);
        }

        public void clear()
        {
            map = 0;
        }
        public void set()
        {
            // Shifting a ulong keeps a 32-member enum working: 1 << 32 on a uint would wrap to 1,
            // but as a ulong it gives 2^32, and subtracting 1 sets all 32 bits. With 3 members the
            // mask is 0b111.
            map = (uint)(((ulong)1 << max_count) - 1);
        }

    //contains---
        public bool contains(Enumeration en)
        {
            return ((ulong)map & ((ulong)1 << en.ToInt32(null))) != 0;
        }
        public bool this[Enumeration en]
        {
            get
            {
                return contains(en);
            }
            set
            {
                var t = en.ToInt32(null);
                if(value)
                    map |= ((uint)1 << t);
                else
                    map &= ~((uint)1 << t);
            }
        }
    //contains---

    //operations---
        public Set<Enumeration> add(Enumeration en)
        {
            map |= ((uint)1 << en.ToInt32(null));
            return this;
        }
        public Set<Enumeration> add(Set<Enumeration> o)
        {
            map |= o.map;
            return this;
        }
        public Set<Enumeration> add(params Enumeration[] set)
        {
            foreach(var x in set)
                add(x);
            return this;
        }
        public Set<Enumeration> remove(Enumeration en)
        {
            map &= ~((uint)1 << en.ToInt32(null));
            return this;
        }
        public Set<Enumeration> remove(Set<Enumeration> o)
        {
            map &= ~o.map;
            return this;
        }
        public Set<Enumeration> remove(params Enumeration[] set)
        {
            foreach(var x in set)
                remove(x);
            return this;
        }
        public Set<Enumeration> and(Set<Enumeration> o)
        {
            map &= o.map;
            return this;
        }
        /// <summary>
        /// Unlike and(Set), this leaves the set unchanged and builds a new set holding only the
        /// listed members that this set contains.
        /// </summary>
        public Set<Enumeration> and(params Enumeration[] set)	//Возвращает нов. Set с общими флагами
        {
            var r = new Set<Enumeration>();
            foreach(var x in set)
                r[x] = contains(x);
            return r;
        }
    //operations---

        public bool IsEmpty
        {
            get {return map == 0;}
        }
        public bool IsFull
        {
            get {return map == (((ulong)1 << max_count) - 1);}
        }

        //insert in 'this' all bits from the source set but only where the mask is
        public Set<Enumeration> insertByMask(Set<Enumeration> source, Set<Enumeration> mask)
        {
            // Only adds bits: a bit already set in this set stays set even where the mask is
            // clear.
            map |= source.map & mask.map;
            return this;
        }

        public override string ToString()
        {
            var t = typeof(Enumeration);
            var s = Enum.GetNames(t);
            var e = Enum.GetValues(t);
            var r = new StringBuilder(0x200);

            // Appends names in the order Enum.GetValues returns them, and only for members whose
            // bit is set.
            for(int i = 0; i < e.Length; i++)
            {
                var fi = (int)e.GetValue(i);
                if(((ulong)map & ((ulong)1 << fi)) != 0)
                {
                    r.Append(s[i]);
                    if((i+1) != e.Length)
                        r.Append(", ");
                }
            }

            return r.ToString();
        }
        /// <summary>
        /// Setting the raw bits skips the member-count limit, so IsFull stays false if bits above
        /// the member count are set.
        /// </summary>
        public uint RawData
        {
            get{return map;}
            set{map = value;}
        }
    }
}
