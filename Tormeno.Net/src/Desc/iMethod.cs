using Tormeno.UDDB;

namespace Tormeno.Net.Desc
{
    #region Свойные интерфейсы
    /// <summary>
    /// Метод.
    /// </summary>
    public interface iMethod : iElement, iEntity
    {

        /// <summary>
        /// Тип возвращаемого результата   
        /// </summary>
        iType RetType { get; }

        /// <summary>
        /// Arguments passed to the method.
        /// </summary>
        ArgumentList Args { get; }
    }
    #endregion
}
