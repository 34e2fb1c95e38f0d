/*
 * Defines a configuration section key. Equality, hashing and the == operators all use ordinal
 * comparison of Name, so keys that differ only in case are distinct.
 */
using System;

namespace CommonKit.Configuration
{
    /// <summary>
    /// Name of a configuration section. Compared by ordinal name; a string converts to it.
    /// </summary>
    public sealed class ConfigurationKey : IEquatable<ConfigurationKey>
    {
        public ConfigurationKey(string name)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
        }

        public string Name { get; }

        /// <summary>
        /// A null string converts to a null key instead of throwing, so code such as
        /// "ConfigurationKey k = s;" stays null-tolerant.
        /// </summary>
        public static implicit operator ConfigurationKey(string name) => name == null ? null : new ConfigurationKey(name);

        public bool Equals(ConfigurationKey other) => !ReferenceEquals(other, null) && string.Equals(Name, other.Name, StringComparison.Ordinal);

        public override bool Equals(object obj) => Equals(obj as ConfigurationKey);

        /// <summary>
        /// Hashing uses the same ordinal comparer as Equals, so equal keys hash alike in
        /// dictionaries.
        /// </summary>
        public override int GetHashCode() => StringComparer.Ordinal.GetHashCode(Name);

        /// <summary>
        /// Two null keys are equal, and a null key never equals a non-null one.
        /// </summary>
        public static bool operator ==(ConfigurationKey left, ConfigurationKey right) => ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);

        public static bool operator !=(ConfigurationKey left, ConfigurationKey right) => !(left == right);

        public override string ToString() => Name;
    }
}
