/*
 * Keeps an ordered list of attributes for one declaration. The list is created only on the first
 * add, so a null list stands for no attributes. Attributes enter through add or through the text
 * load, which parses with Attribute.constructor. They are stored as an 'attrlist' node holding a
 * ushort count followed by each attribute in its base64 serialize form. validate runs each entry
 * through the registered validators, and AttributeHelper reads common Native flags from a list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Tormeno.UDDB.Libs;

namespace Tormeno.UDDB
{
    public class AttributeList
    {
        #region Constructors

        public AttributeList()
        {
            attr_list = null;
        }

        #endregion

        #region Code

        /// <summary>
        /// Compares the lists entry by entry, in order, with Attribute.Equals. When this list was
        /// never allocated, it equals only another unallocated list.
        /// </summary>
        public bool Equals(AttributeList o)
        {
            if (this.attr_list == null)
            {
                return o.attr_list == null;
            }
            else
            {
                if (this.attr_list.Count != o.Count)
                    return false;

                for (int i = 0; i < this.Count; i++)
                {
                    if (this.attr_list[i].Equals(o[i]) == false)
                        return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Adds a clone of each source attribute; a null source adds nothing.
        /// </summary>
        public void append(AttributeList src)
        {
            if (src == null) return;
            for (int i = 0; i < src.Count; i++)
            {
                add(src[i].clone());
            }
        }

        /// <summary>
        /// Replaces the contents with clones of the attributes in src.
        /// </summary>
        public void copyFrom(AttributeList src)
        {
            clear();
            append(src);
        }

        public void clear()
        {
            if (attr_list == null)
                return;

            attr_list.Clear();
        }

        /// <summary>
        /// Returns false when the text does not parse, since add rejects the null that constructor
        /// returns.
        /// </summary>
        public bool load(string text, int line, bool binary = false)
        {
            Attribute attr = Attribute.constructor(text, line, binary);

            return add(attr);
        }

        public bool add(Attribute attr)
        {
            if (attr == null)
                return false;

            if (attr_list == null)
            {
                attr_list = new List<Attribute>(4);
            }

            attr_list.Add(attr);
            return true;
        }

        /// <summary>
        /// Writes nothing for an empty list, so load then finds no node and leaves the list null.
        /// </summary>
        public void save(XWriteStream st)
        {
            if (attr_list == null)
                return;
            if (attr_list.Count == 0)
                return;

            st.open("attrlist");
            var data = st.Node.Data;
            StreamStuff.push(data, (ushort)attr_list.Count);
            StringBuilder sb = new StringBuilder(256);
            foreach (var a in attr_list)
            {
                sb.Clear();
                a.ToString(sb, true);
                StreamStuff.push(data, sb.ToString());
            }

            st.close();
        }

        /// <summary>
        /// A missing node is not an error: the failed open is undone and the list becomes empty. A
        /// count of 0, too few strings, or a string that does not parse throws StoreException. The
        /// finally block closes the node in every case. Entries are parsed with binary set, which
        /// decodes the base64 values written by save.
        /// </summary>
        public void load(XReadStream st)
        {
            var n = st.open("attrlist");
            if (n == null)
            {
                st.undo();
                attr_list = null;
                return;
            }

            try
            {
                var data = n.Data;
                ushort count = StreamStuff.pop_ushort(data);
                if (count == 0) 
                {
                    this.attr_list = null;
                    throw new StoreException("Ошибка в количестве заявленых атрибутов");
                }
                string attrstring;
                for (ushort i = 0; i < count; i++)
                {
                    if (StreamStuff.try_pop_string(data, out attrstring) == false)
                        throw new StoreException("Число атрибутов меньше заявленого");

                    if (this.load(attrstring, 0, true) == false)
                        throw new StoreException("Ошибка при разборе атрибута: " + attrstring);
                }
            }
            finally
            {
                st.close();
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Returns the first attribute whose prefix enum and name match, or null.
        /// </summary>
        public Attribute this[Attribute.ePrefix prefix, string name]
        {
            get
            {
                if (attr_list == null)
                    return null;

                foreach (Attribute a in attr_list)
                {
                    if (a.Prefix == prefix && a.Name == name)
                    {
                        return a;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Matches on the prefix text, which tells apart custom prefixes that all share the Other
        /// enum value.
        /// </summary>
        public Attribute this[string prefix, string name]
        {
            get
            {
                if (attr_list == null)
                    return null;

                foreach (Attribute a in attr_list)
                {
                    if (a.PrefixString == prefix && a.Name == name)
                    {
                        return a;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Matches by name alone, whatever the prefix.
        /// </summary>
        public Attribute this[string name]
        {
            get
            {
                if (attr_list == null)
                    return null;

                foreach (Attribute a in attr_list)
                {
                    if (a.Name == name)
                    {
                        return a;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Returns null for a list that was never allocated, but an out-of-range index on an
        /// allocated list throws.
        /// </summary>
        public Attribute this[int inx]
        {
            get
            {
                if (attr_list == null) return null;

                return attr_list[inx];
            }
        }

        /// <summary>
        /// Swaps in each validator's replacement attribute and counts the failures. A failed entry
        /// stays in the list unchanged.
        /// </summary>
        public int validate(Object parent)
        {
            int error_count = 0;
           
            if (attr_list == null) return error_count;
            
            for (int i = 0; i < attr_list.Count; i++)
            {
                Attribute valid = Attribute.validate(attr_list[i], parent);
                if (valid == null)
                {
                    error_count++;
                }
                else
                {
                    attr_list[i] = valid;
                }
            }

            return error_count;
        }

        #endregion

        #region Search Methods
        /// <summary>
        /// Searches from the end, so the last matching declaration wins, whereas the indexers
        /// return the first.
        /// </summary>
        public Attribute reverse_search(string prefix, string name)
        {
            if (attr_list == null) return null;

            for (int i = attr_list.Count-1; i >= 0; i--)
            {
                if (attr_list[i].PrefixString == prefix && attr_list[i].Name == name)
                {
                    return attr_list[i];
                }
            }

            return null;
        }

        public Attribute reverse_search(string name)
        {
            if (attr_list == null) return null;

            for (int i = attr_list.Count - 1; i >= 0; i--)
            {
                if (attr_list[i].Name == name)
                {
                    return attr_list[i];
                }
            }

            return null;
        }
        #endregion

        #region Property

        public int Count
        {
            get {
                if (attr_list == null) return 0;

                return attr_list.Count; }
        }

        #endregion

        #region Antediluvian

        /// <summary>
        /// Writes one display-form attribute per line, each ending with a newline.
        /// </summary>
        public override string ToString()
        {
            if (attr_list == null)
                return string.Empty;

            StringBuilder sb = new StringBuilder();

            foreach (var a in attr_list)
            {
                a.ToString(sb);
                sb.Append('\n');
            }

            return sb.ToString();
        }

        #endregion

        private List<Attribute> attr_list;
    }


    /// <summary>
    /// Helps to analysis common attributes
    /// </summary>
    public static class AttributeHelper
    {
        /// <summary>
        /// These are attribute names looked up under the Native prefix.
        /// </summary>
        public const string virual_s = "virtual";
        public const string abstract_s = "abstract";
        public const string override_s = "override";
        public const string partial_s = "partial";
        public const string union_s = "union";
        public const string uniom_item_id_s = "UnionItemID";

        /// <summary>
        /// Only this check is an extension method; the others take the list as a plain argument.
        /// </summary>
        public static bool isPartial(this AttributeList a)
        {
            return a[Attribute.ePrefix.Native, partial_s] != null;
        }

        public static bool isVirtual(AttributeList a)
        {
            return a[Attribute.ePrefix.Native, virual_s] != null;
        }

        public static bool isAbstract(AttributeList a)
        {
            return a[Attribute.ePrefix.Native, abstract_s] != null;
        }

        public static bool isOverride(AttributeList a)
        {
            return a[Attribute.ePrefix.Native, override_s] != null;
        }

        public static bool isUnion(AttributeList a)
        {
            return a[Attribute.ePrefix.Native, union_s] != null;
        }

        /// <summary>
        /// Reads the first argument as an integer id. Returns -1 when the attribute is absent or
        /// its value is not a number.
        /// </summary>
        public static int loadUnionItemID(AttributeList a)
        {
            var attr = a[Attribute.ePrefix.Native, uniom_item_id_s];
            if ( attr == null) return -1;

            int ret;
            if (int.TryParse(attr[0].Value, out ret) == false)
                ret = -1;

            return ret;
        }
    }
}
