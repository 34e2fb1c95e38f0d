/*
 * Base for requests that collect many replies over one client session, as in a multicast. The
 * network layer calls the iClient methods for each event. Subclasses decode each reply payload in
 * load_data, and the result becomes either a reply or a local failure on OnReceive. ReplyCounter
 * counts replies and remote failures. The stream ends only through Dispose, which timeout also
 * calls when the receiver does not extend the wait.
 */
using Tormeno.Net.Desc;
using Tormeno.Net.Libs;
using Tormeno.Net.Pkt;
using Tormeno.Net.URB;
using System;

namespace Tormeno.Net.FrontEnd
{
    public abstract class ReplyStream<T> : iReplyStream<T>, IDisposable, iClient
    {
        public ReplyStream(iRequest<T> host, object tag)
        {
            Request = host;
            Tag = tag;
        }

        #region iReplyStream<T> Members

        /// <summary>
        /// Assigned by the request code after the network request starts; it stays null when the
        /// request could not be sent.
        /// </summary>
        public iClientSession Session { get; set; }

        public object Tag { get; private set; }

        public iReplyReceiver<iReplyStream<T>> OnReceive { get; set; }

        public iRequest<T> Request { get; private set; }

        public int ReplyCounter { get; private set; }

        #endregion

        #region iClient Members

        /// <summary>
        /// Reads and writes the session's timer directly, so a Session must be present.
        /// </summary>
        public int Timer { get { return Session.Timer; } set { Session.Timer = value; } }

        public void Dispose()
        {
            // Setting Session to null after closing makes a second Dispose do nothing.
            if (Session != null)
            {
                Session.close();
                Session = null;
            }
        }

        public void reply(iClientSession ses, SerialStream data)
        {
            // Counted before the receiver check, so replies are counted even when no one listens.
            ReplyCounter++;

            if (OnReceive == null)
            {
                return;
            }

            Instance value;
            // A non-Ok code from the subclass is reported as a local failure with that code, and
            // the value is not passed on.
            eURBResultCode result = load_data(ses, data, out value);

            if (result == eURBResultCode.Ok)
            {
                OnReceive.reply(this, value, ses.SenderVID, ses.ReplyBackpath, Tag);
            }
            else
            {
                OnReceive.fail(this, eErrorSide.Local, new ResultCode(result), ses.Packet.TRN().BPath, Tag);
            }
        }

        public void delivery(iClientSession ses)
        {
            if (OnReceive != null)
            {
                OnReceive.delivery(this, ses.Packet.TRN().BPath, Tag);
            }
        }

        public void fail(iClientSession ses, ResultCode rc)
        {
            // Remote failures count toward ReplyCounter as replies do; delivery notices do not.
            ReplyCounter++;
            if (OnReceive != null)
            {
                OnReceive.fail(this, eErrorSide.Remote, rc, ses.Packet.TRN().BPath, Tag);
            }
        }

        public int timeout(iClientSession ses)
        {
            if (OnReceive != null)
            {
                // A positive result extends the wait; otherwise the stream disposes its session
                // and returns -1.
                int t = OnReceive.timeout(this, Tag);
                if (t > 0)
                    return t;
            }

            Dispose();
            return -1;
        }

        #endregion

        /// <summary>
        /// Must set value, which may be null when there is no data, and return Ok, or return the
        /// error code to report.
        /// </summary>
        public abstract eURBResultCode load_data(iClientSession ses, SerialStream data, out Instance value);
    }
}
