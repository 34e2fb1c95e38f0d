using System;
using System.Linq;
using Tormeno.Net;
using Tormeno.Net.Desc;

namespace Net.Services
{
  /// <summary>
  /// Base of the data wrappers over a type of a device's own (private) interface: the wrapper is
  /// made over a new instance of the described type or over an instance read from the device, and
  /// each property reads and writes the item of that name.
  /// </summary>
  public abstract class DescType : UrbType
  {
    protected DescType(Instance instance) : base(instance)
    {
    }

    protected DescType(iDeviceLibrary lib, int vid, string typeName) : base(Create(lib, vid, typeName))
    {
    }

    /// <summary>
    /// A new instance (defaults) of the type <paramref name="typeName"/> that the device
    /// <paramref name="vid"/> describes.
    /// </summary>
    public static Instance Create(iDeviceLibrary lib, int vid, string typeName)
    {
      var type = FindType(lib, vid, typeName);
      if (type == null)
        throw new InvalidOperationException(string.Format("Device {0} describes no type {1}", vid, typeName));
      return Instance.create(type);
    }

    public static iType FindType(iDeviceLibrary lib, int vid, string typeName)
    {
      var dev = lib.getDevice(vid);
      var own = dev?.getInterface(WellKnownStuff.getInterfaceID(WellKnownInterface.device));
      return own?.Types[typeName];
    }

    protected Instance Item(string name)
    {
      var item = _instance.getItem(name);
      if (item == null)
        throw new InvalidOperationException(string.Format("{0} has no item {1}", _instance.Class.Name, name));
      return item;
    }

    protected long GetInt(string name)
    {
      long v;
      Item(name).tryCastToLong(out v);
      return v;
    }

    protected void SetInt(string name, long value)
    {
      var item = Item(name);
      if (item is EnumInstance e)
        e.EnumValue = value;
      else
        item.Value = value;
    }

    protected double GetReal(string name)
    {
      double v;
      Item(name).tryCastToDouble(out v);
      return v;
    }

    protected void SetReal(string name, double value)
    {
      var item = Item(name);
      if (item is RealInstance r)
        r.RealValue = value;
      else
        item.Value = (long)Math.Round(value);
    }

    protected bool GetBool(string name)
    {
      return GetInt(name) != 0;
    }

    protected void SetBool(string name, bool value)
    {
      SetInt(name, value ? 1 : 0);
    }

    protected T GetEnum<T>(string name) where T : struct, Enum
    {
      return (T)Enum.ToObject(typeof(T), GetInt(name));
    }

    protected void SetEnum<T>(string name, T value) where T : struct, Enum
    {
      SetInt(name, Convert.ToInt64(value));
    }

    protected string GetString(string name)
    {
      return ((StringInstance)Item(name)).StringValue;
    }

    protected void SetString(string name, string value)
    {
      ((StringInstance)Item(name)).StringValue = value ?? string.Empty;
    }

    /// <summary>
    /// The description of the item (its Title) in the wrapped struct or bitfield.
    /// </summary>
    protected iTypeProxy Proxy(string name)
    {
      var selector = _instance.Class as iSelector<iTypeProxy>;
      return selector?.Items.FirstOrDefault(a => a.Name == name);
    }
  }
}
