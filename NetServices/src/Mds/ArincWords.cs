/*
 * Models ARINC-429 words as typed wrappers over device-described bitfields. Arinc429 holds the bit
 * layout, parity and BNR/BCD coding. ArincWordBase wraps one bitfield, pins its label, and
 * recomputes parity after changes made through SetRaw, Data or CopyFrom before it publishes the
 * word. Derived classes turn one data field into units: angles, DDM, courses or frequencies. Each
 * concrete word has two constructors: one builds a new bitfield from a device library, the other
 * wraps a word already read. Frequency words step along a channel grid that is built once per
 * class.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reactive.Subjects;
using Net.Services.ASCD;
using Tormeno.Net.Desc;

namespace Net.Services.Mds
{
  /// <summary>
  /// An ARINC-429 word: label (bits 1-8, <see cref="Address"/>), SDI (bits 9-10), data (bits
  /// 11-29), SSM (bits 30-31) and odd parity (bit 32). <see cref="Data"/> is bits 9-32, as the
  /// ASCD sends and logs custom words.
  /// </summary>
  public interface IArincWord
  {
    int Address { get; }
    long Data { get; }
    ESourceIDEnum SourceId { get; }
    long Ssm { get; set; }
    long Parity { get; set; }
    long Word { get; }
    BArincWordCustom GetCustomWord(iDeviceLibrary lib = null);
  }

  public interface IArincWord<T>
  {
    T Word { get; }
    int Address { get; }
    long Data { get; set; }
    ESourceIDEnum SourceId { get; set; }
    void CopyFrom(T word);
    void CopyFrom(BArincWordCustom word);
    IObservable<T> OnWordChanged { get; }
  }

  /// <summary>
  /// The ARINC-429 rules the words share: field layout, parity, BNR and BCD coding.
  /// </summary>
  public static class Arinc429
  {
    /// <summary>
    /// The label is the low byte, bits 1-8. DataOf keeps the next 24 bits, bits 9-32, parity
    /// included; 0x8012345B gives label 0x5B and data 0x801234.
    /// </summary>
    public static int LabelOf(long word) => (int)(word & 0xFF);
    public static long DataOf(long word) => (word >> 8) & 0xFFFFFF;

    /// <summary>The parity bit that makes the count of ones in the 32-bit word odd.</summary>
    public static long OddParity(long word)
    {
      // Counts ones in bits 1-31 only, clearing the lowest set bit on each pass, so an old parity
      // bit in bit 32 never counts; seven ones give 1 and eight give 0.
      var ones = 0;
      for (var v = word & 0x7FFFFFFF; v != 0; v &= v - 1)
        ones++;
      return ones % 2 == 0 ? 1 : 0;
    }

    /// <summary>Two's complement BNR of <paramref name="value"/> in <paramref name="bits"/> bits
    /// (sign included), full scale ±<paramref name="range"/>.</summary>
    public static long ToBnr(double value, double range, int bits)
    {
      // One LSB is the range over 2^(bits-1). For 19 bits and ±180 that is 180/262144 ≈ 0.000687°,
      // so 90 gives raw 131072.
      var lsb = range / (1L << (bits - 1));
      var raw = (long)Math.Round(value / lsb);
      var max = (1L << (bits - 1)) - 1;
      // Out-of-range values saturate rather than wrap: 180 would be 262144 but clamps to 262143. A
      // value of -90 gives -131072, which the mask turns into 393216 (0x60000) in 19 bits.
      raw = Math.Max(-max - 1, Math.Min(max, raw));
      return raw & ((1L << bits) - 1);
    }

    public static double FromBnr(long raw, double range, int bits)
    {
      // Sign-extends the raw value: with 19 bits, 393216 has bit 18 set, so 524288 is subtracted
      // to give -131072, and -131072 × 180 / 262144 = -90.
      raw &= (1L << bits) - 1;
      if ((raw & (1L << (bits - 1))) != 0)
        raw -= 1L << bits;
      return raw * range / (1L << (bits - 1));
    }

    /// <summary>BCD digits (4 bits each) of a non-negative whole number.</summary>
    public static long ToBcd(long value)
    {
      // Packs one decimal digit per nibble, lowest first: 1234 gives 0x1234. Zero and negative
      // values give 0.
      long ret = 0;
      for (var shift = 0; value > 0; shift += 4, value /= 10)
        ret |= (value % 10) << shift;
      return ret;
    }

    public static long FromBcd(long bcd)
    {
      // Reads nibbles back as decimal digits, lowest first, so 0x3500 gives 3500.
      long ret = 0, mul = 1;
      for (; bcd > 0; bcd >>= 4, mul *= 10)
        ret += (bcd & 0xF) * mul;
      return ret;
    }
  }

  /// <summary>
  /// Base of the words the tool sends and reads: wraps the word's bitfield (BArincWordNNN), keeps
  /// its label and parity right, and tells when it changes.
  /// </summary>
  public abstract class ArincWordBase<T> : IArincWord, IArincWord<T> where T : DescType
  {
    /// <summary>
    /// Fires with the wrapped word after a change. Subject calls its subscribers synchronously, on
    /// the thread that made the change.
    /// </summary>
    private readonly Subject<T> _changed = new Subject<T>();

    protected ArincWordBase(T word, int address)
    {
      // The label is kept apart from the bitfield so that CopyFrom and Data can write it back
      // later. Parity is computed once the label is in place.
      Word = word;
      Label = address;
      Item("Label").Value = (long)address;
      UpdateParity();
    }

    public T Word { get; }

    private int Label { get; }

    public int Address => Label;

    public IObservable<T> OnWordChanged => _changed;

    private BitfieldInstance Bits => (BitfieldInstance)Word.GetInstance();

    protected Instance Item(string name) => Word.GetInstance().getItem(name);

    protected long Raw(string name)
    {
      long v;
      Item(name).tryCastToLong(out v);
      return v;
    }

    protected void SetRaw(string name, long value)
    {
      Item(name).Value = value;
      Changed();
    }

    /// <summary>
    /// The explicit interface member gives the raw 32-bit value, while the public Word gives the
    /// typed wrapper.
    /// </summary>
    long IArincWord.Word => Bits.BitfieldValue;

    public long Data
    {
      get { return Arinc429.DataOf(Bits.BitfieldValue); }
      // Replaces bits 9-32 at once and writes the label back; Changed then overwrites whatever
      // parity bit the value carried. Value 0x801234 with label 5 gives 0x80123405 before parity.
      set { Bits.BitfieldValue = (value << 8) | (long)Label; Changed(); }
    }

    public ESourceIDEnum SourceId
    {
      get { return (ESourceIDEnum)Raw("SourceID"); }
      set { SetRaw("SourceID", (long)value); }
    }

    public long Ssm
    {
      get { return Raw("Ssm"); }
      set { SetRaw("Ssm", value); }
    }

    public long Parity
    {
      get { return Raw("Parity"); }
      // This setter writes the bit as given and notifies without recomputing, so a parity set here
      // stays until the next change through SetRaw, Data or CopyFrom.
      set { Item("Parity").Value = value; _changed.OnNext(Word); }
    }

    public void CopyFrom(T word)
    {
      // Copies every item, label included, then writes this wrapper's label back, so copying a
      // word with another label keeps this word's address.
      Word.GetInstance().copyFrom(word.GetInstance());
      Item("Label").Value = (long)Label;
      Changed();
    }

    /// <summary>
    /// Takes the word from a custom word (label and bits 9-32).
    /// </summary>
    public void CopyFrom(BArincWordCustom word)
    {
      // word.Data is bits 9-32; it is shifted back above this wrapper's label, and the custom
      // word's own label is dropped.
      Bits.BitfieldValue = (word.Data << 8) | (long)Label;
      Changed();
    }

    public BArincWordCustom GetCustomWord(iDeviceLibrary lib = null)
    {
      // Without a library argument, the one given at construction is used; constructors that wrap
      // an existing word pass none.
      var ret = new BArincWordCustom(lib ?? Lib);
      ret.Address = Address;
      ret.Data = Data;
      return ret;
    }

    protected abstract iDeviceLibrary Lib { get; }

    protected void Changed()
    {
      // Parity is recomputed before observers are told, so they never see the word with stale
      // parity.
      UpdateParity();
      _changed.OnNext(Word);
    }

    private void UpdateParity()
    {
      // Bit 32, the parity bit itself, is masked off so the new parity does not depend on the old
      // one.
      var bits = Bits.BitfieldValue & 0x7FFFFFFF;
      Item("Parity").Value = Arinc429.OddParity(bits);
    }
  }

  /// <summary>A word whose data is one BNR angle (degrees, ±180).</summary>
  public abstract class ArincBnrAngleWord<T> : ArincWordBase<T> where T : DescType
  {
    private readonly string _field;
    private readonly int _bits;
    private readonly iDeviceLibrary _lib;

    /// <summary>
    /// field names the bitfield item that holds the angle, and bits is its width including the
    /// sign. 19 bits give ≈0.000687° per step; 16 bits (word 222) give 180/32768 ≈ 0.0055°.
    /// </summary>
    protected ArincBnrAngleWord(T word, iDeviceLibrary lib, int address, string field, int bits) : base(word, address)
    {
      _lib = lib;
      _field = field;
      _bits = bits;
    }

    protected override iDeviceLibrary Lib => _lib;

    protected double Angle
    {
      get { return Arinc429.FromBnr(Raw(_field), 180.0, _bits); }
      set { SetRaw(_field, Arinc429.ToBnr(value, 180.0, _bits)); }
    }
  }

  /// <summary>A word whose data is a BCD course 0-359.9°.</summary>
  public abstract class ArincBcdCourseWord<T> : ArincWordBase<T> where T : DescType
  {
    private readonly iDeviceLibrary _lib;

    protected ArincBcdCourseWord(T word, iDeviceLibrary lib, int address) : base(word, address)
    {
      _lib = lib;
    }

    protected override iDeviceLibrary Lib => _lib;

    public double Azimuth
    {
      get { return Arinc429.FromBcd(Raw("Direction")) / 10.0; }
      // Wraps the value into 0-360 before scaling to tenths: -10 becomes 350, stored as BCD
      // 0x3500, and 725.3 becomes 5.3, stored as 0x53.
      set { SetRaw("Direction", Arinc429.ToBcd((long)Math.Round((value % 360 + 360) % 360 * 10))); }
    }
  }

  /// <summary>
  /// Each word's address is the decimal value of the octal label in its name: 005 is 5, 100 is 64,
  /// 222 is 146.
  /// </summary>
  public class ArincWord005 : ArincBnrAngleWord<BArincWord005>
  {
    public ArincWord005(iDeviceLibrary lib) : base(new BArincWord005(lib), lib, 5, "AzimutOffset", 19) { }
    public ArincWord005(BArincWord005 word) : base(word, null, 5, "AzimutOffset", 19) { }
    public double AzimuthOffset { get { return Angle; } set { Angle = value; } }
  }

  public class ArincWord100 : ArincBnrAngleWord<BArincWord100>
  {
    public ArincWord100(iDeviceLibrary lib) : base(new BArincWord100(lib), lib, 64, "BinaryAngle", 19) { }
    public ArincWord100(BArincWord100 word) : base(word, null, 64, "BinaryAngle", 19) { }
    public double Azimuth { get { return Angle; } set { Angle = value; } }
  }

  public class ArincWord110 : ArincBnrAngleWord<BArincWord110>
  {
    public ArincWord110(iDeviceLibrary lib) : base(new BArincWord110(lib), lib, 72, "BinaryAngle", 19) { }
    public ArincWord110(BArincWord110 word) : base(word, null, 72, "BinaryAngle", 19) { }
    public double Azimuth { get { return Angle; } set { Angle = value; } }
  }

  public class ArincWord222 : ArincBnrAngleWord<BArincWord222>
  {
    public ArincWord222(iDeviceLibrary lib) : base(new BArincWord222(lib), lib, 146, "BinaryAngle", 16) { }
    public ArincWord222(BArincWord222 word) : base(word, null, 146, "BinaryAngle", 16) { }
    public double Azimuth { get { return Angle; } set { Angle = value; } }
  }

  /// <summary>Word 105: BNR angle whose sign is its own field (bit 29).</summary>
  public class ArincWord105 : ArincWordBase<BArincWord105>
  {
    private readonly iDeviceLibrary _lib;
    public ArincWord105(iDeviceLibrary lib) : base(new BArincWord105(lib), 69) { _lib = lib; }
    public ArincWord105(BArincWord105 word) : base(word, 69) { }
    protected override iDeviceLibrary Lib => _lib;

    public double Angle
    {
      // The 19-bit BNR is split across two items: Sign holds the top bit and BinaryAngle the low
      // 18. They are joined with a shift of 18 before decoding.
      get { return Arinc429.FromBnr((Raw("Sign") << 18) | Raw("BinaryAngle"), 180.0, 19); }
      set
      {
        var raw = Arinc429.ToBnr(value, 180.0, 19);
        // BinaryAngle is written without a notification and Sign through SetRaw, so parity is
        // recomputed and observers are told once, after both halves are set. -90 gives BinaryAngle
        // 131072 and Sign 1.
        Item("BinaryAngle").Value = raw & 0x3FFFF;
        SetRaw("Sign", raw >> 18);
      }
    }
  }

  /// <summary>Words 173/174: BNR difference in depth of modulation.</summary>
  public abstract class ArincDdmWord<T> : ArincWordBase<T> where T : DescType
  {
    private readonly double _range;
    private readonly iDeviceLibrary _lib;
    /// <summary>
    /// range is the full scale of the 19-bit DDM: 0.4 for word 173 and 0.8 for word 174. On word
    /// 173, a DDM of 0.1 is raw 65536.
    /// </summary>
    protected ArincDdmWord(T word, iDeviceLibrary lib, int address, double range) : base(word, address) { _lib = lib; _range = range; }
    protected override iDeviceLibrary Lib => _lib;

    public double Ddm
    {
      get { return Arinc429.FromBnr(Raw("BinaryDDM"), _range, 19); }
      set { SetRaw("BinaryDDM", Arinc429.ToBnr(value, _range, 19)); }
    }
  }

  public class ArincWord173 : ArincDdmWord<BArincWord173>
  {
    public ArincWord173(iDeviceLibrary lib) : base(new BArincWord173(lib), lib, 123, 0.4) { }
    public ArincWord173(BArincWord173 word) : base(word, null, 123, 0.4) { }
  }

  public class ArincWord174 : ArincDdmWord<BArincWord174>
  {
    public ArincWord174(iDeviceLibrary lib) : base(new BArincWord174(lib), lib, 124, 0.8) { }
    public ArincWord174(BArincWord174 word) : base(word, null, 124, 0.8) { }
  }

  public class ArincWord017 : ArincBcdCourseWord<BArincWord017>
  {
    public ArincWord017(iDeviceLibrary lib) : base(new BArincWord017(lib), lib, 15) { }
    public ArincWord017(BArincWord017 word) : base(word, null, 15) { }
  }

  public class ArincWord024 : ArincBcdCourseWord<BArincWord024>
  {
    public ArincWord024(iDeviceLibrary lib) : base(new BArincWord024(lib), lib, 20) { }
    public ArincWord024(BArincWord024 word) : base(word, null, 20) { }
  }

  public class ArincWord027 : ArincBcdCourseWord<BArincWord027>
  {
    public ArincWord027(iDeviceLibrary lib) : base(new BArincWord027(lib), lib, 23) { }
    public ArincWord027(BArincWord027 word) : base(word, null, 23) { }
  }

  /// <summary>
  /// Words 033/034: a frequency 100.00-199.99 MHz as four BCD digits (tens, units, tenths and
  /// hundredths of MHz), stepped over the word's grid of channels.
  /// </summary>
  public abstract class ArincFrequencyWord<T> : ArincWordBase<T> where T : DescType
  {
    private readonly iDeviceLibrary _lib;
    protected ArincFrequencyWord(T word, iDeviceLibrary lib, int address) : base(word, address) { _lib = lib; }
    protected override iDeviceLibrary Lib => _lib;

    protected abstract IList<double> Grid { get; }

    /// <summary>Frequency, MHz.</summary>
    public double Frequence
    {
      // The field holds the part above 100 MHz in hundredths as four BCD digits: 108.10 is stored
      // as 810 (0x810) and read back as 100 + 8.10.
      get { return 100.0 + Arinc429.FromBcd(Raw("Frequency")) / 100.0; }
      // Math.Round absorbs floating-point error, since (108.1 - 100) × 100 need not come out
      // exactly 810.
      set { SetRaw("Frequency", Arinc429.ToBcd((long)Math.Round((value - 100.0) * 100))); }
    }

    public int GetAvailableFreqCount() => Grid.Count;

    public void IncrementFrequency() => Step(1);

    public void DecrementFrequency() => Step(-1);

    /// <summary>
    /// A frequency off the grid jumps to the first channel. Otherwise the index moves one step and
    /// is clamped, so stepping past either end stays on the end channel instead of wrapping.
    /// </summary>
    private void Step(int dir)
    {
      var grid = Grid;
      var i = Index(grid, Frequence);
      Frequence = grid[Math.Max(0, Math.Min(grid.Count - 1, i < 0 ? 0 : i + dir))];
    }

    protected static int Index(IList<double> grid, double f)
    {
      // Matches within 0.001 MHz, so values that drift in floating point still find their channel;
      // returns -1 when none matches.
      for (var i = 0; i < grid.Count; i++)
        if (Math.Abs(grid[i] - f) < 0.001)
          return i;
      return -1;
    }

    /// <summary>
    /// Formats with two decimals in the invariant culture, so keys read "108.10" whatever the
    /// system locale.
    /// </summary>
    internal static string Key(double f) => f.ToString("F2", CultureInfo.InvariantCulture);
  }

  /// <summary>
  /// Word 033: ILS frequency. Localizer channels are 108.10-111.95 MHz with odd tenths; each
  /// pairs with one glide path frequency (ICAO Annex 10).
  /// </summary>
  public class ArincWord033 : ArincFrequencyWord<BArincWord033>
  {
    /// <summary>
    /// Filled by the static constructor. ConvertToGpFrequence reads GpGrid at the same index, so
    /// the two arrays must keep the same length and order.
    /// </summary>
    private static readonly double[] LocGrid;
    private static readonly double[] GpGrid =
    {
      334.70, 334.55, 334.10, 333.95, 329.90, 329.75, 330.50, 330.35, 329.30, 329.15,
      331.40, 331.25, 332.00, 331.85, 332.60, 332.45, 333.20, 333.05, 333.80, 333.65,
      334.40, 334.25, 335.00, 334.85, 329.60, 329.45, 330.20, 330.05, 330.80, 330.65,
      331.70, 331.55, 332.30, 332.15, 332.90, 332.75, 333.50, 333.35, 331.10, 330.95
    };

    static ArincWord033()
    {
      var grid = new List<double>();
      // Four MHz values (108-111), times five odd tenths, times two (x.x0 and x.x5), give 40
      // channels: 108.10, 108.15, 108.30, up to 111.95.
      for (var mhz = 108; mhz <= 111; mhz++)
        for (var tenth = 1; tenth <= 9; tenth += 2)
        {
          grid.Add(mhz + tenth / 10.0);
          grid.Add(mhz + tenth / 10.0 + 0.05);
        }
      LocGrid = grid.ToArray();
    }

    /// <summary>
    /// A new word starts on the first localizer channel, 108.10 MHz; a wrapped word keeps the
    /// frequency it was read with.
    /// </summary>
    public ArincWord033(iDeviceLibrary lib) : base(new BArincWord033(lib), lib, 27) { Frequence = LocGrid[0]; }
    public ArincWord033(BArincWord033 word) : base(word, null, 27) { }

    protected override IList<double> Grid => LocGrid;

    public int GetAvailableFreqCount(EIlsWorkModeEnum mode) => LocGrid.Length;

    /// <summary>The glide path frequency (MHz) paired with this word's localizer frequency.</summary>
    public double GPFrequence => ConvertToGpFrequence(Frequence);

    /// <summary>Localizer channels: "108.10" -> 108100000 Hz.</summary>
    public static Dictionary<string, int> GetAvailableFrequencies(EIlsWorkModeEnum mode = EIlsWorkModeEnum.Ils)
    {
      // Keys come from Key, and values are Hz rounded to int, so 108.15 maps to 108150000.
      return LocGrid.ToDictionary(Key, a => (int)Math.Round(a * 1e6));
    }

    public static Dictionary<string, int> GetGpAvailableFrequencies()
    {
      // Sorted ascending before keying. ToDictionary throws if two values format to the same key.
      return GpGrid.OrderBy(a => a).ToDictionary(Key, a => (int)Math.Round(a * 1e6));
    }

    /// <summary>
    /// The glide path frequency (MHz) paired with a localizer frequency (MHz); 0 when the
    /// frequency is no localizer channel.
    /// </summary>
    public static double ConvertToGpFrequence(double loc)
    {
      // A frequency that is not a localizer channel gives 0, so callers can tell the two cases
      // apart.
      var i = Index(LocGrid, loc);
      return i < 0 ? 0 : GpGrid[i];
    }
  }

  /// <summary>
  /// Word 034: VOR frequency, 108.00-117.95 MHz in 50 kHz steps; below 112 MHz only the even
  /// tenths (the odd ones are ILS channels).
  /// </summary>
  public class ArincWord034 : ArincFrequencyWord<BArincWord034>
  {
    /// <summary>
    /// 200 steps of 0.05 MHz cover 108.00-117.95. Below 112, only entries whose whole tenths are
    /// even stay (108.05 stays, 108.10 and 108.15 go), leaving 40 + 120 = 160 channels. The 1e-6
    /// keeps a product that lands just under a whole tenth from flooring to an odd one, and the
    /// rounding removes step drift.
    /// </summary>
    private static readonly double[] VorGrid = Enumerable.Range(0, 200).Select(i => 108.0 + i * 0.05)
      .Where(f => f >= 112.0 - 0.001 || ((int)Math.Floor(f * 10 + 1e-6) % 2) == 0).Select(f => Math.Round(f, 2)).ToArray();

    /// <summary>
    /// A new word starts on the first VOR channel, 108.00 MHz; a wrapped word keeps its read
    /// frequency.
    /// </summary>
    public ArincWord034(iDeviceLibrary lib) : base(new BArincWord034(lib), lib, 28) { Frequence = VorGrid[0]; }
    public ArincWord034(BArincWord034 word) : base(word, null, 28) { }

    protected override IList<double> Grid => VorGrid;

    /// <summary>The VOR channels, MHz.</summary>
    public IEnumerable<double> GetAvailableFreq => VorGrid;
  }
}
