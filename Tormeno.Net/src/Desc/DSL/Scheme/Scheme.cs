/*
 * Builds a scheme from a struct type by making one SchemeItem per member and then validating the
 * items. Problems go into the scheme's exception log rather than stopping at the first bad item.
 * The scheme's ID packs vid, interface id and local id into one int, and getFullSchemeName unpacks
 * it to build a dotted name from device and interface lookups. SchemeDSLException carries the
 * scheme and item where a problem was found.
 */
using Tormeno.Net.Libs;
using Tormeno.Net.Libs.Feature;
using System;
using System.Collections.Generic;

namespace Tormeno.Net.Desc.DSL.Scheme
{
    public class SchemeDSLException : Exception
    {
        public SchemeDSLException(string msg, Exception inner = null) : base(msg, inner) { }
        /// <summary>
        /// Use this overload to record where a problem was found; ToString reports the item's full
        /// name.
        /// </summary>
        public SchemeDSLException(Scheme sch, SchemeItem item, string msg, Exception inner = null) : base(msg, inner)
        {
            this.Scheme = sch;
            this.Item = item;
        }

        public Scheme Scheme { get; set; }
        public SchemeItem Item { get; set; }

        public override String ToString()
        {
            // With no Item the text starts with " - ", and without an inner exception nothing
            // follows the period after the message.
            return $"{Item?.FullName} - {Message}. {InnerException?.ToString() ?? string.Empty}";
        }
    }

    public class Scheme : iNamed, iDisplayable, iUnique, iComposite<SchemeItem>, iExceptionLogger<Exception>
    {
        List<SchemeItem> items = new List<SchemeItem>();

        public Scheme()
        { }

        public Scheme(int local_id, iStructType model, iInterface ifc, SchemeLibrary lib) : this()
        {
            this.Description = model;
            this.InterfaceDescription = ifc;
            this.Library = lib;

            // The range matches the single byte that makeSchemeID keeps for the local id; without
            // this check, 256 would silently map to 0.
            if (local_id < 0 || local_id > 255)
                throw new ArgumentOutOfRangeException($"Ошибка в идентификаторе схемы {model.Name}. Поле id атрибута {SchemeAttr.cName} должно быть в диапазоне [0, 255]");

            this.ID = makeSchemeID(ifc.VID, ifc.ID, local_id);

            // The log must exist before _load and _validate run, since both write into it.
            ExceptionLog = new ExceptionLog();

            this._load(model, this.ExceptionLog);
            this._validate();
        }

        static public int makeSchemeID(int vid, int interface_id, int local_scheme_id)
        {
            // Packs vid into bit 16 and up, interface_id into bits 8–15 and the local id into bits
            // 0–7, so vid 2, interface 5 and local 7 give 0x020507 = 132359. Interface ids above
            // 255 spill into the vid bits, and getFullSchemeName then unpacks them differently.
            return (vid << 16) | (interface_id << 8) | (local_scheme_id & 0xFF);
        }


        /// <summary>
        /// Модель, из которой создано описание
        /// </summary>
        public iStructType Description { get; }

        /// <summary>
        /// Описание интерфейса
        /// </summary>
        public iInterface InterfaceDescription { get; }

        public SchemeLibrary Library { get; }

        /// <summary>
        /// Глобальный ID описания. VID + IFID + PID
        /// </summary>
        public int ID { get; }

        public String Name { get => Description.Name; }

        public String DisplayTitle { get => Description.Title; }

        public String DisplayDetails { get => Description.Text; }

        public iExceptionLog<Exception> ExceptionLog { get; }

        public IReadOnlyList<SchemeItem> Items { get => items; }


        private void _load(iStructType type, iExceptionLog<Exception> ex)
        {
            foreach (var ti in type.Items)
            {
                try
                {
                    // A failing item is logged and skipped so later items still load; the scheme
                    // ends up holding only the items that were made.
                    SchemeItem item = SchemeItem.make(this, ti as StructTypeItem, null);
                    items.Add(item);
                }
                catch (SchemeDSLException e)
                {
                    ex.addException(e);
                    continue;
                }
                catch (Exception e)
                {
                    // Other exceptions are wrapped with the element's name and this scheme before
                    // they are logged.
                    ex.addException(new SchemeDSLException($"Исключение при разборе элемента {ti.Name}", e) { Scheme = this });
                }
            }
        }

        /// <summary>
        /// Валидация схемы. Проверяет что каждый элемент схемы корректно описан
        /// </summary>
        /// <returns></returns>
        private void _validate()
        {
            var context = new SchemeValidationContext(this);

            try
            {
                // Per-item problems go to the log through an adapter. Any exception that escapes
                // is logged and rethrown, so the constructor fails.
                foreach (var i in items)
                    i.validate(context, ExceptionLog.makeAdapter<Exception, SchemeValidationException>());
            }
            catch (Exception e)
            {
                this.ExceptionLog.addException(e);
                throw;
            }
        }
    }


    public static class SchemeExtension
    {
        static public bool isScheme(this iStructType t) => SchemeAttr.isScheme(t);

        static public bool isSchemeSwitch(this iStructType t) => SchemeAttr.isScheme(t);

        static public Scheme getScheme(this SchemeLibrary lib, int vid, int ifc_id, int local_scheme_id)
        {
            return lib.getScheme(Scheme.makeSchemeID(vid, ifc_id, local_scheme_id));
        }

        static public TypeRef getAssumedTypeByRole(this eWellknownSchemeRole role)
        {
            switch (role)
            {
                case eWellknownSchemeRole.VID: 
                    break;

                case eWellknownSchemeRole.SN: // Serial name. Reserved for future using
                    break;


                case eWellknownSchemeRole.Time:
                    break;
                case eWellknownSchemeRole.ProbeTime:
                    break;
            }

            return null;
        }

        static public String getFullSchemeName(this Scheme self)
        {
            // Unpacks ID with the layout of makeSchemeID, and the unsigned shift keeps sign bits
            // out of vid. ID 132359 gives vid 2 and interface 5.
            int vid = (int)((uint)self.ID >> 16);
            int ifc_id = (self.ID >> 8) & 0xFF;
            int pid = self.ID & 0xFF;

            var dev = self.Library.Library.getDevice(vid);
            var ifc = self.Library.Library.getInterface(vid, ifc_id);

            // An unknown device or interface falls back to its number, giving for example "2.5."
            // followed by the scheme name.
            return $"{dev?.Name ?? vid.ToString()}.{ifc?.Name ?? ifc_id.ToString()}.{(self.Name)}";
        }
    }
}
