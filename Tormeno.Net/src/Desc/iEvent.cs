namespace Tormeno.Net.Desc
{
    #region Свойные интерфейсы
    /// <summary>
    /// Описывает событие - запрос на определенный адрес данных в устройстве-хосте, 
    /// если устройство активно.
    /// </summary>
    public interface iEvent : iElement, iEntity
    {
        /// <summary>
        /// Arguments carried by the event.
        /// </summary>
        ArgumentList Args { get; }        
    }
    #endregion
}
