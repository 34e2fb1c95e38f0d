/*
 * Keeps an ordered list of named, typed argument definitions that can be read by position or by
 * name, or rebuilt from a database argument list.
 */
using System;
using System.Collections.Generic;
using Tormeno.UDDB;

namespace Tormeno.Net.Desc
{
    public class ArgumentList : iNamedSelector<Typedef>
    {
        private List<Typedef> args;

        public ArgumentList()
        {
            this.args = new List<Typedef>();
        }

        /// <summary>
        /// Replaces the whole list. Each database entry's type is resolved against host and
        /// appended through add(name, type), so positions restart at 0 in database order.
        /// </summary>
        public void copyFrom(iInterface host, UDDB.ArgumentList o)
        {
            this.args.Clear();
            for (int i = 0; i < o.Count; i++) {
                this.add(o.getName(i), InterfaceStuff.resolve(host, o.getType(i)));
            }
        }

        /// <summary>
        /// The new Typedef gets the current count as its position; for example, the third argument
        /// added gets 2.
        /// </summary>
        public void add(string name, iType t)
        {
            this.args.Add(new Typedef(t, this.args.Count) { Name = name });
        }

        /// <summary>
        /// Appends the Typedef as given, without changing its stored position to match the list.
        /// </summary>
        public void add(Typedef arg)
        {
            this.args.Add(arg);
        }

        public Typedef this[int inx]
        {
            get { return this.args[inx]; }
        }

        public Typedef this[string name]
        {
            get { return this.getItem(name); }
        }

        /// <summary>
        /// True as soon as any argument's type is polymorphous; an empty list gives false.
        /// </summary>
        public bool Polymorphous
        {
            get {
                for (int i = 0; i < this.args.Count; i++) {
                    if (this.args[i].Type.Polymorphous)
                        return true;
                }
                return false;
            }
        }

        public int ItemsCount
        {
            get { return this.args.Count; }
        }

        public IEnumerable<Typedef> Items
        {
            get { return this.args; }
        }

        public Typedef getItem(int index)
        {
            return this.args[index];
        }

        /// <summary>
        /// Searches linearly and returns the first argument with that name, or null if none
        /// matches; the string indexer relies on this.
        /// </summary>
        public Typedef getItem(string name)
        {
            for (int i = 0; i < this.args.Count; i++) {
                if (this.args[i].Name == name)
                    return this.args[i];
            }
            return null;
        }
    }
}
