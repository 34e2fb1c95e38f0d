/*
 * Keeps user accounts in an in-memory dictionary keyed by user name. The constructor loads the
 * dictionary from a DES-encrypted JSON file at the path IAppInfo supplies, and Dispose writes it
 * back. If the file is missing or cannot be read, the repository starts empty instead of failing.
 * After construction, each read or change locks the dictionary, and changes reach disk only when
 * Dispose runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using NLog;
using Newtonsoft.Json;
using ElbeBex.Core.Extentions;

namespace ElbeBex.Core
{
    [Export(typeof(IAuthRepository))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class AuthRepository : IAuthRepository
    {
        /// <summary>
        /// Assigned once in the constructor, either from the file or as an empty dictionary, and
        /// also serves as the lock object for every accessor.
        /// </summary>
        private readonly Dictionary<string, UserData> _data;
        private readonly string _filePath;
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        protected static string _loggger;
        /// <summary>
        /// Appends the digits 0 through 7, giving eight characters, which as ASCII are eight bytes:
        /// the size DES needs for both key and IV. Load and save use the same value, so the file
        /// round-trips.
        /// </summary>
        static AuthRepository()
        {
            _loggger = "";

            for (int i = 0; i < 8; i++)
            {
                _loggger += i.ToString();
            }
        }

        [ImportingConstructor]
        public AuthRepository(IAppInfo appInfo)
        {
            _logger.Trace("ctor");
            _filePath = appInfo.AuthFilePath;

            if (File.Exists(_filePath))
            {
                try
                {
                    _logger.Trace("Try read acc repo " + _filePath);
                    var des = new DESCryptoServiceProvider()
                    {
                        Key =Encoding.ASCII.GetBytes(_loggger),
                        IV = Encoding.ASCII.GetBytes(_loggger)
                    };


                    using (var cryptStream = new CryptoStream(File.OpenRead(_filePath), des.CreateDecryptor(), CryptoStreamMode.Read))
                    using (var sr = new StreamReader(cryptStream))
                    {
                        _data = JsonConvert.DeserializeObject<Dictionary<string, UserData>>(sr.ReadToEnd());
                    }
                    // Returning here keeps the loaded dictionary. Any exception falls through to
                    // the empty-dictionary path below, so a corrupt file or a different key gives
                    // an empty repository rather than a failed construction.
                    return;
                }
                catch (Exception e)
                {
                    _logger.Error(e, $"acc repo not loaded from {_filePath}");
                }
            }

            _logger.Warn("Load empty acc repo ");
            _data = new Dictionary<string, UserData>();
        }

        public void Add(UserData data)
        {
            lock (_data)
            {
                // Dictionary.Add throws if the user name is already present, so use Save to
                // overwrite an existing entry.
                _data.Add(data.UserName, data);
            }
        }

        public void Remove(string userName)
        {
            lock (_data)
            {
                // Removing a name that isn't present does nothing.
                _data.Remove(userName);
            }
        }

        public bool Exist(string userName)
        {
            lock (_data)
            {
                return _data.ContainsKey(userName);
            }
        }

        public UserData GetUser(string userName)
        {
            lock (_data)
            {
                // Throws KeyNotFoundException for an unknown name, so check Exist first.
                return _data[userName];
            }
        }

        public void Save(UserData data)
        {
            lock (_data)
            {
                // Inserts a new entry or replaces the existing one for data.UserName.
                _data[data.UserName] = data;
            }
        }

        public UserData[] GetAllUsers()
        {
            lock (_data)
            {
                // Copies the values into a new array while holding the lock, so callers can
                // enumerate the result after the lock is released.
                return _data.Values.ToArray();
            }
        }

        /// <summary>
        /// Writes the whole dictionary back to disk. The old file is deleted first because
        /// File.OpenWrite does not truncate, and a shorter ciphertext would otherwise leave old
        /// trailing bytes. Errors are logged and rethrown.
        /// </summary>
        public void Dispose()
        {
            _logger.Trace("try save acc repo to file " + _filePath);
            try
            {
                if (File.Exists(_filePath))
                {
                    File.Delete(_filePath);
                }
                Directory.CreateDirectory(Path.GetDirectoryName(_filePath));
                var des = new DESCryptoServiceProvider()
                {
                    Key =Encoding.ASCII.GetBytes(_loggger),
                    IV = Encoding.ASCII.GetBytes(_loggger)
                };
            
                // Disposing the writer and the CryptoStream writes the final padded block, so the
                // file is complete only after both using blocks end.
                using (var cryptStream = new CryptoStream(File.OpenWrite(_filePath), des.CreateEncryptor(), CryptoStreamMode.Write))
                using (var sw = new StreamWriter(cryptStream))
                {
                    sw.Write(JsonConvert.SerializeObject(_data));
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Error to save acc repo {_filePath}");
                throw;
            }
        }
    }
}
