using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace Tormeno.UDDB
{
    public class IfcParser
    {
        /// <summary>
        /// Shared by all parsers; it turns collected string, attribute and blob bytes into text, so
        /// each byte is decoded as a single Windows-1251 character rather than as UTF-8.
        /// </summary>
        private static Encoding enc1251 = Encoding.GetEncoding(1251);

        /// <summary>
        /// State is a local of getToken: every call starts in Wait and returns as soon as a token
        /// is complete, so no state carries over between calls.
        /// </summary>
        private enum State
        {
            Wait,
            Digit,
            Token,
            String,
            Comment,
            BlockComment,
            Attr
        }

        /// <summary>
        /// Must be set before the first read. getToken uses Position and Length and moves Position
        /// back to re-read lookahead bytes, so the stream must support seeking.
        /// </summary>
        private Stream file;
        public System.IO.Stream Stream { get { return file; } set { file = value; } }
        /// <summary>
        /// Reused for identifier and number text; it is cleared each time a new token begins in
        /// Wait.
        /// </summary>
        StringBuilder buff;
        /// <summary>
        /// Scratch buffer of 32768 bytes shared by strings, attributes and blobs; its content holds
        /// only until the next token of one of those kinds is read.
        /// </summary>
        byte[] byte_array;

        /// <summary>
        /// Single-slot pushback, filled by rollback and emptied by the next getToken.
        /// </summary>
        IfcToken rollback_token;
        /// <summary>
        /// Maps exact identifier text to its replacement token; the lookup is case-sensitive, so
        /// 'True' stays an identifier.
        /// </summary>
        Dictionary<string, IfcToken> preproc_dict;

        /// <summary>
        /// Current 1-based line. It is raised on each '\n' the lexer consumes, including those
        /// inside strings and comments, but never on '\r'.
        /// </summary>
        int line;

        public IfcParser()
        {
            file = null;
            buff = new StringBuilder(8192);
            byte_array = new byte[32768];
            line = 1;
            rollback_token = null;
            preproc_dict = new Dictionary<string, IfcToken>();

            fill_preproc_table();
        }

        /// <summary>
        /// Booleans become numbers, so later code sees 'true' as Digit '1' and 'false' as Digit
        /// '0'.
        /// </summary>
        void fill_preproc_table()
        {
            preproc_dict["true"] = new IfcToken(IfcTokens.Digit, "1");
            preproc_dict["false"] = new IfcToken(IfcTokens.Digit, "0");
        }

        /// <summary>
        /// Only one token can be pending, and a second rollback before the next read throws. A
        /// caller that looks ahead may therefore push back at most one token.
        /// </summary>
        public void rollback(IfcToken tok)
        {
            if (rollback_token != null)
                throw new Exception("IfcReader::rollback() - Rollback token != null");
            rollback_token = tok;
        }

        public IfcToken getNextToken()
        {
            IfcToken t = getToken();
            t.Line = line;
            preprocess(ref t);
            return t;
        }

        /// <summary>
        /// Only identifier tokens are looked up. On a match, edit copies the replacement's kind and
        /// text into the same object and keeps its Line.
        /// </summary>
        private void preprocess(ref IfcToken tok)
        {
            if (!tok.check(IfcTokens.Token))
                return;

            IfcToken nt;
            if (preproc_dict.TryGetValue(tok.Text, out nt))
            {
                tok.edit(nt);
            }
        }

        /// <summary>
        /// Consumes bytes from the current position and returns as soon as one token is complete.
        /// If the loop runs out of bytes first, it returns EndOfFile.
        /// </summary>
        private IfcToken getToken()
        {
            // rollback
            if (rollback_token != null)
            {
                IfcToken t = rollback_token;
                rollback_token = null;
                return t;
            }

            // count indexes byte_array for strings and attributes and is reset when either one
            // begins.
            State state = State.Wait;
            int count = 0;

            while (file.Position != file.Length)
            {
                byte ch = (byte)file.ReadByte();
                switch (state)
                {
                    case State.Wait:
                        // common symbols
                        if (ch == ' ' || ch == '\t')
                        { }
                        else if (ch == '\n')
                        {
                            // Only '\n' advances the line counter. A lone '\r' below also ends a
                            // line, so a CRLF ending yields two NewLine tokens but one increment.
                            ++line;
                            return new IfcToken(IfcTokens.NewLine);
                        }
                        else if (ch == '\r')
                            return new IfcToken(IfcTokens.NewLine);
                        // symbol
                        else if (ch == '=')
                            return new IfcToken(IfcTokens.Equ);
                        else if (ch == ',')
                            return new IfcToken(IfcTokens.Comma);
                        else if (ch == '.')
                            return new IfcToken(IfcTokens.Dot);
                        else if (ch == ';')
                            return new IfcToken(IfcTokens.Semicolon);
                        else if (ch == ':')
                            return new IfcToken(IfcTokens.Colon);
                        else if (ch == '{')
                            return new IfcToken(IfcTokens.UpCurly);
                        else if (ch == '}')
                            return new IfcToken(IfcTokens.DownCurly);
                        else if (ch == '[')
                            return new IfcToken(IfcTokens.UpSqrBracket);
                        else if (ch == ']')
                            return new IfcToken(IfcTokens.DownSqrBracket);
                        else if (ch == '(')
                            return new IfcToken(IfcTokens.UpBracket);
                        else if (ch == ')')
                            return new IfcToken(IfcTokens.DownBracket);
                        // attribute
                        else if (ch == '#')
                        {
                            // '#' starts an attribute that runs to the end of the line; the '#'
                            // itself is not kept.
                            count = 0;
                            state = State.Attr;
                        }

                        // others
                        else
                        {
                            // Drops text left from the previous identifier or number.
                            buff.Length = 0;

                            // numbers starting with '+' or '-'
                            if (ch == '+' || ch == '-')
                            {
                                // Peeks one byte for a signed number and then steps back. At end
                                // of stream ReadByte returns -1, which the cast turns into 255, so
                                // that case is not a digit and there is no byte to step back over.
                                int peeked = file.ReadByte();
                                byte digit_tst = (byte)peeked;
                                if (peeked != -1)
                                    file.Position -= 1;
                                // With a digit next, the sign starts a number, so '-12' gives
                                // Digit '-12'. Otherwise the sign falls through and, not being a
                                // letter, becomes UnknownChar.
                                if (Char.IsDigit((char)digit_tst))
                                {
                                    buff.Append((char)ch);
                                    state = State.Digit;
                                    break;
                                }
                            }

                            if (Char.IsDigit((char)ch))
                            {
                                buff.Append((char)ch);
                                state = State.Digit;
                            }
                            else if (ch == '\"')
                            {
                                // The opening quote is not stored. Bytes up to the closing quote
                                // are collected raw, with no escape handling.
                                state = State.String;
                                count = 0;
                            }
                            else
                            {
                                if (ch == '/')
                                {
                                    // A '/' as the last byte cannot start a comment, so it is
                                    // reported as UnknownChar with no text.
                                    if (file.Position == file.Length)
                                        return new IfcToken(IfcTokens.UnknownChar);

                                    // The byte after '/' is read ahead. If it opens neither
                                    // comment form, it is stepped back so the next call lexes it,
                                    // and the '/' itself becomes UnknownChar.
                                    byte ch_tst = (byte)file.ReadByte();
                                    if (ch_tst == '/')
                                    {
                                        state = State.Comment;
                                        break;
                                    }
                                    else if (ch_tst == '*')
                                    {
                                        state = State.BlockComment;
                                        break;
                                    }
                                    else
                                        file.Position -= 1;
                                }

                                // Identifiers start with a letter, '_' or '$'. Any other byte
                                // becomes UnknownChar whose text comes from byte.ToString, so '@'
                                // gives '64'.
                                if ((ch >= 'a' && ch <= 'z') ||
                                    (ch >= 'A' && ch <= 'Z') ||
                                    (ch == '_') || (ch == '$'))
                                {
                                    buff.Append((char)ch);
                                    state = State.Token;
                                }
                                else
                                    return new IfcToken(IfcTokens.UnknownChar, ch.ToString());
                            }

                        }
                        break;

                    case State.Token:
                        if ((ch >= 'a' && ch <= 'z') ||
                            (ch >= 'A' && ch <= 'Z') ||
                            (ch == '_') || (ch == '$') ||
                            (ch >= '0' && ch <= '9'))
                        {
                            buff.Append((char)ch);
                        }
                        else
                        {
                            // The byte that ended the identifier is stepped back so the next call
                            // lexes it; for 'ab=' the call returns Token 'ab' and the next returns
                            // Equ.
                            file.Position -= 1;

                            return new IfcToken(IfcTokens.Token, buff.ToString());
                        }
                        break;
                    case State.Digit:
                        // Dots are accepted anywhere after the start, so '1.5' and '1.2.3' each
                        // become one Digit token; no numeric check is made here.
                        if ((ch >= '0' && ch <= '9') ||
                            (ch == '.'))
                        {
                            buff.Append((char)ch);
                        }
                        else
                        {
                            file.Position -= 1;
                            return new IfcToken(IfcTokens.Digit, buff.ToString());
                        }
                        break;

                    case State.String:
                        if (ch == '\"')
                        {
                            state = State.Wait;

                            // The closing quote is not kept; the collected bytes are decoded into
                            // the token text.
                            return new IfcToken(IfcTokens.String, enc1251.GetString(byte_array, 0, count));
                        }
                        if (ch == '\n')
                            ++line;
                        // Bytes past the 32768-byte capacity are dropped, so a string keeps only
                        // its first 32768 bytes.
                        if (count < byte_array.Length)
                            byte_array[count++] = ch;
                        break;

                    case State.Comment:
                        // A line comment ends at '\r' or '\n' and still returns NewLine, so it
                        // never hides a line end from the caller. If it ends at '\r', the
                        // following '\n' gives a second NewLine in Wait.
                        if (ch == '\n' || ch == '\r')
                        {
                            if (ch == '\n')
                                ++line;
                            state = State.Wait;
                            return new IfcToken(IfcTokens.NewLine);
                        }
                        break;

                    case State.BlockComment:
                        if (ch == '$')
                        {
                            // blob comment
                            int line_tmp = line;
                            count = 0;
                            while (file.Position < file.Length)
                            {
                                byte b = (byte)file.ReadByte();
                                if (b == '\n')
                                    ++line;

                                if (count < byte_array.Length)
                                    byte_array[count++] = b;
                                else
                                    throw new Exception("Найден недопустимо длинный коментарий типа '/*$', начало коментария в строке " + line_tmp);

                                if (count > 2
                                    && byte_array[count - 1] == '/'
                                    && byte_array[count - 2] == '*'
                                    && byte_array[count - 3] == '$')
                                {
                                    break; // цикл
                                }
                            }
                            count -= 3;
                            if (count < 0) count = 0;

                            state = State.Wait;
                            return new IfcToken(IfcTokens.Blob, enc1251.GetString(byte_array, 0, count));
                        }
                        else
                        // simple comment
                        {
                            byte old = ch;
                            if (ch == '\n')
                                ++line;
                            while (file.Position < file.Length)
                            {
                                byte b = (byte)file.ReadByte();
                                if (b == '\n')
                                    ++line;
                                else if (b == '/' && old == '*')
                                    break; // цикл
                                old = b;
                            }

                            // A plain block comment yields no token; breaking out of the switch
                            // resumes the outer loop in Wait.
                            state = State.Wait;
                            break;
                        }

                    case State.Attr:
                        // An attribute ends at '\r' or '\n', which is consumed without its own
                        // NewLine token; after '\r', the following '\n' comes back as NewLine.
                        if (ch == '\n' || ch == '\r')
                        {
                            if (ch == '\n')
                                ++line;
                            state = State.Wait;
                            return new IfcToken(IfcTokens.Attr, enc1251.GetString(byte_array, 0, count));
                        }

                        // As with strings, bytes past the buffer capacity are dropped.
                        if (count < byte_array.Length)
                            byte_array[count++] = ch;
                        break;

                }

            }

            // Reached whenever the stream runs out before a token is returned.
            return new IfcToken(IfcTokens.EndOfFile);
        }
    }
}
