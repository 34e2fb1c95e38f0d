using System.Linq;
using Tormeno.Net.Desc;

namespace ElbeBex.DmRcu
{
    /// <summary>
    /// Text of a description value (as ElbeBex.Mds.InstanceAdapter): the title of the item of
    /// the enum a bitfield field is associated with.
    /// </summary>
    public static class InstanceAdapter
    {
        /// <summary>
        /// Returns null unless the instance is a bitfield with an associated enum, or when no
        /// element matches its value.
        /// </summary>
        public static string GetBitfieldStringValue(this Instance instance)
        {
            string ret = null;
            var bitfieldTypeItem = instance?.Class as BitfieldTypeItem;
            if (bitfieldTypeItem?.AssocEnum != null)
            {
                var val = ((IntegerInstance)instance).IntegerValue;
                ret = bitfieldTypeItem.AssocEnum.Elements.FirstOrDefault(a => a.Value == val)?.Title;
            }
            return ret;
        }
    }
}
