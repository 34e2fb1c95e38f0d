/*
 * Adapts the four-callback reply interface to two optional delegates: a reply passes only the
 * returned instance to OnReply, while a failure or a timeout both reach OnFail as a result code.
 */
using Tormeno.Net.Desc;
using Tormeno.Net.FrontEnd;
using System;

namespace Tormeno.Net.Service.Push.Client {
    public class ReplyReceiver<T> : iReplyReceiver<T> {
        public ReplyReceiver(Action<Instance> on_reply = null, Action<ResultCode> on_fail = null) {
            OnReply = on_reply;
            OnFail = on_fail;
        }
        public Action<Instance> OnReply;
        public Action<ResultCode> OnFail;

        void iReplyReceiver<T>.reply(T request, Instance ret_value, int sender_vid, NetPath reply_backpath, object tag) {
            if(OnReply != null) {
                OnReply(ret_value);
            }
        }
        bool iReplyReceiver<T>.delivery(T request, NetPath backpath, object tag) {
            return true;
        }
        void iReplyReceiver<T>.fail(T request, eErrorSide side, ResultCode rc, NetPath backpath, object tag) {
            if(OnFail != null) {
                OnFail(rc);
            }
        }
        /// <summary>
        /// Turns a timeout into a Timeout result code for OnFail and returns 0 in every case.
        /// </summary>
        int iReplyReceiver<T>.timeout(T request, object tag) {
            if(OnFail != null) {
                OnFail(new ResultCode(eNetResult.Timeout));
            }
            return 0;
        }

    }
}
