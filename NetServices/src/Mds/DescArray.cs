using System;
using Tormeno.Net.Desc;

namespace Net.Services.ASCD
{
  /// <summary>
  /// A variable-length array item of a device type, seen through its typed element wrapper.
  /// </summary>
  public class DescArray<T> where T : DescType
  {
    private readonly ArrayInstance _array;
    private readonly Func<Instance, T> _wrap;

    public DescArray(ArrayInstance array, Func<Instance, T> wrap)
    {
      _array = array;
      _wrap = wrap;
    }

    public int Length
    {
      get { return _array.Length; }
      set { _array.Length = value; }
    }

    public T this[int index] => _wrap(_array.getItem(index));
  }
}
