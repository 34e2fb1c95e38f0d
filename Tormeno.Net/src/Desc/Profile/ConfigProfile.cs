using System;
using System.Collections.Generic;
using Tormeno.Net.Desc.Profile;

namespace Tormeno.Net.Desc.Profile
{
    /// <summary>
    /// Базовый класс для профиля конфигурируемого устройства
    /// </summary>
    public class ConfigProfile
    {
        private int cid, repoID, version;
        private List<Record> records = new List<Record>();

        /// <summary>
        /// Класс записи с описанием параметра
        /// </summary>
        public class Record
        {
            /// <summary>
            /// Идентификатор параметра
            /// </summary>
            public string id;
            /// <summary>
            /// Название параметра
            /// </summary>
            public string title;
            /// <summary>
            /// Имя параметра по DesClient
            /// </summary>
            public string param_name;
            /// <summary>
            /// Откуда читать/куда писать
            /// </summary>
            public int map;
            /// <summary>
            /// Тип параметра
            /// </summary>
            public iType type;
            /// <summary>
            /// Требуется ли перечитывание конфигурации при записи в устройство
            /// </summary>
            public bool reload;
            /// <summary>
            /// Слабый параметр. Чтобы его записать сначала надо установить сильный параметр.
            /// </summary>
            public bool weak;
            /// <summary>
            /// Порядок записи параметра в профиле - смещение в массиве или зачении массива
            /// </summary>
            public int address;

            public void load(Instance v, int index, iDeviceLibrary dbl)
            {
                // The address is the record's position in the file array, counted from 0.
                address = index;
                id = v.Value.id;
                // A missing id falls back to the record's position, so for index 3 the id becomes
                // "param3".
                if (String.IsNullOrEmpty(id)) id = "param" + index;
                title = v.Value.title;
                if (String.IsNullOrEmpty(title)) throw new ProfileException("Не указан атрибут title параметра c индексом " + index);

                param_name = v.Value.param_name;
                if (String.IsNullOrEmpty(param_name)) throw new ProfileException("Не указан атрибут param_name параметра с индексом " + index);
                // Names of 1 to 8 characters are accepted. Longer names are rejected here.
                if (param_name.Length > 8) throw new ProfileException("Параметр param_name должен быть не длинее 8 символов, индекс:" + index + " значение:" + param_name);

                string dir_list = v.Value.dir_list;

                map = 0;
                for (int i = 0; i < dir_list.Length; i++)
                {
                    char c = dir_list[i];

                    int bit;

                    if (c >= '0' && c <= '9')
                        bit = c - '0';
                    else if (c >= 'a' && c <= 'f')
                        bit = c - 'a' + 10;
                    else if (c >= 'A' && c <= 'F')
                        bit = c - 'A' + 10;
                    else throw new ProfileException("Ошибка при разборе списка направлений. Некорректный hex-символ:'" + c + "' index:" + index);

                    // Each hex digit sets the bit with that number, so the map holds at most bits
                    // 0 to 15. For example, "05A" gives 1 | 32 | 1024 = 1057. Repeated digits
                    // leave the map unchanged.
                    map |= (1 << bit);
                }

                string stype = v.Value.type;
                if (String.IsNullOrEmpty(stype)) throw new ProfileException("Не указан тип параметра c индексом " + index);

                type = DeviceLibraryStuff.getType(dbl, stype);
                if (type == null) throw new ProfileException("Не найден тип параметра, type:" + stype + " index:" + index);

                // Reload and weak are stored as numbers in the description. Any nonzero value
                // counts as true.
                reload = ((int)v.Value.reload) != 0;
                weak = ((int)v.Value.weak) != 0;
            }

        }

