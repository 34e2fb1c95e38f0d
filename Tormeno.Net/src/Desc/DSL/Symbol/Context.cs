using System;
using System.Collections.Generic;

namespace Tormeno.Net.Desc.DSL.Symbol
{
    /// <summary>
    /// A scope of named values: each name has an action that gives (and may take) its value; a
    /// name the scope lacks is looked up in the parent scope.
    /// </summary>
    public class Context<T> : iContext<T>
    {
        /// <summary>
        /// A stored value, readable and writable.
        /// </summary>
        public class ValueAction : iContextAction<T>
        {
            public ValueAction(T value) { Value = value; }
            public T Value { get; set; }
            public bool tryGet(iContext<T> ctx, string name, out T value) { value = Value; return true; }
            public bool trySet(iContext<T> ctx, string name, T value) { Value = value; return true; }
        }

        private readonly Dictionary<string, iContextAction<T>> actions = new Dictionary<string, iContextAction<T>>();

        public Context() { }

        public Context(IEnumerable<KeyValuePair<string, iContextAction<T>>> init)
        {
            if (init != null)
                foreach (var kv in init) actions[kv.Key] = kv.Value;
        }

        public iContext<T> Parent { get; set; }

        public bool tryGet(string name, out T val)
        {
            iContextAction<T> a;
            if (actions.TryGetValue(name, out a)) return a.tryGet(this, name, out val);
            if (Parent != null) return Parent.tryGet(name, out val);
            val = default(T);
            return false;
        }

        public bool trySet(string name, T val)
        {
            iContextAction<T> a;
            if (actions.TryGetValue(name, out a)) return a.trySet(this, name, val);
            return Parent != null && Parent.trySet(name, val);
        }

        public void add(string key, iContextAction<T> value)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));
            actions[key] = value;
        }

        /// <summary>
        /// Puts a stored value under key in this scope.
        /// </summary>
        public void addSetAction(string key, T value)
        {
            add(key, new ValueAction(value));
        }

        public bool remove(string key) { return actions.Remove(key); }

        public IEnumerable<string> Keys { get { return actions.Keys; } }
    }
}
