/*
 * Keeps profiles as JSON files in one folder, each file holding an '_info' section with the
 * profile's type and title. A profile's Id is its file path. Add builds that path from type and
 * title, Load opens one file by that path, and reading Profiles scans the folder for *.json files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive.Subjects;
using System.Text.RegularExpressions;
using NLog;
using ElbeBex.Core.Config.Json;


namespace ElbeBex.Core.Profiles.JsonFileStorage
{
    /// <summary>
    /// Профиль в JSON-файле
    /// </summary>
    public class JsonFileProfile : JsonOneFileConfiguration, IProfile
    {
        /// <summary>
        /// Shape of the '_info' section. Only type and title are kept there, because the profile's
        /// Id is the file path itself.
        /// </summary>
        private class ProfileDesc
        {
            public string Type { get; set; }

            public string Title { get; set; }
        }
        /// <summary>
        /// Ключ для доступа к сведениям о профайле
        /// </summary>
        public const string InfoKey = "_info";

        /// <inheritdoc />
        public JsonFileProfile(string fileName) : base(fileName)
        {
            // A missing file fails with FileNotFoundException carrying the path. An existing file
            // without an '_info' section fails next with a plain Exception naming both the path
            // and the key.
            if (!File.Exists(fileName))
                throw new FileNotFoundException(ProfileRS.JsonFileProfile_JsonFileProfile_FileNotFound, fileName);

            if (!Exist<ProfileDesc>(InfoKey))
                throw new Exception(string.Format(ProfileRS.JsonFileProfile_JsonFileProfile_ProfileInfoNotFound, fileName, InfoKey));

            var desc = Get(InfoKey, new ProfileDesc());
            // Id is the path string exactly as passed in, so one file opened through two different
            // path spellings gives two different Ids.
            Info = new ProfileInfo { Id = fileName, Title = desc.Title, Type = desc.Type };
        }

        /// <inheritdoc />
        public JsonFileProfile(ProfileInfo info) : base(info.Id)
        {
            // Stores the descriptor under '_info', which the file-path constructor requires before
            // it accepts a file as a profile.
            Set(InfoKey, new ProfileDesc { Title = info.Title, Type = info.Type });

            Info = info;
        }

        #region Implementation of IProfile

        /// <inheritdoc />
        public ProfileInfo Info { get; }

        #endregion
    }

    /// <summary>
    /// Хранилище профилей на основе JSON-файлов
    /// </summary>
    public class JsonFileProfileStorage : IProfileStorage
    {
        private const string FileExt = "json";
        private const string SearchPattern = "*." + FileExt;
        private const string ReplaceString = "_";

        private readonly string _folder;

        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Serializes folder scans in EnumerateProfiles only; Add and Load do not take this lock.
        /// </summary>
        private readonly object _sync = new object();

        /// <inheritdoc />
        public JsonFileProfileStorage(string folder)
        {
            if (folder == null)
                throw new ArgumentNullException(nameof(folder));

            _folder = folder;
            _logger.Info($"Add file profile storage from {folder}");

            if (!Directory.Exists(folder))
            {
                _logger.Info($"Profile folder not exist '{folder}'. Try create it.");
                Directory.CreateDirectory(folder);
            }
        }
        #region Implementation of IProfileStorage

        /// <inheritdoc />
        public string Folder => _folder;

        /// <inheritdoc />
        public IEnumerable<IProfile> Profiles => EnumerateProfiles();

        /// <inheritdoc />
        public IProfile Add(string title, string type)
        {
            // For type 'Journal A' and title 'Main/1', the Id becomes the folder joined with '
            // Journal_A-Main_1.json', and that full path is the profile's Id.
            return new JsonFileProfile(new ProfileInfo { Id = Path.Combine(_folder, ConvertToFileName(type, title)), Title = title, Type = type });
        }

        private static string ConvertToFileName(string type, string title)
        {
            return String.Format(" {0}-{1}.{2}", NameConvert.Replace(type, ReplaceString), NameConvert.Replace(title, ReplaceString), FileExt);
        }

        /// <inheritdoc />
        public IProfile Load(string id)
        {
            if (id == null)
                throw new ArgumentNullException(nameof(id));

            return new JsonFileProfile(id);
        }

        /// <summary>
        /// Builds a whole list on every call, so each read of Profiles rescans the folder and
        /// returns a snapshot. A file that throws while opening is logged and skipped, so the list
        /// can be shorter than the number of .json files.
        /// </summary>
        private IEnumerable<IProfile> EnumerateProfiles()
        {
            lock (_sync)
            {
                var sp = new List<IProfile>();
                foreach (var file in Directory.EnumerateFiles(_folder, SearchPattern))
                {
                    try
                    {
                        _logger.Trace($"Found profile '{file}'");
                        var journalProfile = new JsonFileProfile(file);
                        sp.Add(journalProfile);
                    }
                    catch (Exception ex)
                    {
                        _logger.Warn(ex, $"Error to load profile '{file}': {ex.Message}");
                    }
                }
                return sp;
            }
        }

        /// <summary>
        /// Matches any single character that is not a word character (letter, digit or underscore);
        /// ConvertToFileName turns each match into one underscore.
        /// </summary>
        private static readonly Regex NameConvert = new Regex(@"[^\w0-9]", RegexOptions.Compiled);
        #endregion
    }
}
