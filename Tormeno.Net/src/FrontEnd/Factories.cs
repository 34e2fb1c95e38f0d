using Tormeno.Net.Desc;
using Tormeno.Net.Pkt;

namespace Tormeno.Net.FrontEnd
{
  /// <summary>
  /// Creates the client-side element objects (request sources) of an interface.
  /// </summary>
  public static class ClientFactory
  {
    public static iClientProperty make(iInterface ifc, iProperty desc) { return new ClientProperty(ifc, desc); }
    public static iClientMethod make(iInterface ifc, iMethod desc) { return new ClientMethod(ifc, desc); }
    public static iClientEvent make(iInterface ifc, iEvent desc) { return new ClientEvent(ifc, desc); }
  }

  /// <summary>
  /// Creates the server-side element objects (request handlers) of an interface.
  /// </summary>
  public static class ServerFactory
  {
    public static iServerProperty make(iInterface ifc, iProperty desc) { return new ServerProperty(ifc, desc); }
    public static iServerMethod make(iInterface ifc, iMethod desc) { return new ServerMethod(ifc, desc); }
    public static iServerEvent make(iInterface ifc, iEvent desc) { return new ServerEvent(ifc, desc); }
  }

  /// <summary>
  /// Reply receiver made of two delegates: reply gets the value, fail gets every failure
  /// (a timeout is a local Timeout failure). A delivery notice keeps waiting for the reply.
  /// </summary>
  public class ClientProxy<T> : iReplyReceiver<T>
  {
    readonly ReplyDelegate<T> on_reply;
    readonly FailDelegate<T> on_fail;

    public ClientProxy(ReplyDelegate<T> reply, FailDelegate<T> fail)
    {
      on_reply = reply;
      on_fail = fail;
    }

    public void reply(T request, Instance ret_value, int sender_vid, NetPath reply_backpath, object tag)
    {
      on_reply?.Invoke(request, ret_value, tag);
    }

    public bool delivery(T request, NetPath backpath, object tag)
    {
      return true;
    }

    public void fail(T request, eErrorSide side, ResultCode rc, NetPath backpath, object tag)
    {
      on_fail?.Invoke(request, side, rc, tag);
    }

    public int timeout(T request, object tag)
    {
      on_fail?.Invoke(request, eErrorSide.Local, ResultCode.makeTimeout(), tag);
      return 0;
    }
  }

  public static class Stuff
  {
    /// <summary>
    /// Post-processor of a request nobody waits a reply for: marks the packet reply-free.
    /// </summary>
    public static readonly System.Action<iPacket> ReplyFreePacketCompleter = pkt => PacketStuff.TRN(pkt).ReplyFree = true;
  }
}
