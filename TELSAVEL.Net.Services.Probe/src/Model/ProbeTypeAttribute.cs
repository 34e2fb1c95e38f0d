using System;
using Tormeno.UDDB;
using Tormeno.Net.Desc;
using Attribute = Tormeno.UDDB.Attribute;
using EnumType = Tormeno.Net.Desc.EnumType;

namespace TELSAVEL.Net.Services.Probe.Model
{
    /// <summary>
    /// Base for the attributes that choose the probe class. They create the probe through makeProbe
    /// instead of changing it with apply.
    /// </summary>
    public abstract class ProbeTypeAttribute : ProbeAttribute
    {
        //вызывается после создания пробы
        public abstract Probe makeProbe();

        public ProbeTypeAttribute(string name) : base(name) { }

        public override bool isTypeAttribute() { return true; }

        /// <summary>
        /// Атрибут типа пробы участвует только в создании пробы и к готовой пробе не применяется.
        /// </summary>
        public override void apply(Probe probe, iInterface ifc)
        {
            throw new NotSupportedException();
        }

        //ProbeID
        public int ProbeID { get; set; }
        public string ProbeName { get; set; }

        /// <summary>
        /// Probe ids must fit in 16 bits, from 0 to 65535. For example, 65536 or -1 is rejected
        /// before the narrowing cast.
        /// </summary>
        protected static int checkId(long id)
        {
            if (id < 0 || id > 0xFFFF) throw new ProbeException("Неверное значение идентификатора пробы.", null);
            return (int)id;
        }

        /// <summary>
        /// Берем аргумент по имени или по индексу, если он есть, иначе null
        /// </summary>
        protected static string getAttrArgs(Attribute a, string name, int inx = -1)
        {
            // A named argument takes priority. A positional one is used only when inx is given and
            // lies within the argument count, so with the default inx of -1 only the name is
            // looked at.
            string arg = a[name];
            if (arg != null) return arg;
            if (inx < 0) return null;
            if (inx >= a.ArgsCount) return null;
            return a[inx].Value;
        }
    }


    /// <summary>
    /// Семантика
    /// [SensorProbe(probe_id=1)]
    /// </summary>
    public class SensorProbeAttribute : ProbeTypeAttribute
    {
        public const string cName = "SensorProbe";

        public SensorProbeAttribute() : base(cName) { }

        public override void load(Attribute en, EnumTypeItem item, iInterface ifc)
        {
            // The id comes from the value of the enum item, not from a probe_id argument on the
            // attribute.
            this.ProbeID = checkId(item.Value);
            this.ProbeName = item.Name;
        }

        //вызывается после создания пробы
        public override Probe makeProbe()
        {
            return new SensorProbe(this.ProbeID, this.ProbeName);
        }
    }

    /// <summary>
    /// Семантика
    /// [SamplerProbe(probe_id=1, cache_time=1000)]
    /// </summary>
    public class SamplerProbeAttribute : ProbeTypeAttribute
    {
        public const string cName = "SamplerProbe";

        public SamplerProbeAttribute() : base(cName) { }

        public uint DataLifetime { get; private set; }

        public override void load(Attribute en, EnumTypeItem item, iInterface ifc)
        {
            this.ProbeID = checkId(item.Value);
            this.ProbeName = item.Name;
            //DataLifetime считывается из аргумента cache_time
            string cacheTime = getAttrArgs(en, "cache_time");
            if (cacheTime == null) throw new ProbeException(en, item, "Ошибка при описании SamplerProbe. Не указан обязательный параметр cache_time");
            uint cacheTimeValue;
            // Only the format is checked here, so anything that uint.TryParse accepts passes. The
            // range in the message is not enforced.
            if (!uint.TryParse(cacheTime, out cacheTimeValue)) throw new ProbeException(en, item, "Ошибка при описании SamplerProbe. Параметр cache_time задан неверно, вместо '" + cacheTime + "' должно быть число [0, 86400000].");
            DataLifetime = cacheTimeValue;
        }


        //вызывается после создания пробы
        public override Probe makeProbe()
        {
            return new SamplerProbe(ProbeID, ProbeName) { DataLifetime = this.DataLifetime };
        }

        public static Probe makeDefaultProbe(long id, string name)
        {
            // A default sampler keeps the DataLifetime that SamplerProbe gives it when none is
            // set, because no cache_time is read.
            return new SamplerProbe(checkId(id), name);
        }

    }

    /// <summary>
    /// Семантика
    /// [EventProbe(probe_id=1, enum='name')]
    /// </summary>
    public class EventProbeAttribute : ProbeTypeAttribute
    {
        public const string cName = "EventProbe";

        public EventProbeAttribute() : base(cName) { }

        public EnumType Enumeration { get; set; }

