/*
 * Builds a name-keyed set of Tag objects from a bitfield type and uses them to decode packed
 * values. load(uint) returns each tag paired with its extracted value, and ToString(long) joins
 * each tag's title and value with commas.
 */
using System.Collections.Generic;
using Tormeno.Net.Desc;
using System.Text;

namespace TELSAVEL.Net.Services.Probe.Model
{
    public class Tags
    {
        public Tags(BitfieldType bf, iInterface ifc)
        {
            Bitfield = bf;
            load(ifc);
        }

        public BitfieldType Bitfield { get; set; }

        public IEnumerable<Tag> Items
        {
            get { return tag_list.Values; }
        }

        public Tag getItem(string name)
        {
            Tag t;
            if (tag_list.TryGetValue(name, out t))
                return t;
            return null;
        }
        
        public int Count
        {
            get { 
                return tag_list.Count;
            }
        }

        private void load(iInterface ifc)
        {
            foreach (var i in Bitfield.Items)
            {
                var tag = new Tag((BitfieldTypeItem)i);
                // The name is the dictionary key, so two bitfield items with the same name make
                // Add throw ArgumentException.
                tag_list.Add(tag.Name, tag);
            }
        }

        public List<KeyValuePair<Tag, int>> load(uint value)
        {
            var l = new List<KeyValuePair<Tag, int>>();
            foreach (var it in tag_list.Values)
            {
                // Each value is the tag's slice of the map: a 2-bit tag at offset 1 on the value 6
                // (binary 110) gives 3.
                l.Add(new KeyValuePair<Tag,int>(it, (int)Tag.extractValueFromMap(it, value)));
            }
            return l;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (Tag tag in Items)
            {
                sb.Append(tag.ToString()).Append(", ");
            }
            // Removes the trailing ", " after the last tag; with no tags the builder is empty and
            // nothing is cut.
            if (Count != 0)
                sb.Length -= 2;
            return sb.ToString();
        }

        public string ToString(long val)
        {
            StringBuilder sb = new StringBuilder();
            foreach (Tag tag in Items)
            {
                sb.Append(tag.ToString(Tag.extractValueFromMap(tag, val))).Append(", ");
            }
            if (Count != 0)
                sb.Length -= 2;
            return sb.ToString();
        }

        private Dictionary<string, Tag> tag_list = new Dictionary<string, Tag>(); 
    }
}
