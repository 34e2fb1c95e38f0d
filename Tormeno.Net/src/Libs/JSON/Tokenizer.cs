/*
 * Splits text read from Source into tokens, one per call, with one token of pushback. popToken
 * returns a rolled-back token if there is one; otherwise parse reads characters. popChar skips
 * spaces, tabs and DEL and turns CR, CRLF and vertical tab into '\n'. Comments and strings are
 * read raw, so their whitespace is kept. Text for comments, strings, atoms and numbers is gathered
 * in one fixed buffer that parse resets for each token, and the Use* switches decide whether line
 * ends and comments become tokens and whether string escapes are decoded.
 */
using System;
using System.IO;

namespace Tormeno.Net.Libs.JSON
{
    public class Tokenizer : iTokenReader
    {

        /// <summary>
        /// By default EOL and comment tokens are emitted and escapes are decoded; Source must be
        /// set before the first popToken.
        /// </summary>
        public Tokenizer()
        {
            UseCommentToken = true;
            UseEndOfLineToken = true;
            UseStringEscape = true;
            TabWidth = 4;
            reset();
        }

        public bool UseEndOfLineToken { get; set; }
        public bool UseCommentToken { get; set; }
        public bool UseStringEscape { get; set; }
        public int  TabWidth { get; set; }

        public TextReader Source { get; set; }

        /// <summary>
        /// Clears only the pushback and the text length; Source and the switches are untouched.
        /// </summary>
        public void reset()
        {
            has_rollback      = false;
            token_text_length = 0;
        }

        public Token popToken()
        {
            if (has_rollback)
            {
                has_rollback = false;
                return rollbackToken;
            }
            return parse();
        }

        /// <summary>
        /// There is a single slot, so a second rollback before popToken replaces the first token.
        /// </summary>
        public void rollback(Token t)
        {
            has_rollback  = true;
            rollbackToken = t;
        }
        
        private Token parse()
        {
            // Every token starts with empty text; the buffer is shared, so each token's Value is
            // copied out with new string.
            token_text_length = 0;
            int raw;
            while ((raw = popChar()) != EOF)
            {
                char c = (char)raw;
                if (c == '\n')
                {
                    if (UseEndOfLineToken)
                    {
                        // With UseEndOfLineToken off, line ends are skipped like spaces.
                        return makeToken(eToken.EOL); 
                    }
                    continue;
                }

                // text
                if ((c == '/') && (previewChar() == '/'))
                {
                    popRawChar(); // '/'
                    // A line comment stops before its line end, so that '\n' comes back here on
                    // the next call as its own EOL.
                    skipLineComment();
                    if (UseCommentToken)
                    {
                        return makeToken(eToken.LineComment, new string(token_text, 0, token_text_length));
                    }
                    continue;
                }
                if ((c == '/') && (previewChar() == '*'))
                {
                    popRawChar(); // '*'
                    skipBlockComment();
                    if (UseCommentToken)
                    {
                        return makeToken(eToken.BlockComment, new string(token_text, 0, token_text_length));
                    }
                    continue;
                }

                // string
                if (c == '"')
                {
                    // The opening quote is already consumed and the closing quote is dropped, so
                    // Value holds only the contents; without a closing quote the string runs to
                    // EOF.
                    skipString();
                    return makeToken(eToken.String, new string(token_text, 0, token_text_length));
                }

                // atom
                if (char.IsLetter(c) || (c == '_'))
                {
                    // Any Unicode letter or an underscore starts an atom, and skipAtom then adds
                    // letters, digits and underscores.
                    appendToTokenText(c);
                    skipAtom();
                    return makeToken(eToken.Atom, new string(token_text, 0, token_text_length));
                }

                // number
                if (char.IsDigit(c))
                {
                    // The first digit is tested with char.IsDigit, which accepts any Unicode
                    // decimal digit, while skipNumber continues with the ASCII-only isDigit.
                    appendToTokenText(c);
                    return skipNumber(false);
                }
                // A sign starts a number only when a digit or a dot follows, so -5 and -.5 lex as
                // numbers and a lone - becomes Unknown.
                if ((c == '-') && (char.IsDigit((char)previewChar()) || (previewChar() == '.')))
                {
                    appendToTokenText(c);
                    return skipNumber(false);
                }
                if ((c == '+') && (char.IsDigit((char)previewChar()) || (previewChar() == '.')))
                {
                    appendToTokenText(c);
                    return skipNumber(false);
                }
                // number starting with dot
                if ((c == '.') && char.IsDigit((char)previewChar()))
                {
                    appendToTokenText(c);
                    // Passing true marks the dot as already seen, so .5 is Real and a second dot
                    // ends the token.
                    return skipNumber(true);
                }

                // operators
                if (c == '.')
                {
                    // A dot not followed by a digit is punctuation, such as the dot in a.b.
                    return makeToken(eToken.Dot);
                }
                if (c == ',')
                {
                    return makeToken(eToken.Comma);
                }
                if (c == ':')
                {
                    return makeToken(eToken.Colon);
                }
                if (c == ';')
                {
                    return makeToken(eToken.Semi);
                }
                if (c == '(')
                {
                    return makeToken(eToken.BraceLeft);
                }
                if (c == ')')
                {
                    return makeToken(eToken.BraceRight);
                }
                if (c == '{')
                {
                    return makeToken(eToken.CurlyLeft);
                }
                if (c == '}')
                {
                    return makeToken(eToken.CurlyRight);
                }
                if (c == '[')
                {
                    return makeToken(eToken.BracketLeft);
                }
                if (c == ']')
                {
                    return makeToken(eToken.BracketRight);
                }
                if (c == '<')
                {
                    return makeToken(eToken.AngleLeft);
                }
                if (c == '>')
                {
                    return makeToken(eToken.AngleRight);
                }
                // unknown
                return makeToken(eToken.Unknown, new string(c, 1));
            }

            // Reached only once Source is exhausted, so further calls keep returning EOF tokens.
            return makeToken(eToken.EOF);
        }
        
