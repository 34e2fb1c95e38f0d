using System;
using System.Collections.Generic;

namespace ElbeBex.Core.Common
{
    /// <summary>
    /// Интерфейс коллекции потоков данных с видеопроцессора
    /// </summary>
    public interface IRttStreamCollection : IDisposable
    {
        /// <summary>
        /// Свойство доступа ко всем доступным потокам
        /// </summary>
        IEnumerable<IRttStream> AllStreams { get; }
        /// <summary>
        /// Метод получения потока по его идентификатору
        /// </summary>
        /// <param name="id"> Уникальный идентификатор потока </param>
        /// <returns> Экземпляр потока <see cref="IRttStream"/></returns>
        IRttStream GetStream(string id);
    }
}
