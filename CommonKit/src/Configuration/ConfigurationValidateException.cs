using System;

namespace CommonKit.Configuration
{
    /// <summary>
    /// A configuration section failed its validation; Key names the section.
    /// </summary>
    public class ConfigurationValidateException : Exception
    {
        public ConfigurationValidateException(string key, string message) : base(message)
        {
            Key = key;
        }

        public ConfigurationValidateException(string key, string message, Exception inner) : base(message, inner)
        {
            Key = key;
        }

        public string Key { get; }
    }
}
