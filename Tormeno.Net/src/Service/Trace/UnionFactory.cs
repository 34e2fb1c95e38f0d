/*
 * Maps each key to a creator and builds union values on request. Registering a key twice throws,
 * make throws for an unknown key, and tryMake reports an unknown key with false instead.
 */
using System;
using System.Collections.Generic;

namespace Tormeno.Net.Service.Trace
{
    public class UnionFactory<TKey> : iUnionFactory<TKey>
    {
        public void registerFactory(TKey key, Func<iUnionValue<TKey>> factory)
        {
            if (factory == null) throw new ArgumentNullException("factory");
            dict.Add(key, factory);
        }

        public iUnionValue<TKey> make(TKey key)
        {
            return dict[key]();
        }

        public bool tryMake(TKey key, out iUnionValue<TKey> result)
        {
            result = null;
            if (!dict.TryGetValue(key, out Func<iUnionValue<TKey>> f)) return false;
            // The creator is called anew each time, so values are shared only if the creator
            // shares them.
            result = f();
            return true;
        }

        public bool contains(TKey key)
        {
            return dict.ContainsKey(key);
        }

        private Dictionary<TKey, Func<iUnionValue<TKey>>> dict = new Dictionary<TKey, Func<iUnionValue<TKey>>>();
    }
}
