/*
 * Turns a push-style iJsonReader into a pull stream of tokens. peek and pop call
 * Reader.read(this), and the reader reports what it reads through this object's iJsonWriter
 * methods. Each of those methods overwrites the single current token ctok. The cached flag marks a
 * token that has been peeked but not yet popped, which gives one token of lookahead.
 */
namespace Tormeno.Net.Libs.JSON
{
    public class JsonStream : iJsonWriter
    {
        public struct Token
        {
            public eToken Type;
            public string Name;
            public string Value;
        }

        public enum eToken
        {
            EOF,
            Null,
            Integer,
            Real,
            Bool,
            String,
            Array,
            Object,
            ArrayComplete,
            ObjectComplete
        }

        /// <summary>
        /// Only the last push made during a read call is kept here.
        /// </summary>
        private Token ctok;
        private bool  cached;

        public JsonStream(iJsonReader src)
        {
            Reader = src;
            cached = false;
        }
        public iJsonReader Reader { get; set; }
        public Token peek()
        {
            if (cached)
            {
                return ctok;
            }

            // When read returns false, an EOF token is returned and nothing is cached, so the next
            // call asks the reader again.
            if (Reader.read(this))
            {
                cached = true;
                return ctok;
            }

            return new Token() { Type = eToken.EOF };
        }
        public Token pop()
        {
            if (cached)
            {
                cached = false;
                return ctok;
            }

            if (!Reader.read(this))
            {
                return new Token() { Type = eToken.EOF };
            }
            return ctok;
        }

        /// <summary>
        /// Numbers and bools are stored as ToString text in the current culture, so a Bool holds
        /// True or False rather than JSON literals.
        /// </summary>
        void iJsonWriter.pushInteger(string name, long v)
        {
            ctok = new Token() { Type = eToken.Integer, Name = name, Value = v.ToString()};
        }
        void iJsonWriter.pushReal(string name, double v)
        {
            ctok = new Token() { Type = eToken.Real, Name = name, Value = v.ToString() };
        }
        void iJsonWriter.pushString(string name, string v)
        {
            ctok = new Token() { Type = eToken.String, Name = name, Value = v };
        }
        void iJsonWriter.pushBool(string name, bool v)
        {
            ctok = new Token() { Type = eToken.Bool, Name = name, Value = v.ToString() };
        }
        void iJsonWriter.pushNull(string name)
        {
            ctok = new Token() { Type = eToken.Null, Name = name };
        }
        void iJsonWriter.openObject(string name)
        {
            ctok = new Token() { Type = eToken.Object, Name = name };
        }
        void iJsonWriter.closeObject()
        {
            // Close tokens carry no Name.
            ctok = new Token() { Type = eToken.ObjectComplete };
        }
        void iJsonWriter.openArray(string name)
        {
            ctok = new Token() { Type = eToken.Array, Name = name };
        }
        void iJsonWriter.closeArray()
        {
            ctok = new Token() { Type = eToken.ArrayComplete };
        }
    }

}
