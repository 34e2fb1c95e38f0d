using Tormeno.Net.Libs;

namespace Tormeno.Net.Desc
{
    /// <summary>
    /// Объединение. Может иметь разрядность, как и все остальное (но тогда под объединение отводится фиксированное 
    /// Количество бит. если это разрядность меньше объема памяти элементов - вылетает ошибка проверки конфигурации (задний драйвер)).
    /// Под элементы объединения отводится память не больше минимального общего кратного разрядностей всех элементов объединения.
    /// при этом память для отдельных элементов может дополняться избыточными байтами.
    /// </summary>
    public interface iUnionType : iType, iEntity, iMeasurable, iCompound, iSelector<iTypeProxy>
    {
        /// <summary>
        /// Returns the item as added.
        /// </summary>
        UnionTypeItem addItem(UnionTypeItem t);
        void clearItems();
    }
}