        // Конструктор
        public ConfigProfile(iDefine d, iDeviceLibrary dbl)
        {
            Define = d;
            try
            {
                // The Value.Value chain is dynamic, so a missing member surfaces as a runtime
                // exception, which the catch below turns into ParseException.
                cid = d.Value.Value.cid;
                repoID = d.Value.Value.rid;
                version = d.Value.Value.version;
                ArrayInstance arr = d.Value.Value.file;

                for (int i = 0; i < arr.ItemsCount; i++)
                {
                    Record r = new Record();
                    r.load(arr.getItem(i), i, dbl);

                    // Добавляем в список
                    records.Add(r);
                }

                // Проверки правильности
                if (records.Count == 0) throw new ProfileException("Список параметров не может быть пустым");

                // Pairwise comparison rejects any second record with the same id or the same
                // title. Ids generated for a missing id, such as "param3", take part in this check
                // too.
                for (int i = 0; i < records.Count; i++)
                {
                    string id = records[i].id;
                    string title = records[i].title;
                    for (int j = i + 1; j < records.Count; j++)
                    {
                        if (id == records[j].id) throw new ProfileException("В списке параметров найдено несколько записей с одинаковым id - " + id);
                        if (title == records[j].title) throw new ProfileException("В списке параметров найдено несколько записей с одинаковым title - " + title);
                    }
                }

            }
            catch (Exception e)
            {
                // Any failure while reading the profile, including a dynamic member lookup, is
                // stored here instead of thrown, so one faulty define never stops the others from
                // loading. The accessors below rethrow it later.
                ParseException = new ProfileException("Ошибка при разборе профиля параметров '" + d.Name + "' устройства VID:" + d.Parent.VID, e);
            }
        }

        /// <summary>
        /// Соответсвующий дефайн
        /// </summary>
        public iDefine Define { get; set; }

        /// <summary>
        /// Идентификатор конфигурации
        /// </summary>
        public int CID
        {
            get
            {
                // A profile that failed to parse still sits in the manager's list. Reading any of
                // its values rethrows the stored error, so callers should check ParseException
                // first.
                if (ParseException != null) throw ParseException;
                return cid;
            }
        }
        /// <summary>
        /// Идентификатор репозитория
        /// </summary>
        public int RID
        {
            get
            {
                if (ParseException != null) throw ParseException;
                return repoID;
            }
        }
        /// <summary>
        /// Версия профиля и конфигурации
        /// </summary>
        public int Version
        {
            get
            {
                if (ParseException != null) throw ParseException;
                return version;
            }
        }
        /// <summary>
        /// Список записей конфигурации
        /// </summary>
        public IEnumerable<Record> Records
        {
            get
            {
                if (ParseException != null) throw ParseException;
                return records;
            }
        }
        /// <summary>
        /// Ошибка при разборе описания профиля, если она была.
        /// </summary>
        public Exception ParseException { get; private set; }
    }


    /// <summary>
    /// Менеджер профилей с параметрами
    /// </summary>
    public class ConfigProfileManager : iProfile
    {
        /// <summary>
        /// Связанный менеджер профилей
        /// </summary>
        public ProfileManager Manager { get; set; }

        private bool updated;
        private iType type;
        private bool disable;

        private List<ConfigProfile> profiles = new List<ConfigProfile>();

        public ConfigProfileManager()
        {
            disable = false;
            updated = false;
            type = null;
        }
        /// <summary>
        /// Очистить список профилей
        /// </summary>
        public void clear()
        {
            // Marking the list as updated means that clearing alone is enough to raise onUpdate at
            // the next updateComplete.
            profiles.Clear();
            updated = true;
            disable = false;
        }
        /// <summary>
        /// Добавить дефайн
        /// </summary>
        /// <param name="def">Дефайн</param>
        public void addDefine(iDefine def)
        {
            if (disable) return;
            if (!test(def)) return;

            ConfigProfile p = new ConfigProfile(def, Manager.Library);
            profiles.Add(p);
            updated = true;
        }
        /// <summary>
        /// Завершить обновление
        /// </summary>
        public void updateComplete()
        {
            // The event fires at most once per batch of clear and addDefine calls, and only when
            // something changed. The flag is reset either way.
            if (updated)
            {
                if (onUpdate != null) onUpdate(this);
            }
            updated = false;
        }
        /// <summary>
        /// Событие для получения уведомления об обновлении списка профилей
        /// </summary>
        public event Action<ConfigProfileManager> onUpdate;
        /// <summary>
        ///  Сопоставление дефайна
        /// </summary>
        private bool test(iDefine def)
        {
            // The CFG.Repository type is looked up once and then cached. If the interface or the
            // type is missing, the manager disables itself, and every later addDefine returns at
            // once until clear resets the flag.
            if (type == null)
            {
                iInterface whatISearch = Manager.Library.getInterface(0, WellKnownStuff.getInterfaceID(WellKnownInterface.Cfg));
                if (whatISearch == null)
                {
                    Manager.Logger.write(this, eLogType.Warn, "Не найден интерфейс CFG, отключаюсь.");
                    disable = true;
                    return false;
                }

                type = whatISearch.Types.getItem("Repository");
                if (type == null)
                {
                    Manager.Logger.write(this, eLogType.Warn, "Не найден тип CFG.Repository, отключаюсь.");
                    disable = true;
                    return false;
                }
            }
            // Defines are matched by type hash rather than by reference, so a Repository type
            // reached through another route still matches.
            return type.getTypeHash() == def.Type.getTypeHash();
        }
        /// <summary>
        /// Список всех доступных профилей
        /// <para>При обращении к этому свойству, происходит обновление.</para>
        /// </summary>
        public IEnumerable<ConfigProfile> Profiles
        {
            get
            {
                // This may trigger a reload through the profile manager before the list is
                // returned. The list itself is handed out directly rather than as a copy.
                Manager.lazyUpdate();
                return profiles;
            }
        }
        /// <summary>
        /// Получить профиль по CID
        /// </summary>
        /// <param name="cid">Идентификатор конфигурации</param>
        /// <returns>Найденный профиль или null</returns>
        public ConfigProfile getByCID(int cid)
        {
            Manager.lazyUpdate();
            // Profiles that failed to parse are skipped during the search.
            return profiles.Find((item) => item.ParseException == null && item.CID == cid);
        }

