/*
 * Represents one bit field of an integer: its offset, its width, its texts and an optional
 * enumeration that names its values. extractValueFromMap pulls the field out of a packed value,
 * and ToString(long) shows the title of the matching enum item when there is one.
 */
using System.Text;
using Tormeno.Net.Desc;
using System.Linq;

namespace TELSAVEL.Net.Services.Probe.Model
{
    /// <summary>
    /// Битовое поле, как выделенный диапазон целочисленного значения
    /// </summary>
    public class Tag
    {
        public static long extractValueFromMap(Tag tag, long map)
        {
            // Shifts the field down, then masks it to its width: offset 4 and length 3 on 0xB5
            // give (0xB5 >> 4) & 7 = 11 & 7 = 3.
            return ((map >> tag.BitOffset) & ((1L << tag.BitLength) - 1));
        }
        public Tag(BitfieldTypeItem bfi)
        {
            Name = bfi.Name;
            Title = bfi.Title;
            Text = bfi.Text;
            BitLength = bfi.BitSize;
            BitOffset = bfi.Offset;
            BindedEnum = bfi.AssocEnum;
        }

        public int BitLength { get; private set; }
        public int BitOffset { get; private set; }
        public string Name { get; private set; }
        public string Title { get; private set; }
        public string Text { get; private set; }
        public EnumType BindedEnum { get; set; }

        public EnumTypeItem getValueAsObject(long tag_value)
        {
            if (BindedEnum == null)
                return null;
            // Returns null both when no enum is bound and when no element has this value;
            // ToString(long) then falls back to the number.
            return (BindedEnum.Elements.FirstOrDefault(it => it.Value == tag_value));
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append(Name);
            if (BindedEnum != null)
                sb.Append('<').Append(BindedEnum.Name).Append('>');
            return sb.ToString();
        }

        public string ToString(long tag_value)
        {
            var sb = new StringBuilder();
            var obj = getValueAsObject(tag_value);
            sb.Append(Title).Append(':').Append(obj != null ? obj.Title : tag_value.ToString());
            return sb.ToString();
        }
    }
}
