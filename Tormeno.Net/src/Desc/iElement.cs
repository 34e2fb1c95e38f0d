using Tormeno.UDDB;

namespace Tormeno.Net.Desc
{
    #region Свойные интерфейсы
    /// <summary>
    /// Элемент интерфейса - свойство, метод или событие
    /// </summary>
    public interface iElement : iEntity
    {
        /// <summary>
        /// Interface that owns this element.
        /// </summary>
        iInterface Parent { get; }

        /// <summary>
        /// Уточнение типов возвращаемых данных. URB определяет 
        /// полиморфность типов - так, например, если метод вернет двухбайтные данные для одного устройства 
        /// и однобайтные для другого - такой метод может быть полиморфным. Если полиморфизм не задан - 
        /// сопровождающая утилита проверяет трассу на соответствие длин данных протоколу.
        /// </summary>
        bool Polymorphous { get; }

        /// <summary>
        /// Уровень доступа
        /// Например, для свойства - только для чтения
        /// </summary>
        AccessLevel AccessLevel { get; }
    }



    #endregion
}
