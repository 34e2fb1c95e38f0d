/*
 * Holds the Russian user-facing texts for loading, resolving and checking the uddb database:
 * progress messages first, then the matching error messages. The fields are static but not
 * readonly, so they can be reassigned at runtime.
 */
using System.Xml.Serialization;

namespace Tormeno.UDDB {
    static class Loc {
        public static string load_interface_from_file = "Загружаю интерфейсы из файла: ";
        public static string load_device_from_file = "Загружаю устройства из файла: ";
        public static string load_db = "Загрузка uddb";
        public static string resolve_db = "Резолвинг uddb: ";
        public static string validate_db = "Проверка uddb";

        public static string error_load_interface_from_file = "Не удалось загрузить интерфейс";
        public static string error_load_device_from_file = "Не удалось загрузить устройство";
        public static string error_load_db = "Ошибка при загрузке uddb";
        public static string error_resolve_db = "Ошибка при разрешении имен в uddb";
        public static string error_validate_db = "Ошибка при проверке uddb";

    }
}
