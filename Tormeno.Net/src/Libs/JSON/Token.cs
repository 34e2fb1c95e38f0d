/*
 * A lexer token carrying a type and an optional text Value, with string comparison and display
 * helpers. Equality against a string compares only Value and ignores Type. getTokenText gives a
 * token's source text: fixed punctuation for operator types and Value for text-bearing types.
 */
using System;
using System.Linq;
using System.Text;

namespace Tormeno.Net.Libs.JSON
{
    // eToken is declared once, in JSON.cs (the numbering Libs.eToken follows).

    public struct Token
    {
        /// <summary>
        /// Value starts null and stays null unless set.
        /// </summary>
        public Token (eToken t)
        {
            Type = t;
            Value = null;
        }

        public eToken Type    { get; private set; }
        public string Value { get; set; }

        /// <summary>
        /// t == "," is false for a Comma token whose Value is null, so compare Type for
        /// punctuation.
        /// </summary>
        public static bool operator==(Token t, string v)
        {
            return t.Value == v;
        }

        public static bool operator!=(Token t, string v)
        {
            return t.Value != v;
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        /// <summary>
        /// Formats as [Type `text`]; for example, a Comma token prints as [Comma `,`].
        /// </summary>
        public override string ToString()
        {
            var sb = new System.Text.StringBuilder();
            sb.Append('[');
            sb.Append(Type);
            sb.Append(' ');
            sb.Append('`');
            sb.Append(Token.getTokenText(this));
            sb.Append('`');
            sb.Append(']');
            return sb.ToString();
        }

        /// <summary>
        /// EOF and EOL give their names, and any type without a case here returns null.
        /// </summary>
        public static string getTokenText(Token t)
        {
            string str = null;
            switch (t.Type)
            {
                case eToken.EOF: str = "EOF";break;
                case eToken.EOL: str = "EOL"; break;
                case eToken.LineComment: str = t.Value; break;
                case eToken.BlockComment: str = t.Value; break;
                case eToken.Atom: str = t.Value; break;
                case eToken.Real: str = t.Value; break;
                case eToken.Integer: str = t.Value; break;
                case eToken.String: str = t.Value; break;
                case eToken.Comma: str = ","; break;
                case eToken.Colon: str = ":"; break;
                case eToken.Semi: str = ";"; break;
                case eToken.Pipe: str = "|"; break;
                case eToken.Dot: str = "."; break;
                case eToken.BraceLeft: str = "("; break;
                case eToken.BraceRight: str = ")"; break;
                case eToken.BracketLeft: str = "["; break;
                case eToken.BracketRight: str = "]"; break;
                case eToken.CurlyLeft: str = "{"; break;
                case eToken.CurlyRight: str = "}"; break;
                case eToken.AngleLeft: str = "<"; break;
                case eToken.AngleRight: str = ">"; break;
                case eToken.Unknown: str = t.Value; break;
            }
            return str;
        }

    }

}
