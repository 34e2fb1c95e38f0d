using Tormeno.Net.Desc.DSL.Scheme;
using Tormeno.Net.Libs;
using System;
using System.Collections.Generic;

namespace Tormeno.Net.Desc.DSL.Scheme.Reader
{
    /// <summary>
    /// Библиотека схем (что логично)
    /// Держит только необходимые данные - пока это только схемы
    /// </summary>
    public class SchemeReadersLibrary
    {
        /// <summary>
        /// Readers are built lazily and cached per scheme ID.
        /// </summary>
        public SchemeReadersLibrary(SchemeLibrary slib)
        {
            this.SchemeLibrary = slib;
        }

        public SchemeLibrary SchemeLibrary { get; set; }

        /// <summary>
        /// Кеш используемых ридеров. По ID схемы
        /// </summary>
        readonly Dictionary<int, SchemeReader> readers_cache = new Dictionary<int, SchemeReader>();


        /// <summary>
        /// Возвращает Reader для заданной схемы.
        /// </summary>
        /// <param name="sch"></param>
        /// <returns></returns>
        public SchemeReader getReader(Scheme sch)
        {
            // The cache is keyed by scheme ID, so two Scheme objects with the same ID share one
            // reader. The dictionary has no locking.
            if (readers_cache.TryGetValue(sch.ID, out var reader) == false)
            {
                reader = new SchemeReader(this, sch);
                // reader.ID is the same value as sch.ID, so the key matches the one used in the
                // lookup above.
                readers_cache.Add(reader.ID, reader);
            }

            return reader;
        }


        /// <summary>
        /// Дополнительная процедура для очистки закэшированных ридеров.
        /// </summary>
        public void clearReadersCache()
        {
            // Drops every cached reader, and the next getReader call builds them again.
            readers_cache.Clear();
        }


        /// <summary>
        /// Читает данные по заданной схеме.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="scheme"></param>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public Tuple read(SerialStream data, Scheme scheme, iContext ctx = null)
        {
            // Returns null when the reader's result is not a Tuple.
            return (getReader(scheme).read(data, ctx)) as Tuple;
        }

        /// <summary>
        /// Ищет схему в библиотеке и читает данные по ней.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="scheme_id"></param>
        /// <returns></returns>
        public Tuple read(SerialStream data, int scheme_id)
        {
            var sch = SchemeLibrary.getScheme(scheme_id);
            if (sch == null)
                throw new Exception($"Не найдена scheme с id:{scheme_id}");

            return read(data, sch, null);
        }

        /// <summary>
        /// Читает данные в соответствии со схемой, схема определяется
        /// автоматически, его id перед данными.
        /// </summary>
        /// <returns></returns>
        public Tuple read(SerialStream data)
        {
            // The stream has to begin with an int scheme ID. It is consumed here, before the
            // record itself is read.
            return read(data, data.pop_int());
        }
    }
}
