/*
 * Turns typed settings objects into JSON and back, and leaves storing the text to an
 * ISettingsStorage. Dates are written in ISO form and enums as names. The same two converters
 * serve both directions, so saved text reads back. Errors in either direction are logged with the
 * key and type name and then rethrown.
 */
using System;
using System.ComponentModel.Composition;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using NLog;
using ElbeBex.Core.Extentions;
using Formatting = Newtonsoft.Json.Formatting;

namespace ElbeBex.Core
{
    [Export(typeof(ISettingsProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class SettingsProvider : ISettingsProvider
    {
        private readonly ISettingsStorage _settingsStorage;

        private readonly JsonConverter _dateTimeConveter = new IsoDateTimeConverter();

        private readonly JsonConverter _enumConverter = new StringEnumConverter();

        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        [ImportingConstructor]
        public SettingsProvider([Import(AllowDefault = true)] ISettingsStorage settingsStorage = null)
        {
            // AllowDefault lets MEF pass null when no storage is exported, and isolated storage is
            // then used.
            _settingsStorage = settingsStorage ?? new IsolatedSettingsStorage();
        }

        public T GetSettings<T>(string key, string secureString = null) where T : new()
        {
            if (key == null)
                throw new ArgumentNullException(nameof(key));

            try
            {
                var content = _settingsStorage.Load(key, secureString);
                // When storage returns null, default(T) is saved under the key and returned, so
                // the next load finds stored content.
                if (content == null)
                {
                    var setting = default(T);
                    SaveSettings(key, setting, secureString);
                    return setting;
                }

                return JsonConvert.DeserializeObject<T>(content, _dateTimeConveter, _enumConverter);
            }
            catch (Exception e)
            {
                var message = "Couldn't load setting: key='{0}', type = '{1}'".FormatWith(key, typeof (T));
                _logger.Error(e,message);
                throw;
            }
        }

        public void SaveSettings<T>(string key, T settings, string secureString = null)
        {
            if (key == null)
                throw new ArgumentNullException(nameof(key));

            try
            {
                // Indented output keeps files readable; secureString passes through unchanged, so
                // the storage decides between plain and encrypted files.
                var serialized = JsonConvert.SerializeObject(settings, Formatting.Indented, _dateTimeConveter, _enumConverter);
                _settingsStorage.Save(key, serialized, secureString);
            }
            catch (Exception e)
            {
                var message = "Couldn't save setting: key='{0}', type = '{1}'".FormatWith(key, typeof(T));
                _logger.Error(e, message);
                throw;
            }
        }
    }
}
