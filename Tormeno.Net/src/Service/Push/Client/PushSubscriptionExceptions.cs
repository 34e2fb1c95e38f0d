/*
 * Exception types a push subscription passes to its Listener. A common base carries the message
 * and any inner exception. The subclasses cover payload parse failures, a non-"rcOk" result from
 * subscribe, and network failures of the subscribe call.
 */
using System;
using Tormeno.Net.Desc;
using Tormeno.Net.Libs;

namespace Tormeno.Net.Service.Push.Client
{
    public class SubscriptionException : Exception
    {
        public SubscriptionException(string msg, Exception inner = null) : base(msg, inner){ }
    }

    public class PacketParseException : SubscriptionException
    {
        /// <summary>
        /// The message includes the message id, the subscription's text form and the inner
        /// exception.
        /// </summary>
        public PacketParseException(iClientSubscription s, int mid, Exception ex) 
            : base(string.Format("Исключение при разборе пакета mid:{0} для ({1}) - {2}", mid, s.ToString(), ex), ex)
        { }
    }

    public class SubscribeException : SubscriptionException
    {
        Instance ResulCode { get; set; }
        /// <summary>
        /// Keeps the result instance the publisher returned.
        /// </summary>
        public SubscribeException(Instance rc) : base(string.Format("Метод subscribe вернул код ошибки - {0}", rc))
        { ResulCode = rc; }
    }

    public class LinkException : SubscriptionException
    {
        ResultCode ResulCode { get; set; }
        /// <summary>
        /// Keeps the transport result code of the failed call.
        /// </summary>
        public LinkException(ResultCode rc) : base(string.Format("Ошибка при работе сети, код - {0}", rc))
        {ResulCode = rc;}
    }
}
