/*
 * Extension helpers for objects that know their parent. They walk the parent chain to test for a
 * parent, count ancestors, list the chain in either order, and join names into a dotted path. The
 * walks stop at the first null parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Tormeno.Net.Libs
{
    public static class BegottenExtension
    {
        public static bool hasParent<T>(this iBegotten<T> self)
        {
            return self.getParent() != null;
        }

        /// <summary>
        /// Counts ancestors only: a root gives 0, and its child gives 1.
        /// </summary>
        public static int getParentageDepth<T>(this iBegotten<T> self) where T : iBegotten<T>
        {
            int cnt = 0;

            var p = self.getParent();
            while (p != null)
            {
                p = p.getParent();
                cnt++;
            }

            return cnt;
        }

        /// <summary>
        /// Yields the object itself first, then each ancestor up to the root.
        /// </summary>
        public static IEnumerable<T> getParentage<T>(this iBegotten<T> self) where T : class, iBegotten<T>
        {

            yield return self as T;
            var p = self.getParent();

            while (p != null)
            {
                yield return p;
                p = p.getParent();
            }
        }

        /// <summary>
        /// Root first, self last. Reverse buffers the whole chain before yielding.
        /// </summary>
        public static IEnumerable<T> getParentageR<T>(this iBegotten<T> self) where T : class, iBegotten<T>
        {
            return getParentage(self).Reverse();
        }

        /// <summary>
        /// Joins names root-first with the divider. For a root "a", a child "b" and self "c" this
        /// gives "a.b.c".
        /// </summary>
        public static String buildFullName<T>(this T self, char divider = '.') where T : class, iBegotten<T>, iNamed
        {
            StringBuilder sb = new StringBuilder();

            foreach (var i in getParentageR(self))
            {
                sb.Append(i.Name).Append(divider);
            }

            // Drops the divider that was appended after the last name.
            if (sb.Length > 0)
                sb.Length--;

            return sb.ToString();
        }
    }
}
