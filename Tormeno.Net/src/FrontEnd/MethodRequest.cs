/*
 * Builds and sends a remote method call and delivers its outcome. send takes a pooled Session and
 * hands it to the point's request along with this request, which pickles the arguments. The
 * Session routes reply, delivery, fail and timeout callbacks to OnComplete, then closes the
 * network session and returns itself to the pool. multicast instead creates a MethodReplyStream,
 * whose load_data decodes each reply into a return value. When there is no OnComplete or receiver,
 * a reply-free packet completer is passed to the point.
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
  /// Представляет запрос метода.
  /// </summary>
  public class MethodRequest : iMethodRequest, iPickler
  {
    class MethodReplyStream : ReplyStream<iMethodRequest>
    {
      public MethodReplyStream(iMethodRequest host, Object tag) : base(host, tag) { }
      /// <summary>
      /// Builds the return value from the reply's sender VID and element ID. An unknown pair gives
      /// UnknownDeviceID, and an exception while loading gives ArgsError.
      /// </summary>
      public override eURBResultCode load_data(iClientSession ses, SerialStream data, out Instance value)
      {
        value = null;
        if (!(Request as MethodRequest).Method.Interface.DataFactory.instantiateMethodRetValue(ses.SenderVID, ses.ElementID, out value))
          return eURBResultCode.UnknownDeviceID;
        try
        {
          value.load(data);
        }
        catch (Exception)
        {
          return eURBResultCode.ArgsError;
        }
        return eURBResultCode.Ok;
      }
    }

    public class Session : iClient
    {
      public Session(MethodRequest host)
      {
        Host = host;
      }

      public MethodRequest Host { get; private set; }

      public object Tag { get; set; } = null;

      /// <summary>
      /// Without OnComplete the reply is discarded. Otherwise the return value is built for the
      /// reply's VID and element, loaded from the data and passed to reply, and failures while
      /// building or loading are reported as local errors. Every path ends in close, so the pooled
      /// Session is returned in each case.
      /// </summary>
      public void reply(iClientSession ses, SerialStream data)
      {
        if (Host.OnComplete == null)
        {
          close(ses);
          return;
        }
        Instance inst;
        if (!Host.Method.Interface.DataFactory.instantiateMethodRetValue(ses.SenderVID, ses.ElementID, out inst))
        {
          Host.OnComplete.fail(Host, eErrorSide.Local, new ResultCode(eURBResultCode.UnknownDeviceID), ses.Packet.TRN().BPath, Tag);
          close(ses);
          return;
        }
        try
        {
          inst.load(data);
        }
        catch (Exception)
        {
          Host.OnComplete.fail(Host, eErrorSide.Local, new ResultCode(eURBResultCode.ArgsError), ses.Packet.TRN().BPath, Tag);
          close(ses);
          return;
        }
        Host.OnComplete.reply(Host, inst, ses.SenderVID, ses.ReplyBackpath, Tag);
        close(ses);
      }

      /// <summary>
      /// If the receiver returns true from delivery, the session stays open for a later reply.
      /// Otherwise the session is closed on delivery.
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
      /// A positive value from the receiver is returned so the session keeps waiting. A zero or
      /// negative value, or no receiver, closes the session and returns -1.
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
      /// Closes the network session and returns this Session to the request's pool for a later
      /// send.
      /// </summary>
      private void close(iClientSession ses)
      {
        ses.close();
        Host.release(this);
      }
    }

    Pool<Session> pool;
    ClientMethod method;

    public MethodRequest(ClientMethod method, iUser user, iNetAddress addr, int vid, Tuple arg)
    {
      this.method = method;
      Sender = user;
      Address = addr;
      VID = vid;
      Args = arg;
      // Each Session the pool creates is bound to this request, so its callbacks report against
      // this request and its OnComplete.
      pool = new Pool<Session>(100, () => { return new Session(this); });
    }

    public void release(Session ses)
    {
      pool.free(ses);
    }

    #region iMethodRequest

    #region POINT

    public Tuple Args { get; private set; }

    public iUser Sender { get; private set; }

    public iClientMethod Method { get { return method; } }

    public iNetAddress Address { get; set; }

    public int VID { get; private set; }

    #endregion POINT

    public iReplyReceiver<iMethodRequest> OnComplete { get; set; } = null;

    public void send(Object tag = null)
    {
      send(0, tag);
    }

    /// <summary>
    /// The parameterless overload passes a timeout of 0. An address the point cannot resolve is
    /// reported to OnComplete as a local UnresolvedURL failure, with a null request.
    /// </summary>
    public void send(int timeout, Object tag = null)
    {
      var sa = pool.alloc();
      sa.Tag = tag;
      try
      {
        Method.Interface.Point.request(Sender, Address, VID,
                            method,
                            this,
                            sa,
                            timeout,
                            (OnComplete == null) ? Stuff.ReplyFreePacketCompleter : null);
      }
      catch (UnresolvedAddressException)
      {
        // При попытке отправить на несозданный адрес.
        if (OnComplete != null)
          OnComplete.fail(null, eErrorSide.Local, new ResultCode(eNetResult.UnresolvedURL), null, tag);
      }
    }

    /// <summary>
    /// Unlike send, this returns the reply stream, whose Session is taken from the point's request.
    /// On an unresolved address, the receiver gets a local UnresolvedURL failure and the stream is
    /// still returned.
    /// </summary>
    public iReplyStream<iMethodRequest> multicast(int timeout, iReplyReceiver<iReplyStream<iMethodRequest>> receiver, Object tag = null)
    {
      var sa = new MethodReplyStream(this, tag);
      sa.OnReceive = receiver;
      try
      {
        sa.Session = Method.Interface.Point.request(
                              Sender, Address, VID,
                              method,
                              this,
                              sa,
                              timeout,
                              (receiver == null) ? Stuff.ReplyFreePacketCompleter : null);
      }
      catch (UnresolvedAddressException)
      {
        // При попытке отправить на несозданный адрес.
        if (receiver != null)
          receiver.fail(null, eErrorSide.Local, new ResultCode(eNetResult.UnresolvedURL), null, tag);
      }
      return sa;
    }

    #endregion iMethodRequest

    #region iPickler

    /// <summary>
    /// Called by the point while it builds the frame; only the argument tuple is written.
    /// </summary>
    public void pickle(SerialStream st)
    {
      Args.save(st);
    }

    #endregion iPickler

    public void Dispose()
    {
      OnComplete = null;
    }
  }
}
