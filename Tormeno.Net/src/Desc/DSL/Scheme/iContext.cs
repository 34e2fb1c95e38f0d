/*
 * Named store of Instance values for the scheme DSL that also resolves expressions through
 * iResolver. Entries can be added, checked, removed, read and overwritten, and the store can be
 * listed, counted and cleared.
 */
using Tormeno.Net.Libs;
using System.Collections.Generic;

namespace Tormeno.Net.Desc.DSL.Scheme
{
    public enum eContextAction
    {
        ParamsDecl, ParamsApply, Push
    }

    public interface iContext : iResolver
    {
        IEnumerable<KeyValuePair<string, Instance>> Items { get; }
        int Count { get; }

        void clear();
        bool contains(string name);
        /// <summary>
        /// by_ref defaults to false when a caller leaves it out.
        /// </summary>
        void add(string name, Instance v, bool by_ref = false);
        bool remove(string name);
        bool tryGet(string name, out Instance result);
        /// <summary>
        /// Returns a bool, unlike add, so a caller can tell whether the update went through.
        /// </summary>
        bool trySet(string name, Instance v);
    }
}
