using Tormeno.UDDB;

namespace Tormeno.Net.Desc
{
    #region Свойные интерфейсы
    /// <summary>
    /// Любая сущность UDDB - девайс, интерфейс, свойство/метод/событие
    /// </summary>
    public interface iEntity
    {
        /// <summary>
        /// Идентификатор
        /// </summary>
        int ID { get; set; }

        /// <summary>
        /// Имя
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Title and Text are free-form descriptive strings alongside the identifying Name.
        /// </summary>
        string Title { get;set; }
        string Text { get;set; }

        /// <summary>
        /// Атрибуты
        /// </summary>
        AttributeList Attributes { get; set; }

    }
    #endregion
}
