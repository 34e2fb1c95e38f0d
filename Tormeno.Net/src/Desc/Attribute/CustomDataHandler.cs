using System;
using UDDB = Tormeno.UDDB;

namespace Tormeno.Net.Desc.Attribute {
    /// <summary>Класс атрибутов, который описывает метод имени обработчика пользовательских данных,
    /// применяется, когда свойство или метод имеет тип доступа CustomData. В атрибуте раздел name указывает
    /// имя метода, который будет вызван для обработки пользовательских данных(если аргументов больше одного) или
    /// просто данных(если аргументов один). Например, 
    ///     CustomDataArgument (name:receiver.process)
    /// Обработчик должен иметь 
    /// Сток <value>stdStrings</value></summary>
    public class CustomDataHandler : iAttribute {
        private const string AttributeName = "CustomArgumentHandler";
        /// <summary>
        /// Checked by name alone, with any prefix accepted.
        /// </summary>
        public static bool isPresent(iElement element) {
            if (element.Attributes == null || element.Attributes.Count == 0) return false;
            return element.Attributes.reverse_search(AttributeName) != null;
        }

        #region iAttribute members
        /// <summary>
        /// A null prefix makes isExist match this name under any prefix.
        /// </summary>
        public string Prefix { get { return null; } }
        public string Name { get { return AttributeName; } }
        #endregion
    }
}
