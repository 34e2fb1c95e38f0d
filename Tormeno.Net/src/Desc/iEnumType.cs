/*
 * Enum type that is measurable and whose elements are EnumTypeItem values. It has a default item,
 * an IntegerType underlying type, and methods to add an element and to clear them all.
 */
using Tormeno.Net.Libs;

namespace Tormeno.Net.Desc
{
    public interface iEnumType : iType, iEntity,
                                            iMeasurable, iSet<EnumTypeItem>
    {
        EnumTypeItem Default { get; set; }
        IntegerType UnderlayingType { get; set; }

        EnumTypeItem addElement(EnumTypeItem item);

        void clearElement();
    }
}
