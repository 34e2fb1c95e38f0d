/*
 * Holds named Instance values for evaluation and resolves dotted paths against them. Values are
 * cloned on insertion unless marked by-reference. trySet copies into the stored instance rather
 * than replacing it. ContextExtention adds a lookup that throws when tryGet fails.
 */
using Tormeno.Net.Libs;
using System;
using System.Collections.Generic;

namespace Tormeno.Net.Desc.DSL.Scheme
{
    public class Context : iContext, iResolver
    {

        private readonly Dictionary<string, Instance> items = new Dictionary<string, Instance>();

        public Context()
        {
        }

        /// <summary>
        /// Parameters flagged ByRef share the supplied instance; the rest are stored as clones, so
        /// later writes do not reach the caller's value. A repeated name throws from the
        /// dictionary.
        /// </summary>
        public Context(IEnumerable<ContextParametrInitializer> params_list)
        {
            foreach (ContextParametrInitializer item in params_list)
            {
                add(item.Parametr.Name, item.Value, item.Parametr.ByRef);
            }
        }

        public IEnumerable<KeyValuePair<string, Instance>> Items { get { return items; } }
        public int Count { get { return items.Count; } }
        public void clear()
        {
            items.Clear();
        }

        /// <summary>
        /// The first segment names a variable, and each later segment is looked up with getItem on
        /// the previous result: "cfg.port.speed" reads items["cfg"], then its "port", then that
        /// item's "speed". An unknown root throws KeyNotFoundException; a missing member throws a
        /// general exception naming both the expression and the segment.
        /// </summary>
        public Instance resolve(string expression)
        {
            if (expression == null) throw new ArgumentNullException("expression");
            string[] parts = expression.Split('.');
            Instance result;
            if (items.TryGetValue(parts[0], out result) == false)
            {
                throw new KeyNotFoundException(string.Format("Not found variable {0}", parts[0]));
            }

            for(int i = 1; i < parts.Length; i ++)
            {
                result = result.getItem(parts[i]);
                if (result == null) throw new Exception(string.Format("Для выражения '{0}' не найден элемент '{1}'", expression, parts[i]));
            }
            return result;
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException when the name already exists.
        /// </summary>
        public void add(string name, Instance v, bool by_ref = false)
        {
            if (name == null) throw new ArgumentNullException("name");
            items.Add(name, by_ref ? v : v.clone());
        }
        public bool remove(string name)
        {
            return items.Remove(name);
        }
        public bool tryGet(string name, out Instance result)
        {
            return items.TryGetValue(name, out result);
        }

        /// <summary>
        /// Returns false for an unknown name instead of adding it. The stored object is kept and
        /// filled from v, so anyone holding the same instance, such as a by-reference parameter,
        /// sees the new value.
        /// </summary>
        public bool trySet(string name, Instance v)
        {
            if (v == null) throw new ArgumentNullException("v");
            Instance item;
            if (items.TryGetValue(name, out item) == false) return false;
            item.copyFrom(v);
            return true;
        }

        public bool contains(string name)
        {
            return items.ContainsKey(name);
        }
    }
    public static class ContextExtention
    {
        /// <summary>
        /// Unlike tryGet, a missing name throws KeyNotFoundException.
        /// </summary>
        public static Instance get(this iContext ctx, string name)
        {
            Instance i;
            if (ctx.tryGet(name, out i))
            {
                return i;
            }
            throw new KeyNotFoundException(string.Format("Не найден элемент '{0}'", name));
        }

        public static void spawn(this iContext parent_context, iContext child_context, IEnumerable<KeyValuePair<string, string>> args_list)
        {
        }
        public static void spawn(this iContext parent_context, iContext child_context, IEnumerable<KeyValuePair<string, Instance>> args_list)
        {
            foreach (KeyValuePair<string, Instance> item in args_list)
            {

            }
        }
    }
}
