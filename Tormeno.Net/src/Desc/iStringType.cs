using Tormeno.Net.Libs;

namespace Tormeno.Net.Desc
{
    /// <summary>
    /// Тип строка. Может быть фиксированной длины или нет
    /// </summary>
    public interface iStringType : iType, iEntity, iMeasurable
    {
        /// <summary>
        /// количество фиксированных элементов
        /// </summary>
        int Length { get; set; }
        /// <summary>
        /// When false, Length does not fix the string size.
        /// </summary>
        bool FixedLength { get; set; }

        string Default { get; set; }
    }
}
