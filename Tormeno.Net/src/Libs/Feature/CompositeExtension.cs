/*
 * Extension queries over iComposite<T> containers: an emptiness test, linear lookups by Name or ID
 * that return the first match or default(T), and a depth-first walk of nested composites.
 */
using System.Collections.Generic;

namespace Tormeno.Net.Libs.Feature
{
    public static class CompositeExtension
    {
        public static bool hasItems<T>(this iComposite<T> self)
        {
            return (self.Items != null) && (self.Items.Count != 0);
        }
        public static T getItemByName<T>(this iComposite<T> self, string name) where T : iNamed
        {
            // Items must be non-null here, whereas hasItems accepts a null Items.
            foreach(T it in self.Items)
            {
                if(it.Name == name)
                {
                    return it;
                }
            }
            return default(T);
        }
        public static T getItemByID<T>(this iComposite<T> self, int id) where T : iUnique
        {
            foreach(T it in self.Items)
            {
                if(it.ID == id)
                {
                    return it;
                }
            }
            return default(T);
        }

        /// <summary>
        /// The walk is lazy and pre-order: for root items A (with child A1) and B it yields A, A1,
        /// B, and each nesting level adds one iterator.
        /// </summary>
        public static IEnumerable<T> flatten<T>(this iComposite<T> node) where T : iComposite<T>
        {
            foreach(T it in node.Items)
            {
                yield return it;
                foreach(T c in flatten(it))
                {
                    yield return c;
                }
            }
        }

    }

}
