/*
 * Maps a settings key to a text file and chooses between plain and AES-encrypted storage;
 * subclasses supply only the raw read and write of a named text file. A non-blank secure string
 * selects the private path, which encrypts with that string and adds the ".sec.settigns" suffix.
 * Otherwise the text is stored unchanged under ".settings". Because the suffixes differ, one key
 * can hold both a public and a private file.
 */
using System;
using ElbeBex.Core.Extentions;

namespace ElbeBex.Core
{
    public abstract class BaseFileSettingsStorage : ISettingsStorage
    {
        private const string PrivateSettingExtention = ".sec.settigns";

        private const string PublicSettingExtention = ".settings";

        /// <summary>
        /// Implementations receive only the suffixed file name. Both shown implementations make
        /// ReadTextFile return null when the file is absent, and Load passes that null on.
        /// </summary>
        protected abstract void WriteTextFile(string filename, string fileContents);

        protected abstract string ReadTextFile(string filename);

        private static string GetPrivateFileName(string key)
        {
            return key + PrivateSettingExtention;
        }

        private static string GetPublicFileName(string key)
        {
            return key + PublicSettingExtention;
        }

        #region Private

        /// <summary>
        /// Serializes file reads and writes within one instance; encryption and decryption run
        /// outside the lock.
        /// </summary>
        private readonly object _sync=new object();

        private void SavePrivate(string key, string settingsSource, string secureString = null)
        {
            if (secureString == null)
                throw new ArgumentNullException("secureString");

            if (key == null)
                throw new ArgumentNullException("key");

            

            var fileName = GetPrivateFileName(key);
            var securedSource = settingsSource.EncryptAES(secureString);

            lock (_sync)
            {
                WriteTextFile(fileName, securedSource);
            }
            
        }

        private string LoadPrivate(string secureString, string key)
        {
            if (secureString == null)
                throw new ArgumentNullException("secureString");

            if (key == null)
                throw new ArgumentNullException("key");

            var fileName = GetPrivateFileName(key);
            string securedSource;
            lock (_sync)
            {
                securedSource = ReadTextFile(fileName);
            }

            var settingsSourceSecured = securedSource;

            // A missing file gives null, so callers can tell "never saved" apart from stored
            // content.
            return settingsSourceSecured == null
                ? null
                : settingsSourceSecured.DecryptAES(secureString);
        }

        private void SavePublic(string key, string source)
        {
            if (key == null)
                throw new ArgumentNullException("key");

            if (source == null)
                throw new ArgumentNullException("source");

            var fileName = GetPublicFileName(key);
            lock (_sync)
            {
                WriteTextFile(fileName,source);
            }
        }

        private string LoadPublic(string key)
        {
            if (key == null)
                throw new ArgumentNullException("key");

            string source;
            var fileName = GetPublicFileName(key);

            lock (_sync)
            {
                source = ReadTextFile(fileName);
            }

            return source;
        }
        #endregion

        /// <summary>
        /// Example: Save("ui", json) writes json to "ui.settings", while Save("ui", json, "bob")
        /// writes the AES text to "ui.sec.settigns". A secure string that IsNullOrWhiteSpace
        /// reports as blank takes the public path.
        /// </summary>
        public void Save(string key, string settingsSource, string secureString = null)
        {
            if (secureString.IsNullOrWhiteSpace())
            {
                SavePublic(key, settingsSource);
                return;
            }
            SavePrivate(key, settingsSource, secureString);
        }

        /// <summary>
        /// Uses the same test as Save, so a load must pass the same secure string, or lack of one,
        /// that the save used; otherwise it reads the other file.
        /// </summary>
        public string Load(string key, string secureString = null)
        {
            if (!secureString.IsNullOrWhiteSpace())
                return LoadPrivate(secureString, key);
            return LoadPublic(key);
        }
    }
}
