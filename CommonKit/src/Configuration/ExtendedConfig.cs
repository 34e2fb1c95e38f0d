/*
 * Base for configuration sections that carry their own key and can check themselves. A subclass
 * passes its key to the constructor and implements InternalValidate, usually with AssertTrue and
 * AssertNotNull. Validate runs that check and turns any failure into a
 * ConfigurationValidateException naming the key.
 */
using System;
using System.ComponentModel;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Concurrent;

namespace CommonKit.Configuration
{
    [Localizable(false)]
    public abstract class ExtendedConfig : IExtendedConfig
    {
        private readonly ConfigurationKey _key;

        protected ExtendedConfig(ConfigurationKey key)
        {
            if (key == null)
                throw new ArgumentNullException("key");
            _key = key;
        }

        public ConfigurationKey GetDefaultKey() => _key;

        public void Validate()
        {
            try
            {
                this.InternalValidate();
            }
            catch (ConfigurationValidateException)
            {
                // Errors already raised by the assert helpers pass through as they are, so they
                // are not wrapped a second time.
                throw;
            }
            catch (Exception ex)
            {
                // Any other exception is wrapped with the section key, and the original is kept as
                // the inner exception.
                throw new ConfigurationValidateException(GetDefaultKey().ToString(),
                    $"Exception occure to validate config part with name {GetDefaultKey()}", ex);
            }
        }
        public abstract void InternalValidate();


        /// <summary>
        /// The message names the failing field as key.paramName followed by the given message.
        /// </summary>
        protected void AssertTrue(bool condition, string paramName, string message)
        {
            if (!condition)
                throw new ConfigurationValidateException(GetDefaultKey().ToString(),
                    $"Exception occure to validate config part with name {GetDefaultKey()}.{paramName}:{message}");
        }

        protected void AssertNotNull(object notNull, string paramName)
        {
            if (notNull == null)
                throw new ConfigurationValidateException(GetDefaultKey().ToString(),
                    $"Exception occure to validate config part with name {GetDefaultKey()}.{paramName}: param cannot be null");
        }
    }
}
