using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tormeno.Net;
using Tormeno.Net.Desc;
using Tormeno.Net.Desc.Attribute;
using Tormeno.Net.FrontEnd;

namespace Net.Services.Caps
{
  /// <summary>
  /// Result codes of the CAPS interface, in the order the servers send them (001's
  /// CapsServer.eResultCode): an empty value is data not available.
  /// </summary>
  public enum EResultCodeEnum
  {
    CAPS_Ok = 0,
    CAPS_DataNotAvailable = 1,
    CAPS_UnknownKey = 2,
    CAPS_ValueTooLong = 3,
    CAPS_ValueWrongFormat = 4,
    CAPS_ReadOnlyValue = 5,
    CAPS_AccessDenied = 6,
    CAPS_NotApplicable = 7
  }

  /// <summary>
  /// One key of a device's capabilities, as its description lists it (the device's override of
  /// CAPS.Key).
  /// </summary>
  public class KeyInfo
  {
    public int Id { get; set; }
    public string Name { get; set; }
    public string Title { get; set; }
    public string GroupDisplayName { get; set; }
    public bool IsReadOnly { get; set; }
    public bool IsSecure { get; set; }
    public bool IsPrivate { get; set; }
    public Glyph Glyph { get; set; }
  }

  /// <summary>
  /// The device answered a read with a result code other than Ok.
  /// </summary>
  public class CapsReadException : Exception
  {
    public CapsReadException(EResultCodeEnum rc, string name)
      : base(string.Format("{0}: {1}", name, CapsDriver.Describe(rc)))
    {
      Rc = rc;
    }

    public EResultCodeEnum Rc { get; }
  }

  /// <summary>
  /// The device refused a write with a result code other than Ok.
  /// </summary>
  public class CapsWriteException : Exception
  {
    public CapsWriteException(EResultCodeEnum rc, string name)
      : base(string.Format("{0}: {1}", name, CapsDriver.Describe(rc)))
    {
      Rc = rc;
    }

    public EResultCodeEnum Rc { get; }
  }

  /// <summary>
  /// The capabilities (CAPS interface) of one device: its keys, and their values read and written
  /// by name.
  /// </summary>
  public interface ICaps : IDisposable
  {
    string DevicePath { get; }

    IEnumerable<KeyInfo> GetAvalableKeys();

    Task<string> Get(string name);

    /// <summary>
    /// Writes the value; a secure key is written only with the device's password.
    /// </summary>
    Task Set(string name, string value, string password);
  }

  public static class CapsHelpers
  {
    /// <summary>
    /// The CAPS driver of the device at <paramref name="path"/>, whose description is
    /// <paramref name="vid"/>.
    /// </summary>
    public static Task<ICaps> GetCaps(IUrbHost host, string path, int vid)
    {
      var net = host.IoC.Resolve<IUddbNetService>();
      return NetThread.RunAsync<ICaps>(net, () => new CapsDriver(net, path, vid));
    }
  }

  /// <summary>
  /// Calls "get" and "set" of the device's CAPS interface from the net's master hub; each call is
  /// one request, answered (or failed) on the net thread.
  /// </summary>
  public class CapsDriver : ICaps
  {
    public const string InterfaceName = "CAPS";
    public const string KeyTypeName = "Key";
    public const string AttrPrefix = "CAPS";
    public const int Timeout = 3000;

    private readonly IUddbNetService _net;
    private readonly KeyInfo[] _keys;
    private iRemoteClientInterface _ifc;

    public CapsDriver(IUddbNetService net, string path, int vid)
    {
      _net = net ?? throw new ArgumentNullException(nameof(net));
      DevicePath = path ?? throw new ArgumentNullException(nameof(path));
      _ifc = net.Net.makeCustomRemoteInterface(new MailAddress(new NetPath(path)),
        WellKnownStuff.getInterfaceID(WellKnownInterface.Caps), vid);
      if (_ifc == null)
        throw new InvalidOperationException(string.Format("Device {0} (VID {1}) has no CAPS interface", path, vid));
      _keys = ReadKeys(net.DeviceLibrary.getDevice(vid)).ToArray();
    }

    public string DevicePath { get; }

