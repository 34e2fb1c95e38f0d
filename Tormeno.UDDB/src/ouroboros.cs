/*
 * Keeps one Ouroboros per thread that owns a DeviceDatabase and fills it from XML interface and
 * device files, read either from a directory tree or from named streams, then resolves, instances
 * and validates it. Device 0 is an abstract device built in code, whose interface 0 defines the
 * base types, typedefs, properties, events and methods that other files can refer to. Interface
 * elements read from files are attached to device 0, and device elements go into the database.
 * Lookups accept integer ids, where id >> 8 picks the device, or dotted names of one to three
 * parts. Every error, warning and log line goes to a TraceSource and to the optional ErrorStream
 * and ExtendedErrorStream, preceded by any pending context message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Globalization;
using Tormeno.UDDB.Libs;

namespace Tormeno.UDDB
{
    /// <summary>
    /// Entry point for loading the device database and for looking up interfaces, types and members
    /// in it.
    /// </summary>
    public class Ouroboros : iUDDB
    {
        // Static
        [ThreadStatic]
        private static Ouroboros instance;

        /// <summary>
        /// Creates the instance lazily on first access. The backing field is [ThreadStatic], so
        /// each thread that reads Instance gets its own Ouroboros and its own database, and the
        /// null check needs no lock.
        /// </summary>
        public static Ouroboros Instance
        {
            get
            {
                if (instance == null) instance = new Ouroboros();
                return instance;
            }
        }

        // save path
        public string PathToSaveObjFile { set; get; }


        // private constructor
        private Ouroboros()
        {
            // When PathToSaveObjFile is null or empty, loadFile skips writing .obj copies of
            // parsed files.
            PathToSaveObjFile = null;

            // Every report from error, warning and log goes to this source, whether or not the
            // error streams are set.
            tracer = new TraceSource("Urb");
            db = new DeviceDatabase();

            // register validator
            registerAttributeValidator(new NativeAttributeValidator());
            registerAttributeValidator(new TypeIDAttributeValidator());
        }

        /// <summary>
        /// Hands the validator to the static Attribute registry; the constructor uses this to
        /// install the native and type-id validators, and callers can add more the same way.
        /// </summary>
        public void registerAttributeValidator(AttributeValidator val)
        {
            Attribute.registerValidator(val);
        }

        // Load
        // load all xml-files from input dictionary-file-stream
        // apend ifc to main project and devices with uid == 0
        public bool openDatabase(IEnumerable<KeyValuePair<string, System.IO.Stream>> files, string lang)
        {
            // The counter is raised through db_load_error_detected while loading, and any nonzero
            // value at the end fails the open. An empty or null lang returns false before the
            // database is cleared.
            db_load_errors_counter = 0;

            // check parameters
            if (String.IsNullOrEmpty(lang)) return false;
            // The language is stored lowercased, so "RU" becomes "ru".
            language = lang.ToLower();

            // clear database
            clearDatabase();

            // add Abstract device
            if (getDevice(0) == null) addAbstractDevice();

            // Device 0 must exist by this point, because load adds every interface element it
            // reads to device 0.
            log(Loc.load_db);
            // Collector.stop runs only after validation passes; each early return below leaves the
            // collector started.
            Analyzer.Collector.start();

            // load files
            bool retval = true;
            // Every stream is tried even after one fails, so each bad file gets reported. The key
            // serves as the file name in messages and in the .obj copy name.
            foreach (var p in files)
            {
                // The context message is printed only if some later report follows, just before
                // that report.
                setContextMessage(Loc.load_interface_from_file + p.Key);
                if (!loadFile(p.Key, p.Value))
                {
                    retval = false;
                    error(Loc.load_interface_from_file + p.Key);
                }
            }

            // check all interfaces was loaded
            if (!retval)
            {
                // Resolution and validation run only when every file loaded, so they never see a
                // partly loaded set.
                error(Loc.error_load_db);
                return false;
            }

            // resolve
            if (!resolveDatabase())
            {
                error(Loc.error_resolve_db);
                return false;
            }

            // validate
            if (validateDatabase() != 0)
            {
                error(Loc.error_validate_db);
                return false;
            }


            Analyzer.Collector.stop();

            // All stages can succeed while components reported problems through
            // db_load_error_detected; any such report still makes the open return false.
            return (db_load_errors_counter == 0 ? true : false);
        }

        // reload database from path
        public bool openDatabase(string path, string lang)
        {
            // Same sequence as the stream overload, except that loadDatabase walks a directory
            // tree and writes the load_db log line itself.
            db_load_errors_counter = 0;

            // check parameters
            if (String.IsNullOrEmpty(lang)) return false;
            language = lang.ToLower();

            // clear database
            clearDatabase();

            // add Abstract device
            if (getDevice(0) == null) addAbstractDevice();

            Analyzer.Collector.start();

            // load interfaces
            if (!loadDatabase(path))
            {
                // The recursive load keeps going past individual bad files, so this error appears
                // once, after all their messages.
                error(Loc.error_load_db);
                return false;
            }

            // resolve
            if (!resolveDatabase())
            {
                error(Loc.error_resolve_db);
                return false;
            }

            // validate
            if (validateDatabase() != 0)
            {
                error(Loc.error_validate_db);
                return false;
            }


            Analyzer.Collector.stop();

            return (db_load_errors_counter == 0 ? true : false);
        }


        //////////////////////////////////
        // Database manipulation
        //////////////////////////////////
        public void clearDatabase()
        {
            // Removes every device, including the abstract device 0, which is why both
            // openDatabase overloads recreate it when it is missing.
            db.clear();
        }

        //////////////////////////////////
        // load and resolve dictionary
        //////////////////////////////////
        private bool loadDatabase(string path)
        {
            bool retval = true;

            log(Loc.load_db);
            try
            {
                // open firs level dir
                var d = new System.IO.DirectoryInfo(path);
                // Exceptions from DirectoryInfo, such as an invalid path, are turned into an error
                // report with the full exception text and a false result.
                retval = loadDatabase(d);
            }
            catch (Exception e)
            {
                error(e.ToString());
                return false;
            };

            return retval;
        }

        //
        private bool loadDatabase(System.IO.DirectoryInfo dir)
        {
            // In each directory all *.ifc files load before the *.dev files, and then
            // subdirectories are visited depth-first. An interface file in a subdirectory
            // therefore loads after its parent's device files. A failed file marks the result
            // false but loading continues. An exception, such as from GetFiles, abandons only this
            // directory level, because each recursive call catches its own.
            bool retval = true;

            try
            {
                // load *.ifc files
                foreach (var fi in dir.GetFiles("*.ifc"))
                {
                    // Interface files only set a context message, which appears only if a report
                    // follows, whereas device files are logged at once.
                    setContextMessage(Loc.load_interface_from_file + fi.FullName);
                    if (!loadFile(fi.FullName))
                    {
                        retval = false;
                        error(Loc.load_interface_from_file + fi.FullName);
                    }
                }

                // load *.dev files
                foreach (var fi in dir.GetFiles("*.dev"))
                {
                    log(Loc.load_device_from_file + fi.FullName);
                    if (!loadFile(fi.FullName))
                    {
                        retval = false;
                        error(Loc.error_load_device_from_file + fi.FullName);
                    }
                }

                // recurse
                foreach (var subdir in dir.GetDirectories())
                {
                    // A false result from a subdirectory is kept, but the remaining siblings still
                    // load.
                    bool tmp = loadDatabase(subdir);
                    if (!tmp) retval = false;
                }
            }
            catch (Exception e)
            {
                error(e.ToString());
                return false;
            };

            return retval;
        }


        private bool resolveDatabase()
        {
            bool retval = true;

            // Instancing runs even when resolve fails, so its problems are reported in the same
            // pass; a nonzero count from instancing counts as failure.
            if (!db.resolve()) retval = false;

            if (db.instancing() != 0) retval = false;


            return retval;
        }

        // validate
        private int validateDatabase()
        {
            // Both validations always run and their counts add up; for example 2 from validate
            // plus 0 from validateAttribute gives 2, and openDatabase fails on any nonzero sum.
            int retval = 0;

            retval += db.validate();
            retval += db.validateAttribute();

            return retval;
        }

        //////////////////////////////////
        // checking and internal using
        //////////////////////////////////
        private bool loadFile(string file_name)
        {
            // Opens the file read-only while allowing other readers, passes it on with fs.Name as
            // the name, and closes it in finally even when parsing throws. Only the exception
            // message is reported here, not the stack trace.
            bool retval = true;
            FileStream fs = null;

            try
            {
                fs = new FileStream(file_name, FileMode.Open, FileAccess.Read, FileShare.Read);
                if (!loadFile(fs.Name, fs)) retval = false;
            }
            catch (Exception e)
            {
                error("Error: " + e.Message);
                retval = false;
            }
            finally
            {
                if (fs != null) fs.Close();
            }

            return retval;
        }

        /// <summary>
        /// IfcReader parses the stream into an XmlStream, and load then builds Interface and Device
        /// objects from it. If IfcReader.load fails, nothing is added and the result is false.
        /// </summary>
        private bool loadFile(string file_name, Stream st)
        {
            bool retval = true;

            try
            {
                XmlStream xs = new XmlStream();
                var IFC = new IfcReader(xs);

                // The .obj path is plain concatenation, so PathToSaveObjFile must end with a
                // separator; "out/" with "a.ifc" gives "out/a.ifc.obj".
                if (IFC.load(file_name, st))
                {
                    // save
                    if (!String.IsNullOrEmpty(PathToSaveObjFile)) xs.write2file(PathToSaveObjFile + Path.GetFileName(file_name) + ".obj");

                    // load
                    if (!load(xs)) retval = false;
                }
                else retval = false;

                xs = null;
            }
            catch (Exception e)
            {
                error("Error: " + e.Message);
                retval = false;
            }

            return retval;
        }

        ////////////////////////////////////
        // Interface
        ////////////////////////////////////


        // Добавить интерфейс в головной репозитарий
        public bool addInterface(Interface ifc)
        {
            // Requires device 0 to exist; openDatabase creates it, but after clearDatabase alone
            // getDevice(0) returns null and this line throws.
            return (db.getDevice(0).addInterface(ifc));
        }

        // add device
        public bool addDevice(Device dev)
        {
            return db.addDevice(dev);
        }

        // Получить интерфейс, используя его полный идентификатор в головном репозитарии
        public Interface getInterface(int id)
        {
            // The high bits select the device and the full id is passed on to it; for example id
            // 0x0305 looks in device 3 for interface 0x0305, and any id below 256 goes to device
            // 0.
            var d = db.getDevice(id >> 8);
            if (d == null) return null;
            else return d.getInterface(id);
        }

        // Получить интерфейс по его Имени
        public Interface getInterface(string fname)
        {
            // Splits at the first dot only: "Dev.Ifc" looks for interface "Ifc" in device "Dev",
            // and "a.b.c" looks for "b.c" in device "a". With no dot, or a leading dot (indx 0),
            // the whole string is looked up in device 0.
            var indx = fname.IndexOf('.');
            if (indx > 0)
            {
                var d = getDevice(fname.Substring(0, indx));
                if (d == null) return null;
                return d.getInterface(fname.Substring(indx + 1));
            }
            else
                return db.getDevice(0).getInterface(fname);
        }


        // Получить интерфейсы Первого Устройства Головного Репозитария
        [Obsolete("use getDevice(0).AllInterface")]
        public IEnumerable<Interface> AllInterfaces => db.getDevice(0).AllInterfaces;

        /// <summary>
        /// Copies the interfaces into a fresh dictionary, so later changes to device 0 do not
        /// affect the enumerator. Two interfaces with the same Name make Add throw
        /// ArgumentException.
        /// </summary>
        [Obsolete("use getDevice(0).AllInterface")]
        public Dictionary<string, Interface>.Enumerator getFirstInterfaceByName()
        {
            var d = getDevice(0);
            Dictionary<string, Interface> tmp = new Dictionary<string, Interface>(d.InterfaceCount);
            foreach (var i in d.AllInterfaces) tmp.Add(i.Name, i);
            return tmp.GetEnumerator();
        }

        /// <summary>
        /// Same copy keyed by ID; duplicate IDs make Add throw ArgumentException.
        /// </summary>
        [Obsolete("use getDevice(0).AllInterface")]
        public Dictionary<int, Interface>.Enumerator getFirstInterfaceByID()
        {
            var d = getDevice(0);
            Dictionary<int, Interface> tmp = new Dictionary<int, Interface>(d.InterfaceCount);
            foreach (var i in d.AllInterfaces) tmp.Add(i.ID, i);
            return tmp.GetEnumerator();
        }

        // Количество интерфейсов в головном репозитарии
        public int InterfaceCount => db.getDevice(0).InterfaceCount;


        ////////////////////////////////////
        // Device
        ////////////////////////////////////
        // Получить устройство по имени
        public Device getDevice(string name) => db.getDevice(name);

        // Получить устройство по идентификатору
        public Device getDevice(int id) => db.getDevice(id);

        // Получить список всех устройств в базе данных
        public IEnumerable<Device> AllDevices => db.AllDevices;

        // Получить первые устройства из списков упорядоченных по имени и по
        // идентификатору
        public Dictionary<string, Device>.Enumerator getFirstDeviceByName() => db.getFirstDeviceByName();
        /// <summary>
        /// Both enumerators come straight from the database and start before the first entry, so
        /// MoveNext must be called before Current.
        /// </summary>
        public Dictionary<int, Device>.Enumerator getFirstDeviceByID() => db.getFirstDeviceByID();


        // Возвращает количество устройств в базе
        public int DeviceCount => db.DeviceCount;

        ////////////////////////////////////
        // Getters
        ////////////////////////////////////

        // Возвращает тип
        public Type getType(string type_name)
        {
            // получить интерфейс
            Interface ifc;
            string name;
            // parseFullName picks the interface and leaves the last name part, so "u8", "URB.u8"
            // and "Dev.Ifc.u8" all resolve here; names with more than three parts yield null.
            if (!parseFullName(type_name, out ifc, out name)) return null;

            // попробовать
            return ifc.getType(name);
        }

        // Возвращает тип по ID интерфейса и имени типа
        public Type getType(int iid, string type_name)
        {
            // получить интерфейс
            var ifc = getInterface(iid);
            // The integer id follows getInterface(int), so the device is iid >> 8.
            if (ifc == null) return null;

            // попробовать получить тип из интерфейса
            return ifc.getType(type_name);
        }


        // Возвращает свойство
        public Property getProperty(string fname)
        {
            // получить интерфейс
            Interface ifc;
            string name;
            // Resolution follows the same one-to-three-part rules as getType.
            if (!parseFullName(fname, out ifc, out name)) return null;

            // попробовать получить свойство из интерфейса
            return ifc.getProperty(name);

        }

        // Возвращает свойство по идентификатору интерфейса и индексу свойства
        public Property getProperty(int iid, int eid)
        {
            // получить
            var ifc = getInterface(iid);
            // eid is passed straight to the interface's numeric lookup, matching the ids given in
            // create_ouroboros_interface, such as 1 for UrbVersion.
            if (ifc == null) return null;

            // попробовать получить свойство из интерфейса
            return ifc.getProperty(eid);
        }

        // Возвращает метод
        public Method getMethod(string fname)
        {
            // получить интерфейс
            Interface ifc;
            string name;
            if (!parseFullName(fname, out ifc, out name)) return null;

            // попробовать получить метод из интерфейса
            return ifc.getMethod(name);
        }

        // Возвращает метод
        public Method getMethod(int iid, int eid)
        {
            // получить
            var ifc = getInterface(iid);
            // For interface 0, eid 255 is the console method and 254 is setTraceMode.
            if (ifc == null) return null;

            // попробовать получить метод из интерфейса
            return ifc.getMethod(eid);
        }

        // Возвращает событие
        public Event getEvent(string fname)
        {
            // получить интерфейс
            Interface ifc;
            string name;
            if (!parseFullName(fname, out ifc, out name)) return null;
            // A name that parseFullName cannot place yields null rather than an exception.
            return ifc.getEvent(name);
        }

        // Возвращает событие
        public Event getEvent(int iid, int eid)
        {
            // получить интерфейс
            var ifc = getInterface(iid);
            // On interface 0, event ids are 1 for UpdateEchoList and 255 for trace.
            if (ifc == null) return null;
            return ifc.getEvent(eid);
        }

        // Возвращает определение
        public Define getDefine(string fname)
        {
            // получить интерфейс
            Interface ifc;
            string name;
            if (!parseFullName(fname, out ifc, out name)) return null;

            // попробовать получить определение из интерфейса
            return ifc.getDefine(name);
        }

        // Возвращает определение
        public Define getDefine(int iid, int eid)
        {
            // получить
            var ifc = getInterface(iid);
            // Same two-step lookup: the interface by iid, then the define by its index.
            if (ifc == null) return null;

            // попробовать получить определение из интерфейса
            return ifc.getDefine(eid);
        }




        // получить/задать язык описания
        public string Language { set { language = value; } get { return language; } }
        // Текстовые исходники версии не имеют
        public string GetVersion() { return null; }

        // Загружает данные из потока st
        private bool load(XmlStream st)
        {
            // Expects a root node carrying a name attribute, whose children are interface or
            // device elements. The first element that fails to init or add stops the whole file
            // with false. Elements added before it stay in the database.
            string device_name = string.Empty;

            // load device
            st.read_open_node();
            st.read_attr("name", ref device_name);


            // читать interface или device
            string tag = st.read_open_node();
            // The loop ends when read_next_node returns null, after the last child.
            while (tag != null)
            {
                switch (tag)
                {
                    // Интерфейсы записывать в головной репозитарий
                    case "interface":
                        {
                            var ifc = new Interface();
                            // The || short-circuits, so adding is tried only after init succeeds.
                            // die is called on the object whether init or the add failed.
                            if (!ifc.init(st) || !db.getDevice(0).addInterface(ifc))
                            {
                                ifc.die();
                                ifc = null;
                                return false;
                            }
                            break;
                        }

                    case "device":
                        {
                            var d = new Device();
                            // Devices go into the database itself, not under device 0 like
                            // interfaces.
                            if (!d.init(st) || !db.addDevice(d))
                            {
                                d.die();
                                d = null;
                                return false;
                            }
                            break;
                        }

                    default:
                        // The overload with a stream prefixes the message with the current line
                        // number and position.
                        error(st, "Неизвестный элемент " + tag);
                        return false;
                }

                tag = st.read_next_node();
            }

            return true;
        }


        //////////////////////////////////
        // Errors
        //////////////////////////////////


        // report error
        public void error(string text)
        {
            // The pending context message is printed first, so it appears before the error it
            // explains.
            logContext();

            tracer.TraceEvent(TraceEventType.Error, 0, text);
            if (ErrorStream != null) ErrorStream.error(text);
            if (ExtendedErrorStream != null) ExtendedErrorStream.error(text);
        }

        /// <summary>
        /// When st is given, the text sent to the trace and ErrorStream is prefixed with the line
        /// and position, such as "Ошибка в строке 12 &lt;pos&gt;: text". ExtendedErrorStream always
        /// receives the bare text.
        /// </summary>
        public void error(XmlStream st, string text)
        {
            string tmp = "Ошибка ";

            if (st != null)
            {
                tmp += "в строке " + st.read_getLineNumber().ToString();
                tmp += " <" + st.read_getPosition() + ">: " + text;
            }

            logContext();
            tracer.TraceEvent(TraceEventType.Error, 0, tmp);
            if (ErrorStream != null) ErrorStream.error(tmp);
            if (ExtendedErrorStream != null) ExtendedErrorStream.error(text);
        }

        public void error(string text, params object[] param)
        {
            // String.Format throws FormatException if text refers to more arguments than param
            // holds. The extended stream receives the unformatted text.
            string tmp = "Ошибка " + String.Format(text, param);

            logContext();
            tracer.TraceEvent(TraceEventType.Error, 0, tmp);
            if (ErrorStream != null) ErrorStream.error(tmp);
            if (ExtendedErrorStream != null) ExtendedErrorStream.error(text);
        }


        // warning
        public void warning(XmlStream st, string text)
        {
            // Warnings are traced at Warning level but are still written through
            // ErrorStream.error; only ExtendedErrorStream distinguishes them, through warn.
            string tmp = "Проблема ";

            if (st != null)
            {
                tmp += "в строке " + st.read_getLineNumber().ToString();
                tmp += " <" + st.read_getPosition() + ">: ";
            }

            tmp += text;

            logContext();
            tracer.TraceEvent(TraceEventType.Warning, 0, tmp);
            if (ErrorStream != null) ErrorStream.error(tmp);
            if (ExtendedErrorStream != null) ExtendedErrorStream.warn(text);
        }

        public void warning(string text, params object[] arg)
        {
            // Formatted like the error overload, with "Проблема" as the prefix; the extended
            // stream gets the raw format string.
            string tmp = "Проблема " + String.Format(text, arg);

            logContext();
            tracer.TraceEvent(TraceEventType.Warning, 0, tmp);
            if (ErrorStream != null) ErrorStream.error(tmp);
            if (ExtendedErrorStream != null) ExtendedErrorStream.warn(text);
        }

        // report trace
        public void log(string text)
        {
            // Information lines also go to ErrorStream.error, so that stream carries errors,
            // warnings and log text alike.
            logContext();

            tracer.TraceEvent(TraceEventType.Information, 0, text);

            if (ErrorStream != null) ErrorStream.error(text);
            if (ExtendedErrorStream != null) ExtendedErrorStream.trace(text);
        }

        // Задать текст контекстного сообшения
        public void setContextMessage(string text) { ctx_message = text; }

        // Вывести в лог текст контекстного сообщения
        void logContext()
        {
            // сообщение
            if (ctx_message != null)
            {
                // The context message is emitted at most once, because it is cleared after the
                // first report. A context set before loading a file therefore shows only before
                // that file's first message, and not at all if nothing is reported.
                tracer.TraceEvent(TraceEventType.Information, 0, ctx_message);
                if (ErrorStream != null) ErrorStream.error(ctx_message);
                if (ExtendedErrorStream != null) ExtendedErrorStream.trace(ctx_message);
            }

            // сбросить
            ctx_message = null;
        }


        // Задать/получить выходной поток
        public ErrorStream ErrorStream { get { return error_stream; } set { error_stream = value; } }

        // Задать/получить экстра-поток
        public ExErrorStream ExtendedErrorStream { get; set; }

        /////////////////////////////////
        // Внутренняя кухня
        /////////////////////////////////
        private string ctx_message;
        private ErrorStream error_stream;
        private TraceSource tracer;
        private DeviceDatabase db;
        /// <summary>
        /// Set only through openDatabase, already lowercased, or through the Language setter, which
        /// stores the value as given.
        /// </summary>
        private string language;
        /// <summary>
        /// Reset at the start of each openDatabase and compared with zero at its end.
        /// </summary>
        private int db_load_errors_counter;

        // проверить и, если ок, сохранить
        public static bool safe_double_parse(string s, out double ret)
        {
            // NumberStyles.Float accepts a sign, a decimal point, an exponent and surrounding
            // whitespace, but not thousands separators. The decimal separator comes from
            // StringStream.NumberFormat. On failure ret is 0 and the result is false.
            return Double.TryParse(s, NumberStyles.Float, StringStream.NumberFormat, out ret);
        }

        // отложенное связывание
        private List<KeyValuePair<string, Action<Type>>> late_binding_list;
        /// <summary>
        /// Queues a full type name and a callback that receives the resolved Type; the list is
        /// created on first use.
        /// </summary>
        public void resolveMeLaterPlease(string full_name, Action<Type> assignator)
        {
            if (late_binding_list == null) late_binding_list = new List<KeyValuePair<string, Action<Type>>>();
            late_binding_list.Add(new KeyValuePair<string, Action<Type>>(full_name, assignator));
        }

        /// <summary>
        /// Resolves entries in the order they were queued. The first name that getType cannot find
        /// throws StoreException; callbacks queued before it have already run and those after it do
        /// not run. The list is not cleared, so a second call runs every callback again.
        /// </summary>
        public void lateBinding()
        {
            if (late_binding_list == null) return;

            foreach (var pair in late_binding_list)
            {
                var t = getType(pair.Key);
                if (t == null) throw new StoreException("Не найден тип " + pair.Key, null);
                else pair.Value(t);
            }
        }

        // разобрать полное имя
        public bool parseFullName(string fullName, out Interface ifc, out string lastName)
        {
            // Split gives one part for "u8", which resolves against interface 0 of device 0. Two
            // parts, as in "URB.u8", are tried first as an interface of device 0 and then as a
            // device whose private interface 255 is used. Three parts, as in "Dev.Ifc.u8", mean
            // device, interface and name. An empty string gives one empty part and lastName "".
            string[] path = fullName.Split('.');
            ifc = null;
            lastName = String.Empty;

            switch (path.Length)
            {
                // short-name
                case 1:
                    ifc = getInterface(0);
                    lastName = path[0];
                    break;

                // interface.name Или device.name
                case 2:
                    // попробовать найти интерфейс в головном репозитарии
                    var i2 = getInterface(path[0]);
                    if (i2 != null)
                    {
                        ifc = i2;
                        lastName = path[1];
                    }

                    // иначе попробовать найти устройство
                    else
                    {
                        // устройство
                        var d2 = getDevice(path[0]);
                        if (d2 == null) return false;

                        // его закрытый интерфейс
                        ifc = d2.getInterface(255);
                        lastName = path[1];
                    }
                    break;

                // device.interface.name
                case 3:
                    {
                        // устройство
                        var d2 = getDevice(path[0]);
                        if (d2 == null) return false;

                        // интерфейс
                        var i3 = d2.getInterface(path[1]);
                        if (i3 == null) return false;
                        ifc = i3;
                        lastName = path[2];
                        break;
                    }

                default:
                    return false;
            }

            return true;
        }


        // сигнализировать об ошибке при загрузке базы
        public void db_load_error_detected() { db_load_errors_counter++; }
        ////////////////////////////////////
        // extended access
        ////////////////////////////////////

        // list interfaces
        public IEnumerable<Interface> enumInterface => db.getDevice(0).AllInterfaces;

        // list devices
        public IEnumerable<Device> enumDevices => db.AllDevices;


        /////////////////////////////////
        // abstract device
        /////////////////////////////////
        private void addAbstractDevice()
        {
            // ID 0 makes this the device used by addInterface, by one-part names and by interface
            // ids below 256.
            var d = new Device();
            d.ID = 0;
            d.Name = "AbstractDevice";
            d.Desc = "Internal use only";
            d.Version = new Version(1.0);

            // global interface
            d.addInterface(create_ouroboros_interface());
            // The private interface is renumbered to 255 after the URB interface is added, so
            // two-part names that give a device find it.
            d.PrivateInterface.ID = 255;
            d.PrivateInterface.Name = "AbstractDevice";

            // Added last, after its interfaces and private interface are in place.
            db.addDevice(d);
        }

        private Interface create_ouroboros_interface()
        {
            // Builds the built-in interface 0, "URB". Base types come first, then typedefs, then
            // properties, events and methods. Types are referred to only by name strings, and each
            // name used in this method is a type or typedef added earlier in it. For example,
            // Point uses Path, and BLOB uses _BlobChunk.
            Interface el = new Interface
            {
                ID = 0,
                Name = "URB",
                Title = "Ouroboros"
            };

            SimpleType t;
            Typedef TD;

            // Types
            t = new VoidType();
            t.Title = "void";
            el.addType(t);

            t = new VariantType();
            t.Title = "variant";
            el.addType(t);

            // The arguments are name, byte size, signedness, maximum and minimum, as the values
            // show; s8 takes 1 byte and ranges from -128 to 127.
            t = new IntegerType("s8", 1, true, 127, -128);
            t.Title = "s8";
            el.addType(t);

            t = new IntegerType("u8", 1, false, 255, 0);
            t.Title = "u8";
            el.addType(t);

            t = new IntegerType("s16", 2, true, 32767, -32768);
            t.Title = "s16";
            el.addType(t);

            t = new IntegerType("u16", 2, false, 65535, 0);
            t.Title = "u16";
            el.addType(t);

            t = new IntegerType("s32", 4, true, 2147483647, -2147483648);
            t.Title = "s32";
            el.addType(t);

            t = new IntegerType("u32", 4, false, 4294967295, 0);
            t.Title = "u32";
            el.addType(t);

            t = new IntegerType("s64", 8, true, 9223372036854775807, -9223372036854775808);
            t.Title = "s64";
            el.addType(t);

            // The fixed-point types give the byte size second and the maximum and minimum last;
            // fp22 takes 4 bytes with bounds 32767.9999 and -32768.9999.
            t = new FixedPointType("fp11", 2, 1, 2, 127.99, -128.99);
            t.Title = "fp11";
            el.addType(t);

            t = new FixedPointType("fp22", 4, 2, 3, 32767.9999, -32768.9999);
            t.Title = "fp22";
            el.addType(t);

            t = new FixedPointType("fp44", 8, 4, 5, 2147483648.0000, -2147483648.999999);
            t.Title = "fp44";
            el.addType(t);

            t = new FixedPointType("fp31", 4, 1, 2, 8388607.99, -8388608.99);
            t.Title = "fp31";
            el.addType(t);

            t = new FixedPointType("fp13", 4, 3, 4, 127.999999, -128.999999);
            t.Title = "fp13";
            el.addType(t);

            t = new FixedPointType("fp62", 8, 2, 3, 140737488355327.9999, -140737488355328.9999);
            t.Title = "fp62";
            el.addType(t);

            t = new FixedPointType("fp26", 8, 6, 8, 32767.99999999999, -32768.99999999999);
            t.Title = "fp26";
            el.addType(t);

            // The size argument is 0 for plain string, and 4, 8 and 16 for the str types named
            // after those numbers.
            t = new StringType("string", 0);
            t.Title = "string";
            el.addType(t);

            t = new StringType("str4", 4);
            t.Title = "str4";
            el.addType(t);

            t = new StringType("str8", 8);
            t.Title = "str8";
            el.addType(t);

            t = new StringType("str16", 16);
            t.Title = "str16";
            el.addType(t);

            // Typedef
            TD = new Typedef("u8", "Bool", "bool", null);
            // Typedefs take the base type name, their own name and a title; the GUI attribute
            // attaches a view name such as "BoolView" to the typedef.
            TD.attr.add(new Attribute("GUI", "BoolView"));
            el.addTypedef(TD);

            TD = new Typedef("u32", "Time", "Time", null);
            TD.attr.add(new Attribute("GUI", "TimeView"));
            el.addTypedef(TD);

            TD = new Typedef("u32", "Date", "Date", null);
            TD.attr.add(new Attribute("GUI", "DateView"));
            el.addTypedef(TD);

            TD = new Typedef("u16", "DeviceID", "DeviceID", null);
            TD.attr.add(new Attribute("GUI", "DeviceView"));
            el.addTypedef(TD);

            el.addTypedef(new Typedef("u16", "Version", "Version", null));
            el.addTypedef(new Typedef("u16", "EchoMap", "EchoMap", null));
            el.addTypedef(new Typedef("u16", "TypeID", "TypeID", null));
            el.addTypedef(new Typedef("u32", "SN", "SN", null));
            el.addTypedef(new Typedef("u8", "InterfaceID", "Идентификатор интерфейса", null));

            TD = new Typedef("InterfaceID", "InterfaceArray", "InterfaceArray", null);
            // An array typedef with size "0" built on InterfaceID; getImplIfcList returns this
            // type.
            TD.meta_type = MetaType.Array;
            TD.size = "0";
            el.addTypedef(TD);

            // Access level
            TD = new Typedef("u8", "AccessLevel", "AccessLevel", null);
            // Enum item values are strings "0" to "3", and the default is given by item name,
            // "Guest", not by value.
            TD.meta_type = MetaType.Enum;
            var i = TD.addItem(); i.name = "Guest"; i.value = "0"; i.title = "Гость";
            i = TD.addItem(); i.name = "User"; i.value = "1"; i.title = "Пользователь";
            i = TD.addItem(); i.name = "Admin"; i.value = "2"; i.title = "Администратор";
            i = TD.addItem(); i.name = "Root"; i.value = "3"; i.title = "Б-г";
            TD.def = "Guest";
            el.addTypedef(TD);


            // Device Card
            TD = new Typedef(String.Empty, "DeviceCard", "Device card", null);
            // Struct typedefs pass an empty base type and define their fields as items, each
            // naming its type.
            TD.meta_type = MetaType.Struct;

            i = TD.addItem(); i.name = "DID"; i.type = "DeviceID"; i.title = "Hardware identificator"; i.desc = "Device type ID";
            i = TD.addItem(); i.name = "VID"; i.type = "DeviceID"; i.title = "Virtual device identificator"; i.desc = "Virtual device type ID";
            i = TD.addItem(); i.name = "CID"; i.type = "DeviceID"; i.title = "Complex identificator"; i.desc = "Complex type ID";
            i = TD.addItem(); i.name = "sn"; i.type = "SN"; i.title = "Serial number";
            i = TD.addItem(); i.name = "HV"; i.type = "Version"; i.title = "Hardware revision";
            i = TD.addItem(); i.name = "SV"; i.type = "Version"; i.title = "Firmware version";
            i = TD.addItem(); i.name = "UV"; i.type = "Version"; i.title = "Ouroboros version";

            el.addTypedef(TD);

            // Net time
            TD = new Typedef(String.Empty, "NetTime", "NetTime", null);
            TD.meta_type = MetaType.Struct;

            i = TD.addItem(); i.name = "tick"; i.type = "u32"; i.title = "Net time"; i.desc = "Net time in 1 millisecond tick";
            i = TD.addItem(); i.name = "update_timeout"; i.type = "u32"; i.title = "Timeout"; i.desc = "Last updated timeout";
            i = TD.addItem(); i.name = "distance"; i.type = "u8"; i.title = "Distance"; i.desc = "Distance to time server";

            el.addTypedef(TD);

            // Trace
            TD = new Typedef("u8", "TraceOption", "TracerOptions", null);
            // Four 1-bit flags, each defaulting to "0", packed into a u8.
            TD.meta_type = MetaType.Bitfield;
            TD.type = "u8";
            i = TD.addItem();
            i.name = "critical"; i.size = "1"; i.def = "0"; i.title = "Critical error"; i.desc = "Trace critical error";
            i = TD.addItem();
            i.name = "error"; i.size = "1"; i.def = "0"; i.title = "Error"; i.desc = "Trace error";
            i = TD.addItem();
            i.name = "warning"; i.size = "1"; i.def = "0"; i.title = "Warning"; i.desc = "Trace warning";
            i = TD.addItem();
            i.name = "info"; i.size = "1"; i.def = "0"; i.title = "Information"; i.desc = "Trace information";
            el.addTypedef(TD);


            // GUID
            TD = new Typedef(String.Empty, "GUID", "GUID", null);
            TD.meta_type = MetaType.Struct;

            i = TD.addItem(); i.name = "dec_prefix"; i.type = "u32"; i.title = "Prefix"; i.desc = "Decimal prefix";
            i = TD.addItem(); i.name = "dec_suffix"; i.type = "u16"; i.title = "Suffix"; i.desc = "Decimal suffix";
            i = TD.addItem(); i.name = "number"; i.type = "u16"; i.title = "Number"; i.desc = "Ordinal number";
            i = TD.addItem(); i.name = "version_hw"; i.type = "Version"; i.title = "Revision"; i.desc = "Hardware revision";
            i = TD.addItem(); i.name = "version_sw"; i.type = "Version"; i.title = "Version"; i.desc = "Software version";
            i = TD.addItem(); i.name = "months"; i.type = "u8"; i.title = "Months"; i.desc = "Production month";
            i = TD.addItem(); i.name = "year"; i.type = "u8"; i.title = "Year"; i.desc = "Production year";
            i = TD.addItem(); i.name = "checksum"; i.type = "u8"; i.title = "Checksum"; i.desc = "Guard code";

            el.addTypedef(TD);

            // Union
            TD = new Typedef(String.Empty, "Union", "Union", null);
            TD.meta_type = MetaType.Struct;

            i = TD.addItem(); i.name = "vid"; i.type = "DeviceID"; i.title = "DeviceID"; i.desc = "Device identification code";
            i = TD.addItem(); i.name = "type_id"; i.type = "TypeID"; i.title = "TypeID"; i.desc = "Type id";
            i = TD.addItem(); i.name = "data"; i.type = "variant"; i.title = "Data"; i.desc = "Data of type type_id";
            el.addTypedef(TD);

            // Path
            TD = new Typedef(String.Empty, "Path", "Path", null);
            TD.meta_type = MetaType.Bitfield;
            // The two fields use 4 + 56 = 60 of the 64 bits of the s64 base.
            TD.type = "s64";

            i = TD.addItem(); i.name = "length"; i.size = "4"; i.title = "Length"; i.desc = "Path length";
            i = TD.addItem(); i.name = "data"; i.size = "56"; i.title = "Hops"; i.desc = "Path hops";

            el.addTypedef(TD);

            // Point
            TD = new Typedef(String.Empty, "Point", "Point", null);
            TD.meta_type = MetaType.Struct;

            i = TD.addItem(); i.name = "down"; i.type = "Path"; i.title = "DM -> device"; i.desc = "Path from DM to device";
            i = TD.addItem(); i.name = "up"; i.type = "Path"; i.title = "Device -> DM"; i.desc = "Path from Device to DM";
            el.addTypedef(TD);

            // BLOB
            TD = new Typedef(String.Empty, "_BlobChunk", "Blob chunk", null);
            TD.meta_type = MetaType.Struct;

            i = TD.addItem(); i.name = "gsid"; i.type = "u8"; i.title = "GlobalServiceID"; i.desc = "Global service id";
            i = TD.addItem(); i.name = "data"; i.type = "variant"; i.title = "Data"; i.desc = "Data";
            el.addTypedef(TD);

            // BLOB is an array of _BlobChunk, so _BlobChunk must be added before it.
            TD = new Typedef("_BlobChunk", "BLOB", "Blob type", null);
            TD.meta_type = MetaType.Array;
            TD.size = "0";
            el.addTypedef(TD);


            // Properties
            // Version
            Property p = new Property("UrbVersion", "Version", 1);
            // Property arguments are name, type name and numeric id; the six properties take ids 1
            // to 6, the ids that getProperty(iid, eid) looks up.
            p.Const = true;
            p.Title = "URB version";
            p.Desc = "Protocol version";
            p.Level = new AccessLevel(AccessLevel.eLevel.Guest);
            el.addProperty(p);

            // Sycnhronized time
            p = new Property("NetClock", "NetTime", 2);
            p.Const = false;
            p.Title = "NetTime";
            p.Desc = "Net time";
            p.Level = new AccessLevel(AccessLevel.eLevel.Guest);
            el.addProperty(p);

            // Serial
            p = new Property("Serial", "SN", 3);
            p.Title = "SN";
            p.Desc = "Device serial number";
            // Serial leaves Const unset and needs Root level, unlike the Guest-level properties.
            p.Level = new AccessLevel(AccessLevel.eLevel.Root);
            el.addProperty(p);

            // GUID
            p = new Property("ID", "GUID", 4);
            p.Const = true;
            p.Title = "GUID";
            p.Desc = "Device GUID";
            p.Level = new AccessLevel(AccessLevel.eLevel.Guest);
            el.addProperty(p);

            // EchoMap
            p = new Property("Echos", "EchoMap", 5);
            p.Const = true;
            p.Title = "EchoMap";
            p.Desc = "Listened echos map";
            p.Level = new AccessLevel(AccessLevel.eLevel.Guest);
            el.addProperty(p);

            // APath
            p = new Property("APath", "Point", 6);
            p.Title = "APath";
            p.Desc = "Absolute path";
            p.Level = new AccessLevel(AccessLevel.eLevel.Guest);
            el.addProperty(p);


            // Event
            Event ev;

            // The two events take ids 1 and 255, and the six methods take ids 1 to 4, 254 and 255.
            ev = new Event("UpdateEchoList", 1);
            ev.addArgument("echos", "EchoMap");
            ev.Title = "UpdateEchoList";
            ev.Desc = "Notification about changes in the list of listening echos";
            ev.Level = new AccessLevel(AccessLevel.eLevel.Guest);
            el.addEvent(ev);

            // Method
            Method m;

            m = new Method("getDevCard", "DeviceCard", 1);
            m.Title = "GetDeviceCard";
            m.Desc = "Device identity information";
            m.Level = new AccessLevel(AccessLevel.eLevel.Guest);
            el.addMethod(m);

            m = new Method("getImplIfcList", "InterfaceArray", 2);
            m.Title = "GetImplementedInterfaceList";
            m.Desc = "List of implemented interfaces";
            m.Level = new AccessLevel(AccessLevel.eLevel.Guest);
            el.addMethod(m);

            m = new Method("isImplIfc", "Bool", 3);
            m.addArgument("iid", "InterfaceID");
            m.Title = "IsImplementedInterface";
            m.Desc = "Check interface availability";
            m.Level = new AccessLevel(AccessLevel.eLevel.Guest);
            el.addMethod(m);

            m = new Method("writeGUID", "Bool", 4);
            m.addArgument("id", "GUID");
            m.Title = "WriteGUID";
            m.Desc = "Write device GUID";
            m.Level = new AccessLevel(AccessLevel.eLevel.Root);
            el.addMethod(m);

            // setTraceMode takes a TraceOption bitfield and a Path.
            m = new Method("setTraceMode", "void", 254);
            m.addArgument("options", "TraceOption");
            m.addArgument("reseiver", "Path");
            m.Title = "SetTraceMode";
            m.Desc = "Control of traced message type";
            m.Level = new AccessLevel(AccessLevel.eLevel.User);
            el.addMethod(m);

            // console and the trace event both carry a string argument named line and require Root
            // level.
            m = new Method("console", "string", 255);
            m.addArgument("line", "string");
            m.Title = "Console";
            m.Desc = "Command line";
            m.Level = new AccessLevel(AccessLevel.eLevel.Root);
            el.addMethod(m);

            // Event
            Event e = new Event("trace", 255);
            e.addArgument("line", "string");
            e.Title = "Trace";
            e.Desc = "Trace message";
            e.Level = new AccessLevel(AccessLevel.eLevel.Root);
            el.addEvent(e);

            // The caller adds the returned interface to device 0 before renumbering that device's
            // private interface.
            return el;
        }


    }
}
