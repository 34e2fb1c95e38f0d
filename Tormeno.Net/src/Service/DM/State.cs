/*
 * Wraps int enums in small value types: block state, redundancy-kit state, device mode, link state
 * and the four-level DM rating. Each type has static factory properties, copy constructors and an
 * Equals that compares only the wrapped enum. The constructors taking ComplexStatus enums convert
 * by numeric value, so they rely on both enums using the same numbers. DMRating also orders its
 * levels for Worse/Best and maps onto Rating.
 */
using System;
using Tormeno.Net.Driver.RCU;

namespace Tormeno.Net.Service.DM {
  /// <summary>
  /// DM тип. Показывает состояние блока.
  /// </summary>
  public struct ComplexState : IEquatable<ComplexState> {
    /// <summary>
    /// OffAction has no explicit value, so it takes 4, the value after On2Action = 3. A default
    /// ComplexState is Off.
    /// </summary>
    public enum eComplexState : int { Off = 0, On = 1, On1Action = 2, On2Action = 3, OffAction }
    eComplexState state;

    /// <summary>
    /// Each access builds a new struct. Group.tick compares a device's state against Off with
    /// Equals.
    /// </summary>
    public static ComplexState Off { get { return new ComplexState(eComplexState.Off); } }
    public static ComplexState On { get { return new ComplexState(eComplexState.On); } }
    public static ComplexState On1Action { get { return new ComplexState(eComplexState.On1Action); } }
    public static ComplexState On2Action { get { return new ComplexState(eComplexState.On2Action); } }
    public static ComplexState OffAction { get { return new ComplexState(eComplexState.OffAction); } }

    /// <summary>
    /// A plain numeric cast: a source value of 2 becomes On1Action. A number with no member here is
    /// kept as is, and ToString then prints the digits instead of a name.
    /// </summary>
    public ComplexState(ComplexStatus.eComplexState st)
    {
      state = (eComplexState)st;
    }

    public ComplexState(eComplexState st)
    {
      state = st;
    }

    public ComplexState(ComplexState st)
    {
      state = st.state;
    }

    /// <summary>
    /// Only the wrapped enum is compared. Two states are equal exactly when their enum values
    /// match.
    /// </summary>
    public bool Equals(ComplexState other)
    {
      return state == other.state;
    }

    public eComplexState Value { get { return state; } }
    public override string ToString() { return state.ToString(); }
  }

  /// <summary>
  /// DM тип. Показывает состояние комплекта резервирования.
  /// </summary>
  public struct KitState : IEquatable<KitState>
  {
    /// <summary>
    /// A default KitState is Off (0).
    /// </summary>
    public enum eKitState : int { Off = 0, Active = 1, Reserve = 2 }
    eKitState state;

    public static KitState Off { get { return new KitState(eKitState.Off); } }
    public static KitState Active { get { return new KitState(eKitState.Active); } }
    public static KitState Reserve { get { return new KitState(eKitState.Reserve); } }

    /// <summary>
    /// This is also a numeric cast, so Active and Reserve must keep the numbers 1 and 2 in
    /// ComplexStatus.eKitState.
    /// </summary>
    public KitState(ComplexStatus.eKitState st)
    {
      state = (eKitState)st;
    }

    public KitState(eKitState st)
    {
      state = st;
    }

    public KitState(KitState st)
    {
      state = st.state;
    }

    public bool Equals(KitState other)
    {
      return state == other.state;
    }

    public eKitState Value { get { return state; } }
    public override string ToString() { return state.ToString(); }
  }

  /// <summary>
  /// DM тип. Показывает состояние режима устройства.
  /// </summary>
  public struct Mode : IEquatable<Mode>
  {
    /// <summary>
    /// A default Mode is RemoteControl (0), not Service.
    /// </summary>
    public enum eMode : int { RemoteControl = 0, Service = 1, LocalControl = 2, Debug = 3 }

    public static Mode RemoteControl { get { return new Mode(eMode.RemoteControl); } }
    public static Mode Service { get { return new Mode(eMode.Service); } }
    public static Mode LocalControl { get { return new Mode(eMode.LocalControl); } }
    public static Mode Debug { get { return new Mode(eMode.Debug); } }

