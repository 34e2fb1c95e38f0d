using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CommonKit.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ElbeBex.Core.Config.Json
{
    /// <summary>
    /// A configuration kept in one JSON file: an object whose properties are the sections.
    /// The file is read when created (if it exists) and written again on every Set and Remove.
    /// </summary>
    public class JsonOneFileConfiguration : IConfiguration
    {
        private readonly string _fileName;
        private readonly JObject _root;
        private readonly object _sync = new object();

        // A stored section replaces the lists a fresh section fills in its constructor, rather
        // than being appended to them.
        private static readonly JsonSerializer Serializer = JsonSerializer.Create(
            new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });

        public JsonOneFileConfiguration(string fileName)
        {
            _fileName = fileName ?? throw new ArgumentNullException(nameof(fileName));
            _root = File.Exists(fileName) ? JObject.Parse(File.ReadAllText(fileName)) : new JObject();
        }

        public string FileName => _fileName;

        public IEnumerable<ConfigurationKey> AvalableParts
        {
            get
            {
                lock (_sync) return _root.Properties().Select(a => (ConfigurationKey)a.Name).ToArray();
            }
        }

        public bool Exist<TPocoType>(ConfigurationKey key)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            lock (_sync) return _root.ContainsKey(key.Name);
        }

        /// <summary>
        /// A missing section gives defaultValue; nothing is written.
        /// </summary>
        public TPocoType Get<TPocoType>(ConfigurationKey key, TPocoType defaultValue)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            lock (_sync)
            {
                var token = _root[key.Name];
                return token == null ? defaultValue : token.ToObject<TPocoType>(Serializer);
            }
        }

        public void Set<TPocoType>(ConfigurationKey key, TPocoType value)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            lock (_sync)
            {
                _root[key.Name] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
                Save();
            }
        }

        public void Remove(ConfigurationKey key)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            lock (_sync)
            {
                if (_root.Remove(key.Name)) Save();
            }
        }

        private void Save()
        {
            var folder = Path.GetDirectoryName(Path.GetFullPath(_fileName));
            if (!Directory.Exists(folder)) Directory.CreateDirectory(folder);
            File.WriteAllText(_fileName, _root.ToString(Formatting.Indented));
        }
    }
}
