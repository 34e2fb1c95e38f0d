/*
 * Core model of a UDDB description: naming helpers for Object, access levels and rights, packed
 * version and serial-number values, a placeholder checker, a language selector for strings, the
 * raw Typedef record and the abstract Type root. Typedef.load reads a type description from an
 * XmlStream through OuroborosHelper. Type.create builds the concrete Type subclass for a MetaType,
 * and Type.init copies id, name, unit, title, desc and attributes from the Typedef into it.
 * AccessRight turns a variable's access mode into visibility and modify rules per AccessLevel.
 * Type adds flags, code-generation settings and the overriding rules applied when a type is
 * specialized from an Interface.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Tormeno.UDDB.Libs;

namespace Tormeno.UDDB
{
    public static class Extension
    {
        /// <summary>
        /// Builds a dotted path from the root. For root A, child B and object C the helper writes
        /// "A.B." and the object's own name completes "A.B.C"; a root object gives just its name.
        /// </summary>
        public static string getFullName(this Object o)
        {
            if (o.Parent == null)
                return o.Name;

            var sb = new StringBuilder();

            getFullName(o.Parent, sb);

            return sb.ToString() + o.Name;
        }

        /// <summary>
        /// Recurses to the root first so names come out root-first, each followed by a dot.
        /// </summary>
        static private void getFullName(Object o, StringBuilder sb)
        {
            if (o.Parent == null)
            {
                sb.Append(o.Name);
                sb.Append('.');
            }
            else
            {
                getFullName(o.Parent, sb);
                sb.Append(o.Name);
                sb.Append('.');
            }
        }

        /// <summary>
        /// The MetaType text, a space, then the dotted name.
        /// </summary>
        public static string getFullQualifiedName(this Object o)
        {
            return o.MetaType.ToString() + " " + o.getFullName();
        }
    }

    /// <summary>
    /// Уровень доступа к данным.
    /// 
    /// Этот уровень соотносится с уровнем читателя/писателя
    /// (определяемого через AccessRight/AccessModifier).
    /// </summary>
    public class AccessLevel
    {
        /// <summary>
        /// level_name is indexed by eLevel, so its order must follow the enum. mode_name and
        /// mode_value are parallel arrays that map each modifier word to the level it stands for.
        /// </summary>
        static private string[] level_name = new string[] { "guest", "user", "admin", "root" };
        static private string[] mode_name = new string[] { "public", "normal", "protected", "readonly", "private", "hidden" };
        static private eLevel[] mode_value = new eLevel[] { eLevel.Guest, eLevel.User, eLevel.User, eLevel.Admin, eLevel.Admin, eLevel.Root };

        public enum eLevel
        {
            Guest,      // guest/public
            User,       // user/normal|protected
            Admin,      // admin/readonly|private
            Root        // root/hidden
        }

        eLevel level;
        /// <summary>
        /// Unrecognized text falls back to default_level instead of failing.
        /// </summary>
        public static AccessLevel create(string name, eLevel default_level)
        {
            eLevel lvl;
            if (AccessLevel.tryParse(name, out lvl))
                return new AccessLevel(lvl);

            return new AccessLevel(default_level);
        }

        /// <summary>
        /// Matching is case-insensitive, and level names are tried before modifier words. For
        /// example "ADMIN" gives Admin and "readonly" also gives Admin. Unknown text gives Guest
        /// and false.
        /// </summary>
        static public bool tryParse(string name, out eLevel level)
        {
            for (int i = 0; i < AccessLevel.level_name.Length; i++)
            {
                if (string.Compare(AccessLevel.level_name[i], name, true) == 0)
                {
                    level = (eLevel)i;
                    return true;
                }
            }

            for (int i = 0; i < AccessLevel.mode_name.Length; i++)
            {
                if (string.Compare(AccessLevel.mode_name[i], name, true) == 0)
                {
                    level = AccessLevel.mode_value[i];
                    return true;
                }
            }

            level = eLevel.Guest;

            return false;
        }

        /// <summary>
        /// Гость, режим 'guest'/'public'.
        /// </summary>
        public AccessLevel()
        {
            this.level = eLevel.Guest;
        }

        public AccessLevel(eLevel lvl)
        {
            this.level = lvl;
        }

        public AccessLevel clone()
        {
            return new AccessLevel(this.level);
        }

        /// <summary>
        /// Always prints the level word, so a level parsed from "protected" prints "user".
        /// </summary>
        public override string ToString()
        {
            return AccessLevel.level_name[(int)level];
        }

        /// <summary>
        /// Текущий уровень/режим доступа.
        /// </summary>
        public eLevel Level
        {
            get { return level; }
            set { level = value; }
        }
    }

    /// <summary>
    /// Права доступа к данным.
    /// 
    /// Создается для каждого типа данных/переменной. Описывает уровень доступа к
    /// переменной.
    /// </summary>
    public class AccessRight
    {
        /// <summary>
        /// Indexed by AccessMode, so every value below Normal prints "public".
        /// </summary>
        static private string[] mode_name = new string[] { "public", "public", "public", "normal", "protected", "readonly", "private", "hidden" };

        /// <summary>
        /// Values 0 and 1 are older public modes kept for reading old data.
        /// </summary>
        public enum AccessMode
        {
            public_0 = 0,
            public_1 = 1,
            Public = 2,     // доступ всем (устарело)
            Normal = 3,     // доступен пользователям
            Protected = 4,	// доступен пользователям, для неавторизованных - только чтение
            Readonly = 5,	// доступен только для чтения
            Private = 6,	// доступен админам
            Hidden = 7,	    // доступен только для root-пользователя
        }

        AccessMode mode;

        public AccessRight(AccessMode m)
        {
            this.mode = m;
        }

        public AccessRight(AccessRight o)
        {
            this.mode = o.mode;
        }

        /// <summary>
        /// Matching starts at index 2, so "public" maps to Public. Unlike AccessLevel.tryParse the
        /// comparison is case-sensitive, and an unknown word leaves public_0.
        /// </summary>
        public AccessRight(string m)
        {
            mode = AccessMode.public_0;
            for (int i = 2; i < AccessRight.mode_name.Length; i++)
            {
                if (AccessRight.mode_name[i] == m)
                {
                    mode = (AccessMode)i;
                    break;
                }
            }
        }

        public void copyFrom(AccessRight o)
        {
            mode = o.mode;
        }

        /// <summary>
        /// Показать или спрятать значение в зависимости от уровня доступа.
        /// </summary>
        public bool isVisible(AccessLevel.eLevel lvl)
        {
            bool res = false;
            switch (mode)
            {
                case AccessMode.public_0: // deprecated
                    res = true;
                    break;
                case AccessMode.public_1: // deprecated
                    res = true;
                    break;
                case AccessMode.Public:   // deprecated
                    res = true;
                    break;
                case AccessMode.Normal:
                    res = true;
                    break;
                case AccessMode.Protected:
                    res = lvl <= AccessLevel.eLevel.User;
                    break;
                case AccessMode.Readonly:
                    res = true;
                    break;
                case AccessMode.Private:
                    res = lvl <= AccessLevel.eLevel.User;
                    break;
                case AccessMode.Hidden:
                    res = lvl == AccessLevel.eLevel.Root;
                    break;
            }
            return res;
        }

        /// <summary>
        /// Разрешить или запретить изменять значение в зависимости от уровня доступа.
        /// </summary>
        public bool isModifable(AccessLevel.eLevel lvl)
        {
            bool res = false;
            switch (mode)
            {
                case AccessMode.public_0: // deprecated
                    res = true;
                    break;
                case AccessMode.public_1: // deprecated
                    res = true;
                    break;
                case AccessMode.Public:   // deprecated
                    res = true;
                    break;
                case AccessMode.Normal:
                    res = lvl <= AccessLevel.eLevel.User;
                    break;
                case AccessMode.Protected:
                    res = lvl <= AccessLevel.eLevel.User;
                    break;
                case AccessMode.Readonly:
                    res = lvl == AccessLevel.eLevel.Root;
                    break;
                case AccessMode.Private:
                    res = lvl == AccessLevel.eLevel.Root;
                    break;
                case AccessMode.Hidden:
                    res = lvl == AccessLevel.eLevel.Root;
                    break;
            }
            return res;
        }

        /// <summary>
        /// Преобразует право доступа к данному в конечный уровень доступа.
        /// </summary>
        public AccessLevel.eLevel toAccessLevel
        {
            get
            {
                AccessLevel.eLevel res = AccessLevel.eLevel.Guest;
                switch (mode)
                {
                    case AccessMode.public_0:
                        res = AccessLevel.eLevel.Guest;
                        break;
                    case AccessMode.public_1:
                        res = AccessLevel.eLevel.Guest;
                        break;
                    case AccessMode.Public:
                        res = AccessLevel.eLevel.Guest;
                        break;
                    case AccessMode.Normal:
                        res = AccessLevel.eLevel.User;
                        break;
                    case AccessMode.Protected:
                        res = AccessLevel.eLevel.User;
                        break;
                    case AccessMode.Readonly:
                        res = AccessLevel.eLevel.Root;
                        break;
                    case AccessMode.Private:
                        res = AccessLevel.eLevel.Root;
                        break;
                    case AccessMode.Hidden:
                        res = AccessLevel.eLevel.Root;
                        break;
                }
                return res;
            }
        }

        /// <summary>
        /// Only this setter normalizes values; the constructors and copyFrom keep public_0 and
        /// public_1 as given.
        /// </summary>
        public void set(AccessMode value)
        {
            this.mode = value;
            // Устаревшее, для обратной совместимости преобразуем старые публичные режимы в Public.
            if (this.mode < AccessMode.Public)
                this.mode = AccessMode.Public;
        }

        public AccessMode AccessModifier
        {
            get { return this.mode; }
        }

        public override string ToString()
        {
            return AccessRight.mode_name[(int)mode];
        }
    }

    /// <summary>
    /// Packs major.minor into one ushort, with the major part in the high byte. For example 1.2 is
    /// 0x0102 = 258, so &lt; and &gt; compare the major part first and the minor part second.
    /// </summary>
    public class Version : IEquatable<Version>
    {
        public ushort    Value;

        /// <summary>
        /// Goes through the double's text, so 1.10 prints as "1.1" and becomes minor 1, not 10.
        /// Either '.' or ',' is accepted as the separator.
        /// </summary>
        public Version(double v)
            : this(v.ToString())
        {
        }

        public Version(ushort version)
        {
            Value = version;
        }

        /// <summary>
        /// Value starts at 0xFFFF and stays there when the major part cannot be parsed, or when the
        /// major parses but the minor does not.
        /// </summary>
        public Version(string version)
        {
            Value = 0xFFFF;
            parse(version);
        }


        /// <summary>
        /// Value is zeroed first because the Hi and Low setters keep the other byte.
        /// </summary>
        public Version(byte hi, byte lo)
        {
            Value = 0;
            set(hi, lo);
        }

        /// <summary>
        /// Only 0.0 is rejected.
        /// </summary>
        public bool isOk()
        {
            return Value != 0;
        }

        /// <summary>
        /// Compares the packed values only.
        /// </summary>
        public override bool Equals(object obj)
        {
            return ((Version)obj).Value == this.Value;
        }

        static public bool operator <(Version v1, Version v2)
        {
            return v1.Value < v2.Value;
        }

        static public bool operator >(Version v1, Version v2)
        {
            return v1.Value > v2.Value;
        }

        public void set(byte hi, byte lo)
        {
            Hi = hi;
            Low = lo;
        }

        /// <summary>
        /// The setter clears the high byte before ORing in the new one, so the minor part is kept.
        /// </summary>
        public byte Hi
        {
            get
            {
                return (byte)((Value & 0xFF00) >> 8);
            }
            set
            {
                Value &= 0x00FF;
                Value |= (ushort)(value << 8);
            }
        }

        /// <summary>
        /// The setter clears the low byte before ORing in the new one, so the major part is kept.
        /// </summary>
        public byte Low
        {
            get
            {
                return (byte)(Value & 0xFF);
            }
            set
            {
                Value &= 0xFF00;
                Value |= value;
            }
        }

        /// <summary>
        /// Splits on '.' or ',' and uses at most the first two fields. Each field is parsed as a
        /// ushort and cut to a byte, so "1.300" stores minor 300 &amp; 0xFF = 44. A lone "3" gives
        /// 3.0. Returns true whenever the major part parses, even if the minor part does not.
        /// </summary>
        public bool parse(string s)
        {
            char[] delms = ".,".ToCharArray();
            string[] fields = s.Split(delms);

            ushort hi, low;
            if (ushort.TryParse(fields[0], out hi))
            {
                if (fields.Length > 1)
                {
                    if (ushort.TryParse(fields[1], out low))
                    {
                        set((byte)hi, (byte)low);
                    }
                }
                else set((byte)hi, 0);
                return true;
            }

            return false;
        }

        public override string ToString()
        {
            return Hi.ToString() + '.' + Low.ToString();
        }

        public override int GetHashCode()
        {
            return (int)Value;
        }

        public bool Equals(Version other)
        {
            return Value == other.Value;
        }
    }

    /// <summary>
    /// Packs a serial number into 32 bits: class in bits 24-31, number in bits 16-23, a 12-bit
    /// month counter in bits 4-15, and a checksum written into the low four bits by sign().
    /// </summary>
    public struct SN
    {
        uint data;

        /// <summary>
        /// The month counter is the current month plus 12 times the years since 2000, masked to 12
        /// bits by the Date setter. No checksum is written here; call sign() afterwards.
        /// </summary>
        public SN(byte _class, byte num)
        {
            this.data = 0;

            Class = _class;
            Number = num;
            Date = (UInt32)(DateTime.Now.Month + (DateTime.Now.Year - 2000) * 12);
        }

        public SN(uint raw)
        {
            this.data = raw;
        }

        public UInt32 Class
        {
            get { return (data >> 24) & 0xFF; }
            set { data &= 0xFFFFFF; data |= (value & 0xFF) << 24; }
        }

        public UInt32 Date
        {
            get { return (data >> 4) & 0xFFF; }
            set { data &= 0xFFFF000F; data |= (value & 0xFFF) << 4; }
        }

        public UInt32 Number
        {
            get { return (data >> 16) & 0xFF; }
            set { data &= 0xFF00FFFF; data |= (value & 0xFF) << 16; }
        }

        public uint rawData
        {
            get { return data; }
            set { data = value; }
        }

        public bool checkSign()
        {
            return sign(data) == ((data >> 20) & 0x0F);
        }

        /// <summary>
        /// Replaces the low four bits with the checksum and keeps every other field.
        /// </summary>
        public void sign()
        {
            data = (data & 0xFFFFFFF0) | sign(data);
        }

        /// <summary>
        /// Adds the seven nibbles above the low four bits. Their sum is at most 105, so it fits in
        /// two nibbles. The two nibbles are XORed and the result is subtracted from 16. For example
        /// a sum of 0x23 gives 2 ^ 3 = 1 and a result of 15.
        /// </summary>
        private uint sign(uint v)
        {
            uint c = 0;

            v &= 0xFFFFFFF0;

            for (int i = 0; i < 8; i++)
            {
                c += v & 0xF;
                v >>= 4;
            }

            c = (c & 0x0F) ^ ((c >> 4) & 0x0F);

            return 16 - c;
        }

        public override bool Equals(object obj)
        {
            return ((SN)obj).data == this.data;
        }

        public override int GetHashCode()
        {
            return (int)data;
        }

        public override string ToString()
        {
            return data.ToString("X");
        }

        public string decode()
        {
            return decode(null);
        }

        /// <summary>
        /// Yields "invalid" when checkSign fails. Otherwise the month counter is split back as date
        /// % 12 and date / 12 + 2000, and the resolver, when given, turns the class byte into a
        /// name.
        /// </summary>
        public string decode(ClassResolver resolver)
        {
            string code;
            if (checkSign())
            {
                var date = Date;
                var c_name = resolver == null ? Class.ToString() : resolver.resolve((byte)Class);
                code = string.Format("<{0} №{1} {2}.{3}>", c_name, Number, date % 12, date / 12 + 2000);
            }
            else code = "invalid";

            return code;
        }

        public interface ClassResolver
        {
            string resolve(byte class_id);
        }
    }

    public static class StringInterpolyator
    {
        private struct Chunk
        {
            public string text;
            public bool isValue;

            public Chunk(string s, bool val)
            {
                this.text = s;
                this.isValue = val;
            }
        }

        static StringInterpolyator()
        {
        }

        /// <summary>
        /// Succeeds at once when there are no args or no text, so placeholders are not checked
        /// then. Otherwise every {name} chunk must name an existing argument; for example
        /// "T={temp}" without an argument temp fails with an unknown-parameter message.
        /// </summary>
        public static bool check(string text, ArgumentList args, out string error_msg)
        {
            error_msg = null;

            if (args.Count == 0 || text == null)
                return true;

            var chunks = new System.Collections.Generic.List<Chunk>();
            if (split(text, ref chunks) == false)
            {
                error_msg = "Ошибка в строке форматирования.";
                return false;
            }

            foreach (var c in chunks)
            {
                if (c.isValue)
                {
                    if (args.isArgNameExist(c.text) == false)
                    {
                        error_msg = "Неизвестное имя параметра '" + c.text + "'";
                        return false;
                    }
                }
            }

            return true;
        }

        public static string interpolate(string text, System.Collections.Generic.List<Instance> args)
        {
            return null;
        }

        /// <summary>
        /// A small state machine: state is true inside braces and s marks where the current chunk
        /// starts. A nested '{', a '}' with no opener, an empty "{}" or an unclosed '{' make it
        /// fail. Only the value chunks are read by check.
        /// </summary>
        static private bool split(string str, ref System.Collections.Generic.List<Chunk> chunks)
        {
            bool state = false;
            int s = 0;
            for (int i = 0; i < str.Length; i++)
            {
                if (str[i] == '{')
                {
                    if (state)
                        return false;

                    if (s != i)
                        chunks.Add(new Chunk(str.Substring(s, (i - s) - 1), false));

                    s = i + 1;
                    state = true;
                }
                else if (str[i] == '}')
                {
                    if (!state)
                        return false;

                    if (s == i)
                        return false;

                    chunks.Add(new Chunk(str.Substring(s, i - s), true));

                    s = i + 1;
                    state = false;
                }
            }
            if (state)
                return false;

            if (s < str.Length)
                chunks.Add(new Chunk(str.Substring(s, str.Length - s), false));

            return true;
        }
    }

    /// <summary>
    /// A singleton that picks the current-language part of a string written as default text
    /// followed by tagged variants.
    /// </summary>
    public class StringLocalizator : Libs.iStringPreprocessor
    {
        static private StringLocalizator instance;
        static StringLocalizator()
        {
            instance = new StringLocalizator();
        }

        public static StringLocalizator Instance
        {
            get { return instance; }
        }

        public static string CurrentLanguage { get; set; }

        /// <summary>
        /// Empty CurrentLanguage, or text without '{', returns the string unchanged. The default
        /// text and each tag drop the character just before their closing brace. For example, with
        /// language en, "Hi {en:}Hello" gives default "Hi" and tag "en", and returns "Hello". A
        /// variant runs up to the next '{'. With no match, or with an unclosed tag, the default
        /// text is returned.
        /// </summary>
        public string process(string str)
        {
            var sb = new System.Text.StringBuilder(1024);

            if (string.IsNullOrEmpty(CurrentLanguage))
                return str;

            var default_str = string.Empty;

            int brace = str.IndexOf('{');
            if (brace < 0)
                return str;

            if (brace > 0)
                default_str = str.Substring(0, brace - 1);

            int s = brace + 1;
            while (s < str.Length)
            {
                int fbrace = str.IndexOf('}', s);
                if (fbrace < 0)
                    break;

                int next_brace = str.IndexOf('{', fbrace + 1);
                var lang = str.Substring(s, fbrace - s - 1);
                if (lang == CurrentLanguage)
                {
                    if (next_brace == -1)
                        return str.Substring(fbrace + 1);
                    else
                        return str.Substring(fbrace + 1, next_brace - fbrace - 1);
                }
                else
                {
                    if (next_brace == -1)
                        break;

                    s = next_brace + 1;
                }
            }

            return default_str;
        }
    }

    /// <summary>
    /// Holds the serialization attribute text; Type starts it as "COMPOUND".
    /// </summary>
    public class CodeGeneratorAttr
    {
        public string serialize_attr;

        public CodeGeneratorAttr(string serialAttr)
        {
            this.serialize_attr = serialAttr;
        }

        public CodeGeneratorAttr clone()
        {
            return new CodeGeneratorAttr(serialize_attr);
        }
    }

    /// <summary>
    /// The raw record of a type or item read from XML. Numbers stay as text and are converted
    /// later, as ID does. items holds the nested item nodes, each loaded recursively as
    /// AbstractItem.
    /// </summary>
    public class Typedef
    {
        public MetaType meta_type;		// тип метаданных, определяется по анализу разобранных тегов typedef
        public string id;
        public string name;			    // имя типа (с области видимости parent)
        public string type;			    // тип, ссылается на тип либо предопределенный, либо описанный ранее, для полей перечня
        public string desc;			    // описание поля или типа
        public string title;			// название типа для дислпея
        public string size;			    // размер элемента в битах, для string размер в байтах, для array размер массива
        public string string_length;    // длина строки
        public string value;			// число, может быть переопределено в полях перечня 
        public string max;
        public string min;
        public string def;
        public string unit;
        public string parent;			// отношение наследования, для типа - указание на дочерние типы, для полей перечня - имя поля
        public string precision;		// точность для дробных чисел
        public string src_line;         // номер строки описания в исходном файле
        public System.Collections.Generic.List<Typedef> items;	// массив тегов анализируемого типа, типизированных

        public AttributeList attr;

        /// <summary>
        /// Leaves meta_type Unknown, so isTypedef is true and TypeName returns type.
        /// </summary>
        public Typedef(string type, string type_alias, string title, string desc = null) : this(MetaType.Unknown)
        {
            this.type = type;
            this.name = type_alias;
            this.title = title;
            this.desc = desc;
        }

        /// <summary>
        /// clear resets meta_type to Unknown, so t is assigned after it.
        /// </summary>
        public Typedef(MetaType t)
        {
            clear();

            this.attr = new AttributeList();

            this.meta_type = t;
        }

        public Typedef clone()
        {
            var new_t = new Typedef(meta_type);
            new_t.copyFrom(this);
            return new_t;
        }

        /// <summary>
        /// The items list is new but holds the same Typedef objects as o. attr must already exist,
        /// which both constructors guarantee.
        /// </summary>
        public void copyFrom(Typedef o)
        {
            this.meta_type = o.meta_type;
            this.id = o.id;
            this.name = o.name;
            this.type = o.type;
            this.desc = o.desc;
            this.title = o.title;
            this.size = o.size;
            this.string_length = o.string_length;
            this.value = o.value;
            this.max = o.max;
            this.min = o.min;
            this.def = o.def;
            this.unit = o.unit;
            this.parent = o.parent;
            this.precision = o.precision;
            this.src_line = o.src_line;
            if (o.items == null)
                this.items = null;
            else
                this.items = new System.Collections.Generic.List<Typedef>(o.items);

            this.attr.copyFrom(o.attr);
        }

        /// <summary>
        /// Unknown means an alias of another type rather than a concrete meta type.
        /// </summary>
        public bool isTypedef
        {
            get { return meta_type == MetaType.Unknown; }
        }

        public string TypeName
        {
            get
            {
                return isTypedef ? type : name;
            }
        }

        /// <summary>
        /// Leaves id, src_line, items and attr untouched.
        /// </summary>
        public void clear()
        {
            this.name = null;
            this.type = null;
            this.desc = null;
            this.title = null;
            this.value = null;
            this.string_length = null;
            this.max = null;
            this.min = null;
            this.def = null;
            this.unit = null;
            this.size = null;
            this.parent = null;
            this.precision = null;
            this.meta_type = MetaType.Unknown;
        }

        /// <summary>
        /// Reads the name, type, size, parent and src_line attributes, then walks the child nodes.
        /// Known names fill their field, item adds and loads a nested Typedef, and unit, title and
        /// desc keep the current-language text. attrs loads an attribute list, and any other child
        /// becomes an inline attribute through converParam2Attr.
        /// </summary>
        public bool load(XmlStream st)
        {
            int err = 0;

            st.read_attr("name", ref this.name);
            st.read_attr("type", ref this.type);
            st.read_attr("size", ref this.size);
            st.read_attr("parent", ref this.parent);
            st.read_attr("src_line", ref this.src_line);

            // read_close_node is called only when a child was opened.
            string node = st.read_open_node();
            if (node != null)
            {
                while (node != null)
                {
                    switch (node)
                    {
                        case "id":
                            id = OuroborosHelper.load_string(st);
                            break;
                        case "item":
                            addItem().load(st);
                            break;
                        case "value":
                            this.value = OuroborosHelper.load_string(st);
                            break;
                        case "length":
                            this.string_length = OuroborosHelper.load_string(st);
                            break;
                        case "precision":
                            this.precision = OuroborosHelper.load_string(st);
                            break;
                        case "max":
                            this.max = OuroborosHelper.load_string(st);
                            break;
                        case "min":
                            this.min = OuroborosHelper.load_string(st);
                            break;
                        case "default":
                            def = OuroborosHelper.load_string(st);
                            break;
                        case "unit":
                            OuroborosHelper.load_localizable_param(st, ref this.unit, this, eAnalyzedParam.Unit);
                            break;
                        case "title":
                            OuroborosHelper.load_localizable_param(st, ref this.title, this, eAnalyzedParam.Title);
                            break;
                        case "desc":
                            OuroborosHelper.load_localizable_param(st, ref this.desc, this, eAnalyzedParam.Desc);
                            break;
                        case "attrs":
                            // Создаем список атрибутов только если необходимо.
                            if (this.attr == null)
                                this.attr = new AttributeList();
                            OuroborosHelper.load_attributes(st, this.attr);
                            break;
                        default:
                            // Создаем список атрибутов только если необходимо.
                            if (this.attr == null)
                                this.attr = new AttributeList();
                            OuroborosHelper.converParam2Attr(node, st, this.attr);
                            break;
                    }
                    node = st.read_next_node();
                }
                // закрываем открытый тег из st.read_open_node()
                st.read_close_node();
            }

            return err == 0;
        }

        public Typedef addItem()
        {
            var st = new Typedef(MetaType.AbstractItem);
            if (items == null)
                items = new System.Collections.Generic.List<Typedef>();

            items.Add(st);

            return st;
        }

        /// <summary>
        /// A missing or non-numeric id gives -1, so Type.init passes the unassigned marker on to
        /// the Object ID.
        /// </summary>
        public int ID
        {
            get
            {
                int id;
                if (int.TryParse(this.id, out id) == false)
                    id = -1;

                return id;
            }
        }
    }

    /// <summary>
    /// Корневой тип для всех типов данных в UDDB
    /// 
    /// Определяет общие концепции типов данных, такие как количество элементов или размер элемента,
    /// дополнительные параметры кодогенерации, родительский тип, чтение/запись данных и строения
    /// описания типа (аналоги элементов ООП, например, defyalutValue, validator и т.д.).
    /// </summary>
    abstract public class Type : Object
    {
        /// <summary>
        /// Starts as "COMPOUND" and is cloned by copyFrom.
        /// </summary>
        protected CodeGeneratorAttr cg_attr;                // Кодогенерация
        /// <summary>
        /// Abstract, Virtual and Overrided are filled from attributes by convAttr2Flags and drive
        /// the overriding rules.
        /// </summary>
        protected Libs.Set<TypeFlags> flags;                // модификаторы типа, описывающие спецификаторы для производных типов.
        protected string unit;                              // Для единичных типов - дополнительные сведения о единице измерения (деприкейтед)

        abstract public Type clone(Interface new_parent);
        abstract public Instance instantiate();

        abstract public bool deserialize(Instance inst, BinaryStream st);
        abstract public bool deserialize(Instance inst, StringStream st);
        abstract public bool serialize(BinaryStream st, Instance inst);
        abstract public bool serialize(StringStream st, Instance inst);

        abstract public int ItemCount { get; }      // Количество данных в элементе.
        abstract public int Bitsize { get; }        // Размер элемента в битах.
        abstract public int Bytesize { get; }       // Размер элемента в байтах

        abstract public Type BaseType { get; }

        /// <summary>
        /// Modifiers kept in flags; Abstract, Virtual and SkipOverriding decide whether overriding
        /// is required.
        /// </summary>
        public enum TypeFlags
        {
            Null,
            Abstract,
            Virtual,
            Overrided,
            SkipOverriding,
            SkipCodeGeneration,
        }

        public Type()
        {
            cg_attr = new CodeGeneratorAttr("COMPOUND");
            flags = new Libs.Set<Type.TypeFlags>();
        }

        /// <summary>
        /// A MetaType outside the listed ones gives null, so callers must check the result.
        /// </summary>
        static public Type create(MetaType mt)
        {
            Type t = null;
            switch (mt)
            {
                case MetaType.Void:
                    t = new VoidType(); break;
                case MetaType.Variant:
                    t = new VariantType(); break;
                case MetaType.Integer:
                    t = new IntegerType(); break;
                case MetaType.FixedPoint:
                    t = new FixedPointType(); break;
                case MetaType.String:
                    t = new StringType(); break;
                case MetaType.Array:
                    t = new ArrayType(); break;
                case MetaType.Bitfield:
                    t = new BitfieldType(); break;
                case MetaType.Enum:
                    t = new EnumType(); break;
                case MetaType.Struct:
                    t = new StructType(); break;
            }
            return t;
        }

        /// <summary>
        /// The mask that copyAllInheretedFlags applies: Abstract, Virtual and Overrided.
        /// </summary>
        private readonly static Libs.Set<TypeFlags> inheretedFlags = new Libs.Set<TypeFlags>(
            new TypeFlags[] { TypeFlags.Abstract, TypeFlags.Virtual, TypeFlags.Overrided }
        );

        /// <summary>
        /// SkipOverriding and SkipCodeGeneration are left out of the mask, so they stay with their
        /// own type.
        /// </summary>
        protected void copyAllInheretedFlags(Type t)
        {
            flags.insertByMask(t.flags, inheretedFlags);
        }

        static private readonly List<Type> empty_list = new List<Type>();
        /// <summary>
        /// Defaults to one shared empty list; types that refer to other types override it.
        /// </summary>
        virtual public IEnumerable<Type> Dependeces
        {
            get { return empty_list; }
        }

        public override bool Equals(object t)
        {
            return flags.Equals(t) && base.Equals(t);
        }

        /// <summary>
        /// Compares by Name alone.
        /// </summary>
        public virtual bool Equals(Type t)
        {
            return Name == t.Name;
        }

        /// <summary>
        /// Two nulls are equal, and a single null is unequal to anything.
        /// </summary>
        static public bool safeEquals(Type t1, Type t2)
        {
            if (t1 == null && t2 == null)
                return true;
            else if (t1 == null || t2 == null)
                return false;

            return t1.Equals(t2);
        }

        /// <summary>
        /// XOR of the hashes of the Name and of the parent's Name; a null or empty name adds
        /// nothing.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 0;
            if (string.IsNullOrEmpty(Name) == false)
                hash = Name.GetHashCode();
            if (Parent != null && string.IsNullOrEmpty(Parent.Name) == false)
                hash ^= Parent.Name.GetHashCode();

            return hash;
        }

        /// <summary>
        /// Копирование базового типа.
        /// </summary>
        virtual public void copyFrom(Type base_type)
        {
            base.copyFrom(base_type);

            cg_attr = base_type.CG.clone();
            flags = base_type.flags.clone();
        }

        /// <summary>
        /// Copies the parsed fields from the Typedef. A missing id arrives as -1 through
        /// Typedef.ID.
        /// </summary>
        virtual public bool init(Typedef st, TypeManager tm)
        {
            ID = st.ID;
            Name = st.name;
            Unit = st.unit;
            Title = st.title;
            Desc = st.desc;
            Attr.copyFrom(st.attr);

            return true;
        }

        /// <summary>
        /// Abstract or Virtual types need overriding unless SkipOverriding is set.
        /// </summary>
        virtual public bool isOverridingRequired()
        {
            return ((flags.contains(TypeFlags.Abstract) || flags.contains(TypeFlags.Virtual)) && !flags.contains(TypeFlags.SkipOverriding));
        }

        /// <summary>
        /// Asks source for a replacement in its specialization hierarchy. Without one, a Virtual
        /// type that is not Abstract keeps itself, and an Overrided type also succeeds. Anything
        /// else fails, for example an Abstract type. With a replacement, its data is merged in.
        /// </summary>
        virtual public bool overriding(Interface source)
        {
            var overriding_type = source.getOverrideTypeFromSpecializationHierachy(this);
            if (overriding_type == null)
            {
                if (flags.contains(TypeFlags.Virtual) && !flags.contains(TypeFlags.Abstract))
                    return true;    // По умолчанию виртуальные типы переопределяем общим.
                else if (flags.contains(TypeFlags.Overrided))
                    return true;    // По умолчанию Вызываем overrided-метод, если таковой найден в иерархии специализаций

                return false;
            }
            else
            {
                return overriding(overriding_type);
            }
        }

        /// <summary>
        /// Non-null Title and Desc from the overriding type replace ours, and its attributes are
        /// appended to ours.
        /// </summary>
        protected virtual bool overriding(Type overrided_type)
        {
            Title = overrided_type.Title ?? Title;
            Desc = overrided_type.Desc ?? Desc;
            Attr.append(overrided_type.Attr);
            return true;
        }

        virtual public bool isAllDependencesPresent(Dictionary<string, Type> type_pool)
        {
            return true;
        }

        /// <summary>
        /// Walks BaseType to the root of the chain; for C based on B based on A it returns A.
        /// Returns null when there is no base type.
        /// </summary>
        public Type getFirstAncestor()
        {
            var t = BaseType;
            if (t == null)
                return null;

            for (;t.BaseType != null; t = t.BaseType);

            return t;
        }

        /// <summary>
        /// Compares base type names with the mangled name of t, so t.Parent must be set. For
        /// example, type Temp in interface Sensor is looked for as "Sensor$Temp".
        /// </summary>
        public bool isAncestor(Type t)
        {
            var ta = BaseType;
            var name = Type.makeMangledName(t.Parent.Name, t.Name);
            for (; ta != null; ta = ta.BaseType)
            {
                if (ta.Name == name)
                    return true;
            }

            return false;
        }


        /// <summary>
        /// Joins the interface name and the type name with '$'.
        /// </summary>
        static public string makeMangledName(string ifc_name, string type_name)
        {
            return ifc_name + '$' + type_name;
        }

        /// <summary>
        /// Компилированные параметры/модификаторы типа
        /// </summary>
        public Libs.Set<TypeFlags> Flags
        {
            get { return flags; }
        }

        /// <summary>
        /// Параметры кодогенерации
        /// </summary>
        public CodeGeneratorAttr CG
        {
            get { return cg_attr; }
        }

        public string Unit
        {
            get { return unit; }
            set { this.unit = value; }
        }

        /// <summary>
        /// Adds the source line when it is known, then the type as &lt;Parent.Name&gt; with either
        /// part omitted when null, then the text. The message goes to Ouroboros.Instance.error.
        /// </summary>
        public static void error(Type t, string src_line, string text)
        {
            var msg = "Ошибка";
            if (src_line != null)
                msg += " в строке " + src_line;

            msg += ": <";
            if (t.Parent != null)
                msg += t.Parent.Name + '.';
            if (t.Name != null)
                msg += t.Name;

            msg += "> " + text;

            Ouroboros.Instance.error(msg);
        }
        public static void error(Type t, string text)
        {
            error(t, null, text);
        }

        /// <summary>
        /// Goes up at most two parent levels, giving A.B.C. Deeper ancestors are left out, unlike
        /// getFullName.
        /// </summary>
        public string FullName
        {
            get
            {
                var type_name = this.Name;

                if (this.Parent != null)
                {
                    type_name = Parent.Name + '.' + type_name;
                    if (Parent.Parent != null)
                        type_name = Parent.Parent.Name + '.' + type_name;
                }

                return type_name;
            }
        }

        /// <summary>
        /// Pushes serialize_attr, unit and the raw flags after the base data. load pops them in the
        /// same order, so both methods must change together.
        /// </summary>
        public override void save(XWriteStream st)
        {
            base.save(st);

            Libs.StreamStuff.push(st.Node.Data, cg_attr.serialize_attr);
            Libs.StreamStuff.push(st.Node.Data, this.unit);
            Libs.StreamStuff.push(st.Node.Data, flags.RawData);
        }

        /// <summary>
        /// Pops the fields in the order save pushed them.
        /// </summary>
        public override void load(XReadStream st)
        {
            base.load(st);

            cg_attr.serialize_attr = Libs.StreamStuff.pop_string(st.Node.Data);
            this.unit = Libs.StreamStuff.pop_string(st.Node.Data);
            flags.RawData = Libs.StreamStuff.pop_uint(st.Node.Data);
        }

        /// <summary>
        /// Only adds flags, never removes them, so flags set earlier stay set.
        /// </summary>
        protected void convAttr2Flags()
        {
            if (AttributeHelper.isAbstract(this.Attr))
                this.flags.add(TypeFlags.Abstract);

            if (AttributeHelper.isVirtual(this.Attr))
                this.flags.add(TypeFlags.Virtual);

            if (AttributeHelper.isOverride(this.Attr))
                this.flags.add(TypeFlags.Overrided);
        }
    }
}
