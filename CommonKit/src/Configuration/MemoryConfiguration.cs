/*
 * In-memory IConfiguration backed by a thread-safe dictionary keyed by ConfigurationKey, with
 * values held as objects and cast back on read.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace CommonKit.Configuration
{
    public class MemoryConfiguration : IConfiguration
    {
        private readonly ConcurrentDictionary<ConfigurationKey, object> _configCache = new ConcurrentDictionary<ConfigurationKey, object>();

        public IEnumerable<ConfigurationKey> AvalableParts => _configCache.Keys;

        /// <summary>
        /// The type parameter plays no part; only the presence of the key is checked.
        /// </summary>
        public bool Exist<TPocoType>(ConfigurationKey key)
        {
            return _configCache.ContainsKey(key);
        }

        public TPocoType Get<TPocoType>(ConfigurationKey key, TPocoType defaultValue)
        {
            if (key == null)
                throw new ArgumentNullException("key");
            if (defaultValue == null)
                throw new ArgumentNullException("defaultValue");

            // A missing key stores the supplied default, so later reads get this stored value
            // rather than their own default.
            var value = _configCache.GetOrAdd(key, _ => defaultValue);
            // A value stored under a different type fails this cast with InvalidCastException.
            return (TPocoType)value;
        }

        public void Set<TPocoType>(ConfigurationKey key, TPocoType value)
        {
            _configCache.AddOrUpdate(key, value, (_, __) => value);
        }

        public void Remove(ConfigurationKey key)
        {
            object tmpowo;
            _configCache.TryRemove(key, out tmpowo);
        }
    }
}
