using System.Threading.Tasks;
using ElbeBex.UrbNet;

namespace ElbeBex.Guid
{
    /// <summary>
    /// Operations on one device's identity record and serial number; Init binds the driver to a
    /// device path before use.
    /// </summary>
    public interface IGuidDriver : INetService, IAsyncDisposable
    {
        Task Init(string virtualPath);

        /// <summary>
        /// Возвращает читаемый идентификатор карты
        /// </summary>
        Task<UrbGuid> ReadGuid();

        /// <summary>
        /// Записываем основной guid
        /// Гуид будет доступен на чтение
        /// </summary>
        Task WriteGuid(UrbGuid guid);

        /// <summary>
        /// Считывает из защищенной памяти серийный номер прибора
        /// </summary>
        Task<uint> ReadSerialNumber();

        /// <summary>
        /// Записывает в защищенную память серийный номер
        /// </summary>
        Task WriteSerialNumber(uint sn);

        /// <summary> Генерирует и возвращает случайный серийный номер </summary>
        uint GenerateSerialNumber();
    }
}
