/*
 * Stores settings as plain files in a folder the caller gives, creating the folder at
 * construction. Each read or write combines that folder with the file name from the base class and
 * logs the step. Every exception is logged and rethrown, so failures reach the caller rather than
 * being swallowed.
 */
using System;
using System.IO;
using NLog;
using ElbeBex.Core.Extentions;

namespace ElbeBex.Core
{
    public class CustomFolderSettingsStorage : BaseFileSettingsStorage
    {
        private readonly string _folderPath;
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Construction fails with the original exception if the folder cannot be checked or
        /// created.
        /// </summary>
        public CustomFolderSettingsStorage(string folderPath)
        {
            _folderPath = folderPath;
            _logger.Trace("Create custom folder settings storage at {0}", _folderPath);

            try
            {
                if (!Directory.Exists(_folderPath))
                {
                    _logger.Trace("Custom folder {0} not exist. Try create...", _folderPath);
                    Directory.CreateDirectory(_folderPath);
                }

            }
            catch (Exception e)
            {
                _logger.Error(e, "Exception occurred when create custom folder settings storage at {0}".FormatWith(_folderPath));
                throw;
            }
        }

        protected override void WriteTextFile(string filename, string fileContents)
        {
            var fullname = Path.Combine(_folderPath, filename);
            try
            {
                // The old file is removed before the new content is written, so if the write then
                // fails, neither the old nor the new settings remain on disk.
                if (File.Exists(fullname))
                {
                    _logger.Trace("Delete file {0} with old settings", fullname);
                    File.Delete(fullname);
                }
                _logger.Trace("Try write settings to file {0}", fullname);
                File.WriteAllText(fullname, fileContents);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Exception occurred when write settings at file {0}".FormatWith(fullname));
                throw;
            }
        }

        protected override string ReadTextFile(string filename)
        {
            var fullname = Path.Combine(_folderPath, filename);
            try
            {
                // A missing file returns null rather than throwing. The base Load passes it on,
                // and SettingsProvider treats it as "nothing stored yet".
                if (!File.Exists(fullname))
                {
                    _logger.Trace("Could not locate file {0} with settings. Return 'null' content", fullname);
                    return null;
                }
                _logger.Trace("Try read settings from file {0}", fullname);
                return File.ReadAllText(fullname);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Exception occurred when read settings from file {0}".FormatWith(fullname));
                throw;
            }
        }
        
    }
}
