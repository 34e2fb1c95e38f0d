/*
 * Holds one lexer result: a kind from IfcTokens, optional text and the source line that IfcParser
 * stamps after reading. Punctuation tokens are built without text, Text supplies their symbol on
 * demand, and edit lets the parser rewrite a token in place.
 */
using System;

namespace Tormeno.UDDB
{
    public class IfcToken
    {
        private IfcTokens type;
        private string text;
        private int line_num;

        public IfcToken(IfcTokens t)
        {
            text = null;
            type = t;
            line_num = 0;
        }

        public IfcToken(IfcTokens t, string s)
        {
            text = s;
            type = t;
            line_num = 0;
        }

        public bool check(IfcTokens t)
        {
            return t == type;
        }

        /// <summary>
        /// Copies kind and text from t but keeps this token's line, which lets the parser replace
        /// 'true' with Digit '1' without losing its position.
        /// </summary>
        public void edit(IfcToken t)
        {
            text = t.text;
            type = t.type;
        }

        /// <summary>
        /// EndOfFile also counts, so a caller reading to a line end stops on a last line that has
        /// no newline.
        /// </summary>
        public bool isLineEnd()
        {
            return type == IfcTokens.NewLine || type == IfcTokens.EndOfFile;
        }

        public int Line { get { return line_num; } set { line_num = value; } }
        public IfcTokens Type { get { return type; } }
        public string Text
        {
            get
            {
                // Punctuation tokens carry no text, so the symbol is derived from the kind. Other
                // kinds without text return the stored null or empty value.
                if (string.IsNullOrEmpty(text))
                {
                    switch (type)
                    {
                        case IfcTokens.UpCurly: return "{";
                        case IfcTokens.DownCurly: return "}";
                        case IfcTokens.UpBracket: return "(";
                        case IfcTokens.DownBracket: return ")";
                        case IfcTokens.UpSqrBracket: return "[";
                        case IfcTokens.DownSqrBracket: return "]";
                        case IfcTokens.Comma: return ",";
                        case IfcTokens.Colon: return ":";
                        case IfcTokens.Semicolon: return ";";
                        case IfcTokens.Dot: return ".";
                        case IfcTokens.Equ: return "=";
                    }
                }
                return text;
            }
        }
        
        public override string ToString()
        {
            string str = "<" + type.ToString();
            // Gives "<Token: 'abc'> ", with a trailing space, for tokens with text, or '<Comma>'
            // otherwise.
            if (!string.IsNullOrEmpty(text))
                str += ": '" + text + "'> ";
            else
                str += ">";
            return str;
        }
    }
}
