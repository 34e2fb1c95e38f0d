/*
 * Wraps the Ouroboros database in a proxy that reads and writes dictionary images and forwards
 * lookups to it. An image is an XRead/XWrite node tree passed through an EntropyStream transcoder
 * keyed with a fixed word. The root "uddb" node carries the format version as its tag, plus
 * compile ticks and the language; its child "devices" has the device count as its tag and one
 * child per device. Loading clears the database, parses every device into it, then calls
 * lateBinding. getFileInfo runs the same parser with no database, so it only builds descriptors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Tormeno.UDDB.Libs;

namespace Tormeno.UDDB
{
    /// <summary>
    /// Прокси нашей системы
    /// </summary>
    public class UDDB : iUDDB
    {
        /// <summary>
        /// The shared transcoder and the one built in getFileInfo both take this word, so both read
        /// paths decode alike.
        /// </summary>
        private static string magic_word = "MAGIC_WORD_PLACEHOLDER";

        private Ouroboros uddb;
        private EntropyStream transcoder;
        private UDDBInfo info;

        /// <summary>
        /// Создает новый экземпляр прокси-класса
        /// </summary>
        public UDDB(ErrorStream log = null)
        {
            // The proxy uses Ouroboros.Instance rather than creating a database of its own.
            uddb = Ouroboros.Instance;
            if(log != null)
            {
                // An extended stream goes to ExtendedErrorStream and any other stream goes to
                // ErrorStream; a null log leaves the database's streams untouched.
                ExErrorStream ex_log = log as ExErrorStream;
                if(ex_log != null)
                    uddb.ExtendedErrorStream = ex_log;
                else
                    uddb.ErrorStream = log;
            }
            // The transcoder has no carrier until a load or save sets one.
            transcoder = new EntropyStream(null);
            transcoder.MagicWord = magic_word;
        }
        /// <summary>
        /// Текущий экземпляр базы данных
        /// </summary>
        public Ouroboros Ouroboros { get { return uddb; } }

        /// <summary>
        /// Поток, принимающий сообщения об ошибках.
        /// Если он не существует, то сообщения игнорируются.
        /// </summary>
        public ErrorStream ErrorStream
        {
            get { return uddb.ErrorStream; }
            set { uddb.ErrorStream = value; }
        }
        /// <summary>
        /// Загрузить базу данных из файла (словаря).
        /// </summary>
        /// <param name="path">Путь к базе данных</param>
        /// <param name="lang">Язык словаря</param>
        /// <returns>Информация о файле</returns>
        public UDDBInfo load(string path, string lang)
        {
            UDDBInfo ret_val;
            // For path "db" and lang "ru" this opens "db/ru.uddb" (with the platform's separator)
            // read-only, and other readers may share the file.
            using (Stream src = File.Open(getImageName(path, lang), System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
            {
                ret_val = load(src);
            }
            return ret_val;
        }
        /// <summary>
        /// Загрузить базу данных из потока
        /// </summary>
        /// <param name="src">Источник базы данных</param>
        /// <returns>Информация о файле</returns>
        public UDDBInfo load(Stream src)
        {
            // Copies everything from the source's current position into memory and rewinds, so
            // decoding starts at offset 0 of the copy.
            using (MemoryStream transcoded = new MemoryStream(4*1024*1024))
            {
                src.CopyTo(transcoded);
                transcoded.Position = 0;
                transcoder.Carrier = transcoded;
                // The database is emptied before parsing, so a load that throws leaves it holding
                // only what had been added up to that point.
                uddb.clearDatabase();
                XReadStream reader = new XReadStream();
                reader.load(transcoder);

                // The result is stored in info for GetVersion, and the database language is taken
                // from the file.
                UDDBInfo ret = info = load(reader, uddb);
                uddb.Language = ret.lang;
                transcoder.Carrier = null;

                return ret;
            }
        }

        /// <summary>
        /// Загрузить базу данных из потока в памяти
        /// </summary>
        /// <param name="src">Источник базы данных</param>
        /// <returns>Информация о файле</returns>
        public UDDBInfo load(MemoryStream src)
        {
            // Decodes the given stream from its current position without copying it.
            transcoder.Carrier = src;
            uddb.clearDatabase();
            XReadStream reader = new XReadStream();
            reader.load(transcoder);

            UDDBInfo ret = info = load(reader, uddb);
            uddb.Language = ret.lang;
            transcoder.Carrier = null;

            return ret;
        }
        /// <summary>
        /// Собственно алгоритм загрузки
        /// </summary>
        private static UDDBInfo load(XReadStream src, Ouroboros uddb)
        {
            // Reads the root, then walks the device nodes, checking their number against the
            // declared count. Each device gets a descriptor, and when a database is given it is
            // also added there. Any format problem throws StoreException.
            UDDBInfo ret = new UDDBInfo();
            IXNode root   = src["uddb"];
            if(root == null)
                throw new StoreException("Неизвестный формат файла.");

            ret.file_version = root.Tag;
            // Compile time is stored as DateTime ticks; save writes DateTime.Now.Ticks.
            ret.compile_time = new DateTime(StreamStuff.pop_long(root.Data));
            if( !StreamStuff.try_pop_string(root.Data, out ret.lang) )
                throw new StoreException("Текущий язык базы данных некорректен.");
            // Moves the reader onto the root's children so the "devices" node can be found.
            src.Node = root.Child;
            IXNode device_root = src["devices"];
            if(device_root == null)
                throw new StoreException("Список устройств не найден.");

            // The tag holds the count that save wrote after its device loop.
            int count = device_root.Tag;
            ret.device_list = new List<DeviceDescriptor>(count);
            IXNode cnode = device_root.Child;
            // With no database, one Device is reused for every node. Otherwise a fresh one is made
            // after each add, so devices already stored are never overwritten.
            Device target = new Device();
            for(int i = 0; i < count; i++)
            {
                if(cnode == null)
                    throw new StoreException("Число устройств в файле меньше заявленного.");

                src.Node = cnode;
                // The offset is captured before target.load moves the stream.
                DeviceDescriptor dd = new DeviceDescriptor(src.SourceStream.Position, cnode);
                target.load(src, uddb == null);
                dd.Name = target.Name;
                dd.Title = target.Title;
                dd.Desc = target.Desc;
                dd.ID = target.ID;
                dd.DID = target.DID;
                dd.VID = target.VID;
                dd.CID = target.CID;
                // The descriptor gets its own Version object built from the device's version
                // value.
                dd.Version = new Version(target.Version.Value);
                ret.device_list.Add(dd);
                if(uddb != null)
                {
                    // A duplicate device aborts the load; devices added before it stay in the
                    // database.
                    if(!uddb.addDevice(target))
                    {
                        throw new StoreException("Устройство с такими реквизитами уже есть в базе данных.");
                    }
                    target = new Device();
                }
                cnode = cnode.Next;
            }
            // Extra device nodes are also an error, so the count must match exactly.
            if(cnode != null)
                throw new StoreException("Число устройств в файле больше заявленного.");
            // The two close calls correspond to the "uddb" and "devices" nodes that save opens.
            src.Node = device_root;
            src.close();
            src.close();
            // Runs only once every device is in, and only when a database is being filled.
            if(uddb != null)
                uddb.lateBinding();
            return ret;
        }

        /// <summary>
        /// Возвращает информацию от файле uddb без загрузки его в базу данных
        /// </summary>
        /// <param name="path">Путь к файлу</param>
        /// <param name="lang">Язык словаря</param>
        /// <returns>Информация из файла</returns>
        public static UDDBInfo getFileInfo(string path, string lang)
        {
            UDDBInfo ret_val;
            using(Stream src = File.OpenRead(getImageName(path, lang)))
            {
                ret_val = getFileInfo(src);
            }
            return ret_val;
        }
        /// <summary>
        /// Возвращает информацию от файле uddb без загрузки его в базу данных
        /// </summary>
        /// <param name="src">Поток файла</param>
        /// <returns>Информация из файла</returns>
        public static UDDBInfo getFileInfo(Stream src)
        {
            // Uses its own transcoder, so the shared one and the database are untouched; it reads
            // src from its current position.
            EntropyStream transcoder = new EntropyStream(null);
            transcoder.MagicWord = magic_word;
            transcoder.Carrier = src;
            XReadStream reader = new XReadStream();
            reader.load(transcoder);
            return load(reader, null);
        }
        
        /// <summary>
        /// Проще генерировать имя файла справочника так.
        /// </summary>
        /// <param name="path">Путь к файлу</param>
        /// <param name="lang">Язык словаря</param>
        /// <returns>Имя файла</returns>
        public static string getImageName(string path, string lang)
        {        
            // "C:\\db" and "C:\\db\\" both give "C:\\db\\ru.uddb", and a null path gives
            // "ru.uddb". An empty path throws, because its last character is indexed.
            if(path != null)
                return (  path[path.Length - 1] != Path.DirectorySeparatorChar ?
                                (path + Path.DirectorySeparatorChar.ToString()) :
                                path
                            ) + lang + ".uddb";
            return lang + ".uddb";
        }
        /// <summary>
        /// Сохранить справочник в поток.
        /// </summary>
        /// <param name="dest_stream">Поток</param>
        /// <param name="device_list">Сохарняемые устройства. Если отсутствует - то сохраняются все.</param>
        /// <param name="version">Версия формата</param>
        /// <returns>Количество записаных устройств.</returns>
        public int save(Stream dest_stream, 
                    IEnumerable<Device> device_list = null, int version = 1)
        {
            // The carrier stays set to dest_stream after saving.
            transcoder.Carrier = dest_stream;
            int DevCount = 0;
            XWriteStream writer = new XWriteStream();

            // When no list is given, every device in the database is saved.
            if(device_list == null)
                device_list = uddb.enumDevices;

            // The root tag is the format version; the ticks and language pushed next are what load
            // reads back first.
            IXNode global_root = writer.open("uddb", version);
            StreamStuff.push(writer.Node.Data, DateTime.Now.Ticks);
            StreamStuff.push(writer.Node.Data, uddb.Language);
            IXNode dev_root = writer.open("devices");

            foreach (var dev in device_list)
            {
                uddb.log("*** Сохраняю устройство: " + dev.Name);
                DevCount++;
                dev.save(writer);
            }
            // The count is written after the loop because it is only known there; load checks the
            // child count against it.
            dev_root.Tag = DevCount;
            writer.close();
            writer.close();
            // The whole tree reaches the transcoder only here, after the device count has been
            // filled in.
            writer.save(transcoder, global_root);
            return DevCount; 
        }
        //////////////////////////////
        /// <summary>
        /// Язык словаря
        /// </summary>
        public string Language
        {
            get { return uddb.Language; }
        }
        /// <summary>
        /// Версия загруженного образа (формат и время компиляции); null, если образ не загружался
        /// </summary>
        public string GetVersion()
        {
            // Yields "uddb v." followed by the version number and the compile time, or null before
            // any load through this proxy.
            return info == null ? null : "uddb v." + info.file_version + ", " + info.compile_time;
        }
        /// <summary>
        /// These members forward straight to the database.
        /// </summary>
        public int InterfaceCount
        {
            get { return uddb.InterfaceCount; }
        }
        public Interface getInterface(int id)
        {
            return uddb.getInterface(id);
        }
        public Interface getInterface(string fname)
        {
            return uddb.getInterface(fname);
        }
        public IEnumerable<Interface> enumInterface
        {
            get { return uddb.enumInterface; }
        }
        public int DeviceCount
        {
            get { return uddb.DeviceCount; }
        }
        public Device getDevice(string name)
        {
            return uddb.getDevice(name);
        }
        public Device getDevice(int id)
        {
            return uddb.getDevice(id);
        }
        public IEnumerable<Device> enumDevices
        {
            get { return uddb.enumDevices; }
        }
        public Define getDefine(int iid, int eid)
        {
            return uddb.getDefine(iid, eid);
        }
        public Define getDefine(string fname)
        {
            return uddb.getDefine(fname);
        }
        public Event getEvent(int iid, int eid)
        {
            return uddb.getEvent(iid, eid);
        }
        public Event getEvent(string fname)
        {
            return uddb.getEvent(fname);
        }
        public Method getMethod(int iid, int eid)
        {
            return uddb.getMethod(iid, eid);
        }
        public Method getMethod(string fname)
        {
            return uddb.getMethod(fname);
        }
        public Property getProperty(int iid, int eid)
        {
            return uddb.getProperty(iid, eid);
        }
        public Property getProperty(string fname)
        {
            return uddb.getProperty(fname);
        }
        public Type getType(int iid, string type_name)
        {
            return uddb.getType(iid, type_name);
        }
        public Type getType(string type_name)
        {
            return uddb.getType(type_name);
        }
        //////////////////////////////
        /// <summary>
        /// Информация от файле uddb - словарь устройств, без загрузки устройств в базу
        /// </summary>
        public class UDDBInfo
        {
            /// <summary>
            /// Версия файла
            /// </summary>
            public int file_version;

            /// <summary>
            /// Язык словаря
            /// </summary>
            public string lang;

            /// <summary>
            /// Время компиляции файла
            /// </summary>
            public DateTime compile_time;

            /// <summary>
            /// Список устройств в файле
            /// </summary>
            public List<DeviceDescriptor> device_list;

            /// <summary>
            /// device_list starts out null on a new UDDBInfo, so this throws unless the list has
            /// been set.
            /// </summary>
            public override string ToString()
            {
                StringBuilder ret_str = new StringBuilder(2000);
                ret_str.Append("uddb v."); ret_str.Append(file_version);
                ret_str.Append(", lang:"); ret_str.Append(lang);
                ret_str.Append(", compile time:"); ret_str.Append(compile_time);
                ret_str.Append(", devices count:"); ret_str.Append(device_list.Count);
                ret_str.Append(", device list:\n");
                foreach (var item in device_list)
                {
                    ret_str.Append(item.ToString());
                    ret_str.Append("\n");
                }
                return ret_str.ToString();
            }
        }
        /// <summary>
        /// Элемент описывающий устройство в космических масштабах
        /// </summary>
        public class DeviceDescriptor
        {
            /// <summary>
            /// offset is the source stream position at which the device node was reached during
            /// loading.
            /// </summary>
            public DeviceDescriptor(long offset, IXNode node)
            {
                AbsOffset = offset;
                Node = node;
            }
            public string Name { get; set; }
            /// <summary>
            /// Описание
            /// </summary>
            public string Desc { get; set; }
            /// <summary>
            /// Заголовок
            /// </summary>
            public string Title { get; set; }
            public int ID { get; set; }
            public int DID { get; set; }
            public int VID { get; set; }
            public int CID { get; set; }
            public Version Version { get; set; }
            public long AbsOffset { get; private set; }
            public IXNode Node { get; private set; }

            public override string ToString()
            {
                 return Name + " v." + Version + ", VID:" + VID + " " + Title;
            }
        }
    }
}
