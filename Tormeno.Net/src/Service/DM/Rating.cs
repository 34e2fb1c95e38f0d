/*
 * Holds a five-level severity whose enum values give its order: Ok < Warn < Unknown < Fail <
 * Alarm. Worse and Best compare by that order, and Group and the script operators use them to fold
 * several ratings into one. It converts from ComplexStatus.eRating flags and to DMRating, which
 * has only four levels.
 */
using System;
using Tormeno.Net.Driver.RCU;

namespace Tormeno.Net.Service.DM {
  /// <summary>
  /// Усиленный тип оценки устройства.
  /// </summary>
  public struct Rating : IEquatable<Rating>, IComparable<Rating>
  {
    /// <summary>
    /// The numeric order is the severity order, so Unknown ranks worse than Warn and better than
    /// Fail. A default-initialised Rating holds Ok (0).
    /// </summary>
    public enum eRating : int {
      Ok = 0,
      Warn = 1,
      Unknown = 2,
      Fail = 3,
      Alarm = 4,
    }
    private eRating rating;

    public static Rating Ok { get { return new Rating(eRating.Ok); }}
    public static Rating Warn { get { return new Rating(eRating.Warn); }}
    public static Rating Fail { get { return new Rating(eRating.Fail); }}
    public static Rating Alarm { get { return new Rating(eRating.Alarm); }}
    public static Rating Unknown { get { return new Rating(eRating.Unknown); }}
    /// <summary>
    /// On a tie CompareTo gives 0, so b is returned; both hold the same level. Example: Best(Fail,
    /// Warn) is Warn.
    /// </summary>
    public static Rating Best(Rating a, Rating b) { return a.CompareTo(b) < 0 ? a : b; }
    /// <summary>
    /// Example: Worse(Warn, Unknown) gives Unknown, because 2 &gt; 1.
    /// </summary>
    public static Rating Worse(Rating a, Rating b) { return a.CompareTo(b) > 0 ? a : b; }

    public Rating(eRating o)
    {
      rating = o;
    }

    public Rating(Rating o)
    {
      rating = o.rating;
    }

    /// <summary>
    /// Flags are tested from most to least severe, so a mix such as Warning and Fail yields Fail.
    /// If none of the four flags matches, the result is Unknown.
    /// </summary>
    public Rating(ComplexStatus.eRating o)
    {
      if (o.HasFlag(ComplexStatus.eRating.Alarm))
        rating = eRating.Alarm;
      else if (o.HasFlag(ComplexStatus.eRating.Fail))
        rating = eRating.Fail;
      else if (o.HasFlag(ComplexStatus.eRating.Warning))
        rating = eRating.Warn;
      else if (o.HasFlag(ComplexStatus.eRating.Ok))
        rating = eRating.Ok;
      else
        rating = eRating.Unknown;
    }

    public Rating clone()
    {
      return new Rating(this);
    }

    public eRating Value { get { return rating; } }

    public bool Equals(Rating other)
    {
      return rating == other.rating;
    }

    public int CompareTo(Rating other)
    {
      if (rating == other.rating) return 0;
      else if (rating < other.rating) return -1;
      else return 1;
    }

    /// <summary>
    /// Fail and Alarm both become DMRating.Alarm. Converting back with DMRating.asRating then gives
    /// Alarm, so a Fail does not survive the round trip.
    /// </summary>
    public DMRating asDMRank()
    {
      if (rating == eRating.Ok) return DMRating.Norm;
      if (rating == eRating.Warn) return DMRating.Warn;
      if (rating == eRating.Fail) return DMRating.Alarm;
      if (rating == eRating.Alarm) return DMRating.Alarm;
      return DMRating.Unknown;
    }

    public bool isOk { get { return rating == eRating.Ok; }}
    public bool isWarn { get { return rating == eRating.Warn; }}
    public bool isFail { get { return rating == eRating.Fail; }}
    public bool isAlarm { get { return rating == eRating.Alarm; }}
    public bool isUnknown { get { return rating == eRating.Unknown; }}

    public override string ToString()
    {
      return rating.ToString();
    }
  }
}
