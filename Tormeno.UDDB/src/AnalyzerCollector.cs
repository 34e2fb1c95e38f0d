/*
 * Gathers two kinds of analyzer findings: action records grouped by device name, and per-path
 * language bitmasks built from XML nodes. The action records cover an auto-assigned ID, a default
 * parameter, or a title equal to its description. The caller brackets its walk with
 * openDevice/closeDevice, openInterface/closeInterface and openCompoundType/closeCompoundType.
 * addRecord reads that context whenever an object has no parent chain to name its location. Each
 * record's ToString text doubles as a duplicate key, so repeated findings are counted rather than
 * stored again, and language bits are slot indexes from WellKnownLanguage.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace Tormeno.UDDB
{
    public class AnalyzerCollector : iAnalyzerCollector
    {
        /// <summary>
        /// One value for each recording entry point: autoAssignElementID, assignDefault and
        /// titleAndDescEqual.
        /// </summary>
        public enum eAction
        {
            AutoAssignID
            ,AssignDefaultParam
            ,TitleAndDescEqual
        }

        /// <summary>
        /// Maps language names to bit positions 0..31 of a uint mask. Slot 0 always holds "all" and
        /// slot 31 holds "Unknown", so after clear() 30 slots remain for addLang.
        /// </summary>
        public class LanguageTable
        {
            public const int cUnknownLangIndex = 31;

            /// <summary>
            /// Slot-to-name array, where a null entry marks a slot that findFreeIndex may hand out.
            /// </summary>
            string[] lang_name = new string[32];
            Dictionary<string, int> map = new Dictionary<string, int>(32);

            public LanguageTable()
            {
                clear();
            }

            public LanguageTable(IEnumerable<string> well_known_language_name): this()
            {
                foreach (string x in well_known_language_name)
                    addLang(x);
            }

            /// <summary>
            /// Resets the table to the two reserved entries. Names added earlier lose their slots,
            /// so masks built before a clear no longer decode to the same names.
            /// </summary>
            public void clear()
            {
                map.Clear();
                for (int x = 0; x < lang_name.Length; x++)
                    lang_name[x] = null;

                add_lang("all", 0);
                add_lang("Unknown", cUnknownLangIndex);
            }

            public IEnumerable<string> Languages { get { return map.Keys; } }

            public void addLang(string name)
            {
                // Takes the lowest free slot, so languages get bits in the order they are added:
                // the first becomes bit 1, the next bit 2.
                int x = findFreeIndex();
                // Thrown once all 32 slots, including the two reserved ones, are taken.
                if (x < 0) throw new Exception("Таблица языков может работать максимум с 30 языками.");

                // A name that is already present makes Dictionary.Add throw before the slot is
                // written, so the slot stays free.
                add_lang(name, x);
            }

            /// <summary>
            /// Yields the name at each set bit, lowest bit first, and yields null for a set bit on
            /// an unused slot. Example: 0x80000003 with "en" in slot 1 yields "all", "en",
            /// "Unknown".
            /// </summary>
            public IEnumerable<string> getLanguageFromMap(uint map)
            {
                for (int i = 0; i < lang_name.Length; i++)
                    if ((map & (1 << i)) != 0) yield return lang_name[i];
            }

            public bool contains(uint lng_map, string language_name)
            {
                // An unregistered name resolves to slot 31, so the test becomes whether the
                // Unknown bit is set.
                int inx = getLangIndex(language_name);
                if (inx < 0) return false;

                else return 0 != ((lng_map) & (1 << inx));
            }

            /// <summary>
            /// Lookup is case-sensitive. Unregistered names, including names dropped by clear(),
            /// map to cUnknownLangIndex rather than failing.
            /// </summary>
            public int getLangIndex(string lang)
            {
                int idx;
                if (map.TryGetValue(lang, out idx)) return idx;
                else return cUnknownLangIndex;
            }

            private void add_lang(string name, int inx)
            {
                map.Add(name, inx);
                lang_name[inx] = name;
            }

            private int findFreeIndex()
            {
                for (int x = 0; x < lang_name.Length; x++)
                    if (lang_name[x] == null) return x;

                return -1;
            }
        }

        /// <summary>
        /// One finding: the action, the meta type of the object it concerns, and the dotted
        /// location that addRecord fills in.
        /// </summary>
        public class Record
        {
            public Record(eAction a, MetaType t)
            {
                this.Action = a;
                this.Meta = t;
            }

            public MetaType Meta { get; set; }
            public eAction Action { get; set; }
            public string Device { get; set; }
            public string Interface { get; set; }
            public string Element { get; set; }
            public string Type { get; set; }
            public string Item { get; set; }

            public eAnalyzedParam Param { get; set; }
            public Object Object { get; set; }

            /// <summary>
            /// Prints the action and meta type, a tab, then the device followed by each non-null
            /// location part and the param, all dot-separated. addRecord uses this text as the
            /// duplicate key, so changing the format changes deduplication.
            /// </summary>
            public override string ToString()
            {
                StringBuilder s = new StringBuilder();
                s.Append(Action);
                s.Append(" in ");
                s.Append(getObjectTypeName());
                s.Append("\t ");
                s.Append(this.Device);
                if (this.Interface != null) { s.Append("."); s.Append(this.Interface); }
                if (this.Element != null) { s.Append("."); s.Append(this.Element); }
                if (this.Type != null) { s.Append("."); s.Append(this.Type); }
                if (this.Item != null) { s.Append("."); s.Append(this.Item); }
                if (this.Param != eAnalyzedParam._None_) { s.Append("."); s.Append(this.Param); }
                return s.ToString();
            }

            private string getObjectTypeName()
            {
                return Meta.ToString();
            }
        }

        /// <summary>
        /// Current device and interface set by the open/close calls. addRecord falls back to them
        /// when an object's parent chain is missing.
        /// </summary>
        Device selected_device = null;
        Interface selected_interface = null;
        /// <summary>
        /// Enclosing compound types with the innermost on top. Item records take their Type name
        /// from the top entry.
        /// </summary>
        Stack<Type> types = new Stack<Type>();

        /// <summary>
        /// Count for each distinct record text. Only the first occurrence of a text is stored in
        /// records.
        /// </summary>
        Dictionary<string, int> dup_map = new Dictionary<string, int>(500);
        /// <summary>
        /// Stored records keyed by the device name held in each record.
        /// </summary>
        Dictionary<string, List<Record>> records = new Dictionary<string, List<Record>>(500);
        /// <summary>
        /// Language bitmask for each "path.Param" string, ORed together across collectLang calls.
        /// </summary>
        Dictionary<string, uint> langs = new Dictionary<string, uint>(1000);
        /// <summary>
        /// Every language string seen, including ones not registered in WellKnownLanguage.
        /// </summary>
        HashSet<string> finded_lang = new HashSet<string>();

        public AnalyzerCollector()
        {
            // Starts with only the reserved "all" and "Unknown" entries. Any language collected
            // before a table with real names is assigned lands on the Unknown bit.
            WellKnownLanguage = new LanguageTable();
        }

        public IEnumerable<KeyValuePair<string, List<Record>>> RecordsByDevice { get { return records; } }
        public IEnumerable<KeyValuePair<string, uint>> LangsByParam { get { return langs; } }
        public IEnumerable<string> AllFindedLanguage { get { return finded_lang; } }
        public LanguageTable WellKnownLanguage { get; set; }

        void iAnalyzerCollector.openDevice(Device d)
        {
            selected_device = d;
        }

        void iAnalyzerCollector.openInterface(Interface ifc)
        {
            selected_interface = ifc;
        }

        void iAnalyzerCollector.closeInterface()
        {
            selected_interface = null;
        }

        void iAnalyzerCollector.closeDevice()
        {
            selected_device = null;
        }

        void iAnalyzerCollector.autoAssignElementID(Object e)
        {
            addRecord(eAction.AutoAssignID, e);
        }

        void iAnalyzerCollector.assignDefault(Object obj, eAnalyzedParam param)
        {
            addRecord(eAction.AssignDefaultParam, obj, param);
        }

        void iAnalyzerCollector.titleAndDescEqual(Object obj)
        {
            addRecord(eAction.TitleAndDescEqual, obj);
        }

        void iAnalyzerCollector.collectLang(XmlNode n, string lang, eAnalyzedParam param)
        {
            finded_lang.Add(lang);

            // Example: a node named "P" under an interface node "I" under a device node "D" gives
            // "D.I.P." followed by the param name.
            string path = buildPath(n) + "." + param.ToString();
            int inx = WellKnownLanguage.getLangIndex(lang);

            uint lngmap;
            // With "en" at index 1, the first call for a path stores 0x2. A later call on the same
            // path with an unregistered language ORs in bit 31, giving 0x80000002.
            if (langs.TryGetValue(path, out lngmap))
            {
                langs[path] = lngmap | ((uint)1 << inx);
            }
            else
            {
                langs.Add(path, ((uint)1 << inx));
            }
        }

        /// <summary>
        /// Joins the name attributes of the node and its ancestors, root first, with dots. The walk
        /// stops at the first element called "file", whose own name is not included, and nodes
        /// without a name attribute add nothing.
        /// </summary>
        string buildPath(XmlNode n)
        {
            // The stack reverses the upward walk so the outermost name comes first.
            Stack<string> path = new Stack<string>();
            while (n != null)
            {
                if (n.Name == "file") break;
                XmlAttribute x = n.Attributes["name"];
                if (x != null)
                    path.Push(x.Value);

                n = n.ParentNode;
            }

            StringBuilder b = new StringBuilder();
            while (path.Count > 0)
            {
                b.Append(path.Peek());
                path.Pop();
                if (path.Count > 0)
                    b.Append('.');
            }

            return b.ToString();
        }

        /// <summary>
        /// Clears records, duplicate counts and context but not langs, so language masks build
        /// up across runs.
        /// </summary>
        void iAnalyzerCollector.start()
        {
            records.Clear();
            dup_map.Clear();
            types.Clear();
            selected_interface = null;
            selected_device = null;
        }

        void iAnalyzerCollector.stop()
        { }

        void iAnalyzerCollector.openCompoundType(Tormeno.UDDB.Type t)
        {
            types.Push(t);
        }

        /// <summary>
        /// Must pair with openCompoundType, because popping an empty stack throws
        /// InvalidOperationException.
        /// </summary>
        void iAnalyzerCollector.closeCompoundType()
        {
            types.Pop();
        }

        /// <summary>
        /// Builds a record that locates the object, then stores it only if its text has not been
        /// seen since start().
        /// </summary>
        void addRecord(eAction a, Object o, eAnalyzedParam p = eAnalyzedParam._None_)
        {
            Record r = new Record(a, o.MetaType);
            r.Object = o;
            r.Param = p;

            // Device and interface records take their location from themselves alone.
            if (o.MetaType == MetaType.Device)
            {
                r.Device = o.Name;
            }
            else if (o.MetaType == MetaType.Interface)
            {
                // An interface without a parent leaves Device null. Using null as the records key
                // then makes the dictionary throw ArgumentNullException.
                if (o.Parent != null) r.Device = o.Parent.Name;
                r.Interface = o.Name;
            }
            else if (o.MetaType == MetaType.Property
                  || o.MetaType == MetaType.Method
                  || o.MetaType == MetaType.Event
                  || o.MetaType == MetaType.Define)
            {
                r.Element = o.Name;
            }
            else if (o.MetaType == MetaType.StructItem
                  || o.MetaType == MetaType.EnumItem
                  || o.MetaType == MetaType.BitfieldItem)
            {
                r.Item = o.Name;
                // Item records need an open compound type, because Peek on an empty stack throws
                // InvalidOperationException.
                r.Type = types.Peek().Name;
            }
            else
            {
                // Any other meta type is recorded with its own name as Type.
                r.Type = o.Name;
            }

            if (o.MetaType != MetaType.Device && o.MetaType != MetaType.Interface)
            {
                // Parent and grandparent names win over the open context. The fallback needs
                // openInterface and openDevice to have been called, otherwise the null selection
                // throws NullReferenceException.
                r.Interface = (o.Parent != null) ? o.Parent.Name : selected_interface.Name;
                r.Device = (o.Parent != null && o.Parent.Parent != null) ? o.Parent.Parent.Name : selected_device.Name;
            }


            // The text ignores Object, so two different objects that print alike count as one
            // finding. Example key: "AutoAssignID in Property", a tab, then " D.I.P".
            string k = r.ToString();
            int count;

            // A repeat only raises the count, and the record list keeps the first instance.
            if (dup_map.TryGetValue(k, out count))
            {
                dup_map[k] = count + 1;
            }
            else
            {
                dup_map.Add(k, 1);

                List<Record> ll;
                if (!records.TryGetValue(r.Device, out ll))
                {
                    ll = new List<Record>();
                    records.Add(r.Device, ll);
                }

                ll.Add(r);
            }
        }
    }
}
