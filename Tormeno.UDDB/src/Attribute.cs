/*
 * Represents an attribute, made of a prefix and a name with an ordered list of key-value
 * arguments, and builds it from text. Attribute.constructor tokenizes a definition such as
 * 'GUI.Size(w:10)', and the ToString forms write it back. When serializing, the values are
 * base64-encoded so that constructor can decode them. A static registry keyed by prefix text holds
 * AttributeValidator chains. The static validate walks the chain for an attribute's prefix and
 * either keeps the attribute, swaps in a validator's more exact one, or reports an error and drops
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Tormeno.UDDB.Libs;

namespace Tormeno.UDDB
{
    /// <summary>
    /// Base for validators, which registerValidator chains per ValidatedPrefix.
    /// </summary>
    public abstract class AttributeValidator
    {
        /// <summary>
        /// Each validator carries its own list node, so it can sit in only one validator list, and
        /// registering it twice throws from LinkedList.
        /// </summary>
        public LinkedListNode<AttributeValidator> Node;

        public AttributeValidator() 
        {
            Node = new LinkedListNode<AttributeValidator>(this);
        }

        /// <summary>
        /// rSkip passes the attribute to the next validator. rOk ends the chain with accurate_attr
        /// as the result. rFail reports error_message and drops the attribute.
        /// </summary>
        public enum Result
        {
            rSkip,
            rOk,
            rFail
        }

        /// <summary>
        /// accurate_attr is only read on rOk.
        /// </summary>
        public abstract AttributeValidator.Result validate(Attribute attr, out Attribute accurate_attr, Object context, ref string error_message);
        public abstract string ValidatedPrefix { get; }
    }

    public class Attribute
    {


        #region Code

        /// <summary>
        /// Rejects a null factory; factories are appended in registration order.
        /// </summary>
        private static void registerBlobFactory(iBlobFactory factory)
        {
            if (factory == null)
                throw new ArgumentNullException("factory");

            blob_factory_list.Add(factory);
        }

        public const string cBlobAttributeName = "__BLOB__";
        /// <summary>
        /// Holds the text 'Native', the same spelling that the prefix enum and the parser use.
        /// </summary>
        public static readonly string cNativePrefix = ePrefix.Native.ToString();
        private static List<iBlobFactory> blob_factory_list = new List<iBlobFactory>();
        private static Dictionary<string, LinkedList<AttributeValidator>> validators = new Dictionary<string, LinkedList<AttributeValidator>>();

        #endregion

        #region Constructors

        /// <summary>
        /// The prefix enum is Other here whatever the text says; the overloads and factories below
        /// correct it where they can.
        /// </summary>
        public Attribute(string pref, string _name, int _line)
        {
            prefix = ePrefix.Other;
            prefix_string = pref;
            name = _name;
            line = _line;
            tag = null;
            args = new List<KeyValuePair<string, string>>(2);
        }

        /// <summary>
        /// Maps the text onto the enum when it names a member, so 'GUI' becomes GUI. Any other text
        /// stays Other while the original string is kept.
        /// </summary>
        public Attribute(string pref, string _name)
            : this(pref, _name, 0)
        {
            ePrefix p;
            if (Enum.TryParse(pref, out p))
                prefix = p;
        }

        /// <summary>
        /// Keeps the enum and its name in step.
        /// </summary>
        public Attribute(ePrefix pref, string _name, int _line)
            : this(pref.ToString(), _name, _line)
        {
            prefix = pref;
            prefix_string = pref.ToString();
        }

        /// <summary>
        /// Copies through copyFrom: the argument list is a new list, but the tag is the same
        /// object.
        /// </summary>
        public Attribute( Attribute src )
        {
            copyFrom( src );
        }
        #endregion

        #region Type Def
        public enum ePrefix
        {
            Native,
            GUI,
            CG,
            Other
        }

        #endregion

        #region Properties
        public ePrefix Prefix
        {
            get { return prefix; }
        }

        public string PrefixString
        {
            get { return prefix_string; }
        }

        public string Name
        {
            get { return name; }
        }

        public int Line
        {
            get { return line; }
            set { line = value; }
        }

        public object Tag
        {
            get { return tag; }
            set { tag = value; }
        }

        #endregion

        #region Parameters
        public int ArgsCount
        {
            get { return args.Count; }
        }

        public void addArg(string key, string value)
        {
            args.Add(new KeyValuePair<string, string>(key, value));
        }

        public KeyValuePair<string, string> getArg(int inx)
        {
            return args[inx];
        }

        /// <summary>
        /// Finds the first argument with exactly this key. On a miss, arg keeps the value it came
        /// in with.
        /// </summary>
        public bool getArg(string _name, ref KeyValuePair<string, string> arg)
        {
            foreach (var p in args)
                if (p.Key == _name)
                {
                    arg = p;
                    return true;
                }

            return false;
        }

        /// <summary>
        /// Exact, case-sensitive key match; value is null on a miss.
        /// </summary>
        public bool tryGetArg(string _name, out string value)
        {
            value = null;

            foreach (var p in args)
                if (p.Key == _name)
                {
                    value = p.Value;
                    return true;
                }

            return false;
        }

        /// <summary>
        /// Same as tryGetArg, but the key match ignores case under the invariant culture.
        /// </summary>
        public bool tryGetArgCaseInvariant(string _name, out string value)
        {
            value = null;

            foreach (var p in args)
                if (p.Key.Equals(_name, StringComparison.InvariantCultureIgnoreCase))
                {
                    value = p.Value;
                    return true;
                }

            return false;
        }

        /// <summary>
        /// Returns the first value with this key, or null on a miss. A miss cannot be told apart
        /// from a stored null value.
        /// </summary>
        public string this[string key]
        {
            get
            {
                foreach (var p in args)
                    if (p.Key == key)
                        return p.Value;

                return null;
            }
        }

        public KeyValuePair<string, string> this[int inx]
        {
            get
            {
                return args[inx];
            }
        }

        #endregion

        #region Virtual Code
        /// <summary>
        /// These default hooks accept every attribute; derived attributes can override them.
        /// </summary>
        public virtual bool process(Interface ifc, Object host)
        {
            return true;
        }

        public virtual bool validate(Interface ifc, Object host, ref string error_message)
        {
            return true;
        }
        #endregion

        #region Collection

        private List<KeyValuePair<string, string>>.Enumerator getFirstArg()
        {
            return args.GetEnumerator();
        }

        public IEnumerable<KeyValuePair<string, string>> allArgs
        {
            get {
                return args;
            }
        }

        #endregion

        #region Antediluvian
        /// <summary>
        /// Writes '#Prefix.name(key:value, ...)' for display. With serialize set, the '#' is left
        /// out and each value is written as base64 of its UTF-16 bytes, the form that constructor
        /// decodes when deserialize is set. Arguments with a null or empty value are left out
        /// together with their key. For example, GUI.Color with the argument 0:'red' prints
        /// '#GUI.Color(0:red)'.
        /// </summary>
        public void ToString(StringBuilder sb, bool serialize = false)
        {
            if (serialize == false)
                sb.Append('#');

            sb.Append(prefix_string);
            sb.Append('.');
            sb.Append(name);

            if (args.Count != 0)
            {
                sb.Append('(');

                for (int i = 0; i < args.Count; i++)
                if (string.IsNullOrEmpty(args[i].Value) == false)
                {
                    sb.Append(args[i].Key);
                    sb.Append(':');
                    if (serialize)
                    {
                        var r = Encoding.Unicode.GetBytes(args[i].Value);
                        sb.Append(Convert.ToBase64String(r));
                    }
                    else
                        sb.Append(args[i].Value);

                    if (i != args.Count - 1)
                        sb.Append(", ");
                }

                sb.Append(')');
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            ToString(sb);

            return sb.ToString();
        }
        #endregion

        #region Static Code

        /// <summary>
        /// create itself always starts from prefix Other, so the enum is set afterwards.
        /// </summary>
        public static Attribute create(ePrefix prefix, string name, int line)
        {
            var a = Attribute.create(prefix.ToString(), name, line);
            a.prefix = prefix;
            return a;
        }

        /// <summary>
        /// Always builds a plain Attribute from the given text prefix, with the enum left as Other.
        /// </summary>
        public static Attribute create(string prefix, string name, int line)
        {
            Attribute ret = null;

            if (ret == null)
                ret = new Attribute(prefix, name, line);

            ret.Line = line;

            return ret;
        }

        /// <summary>
        /// Validators are added at the front, so the most recently registered one for a prefix is
        /// asked first.
        /// </summary>
        public static void registerValidator(AttributeValidator val)
        {
            LinkedList<AttributeValidator> list;
            if (validators.TryGetValue(val.ValidatedPrefix, out list))
            {
                list.AddFirst(val.Node);
            }
            else
            {
                list = new LinkedList<AttributeValidator>();
                list.AddFirst(val.Node);

                validators.Add(val.ValidatedPrefix, list);
            }
        }

        /// <summary>
        /// Returns null for a null input or when a validator fails. On rOk it returns the
        /// validator's replacement. It returns the input unchanged when no validator exists for its
        /// prefix or when all of them skip.
        /// </summary>
        public static Attribute validate(Attribute tested_attr, Object context)
        {
            if (tested_attr == null)
                return null;

            LinkedList<AttributeValidator> list;
            if (validators.TryGetValue(tested_attr.PrefixString, out list))
            {
                Attribute accurate_attr;
                LinkedListNode<AttributeValidator> validator;
                string error_message = string.Empty;

                validator = list.First;

                while (validator != null)
                {
                    switch (validator.Value.validate(tested_attr, out accurate_attr, context, ref error_message))
                    {
                        case AttributeValidator.Result.rSkip:
                            validator = validator.Next;
                            break;
                        case AttributeValidator.Result.rFail:
                            Ouroboros.Instance.error("Ошибка в строке {0}: Некорректный атрибут '{1}' - {2}",
                                        tested_attr.Line,
                                        tested_attr.ToString(),
                                        error_message);
                            return null;
                        case AttributeValidator.Result.rOk:
                            return accurate_attr;
                    }
                }
            }

            return tested_attr;
        }

        /// <summary>
        /// Parses text of the forms 'name' and 'Prefix.name', either one optionally followed by
        /// '(args)'. A bare name gets the Native prefix. CG, GUI and Native map to their enum
        /// values, and any other prefix keeps its text under Other. Malformed input is reported as
        /// an error and null is returned. With deserialize set, each argument value is
        /// base64-decoded as UTF-16, undoing ToString(sb, true).
        /// </summary>
        public static Attribute constructor(string definition, int src_line, bool deserialize = false)
        {
            StringStream st = new StringStream();
            st.StringPreprocessor = StringLocalizator.Instance;
            st.UseSingleQuotesString = true;

            st.push(definition);

            #region Parse prefix

            string value;
            var type = st.pop_token(out value);
            if (type != StringStream.Token.Token)
            {
                Ouroboros.Instance.error("Ошибка в строке {0}: Неправильное имя или префикс атрибута - '{1}'",
                    src_line, value);
                return null;
            }
            
            ePrefix prefix;
            string pref, name;

            var new_name = string.Copy(value);
            // A single token on its own gives a Native attribute named by that token.
            type = st.pop_token(out value);
            if (type == StringStream.Token.Empty)
            {
                return new Attribute(ePrefix.Native, new_name, src_line);
            }

            if (type == StringStream.Token.Dot)
            {
                #region N.ame

                if (new_name == "CG")
                {   prefix = ePrefix.CG;
                    pref = prefix.ToString(); }
                else if (new_name == "GUI")
                {   prefix = ePrefix.GUI;
                    pref = prefix.ToString(); }
                else if (new_name == "Native")
                {   prefix = ePrefix.Native;
                    pref = prefix.ToString(); }
                else
                {   prefix = ePrefix.Other;
                    pref = string.Copy(new_name); }

                type = st.pop_token(out name);

                if (type != StringStream.Token.Token)
                {
                    Ouroboros.Instance.error(
                        "Ошибка в строке {0}: Неправильное имя атрибута - '{1}'", src_line, name);
                    return null;
                }
                #endregion
            }
            else
            {
                // The token after the name is not a dot, so it is put back for the argument
                // parser.
                st.rollback_pop(); //Unpop

                prefix = ePrefix.Native;
                pref = prefix.ToString();
                name = string.Copy(new_name);
            }
            #endregion

            Attribute a = create(pref, name, src_line);
            a.prefix = prefix;
            #region Parse arguments


            // Nothing after the name means there are no arguments.
            type = st.pop_token(out value);

            if (type == StringStream.Token.Empty)
            {
                return a;
            }
            
            if (type != StringStream.Token.FuncOpenBracket)
            {
                Ouroboros.Instance.error(
                    "Ошибка в строке {0}: Странный синтаксис объявления аргументов атрибута. Хочу '(', а вижу '{1}'", 
                    src_line, value);
                return null;
            }
            // Argument loop: tokens are gathered into arg_value until ':', ',' or the closing
            // bracket. Unnamed arguments are keyed by their position, so 'GUI.Size(10, h:20)'
            // yields the pairs 0:10 and h:20.
            int bracket_depth = 0;
            string arg_name = string.Empty;
            StringBuilder arg_value = new StringBuilder();
            bool name_set = false;
            while (true)
            {
                type = st.pop_token(out value);
                // Inner brackets stay part of the value text. Depth tracks them so that only the
                // outermost ')' ends the list.
                if (type == StringStream.Token.FuncOpenBracket)
                {
                    bracket_depth++;
                    arg_value.Append('(');
                }
                else if (type == StringStream.Token.FuncCloseBracket)
                {
                    bracket_depth--;
                    if (bracket_depth < 0)
                    {
                        string attr_value = arg_value.ToString();
                        if (deserialize)
                        {
                            attr_value = UnicodeEncoding.Unicode.GetString(Convert.FromBase64String(attr_value));
                        }
                        // A trailing unnamed empty value adds nothing, so 'x()' gives no
                        // arguments; a named one is always added.
                        if (name_set)
                        {
                            a.addArg(arg_name, attr_value);
                            break;
                        }
                        else
                        {
                            if (arg_value.Length != 0)
                            {
                                a.addArg(a.ArgsCount.ToString(), attr_value);
                                break;
                            }
                            else
                            {
                                break;
                            }
                        }

                    }
                    else
                    {
                        arg_value.Append(')');
                    }
                }
                else if (type == StringStream.Token.Colon)
                {
                    // The first ':' in an argument turns the text gathered so far into its key, or
                    // into the argument's position when that text is empty. A second ':' is an
                    // error.
                    if (name_set == false)
                    {
                        name_set = true;

                        if (arg_value.Length != 0)
                            arg_name = arg_value.ToString();
                        else
                            arg_name = a.ArgsCount.ToString();

                        arg_value.Length = 0;
                    }
                    else
                    {
                        Ouroboros.Instance.error(
                            "Ошибка в строке {0}: Лишнее ':' в аргументах атрибута '{1}'", src_line, a.Name);
                        return null;
                    }
                }
                else if (type == StringStream.Token.Comma)
                {
                    string attr_value = arg_value.ToString();
                    if (deserialize)
                    {
                        attr_value = UnicodeEncoding.Unicode.GetString(Convert.FromBase64String(attr_value));
                    }
                    
                    if (name_set)
                    {
                        a.addArg(arg_name, attr_value);
                    }
                    else
                    {
                        a.addArg(a.ArgsCount.ToString(), attr_value);
                    }

                    // Each comma closes one argument and resets the state for the next one. Unlike
                    // at ')', an unnamed empty value is still added here.
                    bracket_depth = 0;
                    name_set = false;

                    arg_value.Length = 0;
                }
                else if (type == StringStream.Token.Empty)
                {
                    Ouroboros.Instance.error(
                        "Ошибка в строке {0}: Хочу ')', а вижу 'конец строки'.", src_line);
                    return null;
                }
                else if (type == StringStream.Token.Error)
                {
                    Ouroboros.Instance.error(
                        "Ошибка в строке {0}: Некорректный синтаксис определения аргументов атрибута '{1}'",
                        src_line, a.Name);
                    return null;
                }
                else
                {
                    // Any other token is appended to the current key or value text.
                    arg_value.Append(value);
                }
            }
            #endregion

            return a;

        }
        #endregion

        /// <summary>
        /// Leaves the prefix enum and the line unchanged.
        /// </summary>
        public void clear()
        {
            tag = null;
            args.Clear();
            name = string.Empty;
            prefix_string = string.Empty;
        }

        public virtual Attribute clone()
        {
            return new Attribute(this);
        }

        /// <summary>
        /// Copies the argument pairs into a new list but shares the tag object.
        /// </summary>
        public void copyFrom(Attribute src)
        {
            line = src.Line;
            name = src.name;
            prefix = src.prefix;
            prefix_string = src.prefix_string;
            args = new List<KeyValuePair<string, string>>(src.args);
            tag = src.tag;
        }

        /// <summary>
        /// Matches on prefix text and name only, ignoring the arguments.
        /// </summary>
        public bool isEquals(Attribute a)
        {
            return prefix_string == a.prefix_string && name == a.Name;
        }

        /// <summary>
        /// Full match: prefix text, name, and every argument pair in the same order.
        /// </summary>
        public bool Equals(Attribute a)
        {
            if (this == a) return true;
            if (prefix_string != a.prefix_string) return false;
            if (name != a.name) return false;
            if (args.Count != a.args.Count) return false;

            for (int i = 0; i < args.Count; i++ )
            {
                var p = args[i];
                if (p.Key != a[i].Key || p.Value != a[i].Value) 
                    return false;
            }

            return true;
        }

        protected int line;
        protected string name;
        protected ePrefix prefix;
        protected string prefix_string;
        protected List<KeyValuePair<string, string>> args;
        private object tag;

        /// <summary>
        /// Factory hook for building an attribute from raw text; registerBlobFactory collects
        /// instances of it.
        /// </summary>
        public interface iBlobFactory
        {
            Attribute tryCreateBlobAttribute( string first_token, string text, int src_line );
        }

    }
}
