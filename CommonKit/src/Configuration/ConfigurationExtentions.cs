/*
 * Extension methods that read, write and remove IExtendedConfig sections without the caller
 * passing a key, by creating a fresh instance and asking it for its default key. On read, that
 * fresh instance is also the default value handed to IConfiguration.Get.
 */
using System.Collections.Generic;

namespace CommonKit.Configuration
{
    public static class ConfigurationExtentions
    {
        public static TPocoType Get<TPocoType>(this IConfiguration src, ConfigurationKey key) where TPocoType : new()
        {
            var defaultValue = new TPocoType();
            return src.Get(key, defaultValue);
        }

        public static TPocoType Get<TPocoType>(this IConfiguration src)
            where TPocoType : IExtendedConfig, new()
        {
            var defaultValue = new TPocoType();
            var value = src.Get(defaultValue.GetDefaultKey(), defaultValue);
            // Validation runs on the value actually returned, so an invalid stored section throws
            // here rather than later.
            value.Validate();
            return value;
        }

        public static void Set<TPocoType>(this IConfiguration src, TPocoType value)
            where TPocoType : IExtendedConfig, new()
        {
            var defaultValue = new TPocoType();
            src.Set(defaultValue.GetDefaultKey(), value);
        }

        public static void Remove<TPocoType>(this IConfiguration src)
            where TPocoType : IExtendedConfig, new()
        {
            var defaultValue = new TPocoType();
            src.Remove(defaultValue.GetDefaultKey());
        }
    }
}
