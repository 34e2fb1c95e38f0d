using System;

namespace Tormeno.Net.Desc
{
    public interface iDataFactory
    {
        /// <summary>
        /// Создает типизированные данные для метода. Если метод требует вернуть тип - будет создан экземпляр и для этого параметра. 
        /// Если нет - будет выдана пустая инстанция
        /// </summary>
        bool instantiateMethod(int vid, int eid, out Tuple args, out Instance ret_value);

        /// <summary>
        /// Создает типизированные возвращаемые данные для метода. Если метод не требует вернуть 
        /// тип - будет выдана пустая инстанция
        /// </summary>
        bool instantiateMethodRetValue(int vid, int eid, out Instance method_ret_value);


        /// <summary>
        /// Создает типизированные аргументы метода.
        /// </summary>
        bool instantiateMethodArgs(int vid, int eid, out Tuple method_args);


        /// <summary>
        /// Создает типизированные экземпляры свойства.
        /// </summary>
        bool instantiatePropertyValue(int vid, int eid, out Instance value);

        /// <summary>
        /// Создает типизированные экземпляры событий.
        /// </summary>
        bool instantiateEventArgs(int vid, int eid, out Tuple event_args);

        /// <summary>
        /// Сбрасывает кэш фабрики данных для этого интерфейса
        /// </summary>
        void resetCache();
    }

}
