/*
 * Typed shortcuts over IProfile that store each POCO type under its simple type name and supply a
 * freshly constructed instance as the default on reads. Types with the same simple name in
 * different namespaces share one key.
 */
using Newtonsoft.Json.Linq;
using CommonKit.Configuration;
using ElbeBex.Core.Profiles;

namespace ElbeBex.Core.Config
{
    public static class ConfigurationExtentions
    {
        public static TPocoType Get<TPocoType>(this IProfile src, string key)
            where TPocoType : new()
        {
            // A new default instance is built on every call, even when the key already exists.
            var defaultValue = new TPocoType();
            return src.Get(key, defaultValue);
        }

        public static TPocoType Get<TPocoType>(this IProfile src)
            where TPocoType : new()
        {
            var defaultValue = new TPocoType();
            return src.Get(typeof(TPocoType).Name, defaultValue);
        }

        public static void Set<TPocoType>(this IProfile src, TPocoType value)
            where TPocoType : new()
        {
            src.Set(typeof(TPocoType).Name, value);
        }

        public static void Remove<TPocoType>(this IProfile src)
            where TPocoType : new()
        {
            src.Remove(typeof(TPocoType).Name);
        }
    }
}
