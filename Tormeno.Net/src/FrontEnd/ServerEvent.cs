/*
 * Serves incoming events of one interface element. request decodes the arguments, tells the
 * Listener subscribers, then passes a pooled handle to the Event handler. A reply always goes out
 * before request returns: a handle still alive after the handler has run is answered Ok. reply
 * sends the code, clears the handle and returns it to the pool.
 */
using Tormeno.Net.Desc;
using Tormeno.Net.Libs;
using Tormeno.Net.Pkt;
using Tormeno.Net.URB;
using Tormeno.UDDB;
using Tuple = Tormeno.Net.Desc.Tuple;

namespace Tormeno.Net.FrontEnd
{
  /// <summary>
  /// Представляет приемник (сервер) события: разбирает аргументы пришедшего события, сообщает
  /// слушателям (Listener) и обработчику (Event). Events are answered at once (the point's
  /// MultiServer needs a synchronous reply): a handler that has not replied gets Ok.
  /// </summary>
  public class ServerEvent : iServerEvent
  {
    Pool<ServerEventHandle> hpool;

    public ServerEvent(iInterface host, iEvent desc = null)
    {
      Interface = host;
      Description = desc;
      hpool = new Pool<ServerEventHandle>(100, delegate () { return new ServerEventHandle(this); });
    }

    #region iServerEvent

    public iEvent Description { get; private set; }

    public iInterface Interface { get; private set; }

    public System.Action<iServerEventHandle> Event { get; set; } = null;

    public event ServerEventListener Listener;

    public void reply(iServerEventHandle handle)
    {
      reply(handle, eURBResultCode.Ok);
    }

    /// <summary>
    /// A handle that has already been answered throws here. It must not be kept after the reply,
    /// because the pool reuses it.
    /// </summary>
    public void reply(iServerEventHandle handle, eURBResultCode result_code)
    {
      if (!handle.Alive)
        throw new System.ObjectDisposedException(handle.ToString());
      var sh = (ServerEventHandle)handle;
      // The order matters: the session replies, then close clears the session and args, then the
      // handle goes back to the pool.
      sh.Session.reply(result_code);
      sh.close();
      hpool.free(sh);
    }

    public AccessLevel AccessLevel
    {
      get { return Description.AccessLevel; }
    }

    public iCustomUrbDataHandler CustomDataHandler { get; set; } = null;

    #endregion iServerEvent

    #region iServer

    public void request(iServerSession ses)
    {
      // A local copy keeps the null check and the call on the same set of subscribers.
      var listener = Listener;
      // When there is neither a handler nor a listener, the reply is ItemNotImplemented and the
      // arguments are not decoded.
      if (Event == null && listener == null)
      {
        ses.reply(eURBResultCode.ItemNotImplemented);
        return;
      }
      Tuple args;
      var rc = ses.Packet.URB().loadEventArgs(Interface.DataFactory, out args);
      // A decoding failure sends its code back; listeners and the handler are not called.
      if (rc != eURBResultCode.Ok)
      {
        ses.reply(rc);
        return;
      }
      // Listeners run before the handler. With listeners only, the event is answered Ok.
      if (listener != null)
        listener(this, ses.Sender, ses.SenderVID, args);
      if (Event == null)
      {
        ses.reply(eURBResultCode.Ok);
        return;
      }
      var h = hpool.alloc();
      h.Args = args;
      h.open(ses);
      Event(h);
      // A handler that has already replied leaves the handle closed, so no second reply is sent.
      if (h.Alive)
        reply(h);
    }

    #endregion iServer
  }

  /// <summary>
  /// Ручка принятого события на стороне приемника.
  /// </summary>
  public class ServerEventHandle : iServerEventHandle
  {
    public ServerEventHandle(ServerEvent host)
    {
      Event = host;
      // Closing here makes a new handle start not alive, with no session and no arguments.
      close();
    }

    public void open(iServerSession ses)
    {
      Alive = true;
      Session = ses;
    }

    public void close()
    {
      Alive = false;
      Session = null;
      Args = null;
    }

    public iServerEvent Event { get; private set; }

    public Tuple Args { get; set; }

    public iServerSession Session { get; set; }

    /// <summary>
    /// Forwards to the session, so it works only while the handle is open.
    /// </summary>
    public int Timer
    {
      get { return Session.Timer; }
      set { Session.Timer = value; }
    }

    public bool Alive { get; private set; }
  }
}
