using Tormeno.Net.Libs;

namespace Tormeno.Net.Desc
{
    /// <summary>
    /// Тип массив. Задается как размер, тип и "неопределенный размер"
    /// </summary>
    public interface iArrayType : iType, iEntity, iMeasurable
    {
        /// <summary>
        /// количество фиксированных элементов
        /// </summary>
        bool FixedLength { get; set; }
        /// <summary>
        /// Element count; when FixedLength is false the length is not fixed.
        /// </summary>
        int Length { get; set; }

        /// <summary>
        /// Тип элементов
        /// </summary>
        iType ItemType { get; set; }
    }
}
