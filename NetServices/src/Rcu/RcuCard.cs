namespace Net.Services.Rcu
{
  // The RCU_C (beacon remote control unit) types 011's ComplexStatusViewModel reads. The RCU
  // parts (013/020/021) use more of this namespace under other member names: the aliases keep
  // both sets of names on one value.

  /// <summary>How many kits the complex has (the RCU card's reserve capability).</summary>
  public enum EReserveCapsEnum
  {
    Empty = 0,
    Single = 1, One = Single,
    Double = 2
  }

  /// <summary>Rating of the complex (030 ComplexStatus.eRating: Ok, Warn, Unknown, Fail, Alarm).</summary>
  public enum RatingEnum
  {
    Nrm = 0, Ok = Nrm,
    Wrn = 1, Warning = Wrn,
    U = 2,
    RFail = 3,
    Err = 4
  }

  /// <summary>The RCU card: its kit configuration.</summary>
  public class Card
  {
    public EReserveCapsEnum Kits { get; set; }
  }

  /// <summary>The complex status of an RCU: its rating.</summary>
  public class ComplexStatus
  {
    public RatingEnum Rating { get; set; }
  }
}
