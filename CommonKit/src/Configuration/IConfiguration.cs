/*
 * Declares typed configuration storage keyed by ConfigurationKey, with existence checks and
 * removal, and a contract for config objects that provide their own default key and validate
 * themselves.
 */
using System.Collections.Generic;

namespace CommonKit.Configuration
{
    /// <summary>
    /// Typed configuration: POCO sections stored under a key.
    /// </summary>
    public interface IConfiguration
    {
        IEnumerable<ConfigurationKey> AvalableParts { get; }

        bool Exist<TPocoType>(ConfigurationKey key);

        TPocoType Get<TPocoType>(ConfigurationKey key, TPocoType defaultValue);

        void Set<TPocoType>(ConfigurationKey key, TPocoType value);

        void Remove(ConfigurationKey key);
    }

    public interface IExtendedConfig
    {
        ConfigurationKey GetDefaultKey();

        void Validate();
    }
}
