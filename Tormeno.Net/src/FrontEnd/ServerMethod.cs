/*
 * Serves the calls of one interface method. request decodes the incoming arguments into a pooled
 * ServerMethodHandle and passes it to the Call delegate. The handler later completes the call with
 * reply, sending either the return value through Pickle or a bare result code. Each reply closes
 * the handle and frees it to the pool, so a handle must not be used after replying.
 */
using Tormeno.Net.Desc;
using Tormeno.Net.Libs;
using Tormeno.Net.URB;
using Tormeno.UDDB;
using Instance = Tormeno.Net.Desc.Instance;

namespace Tormeno.Net.FrontEnd
{
	/// <summary>
	/// Позволяет работать с возвращаемым методом значением.
	/// </summary>
  public struct Pickle : iPickler
  {
    private Instance inst;

    public Pickle(Instance instance)
    {
      inst = instance;
    }

    public void pickle(SerialStream st)
    {
      inst.save(st);
    }
  }

  /// <summary>
  /// Представляет сервер метода.
  /// </summary>
  public class ServerMethod : iServerMethod
  {
    Pool<ServerMethodHandle> hpool;

    public ServerMethod(iInterface host, iMethod desc = null)
    {
      Interface = host;
      Description = desc;
      hpool = new Pool<ServerMethodHandle>(100, delegate () { return new ServerMethodHandle(this); });
    }

    #region iServerMethod

    public iMethod Description { get; private set; }

    public iInterface Interface { get; private set; }

    public System.Action<iServerMethodHandle> Call { get; set; } = null;

    /// <summary>
    /// A handle that was already replied to is closed, so a second reply through it throws
    /// ObjectDisposedException.
    /// </summary>
    public void reply(iServerMethodHandle handle)
    {
      if (!handle.Alive)
        throw new System.ObjectDisposedException(handle.ToString());
      var sh = (ServerMethodHandle)handle;
      var p = new Pickle(sh.RetValue);
      sh.Session.reply(p);
      sh.close();
      hpool.free(sh);
    }

    public void reply(iServerMethodHandle handle, eURBResultCode result_code)
    {
      if (!handle.Alive)
        throw new System.ObjectDisposedException(handle.ToString());
      var sh = (ServerMethodHandle)handle;
      sh.Session.reply(result_code);
      sh.close();
      hpool.free(sh);
    }

    public AccessLevel AccessLevel
    {
      get { return Description.AccessLevel; }
    }

    public iCustomUrbDataHandler CustomDataHandler
    {
      get; set;
    } = null;

    #endregion iServerMethod

    #region iElement

    /// <summary>
    /// Without a Call handler, the request is answered with ItemNotImplemented. The argument and
    /// return value instances come from the data factory by sender VID and element ID. The data is
    /// rewound to position 0 before loading, so the arguments are read from the start of the URB
    /// data.
    /// </summary>
    public void request(iServerSession ses)
    {
      if (Call == null)
      {
        ses.reply(eURBResultCode.ItemNotImplemented);
        return;
      }
      var data = ses.Packet.URB().Data;
      var h = hpool.alloc();
      Tuple args;
      Instance ret_value;
      if (!Interface.DataFactory.instantiateMethod(ses.SenderVID, ses.ElementID, out args, out ret_value))
      {
        hpool.free(h);
        ses.reply(eURBResultCode.UnknownDeviceID);
        return;
      }
      h.Args = args;
      h.RetValue = ret_value;
      try
      {
        data.ReadPosition = 0;
        h.Args.load(data);
      }
      catch
      {
        hpool.free(h);
        ses.reply(eURBResultCode.ArgsError);
        return;
      }
      h.open(ses);
      Call(h);
    }

    #endregion iElement
  }
}
