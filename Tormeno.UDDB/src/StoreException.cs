using System;

namespace Tormeno.UDDB
{
    /// <summary>
    /// Отладочный прокси. Тут мало полезного.
    /// </summary>
    public class StoreException : System.Exception
    {
        /// <summary>
        /// Wraps a message and an optional inner exception.
        /// </summary>
        public StoreException(string msg, Exception src = null) : base(msg, src) { }
    }
}
