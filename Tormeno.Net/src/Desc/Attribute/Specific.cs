using System;
using UDDB = Tormeno.UDDB;

namespace Tormeno.Net.Desc.Attribute {
    /// <summary>Класс атрибутов: Body, Header определяющих специфику реализации свойств и методов</summary>
    public class Specific : iAttribute {
        /// <summary>
        /// Prefix is null, so isExist matches this name under any prefix.
        /// </summary>
        public const string cName = "Specific";
        public string Prefix { get { return null; } }
        public string Name { get { return cName; } }
    }
}
