using Tormeno.Net;
using Tormeno.Net.Desc;
using Tormeno.UDDB;
using System;
using System.Collections.Generic;
using EnumType = Tormeno.Net.Desc.EnumType;
using BitfieldType = Tormeno.Net.Desc.BitfieldType;

namespace TELSAVEL.Net.Services.Probe.Model
{
    //Class DependenciesCompiler
    internal class DependenciesCompiler
    {
        public DependenciesCompiler(Device dev)
        {


        }
    }

    /// <summary>
    /// Класс, описывающий устройство
    /// Имеет возможность отдать список проб и интерфейс устройства.
    /// </summary>
    public class Device
    {
        //Member variables
        Dictionary<string, Probe> probes_by_name = new Dictionary<string, Probe>();
        /// <summary>
        /// Probes are indexed by both name and id. Both must be unique, because addProbe uses
        /// Dictionary.Add.
        /// </summary>
        Dictionary<int, Probe> probes_by_id = new Dictionary<int, Probe>();

        /// <summary>
        /// Создает устройство по описанию и загружает его пробы
        /// </summary>
        /// <param name="host">Библиотека, которой принадлежит устройство</param>
        /// <param name="desc">Описание устройства</param>
        public Device(Library host, Tormeno.Net.Desc.iDevice desc)
        {
            Desc = desc;
            VID = desc.VID;
            Name = desc.Name;
            this.Library = host;
            Exceptions = new Tormeno.Net.ExceptionLog();
            // load records description errors in Exceptions instead of throwing, so the
            // constructor finishes even for a broken description.
            load(desc);
        }

        #region OWN PROP
        /// <summary>
        /// Ссылка на библиотеку
        /// </summary>
        public Library Library { get; private set; }
        /// <summary>
        /// Описание устройства
        /// </summary>
        public Tormeno.Net.Desc.iDevice Desc { get; private set; }
        /// <summary>
        /// Идентификатор устройства
        /// </summary>
        public int VID { get; private set; }
        /// <summary>
        /// Имя устройства
        /// </summary>
        public string Name { get; private set; }
        public Tags MessageTag { get; private set; }
        public Tags ProbeTag { get; private set; }
        public Topics Topics { get; private set; }

        /// <summary>
        /// Интерфейс устройства
        /// </summary>
        public Tormeno.Net.Desc.iInterface Interface { get; private set; }

        public Tormeno.Net.ExceptionLog Exceptions { get; private set; }

        #endregion

        /// <summary>
        /// Список проб устройства
        /// </summary>
        public IEnumerable<Probe> Probes { get { return probes_by_id.Values; } }
        /// <summary>
        /// Количество проб устройства
        /// </summary>
        public int ProbesCount { get { return probes_by_id.Count; } }
        /// <summary>
        /// Вернуть пробу по УНИКАЛЬНОМУ идентификатору
        /// </summary>
        public Probe getProbe(int probe_id)
        {
            Probe p;
            if (probes_by_id.TryGetValue(probe_id, out p)) return p;
            return null;
        }

        /// <summary>
        /// Вернуть пробу по УНИКАЛЬНОМУ имени
        /// </summary>
        public Probe getProbe(string probe_name)
        {
            Probe p;
            if (probes_by_name.TryGetValue(probe_name, out p)) return p;
            return null;
        }


        public void addProbe(Probe p)
        {
            // A taken name or id is reported as ProbeException before any change, so the probe
            // gets no device link and both indexes stay in step.
            if (p == null) throw new ArgumentNullException("probe");
            if (probes_by_name.ContainsKey(p.Name) || probes_by_id.ContainsKey(p.ID))
                throw new ProbeException("Проба с таким именем или идентификатором уже существует: " + p.Name);
            //запишем в пробу ссылку на указанное устройство
            p.Device = this;
            probes_by_name.Add(p.Name, p);
            probes_by_id.Add(p.ID, p);
        }

        /// <summary>
        /// Возвращает список всех типов, используємых в данном устройстве
        /// с учетом пользовательских и внутреннних интерфейсов
        /// </summary>
        public Dictionary<string, Tormeno.Net.Desc.iType> getAllUsedType()
        {
            Dictionary<string, Tormeno.Net.Desc.iType> _types = new Dictionary<string, iType>();
            //пройдем по пробам
            foreach (var probe in this.Probes)
            {
                probe.getAllUsedTypes(_types);
            }
            //все
            return _types;
        }

