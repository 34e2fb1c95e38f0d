/*
 * Sends one event with fixed arguments from a sender to an address. For send, each call takes a
 * pooled Session that acts as the iClient and passes every outcome to OnComplete. multicast uses
 * an EventReplyStream for several receivers instead. The request is its own iPickler, so Args are
 * written by pickle when the packet is built. When nobody listens for the outcome, the packet is
 * marked reply-free. An unresolved address is reported at once as a local UnresolvedURL failure.
 */
using Tormeno.Net.Libs;
using Tormeno.Net.Pkt;
using Tormeno.Net.URB;
using Tormeno.Net.Desc;
using System;
using Tuple = Tormeno.Net.Desc.Tuple;

namespace Tormeno.Net.FrontEnd
{
  /// <summary>
  /// Представляет запрос события: отправка аргументов события получателю (или многим получателям).
  /// The receiver answers with a result code only, so a reply carries no value.
  /// </summary>
  public class EventRequest : iEventRequest, iPickler
  {
    /// <summary>
    /// Accepts any reply payload as Ok and produces a null value.
    /// </summary>
    class EventReplyStream : ReplyStream<iEventRequest>
    {
      public EventReplyStream(iEventRequest host, Object tag) : base(host, tag) { }
      public override eURBResultCode load_data(iClientSession ses, SerialStream data, out Instance value)
      {
        value = null;
        return eURBResultCode.Ok;
      }
    }

    /// <summary>
    /// One pooled session per send; every outcome ends in close, which closes the client session
    /// and returns it to the pool.
    /// </summary>
    public class Session : iClient
    {
      public Session(EventRequest host)
      {
        Host = host;
      }

      public EventRequest Host { get; private set; }

      public object Tag { get; set; } = null;

      /// <summary>
      /// The reply receiver always gets a null value here.
      /// </summary>
      public void reply(iClientSession ses, SerialStream data)
      {
        if (Host.OnComplete != null)
          Host.OnComplete.reply(Host, null, ses.SenderVID, ses.ReplyBackpath, Tag);
        close(ses);
      }

      /// <summary>
      /// If OnComplete.delivery returns true, the session stays open and waits for the reply;
      /// otherwise it is closed now.
      /// </summary>
      public void delivery(iClientSession ses)
      {
        if ((Host.OnComplete != null) && Host.OnComplete.delivery(Host, ses.Packet.TRN().BPath, Tag))
          return;
        close(ses);
      }

      public void fail(iClientSession ses, ResultCode rc)
      {
        if (Host.OnComplete != null)
          Host.OnComplete.fail(Host, eErrorSide.Remote, rc, ses.Packet.TRN().BPath, Tag);
        close(ses);
      }

      /// <summary>
      /// A positive value from the receiver is returned to extend the wait. Zero, a negative value
      /// or no receiver closes the session and returns -1.
      /// </summary>
      public int timeout(iClientSession ses)
      {
        if (Host.OnComplete != null)
        {
          var t = Host.OnComplete.timeout(Host, Tag);
          if (t > 0)
            return t;
        }
        close(ses);
        return -1;
      }

      /// <summary>
      /// The client session is closed before this Session goes back to the pool; the next send that
      /// takes it from the pool overwrites its Tag.
      /// </summary>
      private void close(iClientSession ses)
      {
        ses.close();
        Host.release(this);
      }
    }

    Pool<Session> pool;
    ClientEvent eve;

    public EventRequest(ClientEvent eve, iUser user, iNetAddress addr, int vid, Tuple arg)
    {
      this.eve = eve;
      Sender = user;
      Address = addr;
      VID = vid;
      Args = arg;
      // Sessions are made on demand by the factory, and each is bound to this request.
      pool = new Pool<Session>(100, () => { return new Session(this); });
    }

    public void release(Session ses)
    {
      pool.free(ses);
    }

    #region iEventRequest

    public Tuple Args { get; private set; }

    public iUser Sender { get; private set; }

    public iClientEvent Event { get { return eve; } }

    public iNetAddress Address { get; set; }

    public int VID { get; private set; }

    public iReplyReceiver<iEventRequest> OnComplete { get; set; } = null;

    public void send(Object tag = null)
    {
      send(0, tag);
    }

    public void send(int timeout, Object tag = null)
    {
      // Each send has its own pooled Session, so several sends in flight keep separate tags.
      var sa = pool.alloc();
      sa.Tag = tag;
      try
      {
        // This request is passed as the pickler and the pooled Session as the client. The
        // reply-free completer is passed only when OnComplete is null.
        Event.Interface.Point.request(Sender, Address, VID,
                            eve,
                            this,
                            sa,
                            timeout,
                            (OnComplete == null) ? Stuff.ReplyFreePacketCompleter : null);
      }
      catch (UnresolvedAddressException)
      {
        // The Session is returned at once. The failure is reported with a null request and a null
        // backpath.
        pool.free(sa);
        if (OnComplete != null)
          OnComplete.fail(null, eErrorSide.Local, new ResultCode(eNetResult.UnresolvedURL), null, tag);
      }
    }

    public iReplyStream<iEventRequest> multicast(int timeout, iReplyReceiver<iReplyStream<iEventRequest>> receiver, Object tag = null)
    {
      // Reply streams are not pooled; each multicast creates a new one.
      var sa = new EventReplyStream(this, tag);
      sa.OnReceive = receiver;
      try
      {
        sa.Session = Event.Interface.Point.request(
                              Sender, Address, VID,
                              eve,
                              this,
                              sa,
                              timeout,
                              (receiver == null) ? Stuff.ReplyFreePacketCompleter : null);
      }
      catch (UnresolvedAddressException)
      {
        // On this path the returned stream's Session is never set.
        if (receiver != null)
          receiver.fail(null, eErrorSide.Local, new ResultCode(eNetResult.UnresolvedURL), null, tag);
      }
      return sa;
    }

    #endregion iEventRequest

    #region iPickler

    public void pickle(SerialStream st)
    {
      Args.save(st);
    }

    #endregion iPickler

    /// <summary>
    /// Only OnComplete is detached; sessions still pending then close without notifying anyone.
    /// </summary>
    public void Dispose()
    {
      OnComplete = null;
    }
  }
}
