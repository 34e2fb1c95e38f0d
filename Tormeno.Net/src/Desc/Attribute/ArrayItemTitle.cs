using System;

using UDDB = Tormeno.UDDB;

namespace Tormeno.Net.Desc.Attribute {
    /// <summary>Сокращение описания для случая когда используется
    /// атрибут типа массив только для указания варианта отображения 
    /// элементов внутри него</summary>
    class ArrayItemTitle {
        public const string cAttrName = "item_title";
        /// <summary>Попытаться найти в атрибутах объекта</summary>
        public static bool tryGetArrayItemCustomTitle(iEntity self, iInterface enum_resolver, out string title, out EnumType title_descriptor) {
            title = null;
            title_descriptor = null;

            bool found = false;

            UDDB.AttributeList attr_list = self.Attributes;
            for (int i = 0; i < attr_list.Count; ++i) {
                UDDB.Attribute attr = attr_list[i];
                if (attr.Name != cAttrName) continue;

                /* Заметим, что аргументы атрибутов трактуются затем: если не найдется определение 
                 * типа по имени аргумента, значит этот аргумент будет использован в качестве константного имени для
                 * всех элементов массива, если найдется определение типа по имени аргумента, значит это имя используется
                 * для нахождения в каталоге интерфейса дополнительного аргумента типа enum, описанного подробнее*/
                string arg = attr.getArg(0).Value;
                // Reads only the first argument; an attribute with no arguments fails here.
                iType maybe_enum = enum_resolver.Types.getItem(arg);
                if (maybe_enum == null) {
                    /* Такого типа не найдно, следовательно это константный заголовок, его и используем*/
                    title = arg;
                    found = true;
                    continue;
                }
                /* Такой тип найден, но может быть это не тип enum? Нет, так нельзя, выбросим ошибку*/
                if (maybe_enum.MetaType != eMetaType.Enum) {
                    /* Ошибка фиксируется как ошибка валидации, выполнение программы не прерывается*/
                    enum_resolver.ExceptionLog.addException(new Exception(String.Format("Аргумент '{0}' для атрибута {1} должен быть именем типа enum.", arg, cAttrName)));
                    // The bad attribute is skipped, so the method can still return false while an
                    // error is logged.
                    continue;
                }
                // Setting the descriptor leaves any constant title already found in place.
                title_descriptor = maybe_enum as EnumType;
                found = true;
            }
            return found;
        }
    }
}
