/*
 * Wraps one enumeration item as a topic whose value is a bit number in a topic mask; ToString(int)
 * returns the name only when that bit is set in the mask.
 */
using Tormeno.Net.Desc;

namespace TELSAVEL.Net.Services.Probe.Model
{
    public class Topic
    {
        public Topic(EnumTypeItem it)
        {
            EnumItem = it;
            Title = it.Title;
            Text = it.Text;
        }

        public int ID
        {
            get { return (int)EnumItem.Value; }
        }

        public string Name { get { return EnumItem.Name; } }
        public string Title { get; set; }
        public string Text { get; set; }
        public EnumTypeItem EnumItem { get; private set; }

        public override string ToString()
        {
            return Name;
        }

        public string ToString(int val)
        {
            // With ID 2 and mask 5 (binary 101), bit 2 is set, so the name is returned.
            if ((val & (1 << ID)) == 0)
                return string.Empty;
            return Name;
        }
    }
}
