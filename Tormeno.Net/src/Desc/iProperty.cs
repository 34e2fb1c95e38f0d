namespace Tormeno.Net.Desc
{
    #region Свойные интерфейсы
    /// <summary>
    /// Описывает свойство - адрес данных в устройстве-хосте, к которому можно обращаться
    /// с помощью протокола Capicom
    /// </summary>
    public interface iProperty : iElement, iEntity
    {
        /// <summary>
        /// Тип свойства
        /// </summary>
        iType Type { get; }
        /// <summary>
        /// Доступно только для чтения
        /// </summary>
        bool Const { get; }
    }
    #endregion
}
