using System.IO;

namespace Tormeno.Net.Libs
{
    /// <summary>
    /// The JSON tokenizer (JSON.Tokenizer, whose eToken values Libs.eToken keeps) giving Libs
    /// tokens, with at most one token of look-back. Source must be set before the first popToken
    /// call. A DigraphLibrary, when set, joins an operator character and the character right after
    /// it into one Digraph token.
    /// </summary>
    public class Tokenizer : iReader
    {
        private readonly JSON.Tokenizer json = new JSON.Tokenizer();
        private bool has_rollback;
        private Token rollbackToken;

        public bool UseEndOfLineToken { get => json.UseEndOfLineToken; set => json.UseEndOfLineToken = value; }
        public bool UseCommentToken { get => json.UseCommentToken; set => json.UseCommentToken = value; }
        public bool UseStringEscape { get => json.UseStringEscape; set => json.UseStringEscape = value; }
        public int  TabWidth { get => json.TabWidth; set => json.TabWidth = value; }

        public TextReader Source { get => json.Source; set => json.Source = value; }

        public iDigraphLibrary DigraphLibrary { get; set; }

        /// <summary>
        /// Clears any token waiting in rollback; the Source reader is left where it is.
        /// </summary>
        public void reset()
        {
            has_rollback = false;
            json.reset();
        }

        public Token popToken()
        {
            if (has_rollback)
            {
                has_rollback = false;
                return rollbackToken;
            }
            var t = json.popToken();
            var token = new Token((eToken)t.Type) { Value = t.Value };
            char c = operatorChar(token);
            if ((DigraphLibrary != null) && (c != '\0') && (Source.Peek() != -1) && DigraphLibrary.isDigraph(c, (char)Source.Peek()))
            {
                return new Token(eToken.Digraph) { Value = new string(new char[] { c, (char)Source.Read() }) };
            }
            return token;
        }

        /// <summary>
        /// Only one token can be put back; a second rollback before the next pop replaces the
        /// first.
        /// </summary>
        public void rollback(Token t)
        {
            has_rollback  = true;
            rollbackToken = t;
        }

        /// <summary>
        /// The character of a one-character token (an operator or an unknown character), else '\0'.
        /// </summary>
        private static char operatorChar(Token t)
        {
            switch (t.Type)
            {
                case eToken.Dot:          return '.';
                case eToken.Colon:        return ':';
                case eToken.Comma:        return ',';
                case eToken.Semi:         return ';';
                case eToken.BraceLeft:    return '(';
                case eToken.BraceRight:   return ')';
                case eToken.BracketLeft:  return '[';
                case eToken.BracketRight: return ']';
                case eToken.CurlyLeft:    return '{';
                case eToken.CurlyRight:   return '}';
                case eToken.AngleLeft:    return '<';
                case eToken.AngleRight:   return '>';
                case eToken.Unknown:      return t.Value[0];
                default:                  return '\0';
            }
        }
    }
}
