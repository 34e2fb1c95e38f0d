using Tormeno.Net.Libs;

namespace Tormeno.Net.Desc
{
    /// <summary>
    /// Любой тип данных
    /// </summary>
    public interface iType : iEntity, iMeasurable
    {
        /// <summary>
        /// Creates a value instance of this type.
        /// </summary>
        Instance instantiate();
        iType SuperType { get; }
        bool Polymorphous { get; }
        eMetaType MetaType { get; }

        /// <summary>
        /// Получает хэш типа
        /// 
        /// Хэш типа определяется как хэш от всех остальных свойст типа, имени, подтипов, указателей на базовые типы - (только ID и Name) плюс суммой хэшей от всех атрибутов типа, 
        /// так, чтобы они не зависели от своего порядка в списке.Клоны общего тега не влияют на хэш общего типа, зато не клоны tag2 и clone_tag типа struct - 
        /// идентифицируют структуру, как копию или изменение другой структуры.
        /// </summary>
        /// <returns>64-битный хэш</returns>
        ulong getTypeHash();

        /// <summary>
        /// Compares types by structure rather than identity.
        /// </summary>
        bool DuckEqual(iType o);
    }

    /// <summary>
    /// Kind of type; Void is first, so it is the default value.
    /// </summary>
    public enum eMetaType
    {
        Void,
        Integer,
        Real,
        String,
        Enum,
        Bitfield,
        Array,
        Struct,
        Variant,
        Union,
        Model,
        // Meta types the probe data types (031 Data.TypeLibrary) switch on.
        Time, Object, Reference, Tuple, Record
    };
}