    /// <summary>
    /// The items of the device's override of CAPS.Key (none when the device lists no keys).
    /// </summary>
    public static IEnumerable<KeyInfo> ReadKeys(Tormeno.Net.Desc.iDevice device)
    {
      var own = device?.getInterface(WellKnownStuff.getInterfaceID(WellKnownInterface.device));
      var keys = own == null ? null : InterfaceStuff.getOverridedTypeFor(own, InterfaceName, KeyTypeName) as EnumType;
      if (keys == null)
        yield break;
      foreach (var item in keys.Elements)
      {
        string group = null;
        item.Attributes?[AttrPrefix, "Group"]?.tryGetArg("title", out group);
        yield return new KeyInfo
        {
          Id = (int)item.Value,
          Name = item.Name,
          Title = string.IsNullOrEmpty(item.Title) ? item.Name : item.Title,
          GroupDisplayName = group,
          IsReadOnly = item.Attributes?[AttrPrefix, "ReadOnly"] != null,
          IsSecure = item.Attributes?[AttrPrefix, "Secure"] != null,
          IsPrivate = item.Attributes?[AttrPrefix, "Private"] != null,
          Glyph = item.getGlyphDescription()
        };
      }
    }

    public IEnumerable<KeyInfo> GetAvalableKeys()
    {
      return _keys;
    }

    public async Task<string> Get(string name)
    {
      var key = Find(name);
      var ret = await Call("get", args => args["key"].Value = key.Id);
      var rc = (EResultCodeEnum)((IntegerInstance)ret.getItem("rc")).IntegerValue;
      if (rc != EResultCodeEnum.CAPS_Ok)
        throw new CapsReadException(rc, key.Title);
      return ((StringInstance)ret.getItem("value")).StringValue;
    }

    public async Task Set(string name, string value, string password)
    {
      var key = Find(name);
      var ret = await Call("set", args =>
      {
        args["key"].Value = key.Id;
        args["value"].Value = value ?? string.Empty;
        args["password"].Value = password ?? string.Empty;
      });
      var rc = (EResultCodeEnum)((IntegerInstance)ret.getItem("rc")).IntegerValue;
      if (rc != EResultCodeEnum.CAPS_Ok)
        throw new CapsWriteException(rc, key.Title);
    }

    private KeyInfo Find(string name)
    {
      var key = _keys.FirstOrDefault(a => a.Name == name);
      if (key == null)
        throw new CapsReadException(EResultCodeEnum.CAPS_UnknownKey, name);
      return key;
    }

    /// <summary>
    /// Sends one request of the method with its arguments filled; completes with the reply, or
    /// fails with the net's result code.
    /// </summary>
    private Task<Instance> Call(string method, Action<Tormeno.Net.Desc.Tuple> fill)
    {
      var done = new TaskCompletionSource<Instance>(TaskCreationOptions.RunContinuationsAsynchronously);
      NetThread.RunAsync(_net, () =>
      {
        var ifc = _ifc ?? throw new ObjectDisposedException(nameof(CapsDriver));
        iMethodRequest request = null;
        request = ifc.call(method,
          (h, ret, tag) =>
          {
            done.TrySetResult(ret?.clone());
            h.Dispose();
          },
          (h, side, rc, tag) =>
          {
            done.TrySetException(new InvalidOperationException(string.Format("CAPS.{0} of {1} failed: {2}", method, DevicePath, rc)));
            h.Dispose();
          });
        if (request == null)
          throw new InvalidOperationException(string.Format("CAPS of {0} has no method {1}", DevicePath, method));
        fill(request.Args);
        request.send(Timeout);
      }).ContinueWith(t => done.TrySetException(t.Exception.InnerExceptions), TaskContinuationOptions.OnlyOnFaulted);
      return done.Task;
    }

    public static string Describe(EResultCodeEnum rc)
    {
      switch (rc)
      {
        case EResultCodeEnum.CAPS_DataNotAvailable: return "нет данных";
        case EResultCodeEnum.CAPS_UnknownKey: return "неизвестный ключ";
        case EResultCodeEnum.CAPS_ValueTooLong: return "слишком длинное значение";
        case EResultCodeEnum.CAPS_ValueWrongFormat: return "неверный формат значения";
        case EResultCodeEnum.CAPS_ReadOnlyValue: return "значение только для чтения";
        case EResultCodeEnum.CAPS_AccessDenied: return "доступ запрещён";
        case EResultCodeEnum.CAPS_NotApplicable: return "неприменимо";
        default: return rc.ToString();
      }
    }

    public void Dispose()
    {
      var ifc = _ifc;
      _ifc = null;
      if (ifc != null)
        NetThread.RunAsync(_net, ifc.Dispose);
    }
  }
}
