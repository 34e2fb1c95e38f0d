/*
 * Finds the one enumeration attribute in an attribute list and resolves its single argument to an
 * enum type of the device. tryGet only wraps the raw attribute, so load must be called afterwards
 * to fill Enum. load throws a DescException tagged with the device and interface when the argument
 * count, the type lookup or the meta type is wrong.
 */
using System;
using Tormeno;
using Tormeno.Net.Driver;
using Tormeno.Net.Log;
using UDDB = Tormeno.UDDB;

namespace Tormeno.Net.Desc.Attribute {
    /// <summary>Класс, описывает атрибут enumeration.
    /// Определяет тип, который является множеством перечисленных значений</summary>
    public class EnumerationAttribute : iAttribute {
        public const string cName = "enumeration";
        /// <summary>
        /// Raw attribute held from tryGet until load reads its first argument.
        /// </summary>
        private Tormeno.UDDB.Attribute attr;

        public EnumerationAttribute(UDDB.Attribute attribute) {
            attr = attribute;
        }

        #region iAttribute members
        public string Prefix { get { return String.Empty; } }
        public string Name { get { return cName; } }
        #endregion
        public EnumType Enum { get; set; }

        /// <summary>
        /// Returns null for a null list or when nothing is named enumeration. A second match throws
        /// even though the first was already wrapped, so a duplicate never passes silently.
        /// </summary>
        public static EnumerationAttribute tryGet(UDDB.AttributeList lst) {
            if (lst == null) return null;

            EnumerationAttribute ret = null;
            int cnt = 0;
            for (int i = 0; i < lst.Count; i++) {
                if (lst[i].Name == cName) {
                    if (cnt != 0) throw new DescException("Найденно повторное включение атрибута enumeration");
                    ret = new EnumerationAttribute(lst[i]);
                    cnt++;
                }
            }
            return ret;
        }
        public EnumType load(iDevice dev, iInterface ifc) {
            if (attr.ArgsCount != 1) throw new DescException("Атрибут enumeration должен содержать один аргумент с именем типа перечисления.") { Device = dev, Interface = ifc };
            // The type is resolved through the device; ifc is used only to tag the exceptions.
            iType en = dev.getType(attr[0].Value);
            if (en == null) throw new DescException("Не найден тип " + attr[0].Value + " указанный атрибутом enumeration в качестве списка вариантов.") { Device = dev, Interface = ifc };
            // The as cast yields null for a non-enum type, so Enum is left null when the exception
            // below is thrown.
            Enum = en as EnumType;
            if (Enum == null) throw new DescException("Тип " + attr[0].Value + " указанный атрибутом enumeration в качестве списка вариантов должен быть типа enum, a не " + en.MetaType.ToString()) { Device = dev, Interface = ifc };
            return Enum;
        }
    }
}
