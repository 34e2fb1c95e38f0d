/*
 * Gives dynamic code member-style access to a device path. The first read of a member name runs an
 * initialisation for this path and that name, wraps the result in a DynamicInterface and caches it
 * by name. Later reads of the same name return the cached wrapper. Dispose disposes every cached
 * member.
 */
using System;
using System.Collections.Specialized;
using System.Dynamic;
using System.Linq;

namespace ElbeBex.UrbNet
{
  public class DynamicDevice : DynamicObject, IDisposable
  {
    private readonly string _devicePath;
    private IDeviceMapService _map;

    private ListDictionary Members
    {
      get { return _dic.Value; }
    }


    private readonly Lazy<ListDictionary> _dic = new Lazy<ListDictionary>(() => new ListDictionary());

    public DynamicDevice(string devicePath)
    {
      _devicePath = devicePath;
      _map = UrbNetHelper.GetMap(UrbNetService.Instance);
    }

    public override bool TryGetMember(GetMemberBinder binder, out object result)
    {
      if (Members.Contains(binder.Name))
      {
        result = Members[binder.Name];
        return true;
      }

      var u = UrbNetHelper.GetUrb(UrbNetService.Instance);
      // Blocks the calling thread until initialisation finishes. A failure surfaces from Wait, and
      // in that case nothing is cached for the name.
      u.Init(_devicePath, binder.Name).Wait();
      var di = new DynamicInterface(u);

      Members.Add(binder.Name, di);

      result = di;
      return true;
    }

    public void Dispose()
    {
      foreach (IDisposable obj in Members.Values.Cast<IDisposable>())
      {
        obj.Dispose();
      }
    }
  }
}
