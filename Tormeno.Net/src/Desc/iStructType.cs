/*
 * Struct type that is compound and measurable and selects its members as iTypeProxy, with methods
 * to add a StructTypeItem and to clear all items.
 */
using Tormeno.Net.Libs;

namespace Tormeno.Net.Desc
{
    /// <summary>
    /// Структура
    /// </summary>
    public interface iStructType : iType, iEntity, iMeasurable, iCompound, iSelector<iTypeProxy>
    {
        StructTypeItem addItem(StructTypeItem t);
        void clearItems();
    }
}