        /// <summary>
        /// Выбрать профили с конфигурациями по идентификаторам
        /// <para>При обращении к этому методу, происходит обновление.</para>
        /// </summary>
        /// <param name="cid">Идентификатор конфигурации, -1 - любой</param>
        /// <param name="rid">Идентификатор репозитория, -1 - любой</param>
        public List<ConfigProfile> select(int cid = -1, int rid = -1)
        {
            Manager.lazyUpdate();

            List<ConfigProfile> outp = new List<ConfigProfile>(50);
            foreach (var pr in profiles)
            {
                // Negative values act as wildcards, so -1 or any other negative number matches
                // every id. Failed profiles throw when CID or RID is read.
                if (cid >= 0 && pr.CID != cid) continue;
                if (rid >= 0 && pr.RID != rid) continue;
                outp.Add(pr);
            }
            return outp;
        }

        public override string ToString()
        {
            return "ConfigProfileManager";
        }


    }

    /// <summary>
    /// Инструмент для проверки DSL файлов с профилями параметров
    /// </summary>
    [DSLValidator]
    public class CfgDSLValidator : iValidator, iExceptionLogger<Exception>
    {
        // Конструктор
        public CfgDSLValidator()
        {
            ExceptionLog = new ExceptionLog();
        }


        /// <summary>
        /// Запустить тест контекста библиотеки устройств
        /// </summary>
        /// <param name="ctx">Контекст устройств</param>
        /// <returns>Результат тестирования </returns>
        public eValidationTestResult test(iDeviceLibrary ctx)
        {
            ConfigProfileManager pm = new ConfigProfileManager();

            // The validator points the shared ProfileManager instance at the library under test
            // before registering, so the next read of Profiles loads from that library.
            ProfileManager.Instance.Library = ctx;
            ProfileManager.Instance.registerProfile(pm);
            // Разбор всех профилей параметров
            int errCnt = 0;

            // Every faulty profile is logged, not just the first. The message joins the device
            // name, the outer message and, if present, the inner cause.
            foreach (ConfigProfile p in pm.Profiles)
            {
                if (p.ParseException != null)
                {
                    errCnt++;
                    ExceptionLog.addException(
                        new Exception(
                            String.Format("Устройство {0} - {1}.", p.Define.Parent.Name, p.ParseException.Message)
                            + ((p.ParseException.InnerException != null) ? p.ParseException.InnerException.Message : String.Empty)
                            )
                        );
                }
            }


            // The test fails if at least one profile did not parse.
            if (errCnt != 0) return eValidationTestResult.Failed;

            return eValidationTestResult.Passed;
        }

        /// <summary>
        /// Название теста
        /// </summary>
        public string Name
        {
            get
            {
                return "Config profile DSL";
            }
        }


        /// <summary>
        /// Лог исключений
        /// </summary>
        public iExceptionLog<Exception> ExceptionLog { get; }

    }
}
