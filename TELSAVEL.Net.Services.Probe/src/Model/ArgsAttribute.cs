/*
 * Turns a PROBE.Args attribute into an argument list that pairs each argument name with a type,
 * found by name among the parsing interface's types. The list is built in one of two ways: load
 * fills a fresh instance, or the static tryCreate first finds the single Args attribute in an
 * attribute list. apply then hands the list over to the probe.
 */
using System;
using System.Collections.Generic;
using Tormeno.UDDB;
using Tormeno.Net.Desc;
using Attribute = Tormeno.UDDB.Attribute;

namespace TELSAVEL.Net.Services.Probe.Model
{
    /// <summary>
    /// #BASE#/inc/probe.inc
    /// [Args(u0 = 'void', u8 = 'u8', s8='s8', u16='u16', s16='s16', u32='u32', s32='s32', u64='u64', s64='s64', float='float', double='double', char='char', area='area')]
    /// </summary>
    public class ArgsAttribute : ProbeAttribute
    {
        /// <summary>
        /// Returns null when lst has no attribute with prefix PROBE and name Args. A second match
        /// throws ProbeException with that attribute's line, so an object may carry only one Args
        /// attribute.
        /// </summary>
        public static ArgsAttribute tryCreate(AttributeList lst, iInterface ifc , iEntity obj)
        {
            ArgsAttribute args = null;
            Attribute attr = null;
            //если в списке есть Args атрибут - то сетим
            for (int i = 0; i < lst.Count; i++)
                if ((lst[i].PrefixString == cPrefix) && (lst[i].Name == cName))
                {
                    if (args == null)
                    {
                        args = new ArgsAttribute();
                        attr = lst[i];
                    }
                    else
                    {
                        throw new ProbeException("Атрибут Args у объекта " + obj.Name + " встречается больше одного раза.", null) { Line = lst[i].Line };
                    }
                }
            if (args == null) return args; //нужно вернуть nil для объекта

            args.ArgumentList = new Args();
            for (int k = 0; k < attr.ArgsCount; k++)
            {
                // Each argument is read as name='type'. For example, u8='u8' adds key u8 with the
                // type named u8. A type name missing from ifc.Types throws with the attribute's
                // line, so the list never holds a null type.
                KeyValuePair<string, string> par = attr.getArg(k);
                iType t = ifc.Types.getItem(par.Value);
                if (t == null) throw new ProbeException("В списке аргументов атрибута PROBE.Args указан несуществующий тип " + par.Value + " для аргумента " + par.Key, null) { Line = attr.Line };
                args.ArgumentList.add(par.Key, t);
            }
            return args;
        }

        public const string cName = "Args";

        public ArgsAttribute() : base(cName) { }


        public Args ArgumentList { get; set; }

        public override void load(Tormeno.UDDB.Attribute en, EnumTypeItem item, iInterface ifc)
        {
            //en - атрибут 
            //item = описание элемента списка проб
            //ifc - конекст разбора для определения контекстных типов
            ArgumentList = new Args();
            // Works the same way as tryCreate's loop, but starts from an already chosen attribute
            // and replaces any previous list.
            for (int i = 0; i < en.ArgsCount; i++)
            {
                KeyValuePair<string, string> pv = en.getArg(i);
                iType t = ifc.Types.getItem(pv.Value);
                if (t == null) throw new ProbeException("В списке аргументов атрибута PROBE.Args указан несуществующий тип " + pv.Value + " для аргумента " + pv.Key, null) { Line = en.Line };
                ArgumentList.add(pv.Key, t);
            }
        }

        //вызывается после создания пробы
        public override void apply(Probe probe, iInterface ifc)
        {
            // The probe takes over the list and the attribute drops its reference, so a later
            // apply would set probe.Args to null.
            probe.Args = ArgumentList;
            ArgumentList = null;
        }
    }
}
