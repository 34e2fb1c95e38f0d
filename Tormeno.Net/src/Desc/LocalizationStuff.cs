using System;
using System.Collections.Generic;

namespace Tormeno.Net.Desc
{
    /// <summary>
    /// Localization of device descriptions. Every title (and, when full, every description text)
    /// of a device has a key: "Device.Title", "Device.Interface.Title",
    /// "Device.Interface.Element.Title", "Device.Interface.Type.Item.Title" (".Text" likewise).
    /// A device takes part when it carries the "Localisable" attribute.
    /// </summary>
    public static class LocalizationStuff
    {
        public const string LocalisableAttributeName = "Localisable";

        public static bool hasLocalisableAttr(this iDevice dev)
        {
            return dev.Attributes != null && dev.Attributes.reverse_search(LocalisableAttributeName) != null;
        }

        /// <summary>
        /// Calls observer with each key and its current text.
        /// </summary>
        public static void observeLocalizationString(this iDevice dev, Action<string, string> observer, bool full)
        {
            walk(dev, full, (key, e, text) => observer(key, text ? e.Text : e.Title));
        }

        /// <summary>
        /// Replaces the texts the service knows in every localisable device.
        /// </summary>
        public static void applyLocalization(this iDeviceLibrary lib, iLocalizationService svc, bool full)
        {
            foreach (var dev in lib.Devices)
            {
                if (!dev.hasLocalisableAttr()) continue;
                walk(dev, full, (key, e, text) =>
                {
                    string v;
                    if (!svc.localize(key, out v)) return;
                    if (text) e.Text = v; else e.Title = v;
                });
            }
        }

        static void walk(iDevice dev, bool full, Action<string, iEntity, bool> visit)
        {
            entity(dev.Name, dev, full, visit);
            foreach (var ifc in dev.Interfaces)
            {
                string ik = dev.Name + "." + ifc.Name;
                entity(ik, ifc, full, visit);
                foreach (var e in ifc.Properties.Items) entity(ik + "." + e.Name, e, full, visit);
                foreach (var e in ifc.Methods.Items) entity(ik + "." + e.Name, e, full, visit);
                foreach (var e in ifc.Events.Items) entity(ik + "." + e.Name, e, full, visit);
                foreach (var e in ifc.Defines.Items) entity(ik + "." + e.Name, e, full, visit);
                foreach (var t in ifc.Types.Items)
                {
                    string tk = ik + "." + t.Name;
                    entity(tk, t, full, visit);
                    var en = t as iEnumType;
                    if (en != null)
                        foreach (var it in en.Elements) entity(tk + "." + it.Name, it, full, visit);
                    var cmp = t as iCompound;
                    if (cmp != null)
                        foreach (var it in cmp.Items) entity(tk + "." + it.Name, it, full, visit);
                }
            }
        }

        static void entity(string key, iEntity e, bool full, Action<string, iEntity, bool> visit)
        {
            visit(key + ".Title", e, false);
            if (full) visit(key + ".Text", e, true);
        }
    }
}
