/*
 * Chain of named scopes, each with a settable parent, where values of T are read and written by
 * name. Keys are registered with iContextAction<T> handlers, whose own tryGet and trySet receive
 * the context and the name.
 */
using System.Collections.Generic;

namespace Tormeno.Net.Desc.DSL.Symbol
{
    public interface iContext<T> : iBegotten<iContext<T>>
    {
        /// <summary>
        /// Declares Parent again with a setter, which adds write access to the read-only Parent
        /// from iBegotten.
        /// </summary>
        iContext<T> Parent { get; set; }
        bool tryGet(string name, out T val);
        bool trySet(string name, T val);

        void add(string key, iContextAction<T> value);

        bool remove(string key);

        IEnumerable<string> Keys { get; }
    }
}
