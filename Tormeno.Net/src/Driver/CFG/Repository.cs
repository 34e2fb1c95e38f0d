using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Tormeno.Net.Desc;
using Tormeno.Net.Desc.Profile;
using Tuple = Tormeno.Net.Desc.Tuple;

namespace Tormeno.Net.Driver.CFG
{
    /// <summary>
    /// Репозитарий
    /// </summary>
    public class Repository : iRepo
    {
        Tuple description;

        /// <summary>
        /// Список папок репозитария
        /// </summary>
        List<Folder> folders = new List<Folder>();

        /// <summary>
        /// Создаёт экземпляр репозитария
        /// </summary>
        /// <param name="store">Архив</param>
        /// <param name="folder_profile">Профиль настроек репозитария</param>
        public Repository(iRepoStore store = null, ConfigProfile folder_profile = null)
        {
            Store = store;
            description = makeDescription();
        }

        /// <summary>
        /// Архив
        /// </summary>
        public iRepoStore Store
        {
            get;set;
        }

        /// <summary>
        /// Обработчик запроса перезагрузки устройства
        /// </summary>
        public Action<Repository> onRebootRequest { get; set; }

        /// <summary>
        /// Папка по умолчанию
        /// </summary>
        public Folder DefaultFolder { get; private set;}

        /// <summary>
        /// Список папо
        /// </summary>
        public IReadOnlyList<Folder> Folders {  get { return folders; } }



        /// <summary>
        /// Возвращает изделиие с указанным глобальным адресом
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        public Record getRecord(int address)
        {
            // A global address packs the folder number above the low 8 bits and the record index
            // in them, e.g. 0x0305 is record 5 of folder 3.
            int rid = address >> 8;
            // If several folders share a number, only the first one added is searched.
            Folder folder = folders.FirstOrDefault(f => f.RepoID == rid);
            if (folder == null)
            {
                return null;
            }
            return folder.getRecord(address & 0xFF);
        }

        /// <summary>
        /// Добавляет папку в создаваемый репозитарий
        /// </summary>
        /// <param name="f">Добавляемая папка</param>
        public void addFolder(Folder f)
        {
            if (f == null)
            {
                throw new ArgumentNullException("f");
            }
            folders.Add(f);
            // A folder numbered 0 becomes the default; adding another folder numbered 0 replaces
            // it.
            if (f.RepoID==0)
            {
                DefaultFolder = f;
            }
        }

        /// <summary>
        /// Удаляет папку с указанным номером из репозитария
        /// </summary>
        /// <param name="id"></param>
        public bool removeFolder(int id)
        {
            // Only the first folder with this number is removed, and DefaultFolder keeps its
            // reference even when that folder is removed.
            int index = folders.FindIndex(f => f.RepoID==id);
            if (index<0)
            {
                return false;
            }
            folders.RemoveAt(index);
            return true;
        }

        /// <summary>
        /// Записывает данные папки в изделие
        /// </summary>
        /// <param name="folder_id"></param>
        public void apply(int folder_id = -1)
        {
            // A negative number applies every folder; an unknown number applies nothing but the
            // archive is still saved.
            if (folder_id<0)
            {
                foreach(Folder f in Folders)
                {
                    f.apply();
                }
            }
            else
            {
                Folders.FirstOrDefault(f => f.RepoID == folder_id)?.apply();
            }
            // Without an archive the changes are only written to the device.
            if (Store!=null)
            {
                save();
            }
        }

        /// <summary>
        /// Сбрасывает данные папки в текущие значения с заводской настрйопках
        /// </summary>
        /// <param name="folder_id"></param>
        public void rollback(int folder_id = -1)
        {
            // A negative number rolls back every folder; an unknown number rolls back nothing.
            if (folder_id < 0)
            {
                foreach (Folder f in Folders)
                {
                    f.rollback();
                }
            }
            else
            {
                Folders.FirstOrDefault(f => f.RepoID == folder_id)?.rollback();
            }
            // After the rollback, every record is loaded again from the archive, not just those of
            // the chosen folder.
            if (Store!=null)
            {
                load();
            }
        }

        /// <summary>
        /// Перезагружает изделие
        /// </summary>
        public void reboot()
        {
            // Does nothing if no handler is set.
            onRebootRequest?.Invoke(this);
        }

        /// <summary>
        /// Сохраняет данные в архив
        /// </summary>
        /// <param name="store"></param>
        public void save(iRepoStore store = null)
        {
            (store ?? Store).save(Records);
        }

        /// <summary>
        /// Загружает данные из архива
        /// </summary>
        /// <param name="store"></param>
        public void load(iRepoStore store = null)
        {
            // Throws if neither the argument nor Store is set.
            foreach (String descriptor in (store ?? Store).load())
            {
                int address; 
                String name;
                int map;
                VariantInstance data;
                try
                {
                    // The shared description is overwritten by each parsed line; its fields are
                    // read right after, before the next line is parsed.
                    description.parse(descriptor); // читаем запись из строки
                }
                catch(Exception e)
                {
                    // The offending line is kept in the message and the parse error becomes the
                    // inner exception; records already loaded stay changed.
                    throw new Exception(String.Format("Ошибка при разборе строки конфигурации '{0}'",descriptor),e);
                }
                address = (description.Value.address);
                name = (description.Value.name);
                map  = (description.Value.map);
                data = (description.getItem("data") as VariantInstance);
                Record record = getRecord(address);
                if (record==null)
                {
                    // A stored line whose address matches no record stops the load with an
                    // exception instead of being skipped.
                    throw new Exception(String.Format("В репозитарии отсутствует файл с адресом {0}", address));
                }
                record.Descriptor.Name = name;
                record.Descriptor.Map = map;
                // записываем данные в запись репозитария
                record.write(data);
            }
        }

        /// <summary>
        /// Описание записи для сохранения в архив
        /// </summary>
        private Tuple makeDescription()
        {
            // Builds the tuple once; the field order address, name, map, data fixes the layout of
            // every archived line.
            if (description==null)
            {
                description = new Tuple();
                // Address and map are stored as u16.
                description.add(Types.u16.instantiate(), "address");
                description.add(Types.str8.instantiate(), "name");
                description.add(Types.u16.instantiate(), "map");
                description.add(new VariantInstance(), "data");
            }
            return description;
        }

        /// <summary>
        /// Возвращает список записей для сохранения в архив
        /// </summary>
        private IEnumerable<String> Records
        {
            get
            {
                // One shared description tuple and one data instance are reused for every record,
                // so each yielded string must be consumed before the enumeration moves on;
                // enumerating this property twice at once would mix values.
                VariantInstance data = (description.Value.data as VariantInstance);
                foreach (Folder folder in Folders)
                {
                    foreach (Record record in folder.Records)
                    {
                        int address = record.getGlobalAddress(folder);
                        description.Value.address = address;
                        description.Value.map = record.Descriptor.Map;
                        description.Value.name = record.Descriptor.Name;
                        // The variant is cleared before casting so no value from the previous
                        // record carries into the next one.
                        data.VariantValue.clear();
                        data.castFrom(record.read());
                        yield return description.ToString();
                    }
                }
            }
        }
    }
}
