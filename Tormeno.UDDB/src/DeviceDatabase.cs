/*
 * Registry of loaded devices, indexed both by numeric ID and by name. Devices are added through
 * addDevice. Partial devices with a known name are merged into the existing one; others must pass
 * the ID range and uniqueness checks. Later passes then walk the registry: resolve for names,
 * instancing in order of base-device depth, validate and validateAttribute. resolve and validate
 * handle the interfaces of device ID 0 first, inside open and close calls on Analyzer.Collector.
 * Messages go through Ouroboros.Instance, with a context message set before each item.
 */
using System;
using System.Collections.Generic;

namespace Tormeno.UDDB
{
    public class DeviceDatabase
    {
        /// <summary>
        /// Both maps hold the same Device objects; addDevice inserts into both, and clear empties
        /// both.
        /// </summary>
        private Dictionary<int, Device> dev_id_dict;
        private Dictionary<string, Device> dev_name_dict;

        public DeviceDatabase()
        {
            dev_name_dict = new Dictionary<string, Device>();
            dev_id_dict = new Dictionary<int, Device>();
        }
        /// <summary>
        /// Calls die on every device before the maps are emptied.
        /// </summary>
        public void clear()
        {
            foreach (KeyValuePair<int, Device> pair in dev_id_dict)
                pair.Value.die();
            dev_id_dict.Clear();
            dev_name_dict.Clear();
        }

        /// <summary>
        /// Marked obsolete with error=true, so any call fails to compile.
        /// </summary>
        [Obsolete("use AbstractDevice as interface container", true)]
        public bool addInterface(Interface ifc)
        {
            return false;
        }
        /// <summary>
        /// A partial device whose name is already registered is merged into that device and never
        /// added itself. A partial device with no earlier match falls through to the uniqueness
        /// checks and skips the ID range test. Non-partial IDs must lie in 0..0xFFFF: 65535 passes,
        /// 65536 fails.
        /// </summary>
        public bool addDevice(Device dev)
        {
            if (string.IsNullOrEmpty(dev.Name))
            {
                Ouroboros.Instance.error("Имя устройства не задано.");
                return false;
            }

            if (dev.isPartial())
            {
                Device extdev;
                if (dev_name_dict.TryGetValue(dev.Name, out extdev))
                {
                    try
                    {
                        // Merge exceptions are caught, logged, and reported as false.
                        extdev.agglutination(dev);
                        return true;
                    }
                    catch (Exception err)
                    {
                        Ouroboros.Instance.error("Ошибка агглютинации устройства " + dev.Name + " - " + err.ToString());
                        return false;
                    }
                }
            }
            else if (dev.ID < 0 || dev.ID > 0xFFFF)
            {
                Ouroboros.Instance.error("Идентификатор ID устройства " + dev.Name + " задан не верно.");
                return false;
            }

            // IDs are checked before names, so a device clashing on both reports only the ID.
            if (dev_id_dict.ContainsKey(dev.ID))
            {
                Ouroboros.Instance.error("Устройство " + dev.Name + " имеет не уникальный ID.");
                return false;
            }

            if (dev_name_dict.ContainsKey(dev.Name))
            {
                Ouroboros.Instance.error("Устройство с именем " + dev.Name + " уже существует.");
                return false;
            }

            dev_name_dict.Add(dev.Name, dev);
            dev_id_dict.Add(dev.ID, dev);
            return true;
        }

        /// <summary>
        /// Resolves the interfaces of device 0, then every device by name. It does not stop at the
        /// first failure, so all errors are reported. dev_id_dict[0] throws KeyNotFoundException
        /// when no device has ID 0.
        /// </summary>
        public bool resolve()
        {
            var result = true;

            Analyzer.Collector.openDevice(Ouroboros.Instance.getDevice(0));
            foreach (Interface ifc in dev_id_dict[0].AllInterfaces)
            {
                Analyzer.Collector.openInterface(ifc);

                Ouroboros.Instance.setContextMessage("Разрешение имен: интерфейс '" + ifc.Name + "'");
                if (!ifc.resolve())
                    result = false;

                Analyzer.Collector.closeInterface();
            }
            Analyzer.Collector.closeDevice();

            foreach (KeyValuePair<string, Device> pair in dev_name_dict)
            {
                Analyzer.Collector.openDevice(pair.Value);
                Ouroboros.Instance.setContextMessage("Разрешение имен: устройство '" + pair.Value.Name + "'");
                if (!pair.Value.resolve())
                    result = false;
                Analyzer.Collector.closeDevice();
            }
            return result;
        }

