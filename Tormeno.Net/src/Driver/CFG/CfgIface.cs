/*
 * Models a configuration repository in which a Folder holds Records keyed by an 8-bit address.
 * Each Record pairs a Descriptor (address, 16-bit feature map and a name of at most eight
 * characters) with a typed Instance value and a flag set. A Folder starts empty or is filled from
 * a ConfigProfile, and that profile's types then coerce values passed to createRecord. Writes mark
 * records Changed, and Folder.apply or rollback clears that flag on every record. getHash folds
 * each record's descriptor into a 16-bit CRC, and getGlobalAddress places a record within its
 * folder's 256-address block.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Tormeno.Net.Desc;
using Tormeno.Net.Libs;

using Tormeno.Net.FrontEnd;

namespace Tormeno.Net.Driver.CFG
{
    #region Gears
    /*! \brief класс - параметр конфигурационного репозитория.
     * 
     *  Описывает адрес, битовую карту признаков и имя параметра конфигурационного репозитория.
     */
    public class Descriptor
    {
        /// <summary>
        /// Inputs are clipped to their field widths and the name is cut to eight characters, so
        /// (0x1234, 0x12345, "ABCDEFGHIJ") gives Address 0x34, Map 0x2345 and Name "ABCDEFGH". A
        /// null name throws NullReferenceException at name.Length.
        /// </summary>
        public Descriptor(int addr, int map, string name) {
            Address = addr & 0xff;
            Map = map & 0xffff;
            this.Name = name.Length > 8 ? name.Substring(0, 8) : name;
        }

        public Descriptor() { }

        #region addressing
        //! \brief Адрес параметра в конфигурационном репозитории
        public int Address { get; set; }
        //! \brief Битовая карта признаков параметра, зависимая от сетевой службы
        public int Map { get; set; }
        //! \brief Имя параметра в конфигурационном репозитории
        public string Name { get; set; }

        #endregion Addressing

        /// <summary>
        /// Copies the "address", "map" and "name" items as stored, without the constructor's
        /// masking or truncation; save writes the same items back.
        /// </summary>
        public static Descriptor load(Instance v) {
            Descriptor ret = new Descriptor();
            ret.Address = v.getItem("address").Value;
            ret.Map = v.getItem("map").Value;
            ret.Name = v.getItem("name").Value;
            return ret;
        }
        public void save(Instance v) {
            v.getItem("address").Value = Address;
            v.getItem("map").Value = Map;
            v.getItem("name").Value = Name;
        }

        public void copyFrom(Descriptor d)
        {
            Address = d.Address;
            Map = d.Map;
            Name = d.Name;
        }

    }
    #endregion Gears

    #region Records
    public class Record
    {
        
        private Instance data;
        public Record(int addr, int map, string name, Instance value)
        {
            Descriptor = new Descriptor(addr, map, name);
            Flags = new EnumSet<eRecordFlags>(0);
            Type = value.Class;
            data = value;
        }
        public Record(Tormeno.Net.Desc.Profile.ConfigProfile.Record rec)
        {
            Descriptor = new Descriptor(rec.address, rec.map, rec.param_name);
            Flags = new EnumSet<eRecordFlags>(0);
            if (rec.reload)
            {
                Flags.add(eRecordFlags.Reload);
            }
            if (rec.weak)
            {
                Flags.add(eRecordFlags.Public);
            }
            Type = rec.type;
            data = Type.instantiate();
        }

        /*! \brief Получение дескриптора репозиторной записи.        
         */
        public Descriptor Descriptor { get; }

        /*! \brief Получение коллекции флагов репозиторной записи.        
         */
        public EnumSet<eRecordFlags> Flags { get; }

        /*! \brief Тип записи.
         */
        public iType Type { get; set; }

        /*! \brief Чтение значения записи.        
         */
        public Instance read()
        {
            // Returns the stored instance itself, so edits made through it bypass write and do not
            // set Changed.
            return data;
        }


        private void set(Instance inst)
        {
            Flags.add(eRecordFlags.Changed);
            data = inst;
        }

        /*! \brief Установка значения записи.
         * \param v Новое значение
         */
        public void write(Instance v)
        {
            if (v == null)
            {
                throw new ArgumentNullException("v");
            }
            if (v.Class.Name != Type.Name)
            {
                throw new ArgumentException(String.Format("Попытка присвоить значение типа {0} записи типа {1}", v.Class.Name, Type.Name));
            }
            set(v);
        }

        /*! \brief Установка значения записи с конвертацией \p v к типу записи
         */
        public void write(VariantInstance v)
        {
            if (v == null)
            {
                throw new ArgumentNullException("v");
            }
            set(data);
            if (!v.castTo(data))
            {
                throw new ArgumentException(String.Format("Ошибка конвертации {0} к типу типа {1}", v.Class.Name, Type.Name));
            }
        }

        //! Фиксация изменений
        public void apply()
        {
            Flags.remove(eRecordFlags.Changed);
        }

        /*! Откат несохраненного состояния
         * \details Очищается флаг Changed.
         */
        public void rollback()
        {
            // Only the flag is cleared and the data is not restored, so the value last written
            // stays in place.
            Flags.remove(eRecordFlags.Changed);
        }

        /// <summary>
        /// Feeds the address byte, then each name character cut to its low byte, then the map's
        /// high and low bytes into CRC16.calc, threading the running value through. For example,
        /// Address 5, Name "AB" and Map 0x0102 feed 0x05, 0x41, 0x42, 0x01, 0x02. The value itself
        /// is not hashed.
        /// </summary>
        public ushort calcHash(ushort crc) {
            crc = CRC16.calc(crc, (byte)Descriptor.Address);
            var name = Descriptor.Name;
            for (int i = 0; i < name.Length; ++i) {
                var v = name[i];
                crc = CRC16.calc(crc, (byte)v);
            }
            crc = CRC16.calc(crc, (byte)(Descriptor.Map >> 8));
            crc = CRC16.calc(crc, (byte)(Descriptor.Map));
            return crc;
        }
    }
    #endregion Records

    #region Repo
    public class Folder
    {
        private List<Record> records = new List<Record>();

        public Folder(int repo_id, int cap, int tag, int version) {
            RepoID = repo_id;
            Capacity = cap;
            Tag = tag;
            Version = version;
            Profile = null;
        }
        public Folder(Tormeno.Net.Desc.Profile.ConfigProfile profile) {
            Profile = profile;
            RepoID = profile.RID;
            Capacity = profile.Records.Count();
            Tag = profile.CID;
            Version = profile.Version;
            foreach(var r in profile.Records) {
                records.Add(new Record(r));
            }
        }

        public Tormeno.Net.Desc.Profile.ConfigProfile Profile { get; }
        public int RepoID { get; }

        public int Capacity { get; private set; }

        public int Version { get; set; }

        public int Tag { get; set; }

        public int Count { get => records.Count; }

        public bool Changed { get => records.FirstOrDefault(r => r.Flags.contains(eRecordFlags.Changed)) != null; }

        /// <summary>
        /// The address is masked to its low byte first, so 0x105 finds the record at address 5; the
        /// name overload compares exact strings. Both overloads return null when nothing matches.
        /// </summary>
        public Record getRecord(int addr) { return records.FirstOrDefault(r => r.Descriptor.Address == (addr & 0xff)); }
        public Record getRecord(string name) { return records.FirstOrDefault(r => r.Descriptor.Name == name); }
        public IEnumerable<Record> Records { get { return records; } }


        /*! \brief Регистрация новой либо перерегистрация записи в репозитории.        
         * \param desc Дескриптор записи #Descriptor.
         * \param value Значение записи.
         * \return Зарегистрированная запись.
         */
        public Record createRecord(Descriptor desc, VariantInstance value)
        {
            Record ret;
            // An existing address means re-registration: Map and Name are replaced and the value
            // goes through the converting write, which marks the record Changed. A new record
            // starts with no flags, so it does not make the folder Changed.
            var idx = records.FindIndex(r => r.Descriptor.Address == desc.Address);
            if (idx < 0)
            {
                var val = value as Instance;
                // When the profile lists this address, the new record takes the profile's type and
                // the value is converted into a fresh instance of it; otherwise the passed value
                // itself becomes the data.
                if(Profile != null) {
                    var head = Profile.Records.FirstOrDefault(r => r.address == desc.Address);
                    if (head != null) {
                        val = head.type.instantiate();
                        value.castTo(val);
                    }
                }
                ret = new Record(desc.Address, desc.Map, desc.Name, val);
                records.Add(ret);
            }
            else
            {
                ret = records[idx];
                ret.Descriptor.Map = desc.Map;
                ret.Descriptor.Name = desc.Name;
                ret.write(value);
            }
            return ret;
        }

        /// <summary>
        /// Compares the address unmasked, unlike getRecord(int), and returns false when no record
        /// has exactly that address.
        /// </summary>
        public bool erase(int addr) {
            var idx = records.FindIndex(r => r.Descriptor.Address == addr);
            if(idx < 0) { return false; }
            records.RemoveAt(idx);
            return true;
        }

        public void format() { records.Clear(); }

        public void apply() { foreach (var r in Records) { r.apply(); } }
        public void rollback() { foreach (var r in Records) { r.rollback(); } }

        /// <summary>
        /// Chains each record's calcHash in list order from the seed 0x7777, so record order
        /// affects the result. An empty folder hashes to the seed.
        /// </summary>
        public ushort getHash() {
            ushort hash = 0x7777;
            foreach (var r in records) {
                hash = r.calcHash(hash);
            }
            return hash;
        }
    }
    #endregion Repo

    public static class CFGExtension
    {
        /// <summary>
        /// Each folder owns a block of 256 global addresses, so RepoID 3 with local address 0x05
        /// gives 3 * 0x100 + 0x05 = 0x305.
        /// </summary>
        public static int getGlobalAddress(this Record rec, Folder f)
        {
            return rec.Descriptor.Address + f.RepoID * 0x100;
        }
    }
}
