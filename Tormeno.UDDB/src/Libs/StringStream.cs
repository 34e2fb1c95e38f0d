/*
 * Keeps text in one growable buffer with separate write and read positions. The push overloads
 * append formatted values and advance the write position. pop_token and the other pop_, try_ and
 * skip_ methods tokenise forward from the read position, stopping at the write position. A read
 * records how many characters it used in rollback_count, so rollback_pop can undo exactly the last
 * read. For deeper look-ahead, ReadPosition is saved and restored, as the test_token overloads do.
 * HumanMode, IndentChar, IndentLength and LF affect only the layout helpers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Tormeno.UDDB.Libs
{
    public class StringStream
    {
        /// <summary>
        /// Kinds returned by pop_token: Empty means only whitespace remained, Error means a quoted
        /// string had no closing quote, and Unknown is any single character that no other rule
        /// claims.
        /// </summary>
        public enum Token
        {
            Empty
            , Error
            , Unknown
            , Token
            , String
            , IntegerDigit
            , RealDigit
            , Comma
            , Dot
            , Colon
            , ArrayOpenBracket
            , ArrayCloseBracket
            , StructOpenBracket
            , StructCloseBracket
            , FuncOpenBracket
            , FuncCloseBracket
        }

        public const char PreprocessedStringPrefix = '@';
        /// <summary>
        /// Indexed by a nibble value 0..15 in push_hex to give an uppercase digit.
        /// </summary>
        public const string Hex = "0123456789ABCDEF";
        private const string TRUE = "true";
        private const string FALSE = "false";

        /// <summary>
        /// Set in the static constructor to the US-English format with '.' as decimal separator, so
        /// formatDouble output does not follow the thread culture.
        /// </summary>
        public static NumberFormatInfo NumberFormat;

        #region bool

        /// <summary>
        /// Exact, case-sensitive words that toBool maps to false.
        /// </summary>
        private const string Bool0 = "0";
        private const string BoolOff = "off";
        private const string BoolFalse = "false";

        #endregion

        public StringStream() : this(1024) { }
        /// <summary>
        /// cap only sizes the StringBuilder up front; it grows past that when needed.
        /// </summary>
        public StringStream(int cap)
        {
            buff = new StringBuilder(cap);
            clear();
            HumanMode = true;
            IndentChar = "    ";
            LF = "\n";
        }
        /// <summary>
        /// str is pushed at once, so all of it is readable from position 0.
        /// </summary>
        public StringStream(string str, iStringPreprocessor prc)
        {
            StringPreprocessor = prc;
            buff = new StringBuilder(str.Length + 1);
            clear();
            push(str);
            HumanMode = true;
            IndentChar = "    ";
            LF = "\n";
        }


        /// <summary>
        /// When null, the @"..." form is not recognised and '@' comes out as an Unknown token.
        /// </summary>
        public iStringPreprocessor StringPreprocessor { get; set; }

        public bool HumanMode { get; set; }
        public string IndentChar { get; set; }
        /// <summary>
        /// How many copies of IndentChar push_indent writes; starts at 0 and callers change it.
        /// </summary>
        public int IndentLength { get; set; }
        public string LF { get; set; }


        static StringStream()
        {
            NumberFormat = new CultureInfo("en-US", false).NumberFormat;
            NumberFormat.NumberDecimalSeparator = ".";
        }

        /// <summary>
        /// Resets both positions and empties the buffer; HumanMode and the other settings are kept.
        /// </summary>
        public void clear()
        {
            rd_inx = 0;
            rw_inx = 0;
            rollback_count = 0;
            buff.Length = 0;
        }
        /// <summary>
        /// Writes nothing when HumanMode is off, so compact output carries no layout.
        /// </summary>
        public void push_indent()
        {
            if (HumanMode)
            {
                for (int i = 0; i < IndentLength; i++)
                {
                    push(IndentChar);
                }
            }
        }

        public void push_LF()
        {
            if (HumanMode)
            {
                push(LF);
            }
        }

        /// <summary>
        /// Starts a new line at the current indentation: with IndentLength 2 and the default
        /// IndentChar it writes "\n" and eight spaces.
        /// </summary>
        public void LineFeed()
        {
            push_LF();
            push_indent();
        }

        /// <summary>
        /// Goes through ToString, so a null o throws.
        /// </summary>
        public void push(object o)
        {
            push(o.ToString());
        }
        public void push(bool b)
        {
            int tmp = buff.Length;
            buff.Append(b ? TRUE : FALSE);
            rw_inx += buff.Length - tmp;
        }
        public void push(string s)
        {
            // The write position advances by how much the buffer grew, not by s.Length, so a null
            // s adds nothing.
            int l = buff.Length;
            buff.Append(s);
            rw_inx += buff.Length - l;
        }
        public void push(char c)
        {
            buff.Append(c);
            rw_inx++;
        }
        /// <summary>
        /// The integer overloads measure growth this way because the digit count of the formatted
        /// number is not known beforehand.
        /// </summary>
        public void push(byte b)
        {
            int tmp = buff.Length;
            buff.Append(b);
            rw_inx += buff.Length - tmp;
        }
        public void push(sbyte b)
        {
            int tmp = buff.Length;
            buff.Append(b);
            rw_inx += buff.Length - tmp;
        }
        public void push(short b)
        {
            int tmp = buff.Length;
            buff.Append(b);
            rw_inx += buff.Length - tmp;
        }
        public void push(ushort b)
        {
            int tmp = buff.Length;
            buff.Append(b);
            rw_inx += buff.Length - tmp;
        }
        public void push(int b)
        {
            int tmp = buff.Length;
            buff.Append(b);
            rw_inx += buff.Length - tmp;
        }
        public void push(uint b)
        {
            int tmp = buff.Length;
            buff.Append(b);
            rw_inx += buff.Length - tmp;
        }
        public void push(long b)
        {
            int tmp = buff.Length;
            buff.Append(b);
            rw_inx += buff.Length - tmp;
        }
        public void push(ulong b)
        {
            int tmp = buff.Length;
            buff.Append(b);
            rw_inx += buff.Length - tmp;
        }

        public void push(double b, int precision)
        {
            push(formatDouble(b, precision));
        }
        public static string formatDouble(double b, int precision)
        {
            // Half a unit in the last kept decimal: for precision 2 it is 5 / 1000 = 0.005.
            var rounding_offset = 5 / Math.Pow(10, precision + 1);

            // Values below the offset print as "0", so no tiny remainder or sign is shown.
            if( Math.Abs(b) < rounding_offset )
            {
                return "0";
            }

            // Adding the offset away from zero and then cutting digits rounds half away from zero:
            // 1.236 becomes 1.241 and is cut to "1.24", while 1.234 becomes 1.239 and is cut to
            // "1.23".
            b += rounding_offset * Math.Sign(b);
            string res = b.ToString(NumberFormat);
            int point = res.IndexOf('.');
            if( point < 0 )
            {
                return res;
            }

            // s is the index just past the last kept decimal; a shorter string is returned as is,
            // so no trailing zeros are added.
            int s = point + precision + 1;
            if( s >= res.Length )
            {
                return res;
            }
            return res.Remove(s);
        }

        public void push_formating_char(char c)
        {
            if (HumanMode)
            {
                push(c);
            }
        }
        public void push_formating_string(string s)
        {
            if (HumanMode)
            {
                push(s);
            }
        }
        /// <summary>
        /// Always writes two uppercase digits, e.g. 10 gives "0A".
        /// </summary>
        public void push_hex(byte b)
        {
            buff.Append(Hex[b >> 4]);
            buff.Append(Hex[b & 0x0F]);
            rw_inx += 2;
        }
        /// <summary>
        /// Without fixed_length a zero high byte is dropped, yet output stays whole bytes: 0x0012
        /// gives "12", and with fixed_length it gives "0012".
        /// </summary>
        public void push_hex(ushort b, bool fixed_length = false)
        {
            byte b0 = (byte)(b >> 8);
            if( fixed_length || b0 != 0 )
            {
                push_hex(b0);
                
            }
            push_hex((byte)(b & 0xFF));
        }
        /// <summary>
        /// After a nonzero high half, the low half is forced to full width so inner zeros survive:
        /// 0x10005 gives "01" then "0005", i.e. "010005".
        /// </summary>
        public void push_hex(uint b, bool fixed_length = false)
        {
            ushort b0 = (ushort)(b >> 16);
            if (fixed_length || b0 != 0)
            {
                push_hex(b0, fixed_length);
                push_hex((ushort)(b & 0xFFFF), true);
            }
            else
            {
                push_hex((ushort)(b & 0xFFFF), fixed_length);
            }
        }
        public void push_hex(ulong b, bool fixed_length = false)
        {
            uint b0 = (uint)(b >> 32);
            if (fixed_length || b0 != 0)
            {
                push_hex(b0, fixed_length);
                push_hex((uint)(b & 0xFFFFFFFF), true);
            }
            else
            {
                push_hex((uint)(b & 0xFFFFFFFF), fixed_length);
            }
        }
        /// <summary>
        /// The signed overloads reinterpret the bits, so int -1 gives "FFFFFFFF".
        /// </summary>
        public void push_hex(sbyte b)
        {
            push_hex((byte)b);
        }
        public void push_hex(short b, bool fixed_length = false)
        {
            push_hex((ushort)b, fixed_length);
        }
        public void push_hex(int b, bool fixed_length = false)
        {
            push_hex((uint)b, fixed_length);
        }
        public void push_hex(long b, bool fixed_length = false)
        {
            push_hex((ulong)b, fixed_length);
        }

        /// <summary>
        /// Skips whitespace, reads one token from the read position and returns its kind, with its
        /// text in text (null on Empty). The checks run in order: identifiers, numbers (a leading
        /// '-' starts one), @"..." strings, quoted strings, single-quoted strings when enabled,
        /// one-character punctuation, and otherwise Unknown.
        /// </summary>
        public Token pop_token(out string text)
        {
            Token t0 = Token.Empty;
            text = null;

            char c;
            do
            {
                // At the end of the readable text rollback_count is zeroed, so a following
                // rollback_pop does not move.
                if (rd_inx >= rw_inx)
                {
                    rollback_count = 0;
                    return t0;
                }

                c = buff[rd_inx++];
            }
            while (Char.IsWhiteSpace(c));
            
            

            // A letter or underscore followed by letters, digits and underscores: "_a1.b" gives
            // Token "_a1" and leaves ".b".
            if (Char.IsLetter(c) || c == '_')
            {
                int start = rd_inx - 1;
                while (rd_inx < rw_inx)
                {
                    c = buff[rd_inx];
                    if (!Char.IsDigit(c) && !Char.IsLetter(c) && c != '_')
                    {
                        break;
                    }
                    rd_inx++;
                }
                text = buff.ToString(start, rd_inx - start);
                t0 = Token.Token;
                rollback_count = text.Length;
                return t0;
            }

            // Digits with at most one '.': "-12.5," gives RealDigit "-12.5" and leaves the comma,
            // and "1.2.3" gives RealDigit "1.2", then Dot.
            if (Char.IsDigit(c) || c == '-')
            {
                bool real_digit = c == '.';
                int start = rd_inx - 1;
                while (rd_inx < rw_inx)
                {
                    c = buff[rd_inx];
                    if (Char.IsDigit(c))
                    {
                        rd_inx++;
                        continue;
                    }

                    if (c != '.' || real_digit)
                    {
                        break;
                    }

                    real_digit = true;
                    rd_inx++;
                }

                // A trailing '.' with no digits after it is given back so it can be read as a Dot
                // token; "5." yields IntegerDigit "5" then Dot. The check looks at the last
                // character taken into the number.
                if (buff[rd_inx - 1] == '.')
                {
                    rd_inx--;
                    real_digit = false;
                }

                text = buff.ToString(start, rd_inx - start);
                t0 = real_digit ? Token.RealDigit : Token.IntegerDigit;
                rollback_count = text.Length;
                return t0;
            }

            // The body runs to the next '"' with no doubling rule, and the returned text is what
            // StringPreprocessor.process makes of it. An '@' not directly followed by a quote
            // falls through and ends as Unknown.
            if( c == '@' && StringPreprocessor != null )
            {
                if (rd_inx < rw_inx)
                {
                    if (buff[rd_inx] == '"')
                    {
                        rd_inx++;
                        int start = rd_inx;
                        while (rd_inx < rw_inx)
                        {
                            c = buff[rd_inx];
                            if (c != '\"')
                            {
                                rd_inx++;
                            }
                            else
                            {
                                text = buff.ToString(start, rd_inx - start);
                                t0 = Token.String;
                                rd_inx++;
                                break;
                            }
                        }

                        // With no closing quote the result is Error and the read position is at
                        // the end of the text.
                        if (t0 == Token.Empty)
                        {
                            t0 = Token.Error;
                        }
                        else
                        {
                            // Counts the raw body, the '@' and both quotes, measured before
                            // process replaces text, so rollback returns to the '@'.
                            rollback_count = text.Length + 3;
                            text = StringPreprocessor.process(text);
                        }
                        return t0;
                    }
                }
            }


            // A doubled quote ("") inside stands for one double quote; the string ends at the
            // first following '"' that is not doubled.
            if (c == '"')
            {
                // For example, the input "say ""hi""" yields the text say "hi".
                int start = rd_inx;
                while (rd_inx < rw_inx)
                {
                    c = buff[rd_inx];
                    if (c != '\"')
                    {
                        rd_inx++;
                    }
                    else if (rd_inx + 1 < rw_inx && buff[rd_inx + 1] == '\"')
                    {
                        rd_inx += 2;
                    }
                    else
                    {
                        text = buff.ToString(start, rd_inx - start).Replace("\"\"", "\"");
                        t0 = Token.String;
                        rd_inx++;
                        break;
                    }
                }

                if (t0 == Token.Empty)
                {
                    t0 = Token.Error;
                }
                else
                {
                    // The body as written plus the two quote characters, so rollback lands back on
                    // the opening quote.
                    rollback_count = rd_inx - start + 1;
                }
                return t0;
            }


                    // Single-quoted strings have no escape and run to the next apostrophe. This
                    // form is off by default, and an apostrophe then comes out as Unknown.
                    if ( c == '\'' && UseSingleQuotesString )
            {
                int start = rd_inx;
                while (rd_inx < rw_inx)
                {
                    c = buff[rd_inx];
                    if (c != '\'')
                    {
                        rd_inx++;
                    }
                    else
                    {
                        text = buff.ToString(start, rd_inx - start);
                        t0 = Token.String;
                        rd_inx++;
                        break;
                    }
                }

                if (t0 == Token.Empty)
                {
                    t0 = Token.Error;
                }
                else
                {
                    // Adds both apostrophes, so rollback lands on the opening one.
                    rollback_count = text.Length + 2;
                }
                return t0;
            }

            // Each punctuation token is one character, so rollback_count is 1.
            if (c == ',')
            {
                t0 = Token.Comma;
                rollback_count = 1;
                text = c.ToString();
                return t0;
            }
            if (c == '.')
            {
                t0 = Token.Dot;
                rollback_count = 1;
                text = c.ToString();
                return t0;
            }
            if (c == ':')
            {
                t0 = Token.Colon;
                rollback_count = 1;
                text = c.ToString();
                return t0;
            }

            if (c == '(')
            {
                t0 = Token.FuncOpenBracket;
                rollback_count = 1;
                text = c.ToString();
                return t0;
            }
            if (c == ')')
            {
                t0 = Token.FuncCloseBracket;
                rollback_count = 1;
                text = c.ToString();
                return t0;
            }
            if (c == '{')
            {
                t0 = Token.StructOpenBracket;
                rollback_count = 1;
                text = c.ToString();
                return t0;
            }
            if (c == '}')
            {
                t0 = Token.StructCloseBracket;
                rollback_count = 1;
                text = c.ToString();
                return t0;
            }
            if (c == '[')
            {
                t0 = Token.ArrayOpenBracket;
                rollback_count = 1;
                text = c.ToString();
                return t0;
            }
            if (c == ']')
            {
                t0 = Token.ArrayCloseBracket;
                rollback_count = 1;
                text = c.ToString();
                return t0;
            }

            {
                // rd_inx - 1 is the character just read.
                text = buff.ToString(rd_inx - 1, 1);
                t0 = Token.Unknown;
                rollback_count = 1;
                return t0;
            }

        }
        /// <summary>
        /// Takes the longest run of Base64 alphabet characters from the read position, without
        /// skipping leading whitespace and without decoding it. At the end of the text it returns
        /// String.Empty.
        /// </summary>
        public string pop_base64()
        {
            if (rd_inx >= rw_inx)
            {
                rollback_count = 0;
                return String.Empty;
            }

            StringBuilder sb = new StringBuilder(0x08000);

            int nchars = 0;

            while (rd_inx < rw_inx)
            {
                char c = buff[rd_inx];
                if ((c < 'A' || c > 'Z') && (c < 'a' || c > 'z') && !Char.IsDigit(c) && c != '+' && c != '/' && c != '=')
                {
                    break;
                }

                sb.Append(c);
                rd_inx++;
                nchars++;
            }

            // The rollback spans the whole run.
            rollback_count = nchars;
            return sb.ToString();
        }

        /// <summary>
        /// Takes an IntegerDigit token and parses it. Any other token is put back, and the method
        /// returns false with ret set to 0.
        /// </summary>
        public bool try_pop_int(out int ret)
        {
            Token t = pop_token(out string text);
            if (t == Token.IntegerDigit)
            {
                ret = int.Parse(text);
                return true;
            }

            ret = 0;
            rollback_pop();
            return false;
        }
        /// <summary>
        /// default_value is used only when parsing fails.
        /// </summary>
        public bool try_pop_int(out int ret, int default_value)
        {
            if (try_pop_int(out ret))
            {
                return true;
            }

            ret = default_value;
            return false;
        }
        /// <summary>
        /// A value such as "3fa" is read as IntegerDigit "3" followed by letters. The loop
        /// therefore appends the hex characters that directly follow and grows rollback_count with
        /// them, giving 0x3FA. A value that starts with a letter, such as "ff", arrives whole as a
        /// Token.
        /// </summary>
        public bool try_pop_hex(out ulong value)
        {
            value = 0;
            Token t = pop_token(out string s);
            if (t == Token.IntegerDigit || t == Token.Token)
            {
                while (t == Token.IntegerDigit && rd_inx < rw_inx && HexChar2Int(buff[rd_inx]) != -1)
                {
                    s += buff[rd_inx++];
                    rollback_count++;
                }
                return parseHex(s, out value);
            }

            rollback_pop();
            return false;
        }
        /// <summary>
        /// Reads Token (Dot Token)*: "a.b.c =" gives "a.b.c", and the token after the name is put
        /// back, leaving "=" unread. If an identifier is missing at the start or after a dot, the
        /// read position returns to where the call began and the method returns false.
        /// </summary>
        public bool try_pop_FullName(out string name)
        {
            int save_point = ReadPosition;
            string t0;
            name = String.Empty;

            while (true)
            {
                if (pop_token(out string t) != Token.Token)
                {
                    rollback_pop();
                    ReadPosition = save_point;
                    return false;
                }

                t0 = t;
                if (pop_token(out t) != Token.Dot)
                {
                    break;
                }

                name += t0 + ".";
            }

            rollback_pop();
            name += t0;
            return true;
        }

        /// <summary>
        /// Returns the character at the read position without using it or skipping whitespace; the
        /// caller must check Length first.
        /// </summary>
        public char peek()
        {
            return buff[rd_inx];
        }
        /// <summary>
        /// ' ' at the end stands for no character, with rollback_count 0.
        /// </summary>
        public char pop_char()
        {
            if (rd_inx >= rw_inx)
            {
                rollback_count = 0;
                return ' ';
            }

            char ret = buff[rd_inx++];
            rollback_count = 1;
            return ret;

        }
        /// <summary>
        /// Matches only the very next character, with no whitespace skipping; a mismatch uses
        /// nothing.
        /// </summary>
        public bool skip_char(char c)
        {
            if (rd_inx >= rw_inx)
            {
                rollback_count = 0;
                return false;
            }

            if (buff[rd_inx] == c)
            {
                rd_inx++;
                rollback_count = 1;
                return true;
            }

            return false;
        }
        /// <summary>
        /// Uses the token even on a mismatch; try_skip_token is the variant that puts it back.
        /// </summary>
        public bool skip_token(Token t)
        {
            Token t0 = pop_token(out var text);
            return t0 == t;
        }
        public bool try_skip_token(Token t)
        {
            Token t0 = pop_token(out var text);
            if (t0 == t)
            {
                return true;
            }
            
            rollback_pop();
            return false;
        }

        /// <summary>
        /// Looks ahead without moving: true when only whitespace, or nothing, remains; newline
        /// characters count as whitespace and are skipped by the scan.
        /// </summary>
        public bool isLineEnd()
        {
            int pos = rd_inx;
            while(pos < rw_inx)
            {
                char c = buff[pos];
                if (!Char.IsWhiteSpace(c))
                {
                    var uc = Char.GetUnicodeCategory(c);
                    return (uc == UnicodeCategory.LineSeparator) || (uc == UnicodeCategory.ParagraphSeparator); 
                }
                pos++;
            }

            return true;
        }

        /// <summary>
        /// Saves ReadPosition, pops, then restores it, so nothing is used whatever the result;
        /// returns false at the end of the text.
        /// </summary>
        public bool test_token(Token t1)
        {
            if (rd_inx >= rw_inx)
            {
                rollback_count = 0;
                return false;
            }

            int rollback_pos = ReadPosition;

            Token t10 = pop_token(out var text);

            ReadPosition = rollback_pos;
            return (t10 == t1);
        }
        public bool test_token(Token t1, Token t2)
        {
            if (rd_inx >= rw_inx)
            {
                rollback_count = 0;
                return false;
            }

            int rollback_pos = ReadPosition;

            // && stops popping at the first mismatch; the restore below still puts the position
            // back.
            bool ret = (pop_token(out var text) == t1) && (pop_token(out text) == t2);

            ReadPosition = rollback_pos;
            return ret;
        }

        public bool test_token(Token t1, Token t2, Token t3)
        {
            if (rd_inx >= rw_inx)
            {
                rollback_count = 0;
                return false;
            }

            int rollback_pos = ReadPosition;

            bool ret = (pop_token(out var text) == t1) && (pop_token(out text) == t2) && (pop_token(out text) == t3);

            ReadPosition = rollback_pos;
            return ret;
        }


        /// <summary>
        /// Skips any number of commas and returns the next value token (number, string or
        /// identifier) with its text. Anything else is put back and reported as Error with item
        /// null. "1,,x]" gives IntegerDigit 1, then Token x, then Error with "]" left unread.
        /// </summary>
        public Token try_parse_list(out string item)
        {
            while (true)
            {
                Token t = pop_token(out item);

                if ((t == Token.IntegerDigit) || (t == Token.RealDigit) || (t == Token.String) || (t == Token.Token))
                {
                    return t;
                }

                if (t == Token.Comma)
                {
                    continue;
                }

                item = null;
                rollback_pop();
                return Token.Error;
            }
        }
        /// <summary>
        /// Reads items until the terminator token, which it uses. An item that begins with an
        /// identifier and a colon goes to named_item_parser with that name; any other item goes to
        /// indexed_item_parser with its index. The callbacks must read the item's value from this
        /// stream, and commas between items are optional. "1, 2, x: 3)" with FuncCloseBracket makes
        /// indexed calls 0 and 1 and a named call "x", and returns 3.
        /// </summary>
        public int try_parse_keyvalue_list( Token terminator, Action<int, StringStream> indexed_item_parser, Action<string, StringStream> named_item_parser )
        {
            int inx = 0;
            bool any_named_item_parses = false;

            while (true)
            {
                if (try_skip_token(terminator))
                {
                    break;
                }

                // The save point matters because a lone identifier with no colon is itself an
                // indexed value and must be read again by the indexed parser.
                int save_point = ReadPosition;
                if( pop_token(out var text) == Token.Token && try_skip_token( Token.Colon ) )
                {
                    any_named_item_parses = true;
                    named_item_parser(text, this);
                }
                else
                {
                    ReadPosition = save_point;

                    // Indexed items may come before named ones but not after; once a named item
                    // has been seen, an indexed one throws.
                    if (any_named_item_parses)
                    {
                        throw new Exception("Ошибка при разборе списка: 'Смешивание именованных и индексных параметров'");
                    }

                    indexed_item_parser(inx, this);
                }

                // inx also counts named items, so an indexed item's index is its position in the
                // whole list.
                inx++;
                try_skip_token(Token.Comma);


            }

            return inx;
        }


        /// <summary>
        /// Undoes only the most recent read; the count is zeroed, so a second call in a row does
        /// nothing.
        /// </summary>
        public void rollback_pop()
        {
            rd_inx -= rollback_count;
            rollback_count = 0;
        }

        /// <summary>
        /// Gives the last written character, not the last one read.
        /// </summary>
        public bool tryGetLastChar(out char ret)
        {
            ret = '\0';
            if (WritePosition == 0)
            {
                return false;
            }
            ret = this[WritePosition - 1];
            return true;
        }

        public int Capacity => buff.Capacity;
        /// <summary>
        /// Number of unread characters between the read and write positions.
        /// </summary>
        public int Length => rw_inx - rd_inx;
        /// <summary>
        /// The setters let callers save and restore positions and do not check the range.
        /// </summary>
        public int ReadPosition { get => rd_inx;          set => rd_inx = value; }
        public int WritePosition { get => rw_inx;         set => rw_inx = value; }

        /// <summary>
        /// Raw buffer access that ignores both positions.
        /// </summary>
        public char this[int inx] { get => buff[inx]; set => buff[inx] = value; }
        public override string ToString()
        {
            return buff.ToString();
        }
        public bool UseSingleQuotesString { get; set; } = false;

        private StringBuilder buff;
        /// <summary>
        /// End of the written text; reads stop here.
        /// </summary>
        private int rw_inx;
        private int rd_inx;
        /// <summary>
        /// Characters used by the last read, which rollback_pop subtracts from rd_inx.
        /// </summary>
        private int rollback_count;

        /// <summary>
        /// null and the exact words "0", "off" and "false" give false; any other string, including
        /// "False", gives true.
        /// </summary>
        public static bool toBool(string v)
        {
            if (v == null)
            {
                return false;
            }

            if (v == Bool0)
            {
                return false;
            }

            if (v == BoolOff)
            {
                return false;
            }

            if (v == BoolFalse)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Accepts either case, so 'b' and 'B' both give 11; any other character gives -1.
        /// </summary>
        public static int HexChar2Int(char c)
        {
            if (c >= '0' && c <= '9')
            {
                return c - '0';
            }

            if (c >= 'A' && c <= 'F')
            {
                return (c - 'A') + 10;
            }

            if (c >= 'a' && c <= 'f')
            {
                return (c - 'a') + 10;
            }

            return -1;
        }
        public static bool isBracket(Token t)
        {
            return isOpenBracket(t) || isCloseBracket(t);
        }
        public static bool isOpenBracket(Token t)
        {
            return t == Token.ArrayOpenBracket || t == Token.FuncOpenBracket || t == Token.StructOpenBracket;
        }
        public static bool isCloseBracket(Token t)
        {
            return t == Token.ArrayCloseBracket || t == Token.FuncCloseBracket || t == Token.StructCloseBracket;
        }
        /// <summary>
        /// Only same-kind pairs match, and the open token must come first.
        /// </summary>
        public static bool isMatchBracket(Token open, Token close)
        {
            return (open == Token.FuncOpenBracket && close == Token.FuncCloseBracket)
                || (open == Token.ArrayOpenBracket && close == Token.ArrayCloseBracket)
                || (open == Token.StructOpenBracket && close == Token.StructCloseBracket);
        }
        /// <summary>
        /// Adds four bits per digit: "1F" gives 1, then (1 &lt;&lt; 4) | 15 = 31. Returns false at
        /// the first character that is not hex.
        /// </summary>
        public static bool parseHex(string s, out ulong value)
        {
            value = 0;
            for (int i = 0; i < s.Length; i++)
            {
                int c = HexChar2Int(s[i]);
                if (c == -1)
                {
                    return false;
                }

                value = (value << 4) | (uint)c;
            }

            return true;
        }

        /// <summary>
        /// By default it returns the text from the read position to the end of the written text
        /// without moving the read position. It returns String.Empty when length is not positive or
        /// start is at or past the write end.
        /// </summary>
        public string getSubString(int start = -1, int length = -1)
        {
            if (start < 0)
            {
                start = rd_inx;
            }
            if (length < 0)
            {
                length = rw_inx - start;
            }

            if ((length <= 0) || (start >= rw_inx))
            {
                return String.Empty;
            }

            return buff.ToString(start, length);
        }
    }
}
