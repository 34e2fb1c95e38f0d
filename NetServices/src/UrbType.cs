using Tormeno.Net.Desc;

namespace Net.Services
{
  /// <summary>
  /// A typed data wrapper over an instance of a described (UDDB) type.
  /// </summary>
  public interface IUrbType
  {
    Instance GetInstance();
  }

  /// <summary>
  /// Base of the generated data wrappers: each wrapper's properties read and write the items of
  /// the wrapped instance (<c>_instance.getItem("name")</c>), so the wrapper and the instance
  /// sent to or read from a device are one and the same data.
  /// </summary>
  public abstract class UrbType : IUrbType
  {
    protected Instance _instance;

    protected UrbType()
    {
    }

    protected UrbType(Instance instance)
    {
      _instance = instance;
    }

    public Instance GetInstance()
    {
      return _instance;
    }
  }
}
