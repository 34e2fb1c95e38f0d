/*
 * Writes JSON text straight to a TextWriter as each call arrives, without buffering values. Every
 * value or container first goes through writeField, which emits any pending comma and, outside
 * arrays, the quoted or bare field name with a colon. need_comma then records whether the next
 * sibling needs a separator. A ulong shift register records whether each open container is an
 * object or an array, and Pretty adds newlines and tab indentation to object members only.
 */
using System.Globalization;
using System.Linq;
using System.Text;
using System.IO;

namespace Tormeno.Net.Libs.JSON
{
    public class JsonWriter : iJsonWriter
    {
        public JsonWriter(TextWriter dest)
        {
            Stream = dest;
            need_comma = false;
            indentation = 0;
            QuottedFieldName = true;
        }

        public bool Pretty { get; set; }
        public bool QuottedFieldName { get; set; }
        public TextWriter Stream { get; set; }

        /// <summary>
        /// Writes only the brace and leaves need_comma and stack as they are. Members directly
        /// inside therefore still get names, because stack bit 0 means object.
        /// </summary>
        public void open()
        {
            Stream.Write('{');
        }
        public void close()
        {
            Stream.Write('}');
        }
        public void pushInteger (string name, long v)
        {
            writeField(name);
            // Integers are written with the TextWriter's format provider; reals use the invariant
            // culture so the decimal separator is always a dot.
            Stream.Write(v);
        }
        public void pushReal (string name,  double v)
        {
            writeField(name);
            Stream.Write(v.ToString(CultureInfo.InvariantCulture));
        }
        public void pushString(string name, string v)
        {
            writeField(name);
            Stream.Write(cQuote);
            Stream.Write(encodeString(v));
            Stream.Write(cQuote);
        }
        public void pushBool (string name,  bool v)
        {
            writeField(name);
            Stream.Write(v ? "true" : "false");
        }
        public void pushNull(string name)
        {
            writeField(name);
            Stream.Write("null");
        }
        public void openObject(string name)
        {
            writeField(name);
            if (Pretty) { indent(cObjectBrace); } else { Stream.Write(cObjectBrace); }
            // Resetting need_comma after writeField keeps the first member from getting a leading
            // comma.
            need_comma = false;
            stack = (stack << 1) | stackObjectFlag; // push 'is object' flag onto `stack`
        }
        public void closeObject()
        {
            if (Pretty) { unindent(cCloseObjectBrace); } else { Stream.Write(cCloseObjectBrace); }
            // need_comma is set to true, so the closed container counts as a value and the next
            // sibling gets a comma.
            need_comma = true;
            stack = stack >> 1; // pop object flag from 'stack'
        }

        public void openArray(string name)
        {
            writeField(name);
            // Arrays get no indentation even when Pretty is set, so their elements stay on the
            // current line.
            Stream.Write('[');
            need_comma = false;
            stack = (stack << 1) | stackArrayFlag; // push 'is array' flag onto `stack`
        }
        public void closeArray()
        {
            Stream.Write(']');
            need_comma = true;
            stack = stack >> 1; // pop array flag from `stack`
        }
        /// <summary>
        /// Closes whichever container is innermost, going by the lowest stack bit.
        /// </summary>
        public void closeAuto()
        {
            if (IsParentArray)
            {
                closeArray();
                return;
            }
            closeObject();
        }
        public bool IsParentArray
        {
            // Only the innermost container's flag is read. Bits shift out past 64 nested levels,
            // and an empty stack reads as an object.
            get { return (stack & stackArrayFlag) != 0; }
        }

        private void writeField(string name)
        {
            if (need_comma)
            {
                need_comma = false;
                Stream.Write(cComma);
            }
            // Inside an array the name is ignored, so pushInteger("x", 1) writes just 1.
            bool in_array = IsParentArray;
            if ((name != null) && !in_array)
            {
                if (Pretty && !in_array)
                {
                    newLine();
                }
                if (QuottedFieldName)
                {
                    Stream.Write(cQuote);
                }
                Stream.Write(name);
                if (QuottedFieldName)
                {
                    Stream.Write(cQuote);
                }
                Stream.Write(cColon);
            }
            // This is set even when no name was written, so every value makes the next one need a
            // comma.
            need_comma = true;
        }


        /// <summary>
        /// Returns str itself when nothing needs escaping and allocates a StringBuilder only at the
        /// first escaped character; str must be non-null. For example, a"b becomes a\"b.
        /// </summary>
        public static string encodeString(string str)
        {
            StringBuilder dst = null;
            for (int i = 0, e = str.Length; i < e; i++)
            {
                char c = str[i];
                if (c == '"')
                {
                    addEncodedChar(str, i, "\"", ref dst);
                }
                else if (c == '\\')
                {
                    addEncodedChar(str, i, "\\", ref dst);
                }
                else if (c == '\b')
                {
                    addEncodedChar(str, i, "b", ref dst);
                }
                else if (c == '\n')
                {
                    addEncodedChar(str, i, "n", ref dst);
                }
                else if (c == '\f')
                {
                    addEncodedChar(str, i, "f", ref dst);
                }
                else if (c == '\r')
                {
                    addEncodedChar(str, i, "r", ref dst);
                }
                else if (c == '\t')
                {
                    addEncodedChar(str, i, "t", ref dst);
                }
                else if (c < ' ')
                {
                    addEncodedChar(str, i, encodeChar(c), ref dst);
                }
                else if (dst != null)
                {
                    dst.Append(c);
                }
            }
            if (dst != null)
            {
                return dst.ToString();
            }
            return str;
        }
        /// <summary>
        /// On first use this copies the prefix str[0..index), so plain characters skipped while dst
        /// was null are not lost.
        /// </summary>
        private static void addEncodedChar(string str, int index, string replacer, ref StringBuilder dst)
        {
            if (dst == null)
            {
                dst = new StringBuilder(str.Length + 16);
                dst.Append(str.Substring(0, index));
            }
            dst.Append('\\');
            dst.Append(replacer);
        }
        private static string hex = "0123456789ABCDEF";
        /// <summary>
        /// Fills hex digits from the right into a zero-padded buffer: 0x1F gives F and then 1,
        /// producing u001F, and 0 leaves u0000.
        /// </summary>
        private static string encodeChar(char c)
        {
            char[] t = { 'u', '0', '0', '0', '0'};

            int i = 4;
            while (c > 0)
            {
                t[i] = hex[c & 15];
                c >>= 4;
                i--;
            }
            return new string(t);
        }

        private void indent(char c)
        {
            Stream.Write(c);
            indentation++;
        }
        /// <summary>
        /// Decrements before the newline so the closing brace sits at the parent's depth;
        /// indentation never drops below zero.
        /// </summary>
        private void unindent(char c)
        {
            if (indentation > 0)
            {
                indentation--;
            }
            newLine();
            Stream.Write(c);
        }
        private void newLine()
        {
            // Uses the TextWriter's own NewLine, then writes one tab per open pretty object.
            Stream.WriteLine();
            for (int i = 0; i < indentation; i++)
            {
                Stream.Write('\t');
            }
        }

        private bool need_comma;
        private int indentation;
        private ulong stack;

        private const char cObjectBrace = '{';
        private const char cCloseObjectBrace = '}';
        private const char cQuote = '"';
        private const char cColon = ':';
        private const char cComma = ',';

        private const ulong stackObjectFlag = 0;
        private const ulong stackArrayFlag  = 1;

    }

}
