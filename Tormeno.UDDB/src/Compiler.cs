/*
 * Drives a command-line tool over a device database. args_parser turns switches into an Args
 * object, and the action methods (compile, verification, info, dump) take the parsed paths and
 * lists. Every action loops over languages. Each pass reloads the one database held in uddb
 * through load_source or load_binary, and both clear it first, so only one language's data is
 * loaded at a time. compile writes one binary image per language through save_binary, named by
 * UDDB.getImageName. The constructor sets the error stream on the shared Ouroboros.Instance, so it
 * affects every user of that instance.
 */
using Tormeno.UDDB.Libs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Tormeno.UDDB
{
    public class Compiler
    {
        /// <summary>
        /// Single database object that every action reloads in turn; nothing from a previous
        /// language or action survives a load.
        /// </summary>
        private UDDB uddb;
        /// <summary>
        /// Assigns the error stream on the static Ouroboros.Instance rather than on this object, so
        /// a second Compiler replaces the first one's stream. A null logger falls back to a new
        /// ErrStream.
        /// </summary>
        public Compiler(ErrorStream logger = null)
        {
            uddb = new UDDB(null);
            Ouroboros.Instance.ErrorStream = logger ?? new ErrStream();
        }
        /// <summary>
        /// Action chosen by the command line; Null means no action switch was seen.
        /// </summary>
        public enum eAction
        {
            Null,
            Help,
            Compile,
            Validate,
            Info,
            Dump,
        }
        public class Args
        {
            /// <summary>
            /// The lists must exist before clear runs, because clear empties them instead of
            /// replacing them.
            /// </summary>
            public Args()
            {
                lang_list = new List<string>();
                include_list = new List<string>();
                exclude_list = new List<string>();
                inner_path_list = new List<string>();
                clear();
            }
            public string source_path;
            public string binary_path;
            public List<string> lang_list;
            public List<string> include_list;
            public List<string> exclude_list;
            public List<string> inner_path_list;

            public eAction action;

            /// <summary>
            /// Resets every field so one Args object can be reused for another parse; the list
            /// objects are kept and emptied.
            /// </summary>
            public void clear()
            {
                source_path = null;
                binary_path = null;
                lang_list.Clear();
                include_list.Clear();
                exclude_list.Clear();
                inner_path_list.Clear();
                action = eAction.Null;
            }
        }

        #region ARGS
        /// <summary>
        /// Fills dest from scratch. Action switches must match exactly, and a later one overrides
        /// an earlier one, so "/c /v" yields Validate. Value switches are matched by prefix.
        /// Single-valued ones keep the last occurrence; list ones accumulate. Unknown switches are
        /// logged and parsing goes on.
        /// </summary>
        public void args_parser(Args dest, string[] args)
        {
            dest.clear();

            foreach (var arg in args)
            {
                // Each matched action jumps straight to the next argument, so "/c" is never tested
                // against the prefix rules below.
                switch (arg)
                {
                    case "/?":
                        dest.action = eAction.Help;
                        continue;
                    case "/c":
                        dest.action = eAction.Compile;
                        continue;
                    case "/v":
                        dest.action = eAction.Validate;
                        continue;
                    case "/i":
                        dest.action = eAction.Info;
                        continue;
                    case "/r":
                        dest.action = eAction.Dump;
                        continue;
                }

                // The value is everything after the prefix, so "/s:" alone gives an empty string
                // and "/l:ru" gives "ru".
                if (arg.StartsWith("/s:"))
                {
                    dest.source_path = arg.Substring(3);
                }
                else if (arg.StartsWith("/b:"))
                {
                    dest.binary_path = arg.Substring(3);
                }
                else if (arg.StartsWith("/l:"))
                {
                    dest.lang_list.Add(arg.Substring(3));
                }
                else if (arg.StartsWith("/d+:"))
                {
                    // The "/d+:" and "/d-:" prefixes are four characters long, hence Substring(4):
                    // "/d-:Lamp" gives "Lamp".
                    dest.include_list.Add(arg.Substring(4));
                }
                else if (arg.StartsWith("/d-:"))
                {
                    dest.exclude_list.Add(arg.Substring(4));
                }
                else if (arg.StartsWith("/p:"))
                {
                    dest.inner_path_list.Add(arg.Substring(3));
                }
                else
                    uddb.Ouroboros.log("*** Неизвестный науке ключ " + arg);
            }
        }
        #endregion


        #region ACTIONS
        public void print_help()
        {
            uddb.Ouroboros.log("*** Справка по работе с программой.");
            uddb.Ouroboros.log("Формат вызова:\nuddbc.exe <действие> [<параметры>]");
            uddb.Ouroboros.log("\nСписок действий:");
            uddb.Ouroboros.log("/? - этот текст.");
            uddb.Ouroboros.log("/с - компиляция базы данных.");
            uddb.Ouroboros.log("\tпараметры: /s, /l, /b, [/d+, /d-]");
            uddb.Ouroboros.log("/v - валидация бинарной базы данных.");
            uddb.Ouroboros.log("\tпараметры: /b, /l");
            uddb.Ouroboros.log("/i - информации о файле бинарной базы данных.");
            uddb.Ouroboros.log("\tпараметры: /b /l");
            uddb.Ouroboros.log("/r - подробная информация о любом элементе из базы данных.");
            uddb.Ouroboros.log("\tпараметры: /s либо /b, /p, [/l]");
            uddb.Ouroboros.log("За один вызов программы может быть испоненно только одно действие.");
            uddb.Ouroboros.log("\nСписок параметров:");
            uddb.Ouroboros.log("/s: - путь до текстовой базы данных;");
            uddb.Ouroboros.log("/b: - путь до бинарной базы данных;");
            uddb.Ouroboros.log("/l: - язык базы данных. может встречаться несколько раз.");
            uddb.Ouroboros.log("/d+: - имя устройства для влючения в список операции. может встречаться несколько раз");
            uddb.Ouroboros.log("/d-: - имя устройства для исключения из списка операции. может встречаться несколько раз");
            uddb.Ouroboros.log("/p: - полный путь внутри базы данных, может встречаться несколько раз. формат: <устройство>[.<интефейс>][.(<method>|<property>|<event>|<define>|<type>).<имя>]");
            uddb.Ouroboros.log("\nПримеры:");
            uddb.Ouroboros.log("uddbc.exe /c /s:\"d:\\uddb\" /b. /l:ru /l:en");
        }

        /// <summary>
        /// For each language, loads the text database, picks the devices to keep, and writes one
        /// binary image. A language whose source fails to load is skipped with no image. Only an
        /// empty language list makes the method return false.
        /// </summary>
        public bool compile(string source_path, string binary_path, List<string> lang_list, List<string> include, List<string> exclude)
        {
            uddb.Ouroboros.log("*** Компиляция базы данных.");

            // Keyed by device name, so a name selected twice is kept once.
            var dev_list = new Dictionary<string, Device>();

            if (lang_list.Count == 0)
            {
                uddb.Ouroboros.log("*** Ошибка: Не задан язык базы данных.");
                return false;
            }

            foreach (string l in lang_list)
            {
                if (load_source(source_path, l))
                {
                    // Selection restarts for each language because the database was just reloaded
                    // and the old Device objects belong to the previous load.
                    dev_list.Clear();

                    // With no include list every device goes in. Otherwise only the named ones go
                    // in, plus AbstractDevice.
                    if (include.Count == 0)
                    {
                        foreach (Device dev in uddb.enumDevices)
                            dev_list.Add(dev.Name, dev);
                    }
                    else
                    {
                        // Appends to the caller's list on every language pass, so with two
                        // languages "AbstractDevice" appears twice by the second pass.
                        include.Add("AbstractDevice");
                        foreach (string devname in include)
                        {
                            Device dev = uddb.getDevice(devname);
                            if (dev == null)
                                uddb.Ouroboros.log("*** Предупреждение: В базе данных нет устройства с именем " + devname);
                            else
                                try
                                {
                                    // Dictionary.Add throws on a name already present, for example
                                    // a repeated include entry. The empty catch drops that
                                    // duplicate.
                                    dev_list.Add(dev.Name, dev);
                                }
                                catch { }
                        }
                    }

                    // Exclusion runs after inclusion and wins. An unknown name only triggers a
                    // warning, because Remove on a missing key does nothing.
                    if (exclude.Count != 0)
                    {
                        foreach (string devname in exclude)
                        {
                            if (uddb.getDevice(devname) == null)
                                uddb.Ouroboros.log("*** Предупреждение: В базе данных нет устройства с именем " + devname);

                            dev_list.Remove(devname);
                        }
                    }

                    // Writes only dev_list.Values; whether the save succeeded is not checked here.
                    save_binary(UDDB.getImageName(binary_path, l), dev_list.Values);
                }
            }
            uddb.Ouroboros.log("*** Готово");

            return true;
        }

        /// <summary>
        /// Tries to load the image of each language and reports all failures, not only the first.
        /// The result is false if any image failed to load.
        /// </summary>
        public bool verification(string binary_path, List<string> lang_list)
        {
            uddb.Ouroboros.log("*** Валидация базы данных... ");

            if (lang_list.Count == 0)
            {
                uddb.Ouroboros.log("*** Ошибка: Не задан язык базы данных.");
                return false;
            }

            UDDB.UDDBInfo info;
            bool ok = true;

            foreach (var l in lang_list)
            {
                var image_name = UDDB.getImageName(binary_path, l);
                uddb.Ouroboros.log("*** Проверяю " + image_name);

                // Validity here means only that load_binary read the file without an exception;
                // the returned info is not inspected.
                if (load_binary(image_name, out info))
                    uddb.Ouroboros.log("*** Норма");
                else
                {
                    uddb.Ouroboros.log("*** Ошибка: Валидаци не прошла для файла " + UDDB.getImageName(binary_path, l));
                    ok = false;
                }
            }
            uddb.Ouroboros.log("*** Готово");

            return ok;
        }

        /// <summary>
        /// Logs the header info of each language's image. Images that fail to load are skipped;
        /// load_binary has already logged their error. The result is true whenever at least one
        /// language is given.
        /// </summary>
        public bool info(string path, List<string> lang_list)
        {
            uddb.Ouroboros.log("*** Просмотр информации");

            if (lang_list.Count == 0)
            {
                uddb.Ouroboros.log("*** Ошибка: Не задан язык базы данных.");
                return false;
            }

            UDDB.UDDBInfo info;

            foreach (var l in lang_list)
            {
                var image_name = UDDB.getImageName(path, l);

                if (load_binary(image_name, out info))
                {
                    uddb.Ouroboros.log("*** Информация о файле " + image_name);
                    uddb.Ouroboros.log(info.ToString());
                }
            }

            uddb.Ouroboros.log("*** Готово");

            return true;
        }

        /// <summary>
        /// Renders each requested element path for each language. The text source is used when
        /// src_path is non-empty, otherwise the binary image. Stops and returns false at the first
        /// failed load, after any renders already logged.
        /// </summary>
        public bool dump(string src_path, List<string> langs, string binary_path, List<string> urb_path)
        {
            uddb.Ouroboros.log("*** Изучение базы данных");

            if (langs.Count == 0)
            {
                uddb.Ouroboros.log("*** Ошибка: Не задан язык базы данных.");
                return false;
            }

            if (urb_path.Count == 0)
            {
                uddb.Ouroboros.log("*** Ошибка: Не задан путь до элемента базы данных.");
                return false;
            }

            var str_str = new StringStream();

            // Paths form the outer loop, so the database is reloaded for every path-language pair:
            // 2 paths and 3 languages give 6 loads.
            foreach (var path in urb_path)
            {
                foreach (var l in langs)
                {
                    if (!string.IsNullOrEmpty(src_path))
                    {
                        if (!load_source(src_path, l))
                            return false;
                    }
                    else
                    {
                        UDDB.UDDBInfo info;
                        var image_name = UDDB.getImageName(binary_path, l);
                        if (!load_binary(image_name, out info))
                            return false;
                    }

                    // The buffer is reused, so it is emptied before each render to keep earlier
                    // output out of this one.
                    str_str.clear();
                    uddb.Ouroboros.log("*** Смотрим на " + path);
                    OuroborosRender.render(uddb.Ouroboros, path, str_str);
                    uddb.Ouroboros.log(str_str.ToString());
                }
            }
            uddb.Ouroboros.log("*** Готово");
            return true;
        }
        #endregion

        #region Support Function
        /// <summary>
        /// Clears the shared database and opens the text source for one language. The result is
        /// openDatabase's success flag. This first message goes to the console, not the log.
        /// </summary>
        public bool load_source(string source_path, string lang)
        {
            Console.WriteLine("\n*** Загружаю текстовую базу данных для языка " + lang);

            uddb.Ouroboros.clearDatabase();

            return uddb.Ouroboros.openDatabase(source_path, lang);
        }

        /// <summary>
        /// Creates or truncates file_name and writes the given devices through uddb.save, which
        /// returns the number saved. Any exception, including one from opening the file, is logged
        /// and turned into false.
        /// </summary>
        public bool save_binary(string file_name, IEnumerable<Device> dev_list)
        {
            uddb.Ouroboros.log("*** Сохраняю бинарную базу данных в файл " + file_name);
            try
            {
                using (Stream stm = File.Create(file_name))
                {
                    int count = uddb.save(stm, dev_list, 1);
                    Console.WriteLine("*** Устройств сохранено: {0}.", count);
                }
            }
            catch (Exception err)
            {
                uddb.Ouroboros.error("*** Исключение при при сохранении в {0}:\n*** {1}", file_name, err.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Clears the shared database, then reads file_name into it. info is null on failure and
        /// holds uddb.load's result on success. Exceptions are logged and reported as false instead
        /// of being thrown.
        /// </summary>
        public bool load_binary(string file_name, out UDDB.UDDBInfo info)
        {
            info = null;
            // The clear happens before the file is opened, so even a missing file leaves the
            // previous contents gone.
            uddb.Ouroboros.clearDatabase();
            try
            {
                using (Stream stm = File.OpenRead(file_name))
                {
                    info = uddb.load(stm);
                }
            }
            catch (Exception err)
            {
                uddb.Ouroboros.error("*** Исключение при чтении из {0}:\n*** {1}", file_name, err.ToString());
                return false;
            }
            return true;
        }
        #endregion
    }
}