        /// <summary>
        /// Определяет в каком контекстном интерфейсе был определен тип.
        /// Контроль по совпадению хеша!!!
        /// </summary>
        public iInterface getParentInterface(iType type)
        {
            //для простопты сделаем сразу контроль по хешу
            //сгенерим хеш типа и пойдем по областям

            //смотрим сначала в пользовательском интерфейсе
            iType dev_type = Interface.Types.getItem(type.Name);

            if ((dev_type != null) &&
                (dev_type.getTypeHash() == type.getTypeHash()))
            {
                return this.Interface;
            }

            //теперь в probe - поиск по ид должен дать хороший результат
            iInterface prb_if = this.Desc.getInterface(WellKnownStuff.getInterfaceID(WellKnownInterface.probe));

            // Assumes the description always contains the probe interface, because prb_if is used
            // without a null check.
            iType prb_type = prb_if.Types.getItem(type.Name);

            if ((prb_type != null) &&
                (prb_type.getTypeHash() == type.getTypeHash()))
            {
                return prb_if;
            }

            //В противном случае не смогли определить

            return null;
        }

        private void load(Tormeno.Net.Desc.iDevice dev)
        {
            // Only ProbeException is caught. Any other exception from parsing reaches the caller,
            // which is the constructor.
            try
            {
                //найти интерфейс
                //поиск интерфейса в описании устройства по INTERFACE_ID=0xff
                Interface = dev.getInterface(WellKnownStuff.getInterfaceID(WellKnownInterface.device));
                string probe_interface = WellKnownStuff.getInterfaceName(WellKnownInterface.probe);

                //загрузка ProbeTag (PROBE.ProbeTags)
                iType probetag = (InterfaceStuff.getOverridedTypeFor(Interface, probe_interface, InterfaceProbe.cProbeTagTypeName));
                // Any required probe type that is missing stops the load before the probes are
                // read, so the device ends up with no probes.
                if (probetag == null) throw new ProbeException("Не найден перегруженный тип для PROBE.ProbeTags в интерфейсе " + Interface.Name);
                ProbeTag = new Tags(probetag as BitfieldType, Interface);

                //загрузка MessageTag(PROBE.MessageTags)
                iType messagetag = InterfaceStuff.getOverridedTypeFor(Interface, probe_interface, InterfaceProbe.cMessageTagTypeName);
                if (messagetag == null) throw new ProbeException("Не найден перегруженный тип для PROBE.MessageTags в интерфейсе " + Interface.Name);
                MessageTag = new Tags(messagetag as BitfieldType, Interface);


                //загрузка Topics (PROBE.Topics)
                iType topics = InterfaceStuff.getOverridedTypeFor(Interface, probe_interface, InterfaceProbe.cTopicTypeName);
                if (topics == null) throw new ProbeException("Не найден перегруженный тип для PROBE.Topics в интерфейсе " + Interface.Name);
                this.Topics = new Topics(topics as EnumType);

                //загрузка Probes (PROBE.ProbeID)
                iType probes = InterfaceStuff.getOverridedTypeFor(Interface, probe_interface, InterfaceProbe.cProbeIdTypeName);
                if (probes == null) throw new ProbeException("Не найден перегруженный тип для PROBE.ProbeID в интерфейсе " + Interface.Name);
                loadProbes(probes as EnumType, Interface);

                //проверим на валидность усе

                foreach (var x in probes_by_id)
                {
                    // Each probe is validated on its own, so one invalid probe is logged and the
                    // others are still checked.
                    try
                    {
                        x.Value.validate();
                    }
                    catch (ProbeException e)
                    {
                        // В контексте знаем пробу
                        e.Probe = x.Value;
                        e.Device = this; //не факт, что было определено раньше
                        this._addLoadingException(e);
                    }
                }



            }
            catch (ProbeException e1)
            {
                //В контексте определения пробы просто добавим контекст устройства
                e1.Device = this; //не факт, что было определено раньше
                this._addLoadingException(e1);
            }

        }

        /// <summary>
        /// Загружает все пробы из перечисления проб
        /// </summary>
        private void loadProbes(EnumType probes_list, iInterface ifc)
        {
            // The factory is rebuilt here, so attribute loading works without a separate init
            // call.
            ProbeAttribute.init();

            foreach (var p in probes_list.Elements)
            {
                // A failed item is logged and skipped, so the rest of the enum still loads.
                try
                {
                    var probe = ProbeAttribute.loadProbe(p, ifc);
                    addProbe(probe);
                }
                catch (ProbeException e)
                {
                    // The probe enum item is attached only when the thrower did not already name a
                    // more specific source.
                    if (e.SourceDesc == null) e.SourceDesc = p;
                    e.Device = this;
                    this._addLoadingException(e);
                }
            }
        }


        /// <summary>
        /// Добавить в общий список ошибку, связанную с разбором
        /// </summary>
        /// <param name="e"></param>
        public void _addLoadingException(ProbeException e)
        {
            //добавляется и в устройство и в библиотеку, ибо если упало на разборе
            //то это сразу в ту и другую ошибку.
            this.Exceptions.addException(e);
            // Every loading error goes to both the device and the owning library.
            this.Library._addLoadingException(e);
        }
    }
}
