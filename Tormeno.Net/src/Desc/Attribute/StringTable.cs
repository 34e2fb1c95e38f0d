using System;
using UDDB = Tormeno.UDDB;

namespace Tormeno.Net.Desc.Attribute {
    /// <summary>Класс атрибутов "stringTable": таблица строковых констант, ключ=строка.
    /// Например,
    ///     stringTable (00445322='Неизвестное устройство',00457332='Кросс бокс',...)
    /// </summary>
    public class StringTable : iAttribute {
        private const string AttributeName = "stringTable";

        /// <summary>
        /// Looks the key up in the entity's last stringTable attribute (any prefix). With
        /// ignore_case the key is compared case-insensitively.
        /// </summary>
        public static bool tryResolve(iEntity desc, string key, out string value, bool ignore_case = false) {
            value = null;
            if (desc == null || desc.Attributes == null || desc.Attributes.Count == 0) return false;
            for (int i = desc.Attributes.Count - 1; i >= 0; i--) {
                UDDB.Attribute attr = desc.Attributes[i];
                if (!string.Equals(attr.Name, AttributeName, StringComparison.OrdinalIgnoreCase)) continue;
                if (ignore_case ? attr.tryGetArgCaseInvariant(key, out value) : attr.tryGetArg(key, out value))
                    return true;
            }
            value = null;
            return false;
        }

        #region iAttribute members
        public string Prefix { get { return null; } }
        public string Name { get { return AttributeName; } }
        #endregion
    }
}
