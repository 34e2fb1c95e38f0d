/*
 * Bitfield type that is compound and measurable. It selects its items as iTypeProxy, holds a long
 * default and an IntegerType underlying type, and adds or clears items through its own methods.
 */
using Tormeno.Net.Libs;

namespace Tormeno.Net.Desc
{
    /// <summary>
    /// Побитовое поле.
    /// </summary>
    public interface iBitfieldType : iType, iEntity, iMeasurable, iCompound, iSelector<iTypeProxy>
    {
        long Default { get; set; }
        IntegerType UnderlayingType { get; set; }

        /// <summary>
        /// Returns a BitfieldTypeItem rather than nothing.
        /// </summary>
        BitfieldTypeItem addItem(BitfieldTypeItem item);
        void clearItem();
    }
}
