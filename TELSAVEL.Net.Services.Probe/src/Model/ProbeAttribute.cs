using Tormeno.Net.Desc;
using Tormeno.Net.Desc.Attribute;
using Tormeno.UDDB;
using System;
using System.Collections.Generic;
using Attribute = Tormeno.UDDB.Attribute;

namespace TELSAVEL.Net.Services.Probe.Model
{
    /// <summary>
    /// Абстрактный класс атрибута, определяющего параметры пробы
    /// </summary>
    public abstract class ProbeAttribute : iAttribute
    {
        public const string cPrefix = "PROBE";

        /// <summary>
        /// Загрузить атрибут из описания дескриптора
        /// </summary>
        /// <param name="en">Атрибут дескриптора</param>
        /// <param name="item">Элемент перечисления проб, к которому относится атрибут</param>
        /// <param name="ifc">Итерфейс дескриптора, в контексте которого был создан атрибут</param>
        public abstract void load(Attribute en, EnumTypeItem item, iInterface ifc);

        /// <summary>
        /// Применить выстроить пробу в соотвествии с данным атрибутом
        /// </summary>
        /// <param name="probe">Экземпляр пробы</param>
        /// <param name="ifc">Итерфейс дескриптора, в контексте которого был создан атрибут</param>
        public abstract void apply(Probe probe, iInterface ifc);        

        /// <summary>
        /// ctor
        /// </summary>
        protected ProbeAttribute(string name) { Name = name; }

        //IAttribute member
        public string Prefix { get { return cPrefix; } }
        //Name
        public string Name { get; private set; }
        //Является ли атрибут атрибутом типа пробы
        public virtual bool isTypeAttribute() { return false; }


        /// <summary>
        /// Maps an attribute name to a fresh-instance constructor. The key is only the name,
        /// without a prefix, so a foreign attribute with the same name as one of these is also
        /// picked up.
        /// </summary>
        static Dictionary<string, Func<ProbeAttribute>> factory = new Dictionary<string, Func<ProbeAttribute>>();

        /// <summary>
        /// Инициализирует фабрику атрибутов
        /// </summary>
        public static void init()
        {
            // Clears before adding because Dictionary.Add throws on a duplicate key, and init runs
            // again for every device that loads probes.
            factory.Clear();
            factory.Add(SensorProbeAttribute.cName, () => new SensorProbeAttribute());
            factory.Add(SamplerProbeAttribute.cName, () => new SamplerProbeAttribute());
            factory.Add(EventProbeAttribute.cName, () => new EventProbeAttribute());
            factory.Add(StateProbeAttribute.cName, () => new StateProbeAttribute());
            factory.Add(ProxyProbeAttribute.cName, () => new ProxyProbeAttribute());
            factory.Add(ArgsAttribute.cName, () => new ArgsAttribute());
            factory.Add(DependenceAttribute.cName, () => new DependenceAttribute());
            factory.Add(TagAttribute.cName, () => new TagAttribute());
        }

        /// <summary>
        /// Загрузить пробу по описанию
        /// </summary>
        /// <param name="item">Дескриптор пробы, содержит массив атрибутов - описателей формата данных и семантики пробы</param>
        /// <returns>Готовый к работе объект, настроенный в соответствии с дескриптором пробы</returns>
        public static Probe loadProbe(EnumTypeItem item, iInterface ifc)
        {
            //создаем пробу
            Probe probe = null;
            //если нет атрибутов - то настраиваем пробу семплированием
            if (item.Attributes == null)
            {                
                return SamplerProbeAttribute.makeDefaultProbe(item.Value, item.Name);
            }
            else // иначе идем по атрибутам
            {
                //список атрибутов пробы
                int type_attr_counter = 0;
                List<ProbeAttribute> probe_atrribute_list = new List<ProbeAttribute>();
                //по списку атрибутов пробы
                for (int i = 0; i < item.Attributes.Count; i++)
                {
                    //инициализируем атрибут 
                    Attribute prefix_attribute = item.Attributes[i];                    

                    //Нет атрибута в фабрике и нет совпадения по префиксу - игнорируем
                    Func<ProbeAttribute> f;
                    // Unknown names are fatal only under the PROBE prefix. Attributes from other
                    // prefixes are skipped so that other subsystems can annotate the same items.
                    if (factory.TryGetValue(prefix_attribute.Name, out f) == false)
                    {
                        if (prefix_attribute.PrefixString == cPrefix)
                            throw new ProbeException(prefix_attribute, item, "Найден неизвестный атрибут " + prefix_attribute.Name, "Возможно, необходимо обновить версию программного обеспечения.");
                        else
                            continue;
                    }

                    //создаем атрибут
                    var attr = f();

                    // load runs before the type check because type attributes read their id and
                    // parameters in load and need them before makeProbe is called.
                    attr.load(prefix_attribute, item, ifc);

                    //Атрибут, который конвертирует параметры атрибутов в вызов конструктора.
                    if (attr.isTypeAttribute() == true)
                    {
                        type_attr_counter++;
                        // When several type attributes are present, each one replaces the probe,
                        // so the last one wins until the count check below rejects the item.
                        probe = ((ProbeTypeAttribute)attr).makeProbe();
                    }
                    else
                    {
                        //прочие атрибуты - в список 
                        probe_atrribute_list.Add(attr);
                    }
                }

                //если не было найдено ни одного атрибута, отвечающего за создание пробы
                //то считаем, что это семплируемая проба по умолчанию
                if (type_attr_counter == 0)
                {
                    probe = SamplerProbeAttribute.makeDefaultProbe(item.Value, item.Name);
                }

                // Non-type attributes are applied only after the probe exists, whatever their
                // order in the description was.
                foreach(var attr in probe_atrribute_list)
                {
                    attr.apply(probe, ifc);
                }

                // This check runs after apply, so the error is raised only after the list
                // attributes have already been applied to a probe that gets thrown away.
                if (type_attr_counter > 1)
                {
                    //выбрасываем исключение
                    throw new ProbeException(item, "Найдено несколько атрибутов с указанием типа пробы.", "Удалите лишниние атрибуты");
                }
            }
            probe.Title = item.Title;
            probe.Text = item.Text;
            return probe;
        }
        
    }
}
