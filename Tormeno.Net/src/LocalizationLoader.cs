/*
 * Loads translated strings from .resx files into one key-to-text table and answers lookups from it
 * through iLocalizationService.localize. loadFolder scans the "langs" subfolder and passes each
 * file named for the requested language to loadResX, which adds entries without replacing existing
 * keys. applyLocalization hands the loader to a device library, which queries it.
 * LocalizationExporter writes one "<device name>.<lang>.resx" per device into the same subfolder,
 * the naming the loader accepts, so exported files can be translated and loaded back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Tormeno.Net.Desc;
using System.Resources;
using System.IO;
using Tormeno.Net.Desc.Attribute;

namespace Tormeno.Net
{
    public class LocalizationLoader : IDisposable, iLocalizationService
    {
        /// <summary>
        /// Shared by the loader and the exporter; both combine it with the caller's base folder.
        /// </summary>
        public const string LocalizationFolderName = "langs";

        Dictionary<string, string> dict;
        
        public LocalizationLoader(int cap = 4096)
        {
            dict = new Dictionary<string, string>(cap);
        }

        /// <summary>
        /// Only empties the table; the instance stays usable and can be loaded again.
        /// </summary>
        public void Dispose()
        {
            dict.Clear();
        }
        public void clear()
        {
            dict.Clear();
        }

        /// <summary>
        /// Exposes the live table rather than a copy; adding entries while a caller enumerates it
        /// makes that enumeration throw.
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> Items
        {
            get { return dict; }
        }

        /// <exception cref="DirectoryNotFoundException"></exception>
        /// <exception cref="IOException"></exception>
        public int loadFolder(string uddb_folder_path, string lang)
        {
            // Sums the loadResX results, which count rejected duplicate keys, not loaded entries.
            int counter = 0;
            string folder = Path.Combine(uddb_folder_path, LocalizationFolderName);

            // Not recursive, and Directory.GetFiles gives no guaranteed order, so which file
            // supplies a duplicated key can vary.
            foreach (var file in Directory.GetFiles(folder))
            {
                if (isCurrentLangResxFile(file, lang))
                {
                    counter += loadResX(file);
                }
            }

            return counter;
        }
        /// <exception cref="ArgumentException"></exception>
        public int loadResX(string full_file_name)
        {
            // Counts entries whose key is already present; the first value loaded for a key is
            // kept and later ones are dropped.
            int cnt = 0;

            using (var rr = new ResXResourceReader(full_file_name))
            {
                foreach (DictionaryEntry de in rr)
                {
                    try
                    {
                        // The `as string` cast turns any non-string resource value into a null
                        // entry.
                        dict.Add(de.Key as string, de.Value as string);
                    }
                    catch (ArgumentException e)//ключ задвоен
                    {
                        cnt++;
                    }
                }
            }

            return cnt;
        }
        
        /// <exception cref="ArgumentException"></exception>
        public int loadResX(Stream file)
        {
            int cnt = 0;

            using (var rr = new ResXResourceReader(file))
            {
                foreach (DictionaryEntry de in rr)
                {
                    try
                    {
                        dict.Add(de.Key as string, de.Value as string);
                    }
                    catch (ArgumentException e)//ключ задвоен
                    {
                        cnt++;
                    }
                }
            }

            return cnt;
        }

        public void applyLocalization(iDeviceLibrary lib)
        {
            lib.applyLocalization(this, true);
        }

        bool iLocalizationService.localize(string key, out string value)
        {
            return dict.TryGetValue(key, out value);
        }
        /// <summary>
        /// Compares the name without its last extension: "Pump.ru.resx" gives "Pump.ru", which ends
        /// with ".ru", while "Pump.resx" does not match.
        /// </summary>
        bool isCurrentLangResxFile(string file, string lang)
        {
            return Path.GetFileNameWithoutExtension(file).EndsWith("." + lang);
        }
    }
    
    /// <summary>
    /// создает res-файлы, которые надо перевести
    /// </summary>
    public static class LocalizationExporter
    {
        public static IEnumerable<iDevice> selectLocalizableDevice(this iDeviceLibrary dev)
        {
            foreach (var d in dev.Devices)
            {
                if (d.hasLocalisableAttr())
                {
                    yield return d;
                }
            }
            yield break;
        }
        public static void export(IEnumerable<iDevice> devs, string lang, string folder_path)
        {
            foreach (var d in devs)
            {
                export(d, folder_path, lang);
            }
        }
        public static void export(iDevice dev, string uddb_folder_path, string lang)
        {
            string folder = Path.Combine(uddb_folder_path, LocalizationLoader.LocalizationFolderName);
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            // Follows the naming isCurrentLangResxFile accepts, e.g. device "Pump" with lang "ru"
            // gives "Pump.ru.resx".
            string file = Path.Combine(folder, dev.Name + "." + lang + ".resx");
            using (var resx = new ResXResourceWriter(file))
            {
                dev.observeLocalizationString((k, v) =>
                {
                    // Empty and null strings are left out of the file, so they never reach the
                    // loader's table.
                    if (!string.IsNullOrEmpty(v))   resx.AddResource(k, v);
                }, true);
            }
        }
        public static void export(iDevice dev, Stream dst)
        {
            using (var resx = new ResXResourceWriter(dst))
            {
                dev.observeLocalizationString((k, v) =>
                {
                    if (!string.IsNullOrEmpty(v))   resx.AddResource(k, v);
                }, true);
            }
        }
    }
}
