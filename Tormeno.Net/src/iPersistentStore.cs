using System.Collections.Generic;
using System.IO;

namespace Tormeno.Net
{
    /// <summary>
    /// Описывает интерфейс к постоянному хранилищу данных (память, файл системы)
    /// </summary>
    public interface iPersistentStore
    {

        /// <summary>
        /// Lists the names of stored items of the given type; read and write address an item by
        /// name and type.
        /// </summary>
        IEnumerable<string> enumerate(string type);
        StreamReader read(string name, string type);
        /// <summary>
        /// append defaults to false, so writing replaces the stored item unless appending is asked
        /// for.
        /// </summary>
        StreamWriter write(string name, string type, bool append = false);
    }
}
