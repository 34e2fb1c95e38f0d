using System;
using UDDB = Tormeno.UDDB;

namespace Tormeno.Net.Desc.Attribute {
    public static class WellKnownAttribute {
        /// <summary>
        /// Класс атрибутов: Body, Header определяющих специфику реализации свойств и методов
        /// </summary>
        public static readonly Specific Specific = new Specific();

        /// <summary>Класс атрибутов, который описывает метод имени обработчика пользовательских данных,
        /// применяется, когда свойство или метод имеет тип доступа CustomData. В атрибуте раздел name указывает
        /// имя метода, который будет вызван для обработки пользовательских данных(если аргументов больше одного) или
        /// просто данных(если аргументов один). Например, 
        ///     CustomDataArgument (name:receiver.process)
        /// Обработчик должен иметь 
        /// Сток <value>stdStrings</value>.
        /// </summary>
        public static readonly CustomDataHandler CustomDataHandler = new CustomDataHandler();

        /// <summary>Класс атрибутов, который описывает таблицу строковых констант с аргументом varbinds с указанными константными аргументами
        /// Например, 
        ///     stringTable (00445322='Неизвестное устройство',00457332='Кросс бокс',...)
        /// </summary>
        public static readonly StringTable StringTable = new StringTable();
    }
    public static class AttributeExtension {
        /// <summary>
        /// When Prefix is null the name is searched under any prefix; otherwise both must match.
        /// The search runs from the end of the list.
        /// </summary>
        public static bool isExist(this iAttribute self, iEntity ent) {
            // A null or empty attribute list means absent, rather than an error.
            if (ent.Attributes == null || ent.Attributes.Count == 0) return false;
            return (self.Prefix == null ? ent.Attributes.reverse_search(self.Name) : ent.Attributes.reverse_search(self.Prefix, self.Name)) != null;
        }
    }
}
