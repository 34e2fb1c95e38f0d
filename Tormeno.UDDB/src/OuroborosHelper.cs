/*
 * Static helpers that read the current XmlStream node's value attribute and turn it into a string,
 * a range-checked id, an integer or a fixed-point number. On failure they warn through
 * Ouroboros.Instance and return null, -1 or 0. The localizable loaders keep the entry whose lang
 * attribute matches Ouroboros.Instance.Language, or an "all" entry while nothing has been chosen
 * yet. The attribute loaders turn child nodes into entries of an AttributeList.
 */
namespace Tormeno.UDDB
{
    using Tormeno.UDDB.Libs;
    using System;

    internal class OuroborosHelper
    {
        static private string all_string = "all";
        static private string en_string = "en";
        static private string lang_string = "lang";
        static private string value_string = "value";
        static private string item_string = "item";

        /// <summary>
        /// A node whose lang attribute cannot be read is ignored and gives false. A matching
        /// language always overwrites value, while "all" fills it only while it is still null. So a
        /// matching entry beats "all" whichever comes first in the file.
        /// </summary>
        public static bool load_localizable_string(XmlStream st, ref string value)
        {
            var lang = en_string;
            if (st.read_attr(lang_string, ref lang))
            {
                if (Ouroboros.Instance.Language == lang)
                {
                    value = load_string(st);
                    return true;
                }
                else if (lang == all_string && value == null)
                {
                    value = load_string(st);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Uses the same selection as load_localizable_string, but first reports every lang it
        /// reads to Analyzer.Collector along with the node and the parameter kind, including
        /// languages that are not selected.
        /// </summary>
        public static bool load_localizable_param(XmlStream st, ref string value, Object obj, eAnalyzedParam p)
        {
            var lang = en_string;
            if (st.read_attr(lang_string, ref lang))
            {
                Analyzer.Collector.collectLang(st.getReadXmlNode(), lang, p);
                if (Ouroboros.Instance.Language == lang)
                {
                    value = load_string(st);
                    return true;
                }
                else if (lang == all_string && value == null)
                {
                    value = load_string(st);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Overload for Typedef owners, with identical selection and reporting.
        /// </summary>
        public static bool load_localizable_param(XmlStream st, ref string value, Typedef obj, eAnalyzedParam p)
        {
            var lang = en_string;
            if (st.read_attr(lang_string, ref lang))
            {
                Analyzer.Collector.collectLang(st.getReadXmlNode(), lang, p);
                if (Ouroboros.Instance.Language == lang)
                {
                    value = load_string(st);
                    return true;
                }
                else if (lang == all_string && value == null)
                {
                    value = load_string(st);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gives null, not an empty string, when the value attribute cannot be read. This lets
        /// Typedef fields stay null when a child node carries no value.
        /// </summary>
        public static string load_string(XmlStream st)
        {
            string str = string.Empty;
            if (st.read_attr(value_string, ref str))
            {
                return str ;
            }

            return null;
        }

        /// <summary>
        /// Accepts -1 through 255. For example "300" warns and gives -1, and text that does not
        /// parse warns and also gives -1.
        /// </summary>
        public static int load_id(XmlStream st)
        {
            int id;
            string str = string.Empty;
            if (st.read_attr(value_string, ref str) && int.TryParse(str, out id))
            {
                if (id > 255 || id < -1)
                {
                    Ouroboros.Instance.warning(st, "Значение параметра id должно быть в пределах [-1, 255]");
                    id = -1;
                }
                return id;
            }

            Ouroboros.Instance.warning(st, "Не читается поле id");

            return -1;
        }

        /// <summary>
        /// Same as load_id but with an upper bound of 65535.
        /// </summary>
        public static int load_long_id(XmlStream st)
        {
            int id;
            string str = string.Empty;
            if (st.read_attr(value_string, ref str) && int.TryParse(str, out id))
            {
                if (id > 65535 || id < -1)
                {
                    Ouroboros.Instance.warning(st, "Значение параметра id должно быть в пределах [-1, 65535]");
                    id = -1;
                }
                return id;
            }

            Ouroboros.Instance.warning(st, "Не читается поле id");

            return -1;
        }

        /// <summary>
        /// A missing or unparsable value warns and gives 0, which callers cannot tell apart from a
        /// literal 0.
        /// </summary>
        public static long load_integer(XmlStream st)
        {
            long val;
            string str = string.Empty;
            if (st.read_attr(value_string, ref str) && long.TryParse(str, out val))
            {
                return val;
            }

            Ouroboros.Instance.warning(st, "Не могу прочитать целое число.");

            return 0;
        }

        /// <summary>
        /// Parsing goes through Ouroboros.safe_double_parse; on failure the result is 0 after a
        /// warning.
        /// </summary>
        public static double load_fixedpoint(XmlStream st)
        {
            double val;
            string str = string.Empty;
            if (st.read_attr(value_string, ref str) && Ouroboros.safe_double_parse(str, out val))
            {
                return val;
            }

            // Возможно, проблема с количеством цифр после точки.
            Ouroboros.Instance.warning(st, "Не могу прочитать фикседпоинт число.");

            return 0;
        }

        /// <summary>
        /// Every child is loaded into at with its source line, even one not named item, which only
        /// triggers a warning first. The list is closed afterwards and the result is always true.
        /// </summary>
        public static bool load_attributes(XmlStream st, AttributeList at)
        {
            string value = null;
            for (var item = st.read_open_node(); item != null; item = st.read_next_node())
            {
                if (item != item_string)
                {
                    Ouroboros.Instance.warning(st, "Непонятный элемент '" + item + "' в списке атрибутов.");
                }

                st.read_attr(value_string, ref value);
                int line = st.read_getLineNumber();
                at.load(value, line, false);
            }
            st.read_close_node();

            return true;
        }

        /// <summary>
        /// Wraps a parameter node into an inline attribute. For example, name "color" with selected
        /// text red builds inline.color("red") for Attribute.constructor to parse. If no entry is
        /// selected, nothing is added and the result is still true; false comes only when the built
        /// text cannot be constructed.
        /// </summary>
        public static bool converParam2Attr(string name, XmlStream st, AttributeList attr_list)
        {
            var sb = new System.Text.StringBuilder(256);
            string value = null;
            if (load_localizable_string(st, ref value))
            {
                sb.Append("inline.");
                sb.Append(name);
                sb.Append("(\"");
                sb.Append(value);
                sb.Append("\")");

                var attr = Attribute.constructor(sb.ToString(), st.read_getLineNumber(), false);
                if (attr == null)
                {
                    Ouroboros.Instance.warning(st, "Некорректный инлайн-аттрибут '" + name +"' в списке параметров.");
                    return false;
                }

                attr_list.add(attr);
            }
            return true;
        }

        /// <summary>
        /// Builds an attribute named after the current node, using its name attribute. The args
        /// attribute and the CDATA content are stored as arguments "args" and "value"; missing
        /// attributes stay as empty strings.
        /// </summary>
        public static bool convertData2Attr(XmlStream st, AttributeList attr_list)
        {
            string content;

            var args = string.Empty;
            var name = string.Empty;

            st.read_attr("name", ref name);
            st.read_attr("args", ref args);
            st.read_cdata(out content);

            var attr = new Attribute(st.read_node_name(), name, st.read_getLineNumber());
            attr.Line = st.read_getLineNumber();
            attr.addArg("args", args);
            attr.addArg("value", content);

            attr_list.add(attr);

            return true;
        }
    }
}
