/*
 * Keeps an ordered list of Instance objects that can be read back by position or by Name.
 */
using System;
using System.Collections.Generic;

namespace Tormeno.UDDB {

    public class Cortege {
        private List<Instance> list;
        public Cortege() {
            this.list = new List<Instance>();
        }

        public void add(Instance inst) {
            this.list.Add(inst);
        }

        /// <summary>
        /// add does not check names, so with duplicates this returns the first match; null if none.
        /// </summary>
        public Instance this[string name] {
            get {
                foreach (Instance i in this.list) {
                    if (i.Name == name)
                        return i;
                }
                return null;
            }
        }

        /// <summary>
        /// Past the end gives null; a negative index still throws.
        /// </summary>
        public Instance this[int inx] {
            get {
                if (inx < this.list.Count)
                    return this.list[inx];
                return null;
            }
        }

        public void clear() {
            this.list.Clear();
        }

        public int Count {
            get { return this.list.Count; }
        }
    }

}
