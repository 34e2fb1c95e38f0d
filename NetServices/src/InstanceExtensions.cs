using System;
using Tormeno.Net.Desc;

namespace Net.Services
{
  /// <summary>
  /// Reads and writes the scalar items of described instances the way the data wrappers need:
  /// integers, enums and reals as numbers.
  /// </summary>
  public static class InstanceExtensions
  {
    public static long AsLong(this Instance i)
    {
      if (i is IntegerInstance n) return n.IntegerValue;
      if (i is EnumInstance e) return e.EnumValue;
      if (i is RealInstance r) return (long)Math.Round(r.RealValue);
      return (long)i.Value;
    }

    public static double AsDouble(this Instance i)
    {
      if (i is RealInstance r) return r.RealValue;
      return i.AsLong();
    }

    public static void SetLong(this Instance i, long v)
    {
      if (i is IntegerInstance n) n.IntegerValue = v;
      else if (i is EnumInstance e) e.EnumValue = v;
      else if (i is RealInstance r) r.RealValue = v;
      else i.Value = v;
    }

    public static void SetDouble(this Instance i, double v)
    {
      if (i is RealInstance r) r.RealValue = v;
      else i.SetLong((long)Math.Round(v));
    }
  }

  /// <summary>
  /// A data wrapper over a described struct: its properties are the struct's items by name.
  /// </summary>
  public abstract class UrbStruct : UrbType
  {
    protected UrbStruct(Instance instance) : base(instance)
    {
    }

    protected Instance Item(string name)
    {
      var item = _instance.getItem(name);
      if (item == null)
        throw new InvalidOperationException(string.Format("{0} has no item {1}", _instance.Class?.Name, name));
      return item;
    }

    protected double GetDouble(string name) => Item(name).AsDouble();
    protected void SetDouble(string name, double v) => Item(name).SetDouble(v);
    protected long GetLong(string name) => Item(name).AsLong();
    protected void SetLong(string name, long v) => Item(name).SetLong(v);
    protected T GetEnum<T>(string name) where T : struct, Enum => (T)Enum.ToObject(typeof(T), Item(name).AsLong());
    protected void SetEnum<T>(string name, T v) where T : struct, Enum => Item(name).SetLong(Convert.ToInt64(v));
  }

  /// <summary>
  /// Limits of one measured parameter: upper, lower and middle bound, the warning zone in percent
  /// and whether leaving the bounds raises an alarm (items up, down, mid, warningPercent,
  /// alarmEnable).
  /// </summary>
  public class LimitBounds<TAlarm> : UrbStruct where TAlarm : struct, Enum
  {
    public LimitBounds(Instance instance) : base(instance)
    {
    }

    public double Up { get => GetDouble("up"); set => SetDouble("up", value); }
    public double Down { get => GetDouble("down"); set => SetDouble("down", value); }
    public double Mid { get => GetDouble("mid"); set => SetDouble("mid", value); }
    public int WarningPercent { get => (int)GetLong("warningPercent"); set => SetLong("warningPercent", value); }
    public TAlarm AlarmEnable { get => GetEnum<TAlarm>("alarmEnable"); set => SetEnum("alarmEnable", value); }
  }

  /// <summary>
  /// Statistics of one measured parameter (items min, max, avg).
  /// </summary>
  public class MiniStat : UrbStruct
  {
    public MiniStat(Instance instance) : base(instance)
    {
    }

    public double Min => GetDouble("min");
    public double Max => GetDouble("max");
    public double Avg => GetDouble("avg");
  }
}
