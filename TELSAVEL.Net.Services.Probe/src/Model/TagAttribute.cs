/*
 * Parses a PROBE.Tag attribute into preset values for fields of the probe-tag bitfield, which is
 * the type overriding PROBE.ProbeTags in the parsing interface. Each argument names a field and
 * gives either a number or a name from the field's associated enum. The value is written into a
 * bitfield instance, and that instance's packed value is ORed into Value. apply hands the accepted
 * pairs and the combined Value to the probe.
 */
using Tormeno.Net;
using Tormeno.Net.Desc;
using Tormeno.UDDB;
using System;
using System.Collections.Generic;
using System.Linq;
using BitfieldType = Tormeno.Net.Desc.BitfieldType;
using BitfieldInstance = Tormeno.Net.Desc.BitfieldInstance;
using Instance = Tormeno.Net.Desc.Instance;

namespace TELSAVEL.Net.Services.Probe.Model
{
    /// <summary>
    /// [Tag(таг1='true', таг2=1, ...)]
    /// </summary>
    public class TagAttribute : ProbeAttribute
    {
        public TagAttribute() : base(cName) { }
        public const string cName = "Tag";

        /// <summary>
        /// Последние значения, выражаемые тегами
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> Initializators { get { return args; } }
        /// <summary>
        /// Значение
        /// </summary>
        public UInt32 Value { get; private set; }

        List<KeyValuePair<string, string>> args = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// args and Value are reset first, so loading again starts clean. A Tag with no arguments
        /// throws.
        /// </summary>
        public override void load(Tormeno.UDDB.Attribute en, EnumTypeItem item, iInterface ifc)
        {
            args.Clear();
            Value = 0;
            if (en.ArgsCount == 0) throw new ProbeException(en, item, "Найден атрибут Tag без аргументов.");
            for (int i = 0; i < en.ArgsCount; i++)
            {
                KeyValuePair<string, string> pv = en.getArg(i);
                
                //Контроль на тип битфилда
                BitfieldType tbitmask = InterfaceStuff.getOverridedTypeFor(ifc, WellKnownStuff.getInterfaceName(WellKnownInterface.probe), InterfaceProbe.cProbeTagTypeName) as BitfieldType;
                // The bitfield type is looked up again for each argument, and without it no field
                // can be checked.
                if (tbitmask == null) throw new ProbeException(en, item, "Ошибка при разборе атрибута Tag. Не найден битфилд c описанием тегов пробы.");
                string bitmask_name = tbitmask.Name;

                //Контроль на существование поля
                BitfieldInstance btag = TypeStuff.New(tbitmask) as BitfieldInstance;

                string tag_name, tag_value;
                int implicit_tag_value;
                // When the key parses as an integer, the value is taken as the field name and the
                // field is set to "1". For example, key 0 with value x sets field x to 1.
                // Otherwise the key is the field and the value is its setting.
                if (int.TryParse(pv.Key, out implicit_tag_value))
                {
                    tag_name = pv.Value;
                    tag_value = "1";
                }
                else
                {
                    tag_name = pv.Key;
                    tag_value = pv.Value;
                }

                // The named field must exist in the bitfield, or the argument is rejected.
                BitfieldTypeItem i_tag = TypeStuff.getItem(tbitmask, tag_name) as BitfieldTypeItem;
                if (i_tag == null) throw new ProbeException(en, item, "Ошибка при разборе атрибута Tag. Не найден элемент битфилда " + bitmask_name + "." + tag_name);

                //Контроль на тип значения и ассоциированное перечисление
                long int_value;
                if (long.TryParse(tag_value, out int_value))
                {
                    // The bounds are inclusive. For example, with Min 0 and Max 3, the value 3 is
                    // accepted and 5 throws. A pair is added to args only after it passes.
                    if ((int_value < i_tag.Min) || (int_value > i_tag.Max))
                        throw new ProbeException(en, item, "Ошибка при разборе атрибута Tag. Элемент битфилда " + bitmask_name + "." + tag_name + " не может быть проинициализирован значением " + tag_value + " из за выхода за пределы допустимых значений min:" + i_tag.Min + ", max:" + i_tag.Max);
                    else
                    {
                        args.Add(pv);
                        ((Instance)btag).getItem(i_tag.Name).Value = int_value;
                    }
                }
                else if (i_tag.AssocEnum != null)
                {
                    // A non-numeric value must name an element of the field's associated enum, and
                    // the field gets that element's Value.
                    EnumTypeItem enm = i_tag.AssocEnum.getElement(tag_value);
                    if (enm == null)
                        throw new ProbeException(en, item, "Ошибка при разборе атрибута Tag. Элемент битфилда " + bitmask_name + "." + tag_name + " не может быть проинициализирован значением " + tag_value + " потому, что ассоциированное перечисление " + i_tag.AssocEnum.Name + "не содержит элемента с таким именем");
                    else
                    {
                        args.Add(pv);
                        ((Instance)btag).getItem(i_tag.Name).Value = enm.Value;
                    }
                }
                else
                {
                    // A value that is neither a number nor usable through an associated enum
                    // throws.
                    throw new ProbeException(en, item, "Ошибка при разборе атрибута Tag. Элемент битфилда " + bitmask_name + "." + pv.Key + " не может быть проинициализирован значением " + pv.Value);
                }

                // btag is created anew for each argument, and ORing its packed value gathers the
                // fields of all arguments into Value.
                Value |= (UInt32)btag.BitfieldValue;
            }            
        }

        public override void apply(Probe probe, iInterface ifc)
        {
            // Any failing argument throws during load, so when load finishes args holds every
            // argument.
            probe.addPTagPreset(args, Value);
        }
    }
}
