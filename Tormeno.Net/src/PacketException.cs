/*
 * Exception that carries a message and an optional inner exception.
 */
namespace Tormeno.Net {
    using System;

    public class PacketException : Exception  {
        public PacketException(string text, Exception inner = null) : base(text, inner) { }
    }
}