        public override void load(Attribute en, EnumTypeItem item, iInterface ifc)
        {
            this.ProbeID = checkId(item.Value);
            this.ProbeName = item.Name;

            //перечисление, описывающее события - обязательный параметр
            string enume = getAttrArgs(en, "enum", 0);
            if (enume == null) throw new ProbeException(en, item, "Не найден обязательный аргумент 'enum' у атрибута EventProbe");

            //поищем перечисление
            EnumType et = ifc.Types.getItem(enume) as EnumType;
            if (et == null) throw new ProbeException(en, item, "Не найдено перечисление " + enume +" указанное в качестве списка событий в атрибуте EventProbe");

            Enumeration = et;
            //не является перечислением? - нельзя использовать произвольный тип, так как они могут быть определены
            //по ходу разбора.
            if (Enumeration == null) throw new ProbeException(en, item, "Тип " + enume + " указанный в качестве списка событий в атрибуте EventProbe должен быть перечислением (enum), а не " + et.MetaType.ToString());
            //если не u8 или s8 - то ошибка, хотя это можно было бы обойти. 
            //Но из на этапе проверки дескриптора в dev2xml
            if (Enumeration.UnderlayingType.Size != 1) throw new ProbeException(en, item, "Перечисление " + enume + " указанный в качестве списка событий в атрибуте EventProbe должно иметь базовый тип размером восемь бит (u8 или s8).");

        }

        //вызывается после создания пробы
        public override Probe makeProbe()
        {
            return new EventProbe(ProbeID, ProbeName, Enumeration);
        }


    }

    /// <summary>
    /// Семантика
    /// [StateProbe(probe_id=1, enum='name', init='value')]
    /// </summary>
    public class StateProbeAttribute : ProbeTypeAttribute
    {
        public const string cName = "StateProbe";

        public StateProbeAttribute() : base(cName) { }

        public EnumType Enumeration { get; set; }
        public EnumTypeItem Initial { get; set; }

        public override void load(Attribute en, EnumTypeItem item, iInterface ifc)
        {
            this.ProbeID = checkId(item.Value);
            this.ProbeName = item.Name;

            //перечисление, описывающее режимы работы
            string enume = getAttrArgs(en, "enum", 0);
            if (enume == null) throw new ProbeException(en, item, "Не найден обязательный аргумент 'enum' у атрибута StateProbe");

            //поищем перечисление
            iType et = ifc.Types.getItem(enume);
            if (et == null) throw new ProbeException(en, item, "Не найдено перечисление " + enume + " указанное в качестве списка режимов в атрибуте StateProbe");

            // Unlike EventProbe, the type is looked up first, so a type that is not an enum gets
            // its own message naming its MetaType.
            Enumeration = (et as EnumType);

            //не является перечислением? - нельзя использовать произвольный тип, так как они могут быть определены
            //по ходу разбора.
            if (Enumeration == null) throw new ProbeException(en, item, "Тип " + enume + " указанный в качестве списка режимов в атрибуте StateProbe должен быть перечислением (enum), а не " + et.MetaType.ToString());

            //если не u8 или s8 - то ошибка, хотя это можно было бы обойти. 
            //Но из на этапе проверки дескриптора в dev2xml
            if (Enumeration.UnderlayingType.Size != 1) throw new ProbeException(en, item, "Перечисление " + enume + " указанное в качестве списка режимов в атрибуте StateProbe должно иметь базовый тип размером восемь бит (u8 или s8).");

            //Если нет начального значения, то используем значение перечисления по умолчанию
            string initial = getAttrArgs(en, "init");

            //если указано начальное значение, то пробуем его
            if (initial == null)
            {
                // Without init, the start state is the enum default. With init, it must name an
                // element exactly.
                Initial = Enumeration.Default;
            }
            else
            {
                Initial = Enumeration.getElement(initial);
                if (Initial == null)
                {
                    throw new ProbeException(en, item, "Значение аргумента init для атрибута StateProbe не является элементом перечисления " + Enumeration.Name);
                }
            }
        }

        //вызывается после создания пробы
        public override Probe makeProbe()
        {
            return new StateProbe(ProbeID, ProbeName, Enumeration, Initial);
        }


    }

    /// <summary>
    /// Семантика
    /// [ProxyProbe(probe_id=1)]
    /// </summary>
    public class ProxyProbeAttribute : ProbeTypeAttribute
    {
        public const string cName = "ProxyProbe";

        public ProxyProbeAttribute() : base(cName) { }

        public override void load(Attribute en, EnumTypeItem item, iInterface ifc)
        {
            this.ProbeID = checkId(item.Value);
            this.ProbeName = item.Name;
        }

        //вызывается после создания пробы
        public override Probe makeProbe()
        {
            return new ProxyProbe(ProbeID, ProbeName);
        }

        /// <summary>
        /// Unlike the sampler default, nothing in the loading path shown calls this.
        /// </summary>
        public static Probe makeDefaultProbe(long id, string name)
        {
            return new ProxyProbe(checkId(id), name);
        }
    }
}