    eMode state;

    /// <summary>
    /// Converts by number: ComplexStatus mode 3 becomes Debug here.
    /// </summary>
    public Mode(ComplexStatus.eMode st)
    {
      state = (eMode)st;
    }

    public Mode(eMode st)
    {
      state = st;
    }

    public Mode(Mode st)
    {
      state = st.state;
    }

    public bool Equals(Mode other)
    {
      return state == other.state;
    }

    public eMode Value { get { return state; } }
    public override string ToString() { return state.ToString(); }
  }

  /// <summary>
  /// DM тип. Показывает состояние каналообразующего устройства.
  /// </summary>
  public struct LinkState : IEquatable<LinkState>
  {
    /// <summary>
    /// LinkState is the only wrapper here with no ComplexStatus constructor. It is built only from
    /// its own enum or from a copy.
    /// </summary>
    public enum eLinkState : int { Offline = 0, Online = 1, Degradation = 2 }
    eLinkState state;

    public static LinkState Offline { get { return new LinkState(eLinkState.Offline); } }
    public static LinkState Online { get { return new LinkState(eLinkState.Online); } }
    public static LinkState Degradation { get { return new LinkState(eLinkState.Degradation); } }

    public LinkState(eLinkState st)
    {
      state = st;
    }

    public LinkState(LinkState st)
    {
      state = st.state;
    }

    public bool Equals(LinkState other)
    {
      return state == other.state;
    }

    public eLinkState Value { get { return state; } }
    public override string ToString() { return state.ToString(); }
  }

  /// <summary>
  /// Тип рейтинга.
  /// </summary>
  public struct DMRating : IEquatable<DMRating>
  {
    /// <summary>
    /// The numbers set the severity order used by Worse and Best: Unknown (2) ranks between Warn
    /// and Alarm. A default DMRating is Norm.
    /// </summary>
    public enum eDMRating : int {
      Norm = 0, // Оборудование работает в штатном режиме.
      Warn = 1, //Требуется вмешательство ремонтного персонала.
      Unknown = 2, // Неизвестно. В различных случаях – устройство неисправно, нет связи, сигнал не определен…
      Alarm = 3, // Надо срочно передать информацию оператору т.к. существуют проблемы с безопасной работой – например, отсутствует резервирование или есть признаки аварии (задымление, затопление).
    }
    
    eDMRating state;

    public static DMRating Norm { get { return new DMRating(eDMRating.Norm); } }
    public static DMRating Warn { get { return new DMRating(eDMRating.Warn); } }
    public static DMRating Alarm { get { return new DMRating(eDMRating.Alarm); } }
    public static DMRating Unknown { get { return new DMRating(eDMRating.Unknown); } }

    public DMRating(eDMRating st)
    {
      state = st;
    }

    public DMRating(DMRating st)
    {
      state = st.state;
    }

    public bool Equals(DMRating other)
    {
      return state == other.state;
    }

    public eDMRating Value { get { return state; } }

    /// <summary>
    /// Returns the higher level, and a on a tie. Example: Worse(Warn, Unknown) gives Unknown.
    /// </summary>
    public static DMRating Worse(DMRating a, DMRating b)
    {
      return a.state >= b.state ? a : b;
    }

    /// <summary>
    /// Returns the lower level, and b on a tie. Example: Best(Alarm, Warn) gives Warn.
    /// </summary>
    public static DMRating Best(DMRating a, DMRating b)
    {
      return a.state >= b.state ? b : a;
    }

    /// <summary>
    /// Each of the four levels maps to the Rating of the same name. Rating.Fail is never produced.
    /// </summary>
    public Rating asRating()
    {
      switch(state) {
      case eDMRating.Norm: return Rating.Ok;
      case eDMRating.Warn: return Rating.Warn;
      case eDMRating.Unknown: return Rating.Unknown;
      case eDMRating.Alarm: return Rating.Alarm;
      }

      // Reached only for a state outside the four named members, for example one cast from an
      // out-of-range int.
      throw new ArgumentOutOfRangeException();
    }

    public override string ToString()
    {
      return state.ToString();
    }
  }
}