        private int popChar()
        {
            int raw;
            do
            {
                // Spaces, DEL and tabs before a token are dropped here; other whitespace, such as
                // form feed, reaches parse and becomes Unknown.
                raw = Source.Read();
            } while (raw == ' ' || raw == '\x7f' || raw == '\t');


            // A CRLF pair is read as one '\n', so it yields one EOL token, not two.
            if ((raw == '\r') && (Source.Peek() == '\n'))
            {
                // skip '\n' of a CRLF pair
                Source.Read();
                return (int)'\n';
            }

            if (isEOL((char)raw))
            {
                raw = (int)'\n';
            }
            return raw;
        }
        private int popRawChar()
        {
            return Source.Read();
        }
        private int previewChar()
        {
            return Source.Peek();
        }

        private void skipLineComment()
        {
            while (true)
            {
                // Characters are read raw, so spaces and tabs inside the comment are kept in its
                // text.
                int raw = Source.Peek();
                if ((raw == EOF) || isEOL((char)raw))
                {
                    break;
                }

                appendToTokenText((char)raw);
                Source.Read();
            }
        }
        private void skipBlockComment()
        {
            int raw;
            while ((raw = popRawChar()) != EOF)
            {
                // check for '*'
                if (raw == (int)'*')
                {
                    // A '*' not followed by '/' is ordinary comment text and falls through to be
                    // appended.
                    if (previewChar() == (int)'/')
                    {
                        popRawChar();
                        break;
                    }
                }
                appendToTokenText((char)raw);
            }
        }
        private void skipString()
        {
            int raw;
            if (UseStringEscape)
            {
                while ((raw = popRawChar()) != EOF)
                {
                    // After a backslash, popEscapedChar consumes the next character, so an escaped
                    // quote is stored and does not end the string.
                    if (raw == '\\')
                    {
                        appendToTokenText(popEscapedChar());
                        continue;
                    }
                    else if (raw == '"')
                    {
                        break;
                    }
                    appendToTokenText((char)raw);
                }
            }
            else
            {
                // Without escape decoding, backslashes are kept as typed and the first quote
                // always ends the string.
                while ((raw = popRawChar()) != EOF)
                {
                    if (raw == '"')
                    {
                        break;
                    }
                    appendToTokenText((char)raw);
                }
            }
        }
        /// <summary>
        /// Reads the character after a backslash. The standard JSON letters map to control
        /// characters, and any other character, such as '/', stands for itself.
        /// </summary>
        private char popEscapedChar()
        {
            int value = popRawChar();
            if (value == '\\') { return '\\'; }
            if (value == '"') { return '"'; }
            if (value == 'b') { return '\b'; }
            if (value == 'f') { return '\f'; }
            if (value == 'n') { return '\n'; }
            if (value == 'r') { return '\r'; }
            if (value == 't') { return '\t'; }

            if (value == 'u')
            {
                int res = 0;
                for (int i = 0; i < 4; i++)
                {
                    value = popRawChar();
                    int digit = TokenizerHelper.decodeHexChar((char)value);
                    // decodeHexChar returns -1 for a non-hex character, which equals EOF here.
                    if (digit == EOF)
                    {
                        return (char)res;
                    }
                    res = ((res << 4) | digit);
                }
                return (char)res;
            }
            return (char)value;

        }
        private void skipAtom()
        {
            int raw;
            while ((raw = previewChar()) != EOF)
            {
                // Peeks before consuming, so the first non-atom character stays for the next
                // token.
                if ((raw != '_') && !char.IsLetterOrDigit((char)raw))
                {
                    break;
                }
                appendToTokenText((char)raw);
                popRawChar();
            }
        }
        /// <summary>
        /// Scans the rest of a number by peeking. One dot makes it Real, one x switches to hex
        /// digits, one e is allowed only after a dot, and one sign is allowed only once an e has
        /// been seen. For example, 1.5e-3 is Real, 0x1F is Integer, 12e3 stops at e and gives
        /// Integer 12 then atom e3, and 1-2 gives 1 then -2.
        /// </summary>
        private Token skipNumber(bool dot)
        {
            bool has_x = false;
            bool has_e = false;
            bool has_sign = false;

            int raw;
            while ((raw = previewChar()) != EOF)
            {
                if (raw == '.')
                {
                    if (dot)
                    {
                        break;
                    }
                    dot = true;
                }
                else if ((raw == 'x') || (raw == 'X'))
                {
                    if (has_x)
                    {
                        break;
                    }
                    has_x = true;
                }
                else if (!has_x && ((raw == 'e') || (raw == 'E')))
                {
                    // Reached only outside hex mode; in hex mode e and E fall through to the
                    // hex-digit test.
                    if (has_e)
                    {
                        break;
                    }
                    has_e = true;
                    // only floats
                    if (!dot)
                    {
                        break;
                    }
                }
                else if (isDigit((char)raw))
                { }
                else if (has_x && isHexDigit((char)raw))
                { }
                else if ((raw == '-') || (raw == '+'))
                {
                    if (has_sign)
                    {
                        break;
                    }
                    has_sign = true;
                    // valid only after 'E'
                    if (!has_e)
                    {
                        break;
                    }
                }
                else
                {
                    break;
                }

                appendToTokenText((char)raw);
                popRawChar();
            }

            return makeToken(dot ? eToken.Real : eToken.Integer, new string(token_text, 0, token_text_length));
        }
        private void appendToTokenText(char c)
        {
            // Characters beyond the 0x4000-char buffer are not stored, so overlong text is cut at
            // that length.
            if (token_text_length < token_text.Length)
            {
                token_text[token_text_length++] = c;
            }
        }


        private Token makeToken(eToken t)
        {
            return new Token(t);
        }
        private Token makeToken(eToken t , string val)
        {
            return new Token(t) { Value = val };
        }

        public static bool isEOL(char c)
        {
            return (c == '\r') || (c == '\n')  || (c == (char)0x0B/*Vertical Tab*/);
        }
        public static bool isDigit (char c)
        {
            return (c >= '0') && (c <= '9');
        }
        public static bool isHexDigit(char c)
        {
            return ((c >= '0') && (c <= '9'))|| ((c >= 'a') && (c <= 'f')) || ((c >= 'A') && (c <= 'F'));
        }
        
        private const int EOF = -1;
        private const char cNewLineChar = '\n';

        /// <summary>
        /// Scratch text for the token being built, reused by every token.
        /// </summary>
        private char[] token_text = new char[0x4000];
        private int token_text_length;
        /// <summary>
        /// Pushback slot that popToken reads when has_rollback is set.
        /// </summary>
        private Token rollbackToken;
        private bool has_rollback;

    }

}