        /// <summary>
        /// Counts BaseDevice links up to the root; a device with no base has depth 0.
        /// </summary>
        private int spec_depth(Device d)
        {
            int depth = 0;
            while (d.BaseDevice != null)
            {
                ++depth;
                d = d.BaseDevice;
            }
            return depth;
        }
        /// <summary>
        /// Runs instancing on all devices of depth 0, then depth 1, and so on, so every base is
        /// handled before its derived devices. Returns the number of failures.
        /// </summary>
        public int instancing()
        {
            int errors = 0;

            List<Device> queue = new List<Device>(dev_name_dict.Values);
            int curr_depth = 0;
            while(queue.Count != 0)
            {
                int idx = 0;
                while (idx < queue.Count)
                {
                    Device d = queue[idx];
                    // Matching devices leave the queue by swapping in the last element, so idx
                    // stays put and the swapped-in device is checked next. Queue [A(1), B(0)] at
                    // depth 0: A is skipped, B is processed and removed, leaving [A] for depth 1.
                    if (spec_depth(d) == curr_depth)
                    {
                        Ouroboros.Instance.setContextMessage("Специализация: устройство '" + d.Name);
                        if (!d.instancing())
                        {
                            Ouroboros.Instance.log("Не прошла.");
                            ++errors;
                        }
                        if (queue.Count == 0)
                            break;
                        queue[idx] = queue[queue.Count - 1];
                        queue.RemoveAt(queue.Count - 1);
                    }
                    else
                        ++idx;
                }
                ++curr_depth;
            }
            
            return errors;
        }
        /// <summary>
        /// Adds up error counts from the interfaces of device 0 and then from every device. Each
        /// nonzero count is logged.
        /// </summary>
        public int validate()
        {
            int errors = 0, derrors = 0;

            Analyzer.Collector.openDevice(Ouroboros.Instance.getDevice(0));
            foreach (var interf in dev_id_dict[0].AllInterfaces)
            {
                Ouroboros.Instance.setContextMessage("Валидация: интерфейс " + interf.Name);
                if ((derrors = interf.validate()) != 0)
                    Ouroboros.Instance.log("Не прошла: " + derrors);
                errors += derrors;
            }
            Analyzer.Collector.closeDevice();

            foreach (var pair in dev_name_dict)
            {
                Ouroboros.Instance.setContextMessage("Валидация: устройство " + pair.Value.Name);
                if ((derrors = pair.Value.validate()) != 0)
                {
                    Ouroboros.Instance.log("Не прошла: " + derrors);
                    errors += derrors;
                }
            }
            return errors;
        }

        /// <summary>
        /// Adds up validateAttribute error counts over all devices, logging each nonzero count.
        /// </summary>
        public int validateAttribute()
        {
            int errors = 0;

            foreach (var pair in dev_name_dict)
            {
                Ouroboros.Instance.setContextMessage("Валидация атрибутов: устройство " + pair.Value.Name);
                int derrors;
                if ((derrors = pair.Value.validateAttribute()) != 0)
                    Ouroboros.Instance.log("Не прошла: " + derrors);
                errors += derrors;
            }

            return errors;
        }

        /// <summary>
        /// Both lookups return null instead of throwing when the key is absent.
        /// </summary>
        public Device getDevice(int id)
        {
            Device dev;
            if (dev_id_dict.TryGetValue(id, out dev))
                return dev;
            return null;
        }
        public Device getDevice(string name)
        {
            Device dev;
            if (dev_name_dict.TryGetValue(name, out dev))
                return dev;
            return null;
        }

        /// <summary>
        /// These return the dictionaries' struct enumerators, positioned before the first entry;
        /// MoveNext must be called before Current.
        /// </summary>
        public Dictionary<string, Device>.Enumerator getFirstDeviceByName()
        {
            return dev_name_dict.GetEnumerator();
        }
        public Dictionary<int, Device>.Enumerator getFirstDeviceByID()
        {
            return dev_id_dict.GetEnumerator();
        }

        /// <summary>
        /// AllDevices and DeviceCount read the name map, which holds the same devices as the ID
        /// map.
        /// </summary>
        public IEnumerable<Device> AllDevices
        {
            get { return dev_name_dict.Values; }
        }
        public int DeviceCount
        {
            get { return dev_name_dict.Count; }
        }
    }
}
