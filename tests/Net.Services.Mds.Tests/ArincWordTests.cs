/*
 * Encodes ARINC 429 words through the fixture's device library and checks the raw 32-bit layout.
 * The label sits in the low byte, the SDI in bits 8 and 9 and the data from bit 10, with odd
 * parity over the whole word. The tests also check round trips back to engineering values, two's
 * complement for negative BNR values, and the stepping of frequency grids.
 */
using Net.Services.ASCD;
using Xunit;

namespace Net.Services.Mds.Tests
{
  [Collection("mds")]
  public class ArincWordTests
  {
    readonly MdsFixture net;

    public ArincWordTests(MdsFixture net)
    {
      this.net = net;
    }

    /// <summary>
    /// Counts the set bits in the low 32 bits by clearing the lowest set bit on each pass; for
    /// example, 0b1011 takes three passes.
    /// </summary>
    static int Ones(long word)
    {
      int n = 0;
      for (var v = word & 0xFFFFFFFF; v != 0; v &= v - 1) n++;
      return n;
    }

    [Fact]
    public void Word033_codes_label_sdi_bcd_frequency_and_odd_parity()
    {
      var word = new ArincWord033(net.Lib) { SourceId = ESourceIDEnum.Kit2 };
      word.Frequence = 109.35;
      long raw = ((IArincWord)word).Word;

      // 033 octal is 3*8+3 = 27.
      Assert.Equal(27, (int)(raw & 0xFF));            // label 033 octal
      Assert.Equal(1, (int)((raw >> 8) & 3));         // SDI
      Assert.Equal(0x0935, (int)((raw >> 10) & 0xFFFF)); // BCD 09.35 (+100 MHz)
      // Odd parity: the count of ones, parity bit included, must be odd.
      Assert.Equal(1, Ones(raw) % 2);
      Assert.Equal(331.85, word.GPFrequence, 2);

      var back = new ArincWord033(net.Lib);
      back.CopyFrom(word.GetCustomWord());
      Assert.Equal(109.35, back.Frequence, 2);
      Assert.Equal(ESourceIDEnum.Kit2, back.SourceId);
    }

    [Fact]
    public void Bnr_words_code_negative_values_in_twos_complement()
    {
      var vor = new ArincWord110(net.Lib) { Azimuth = -90.0 };
      // 0x60000 is 0x80000 minus 0x20000, that is −0x20000 in the 19-bit two's complement field,
      // and the raw-word constructor turns it back into −90.
      Assert.Equal(0x60000L, (((IArincWord)vor).Word >> 10) & 0x7FFFF);
      Assert.Equal(-90.0, new ArincWord110(vor.Word).Azimuth, 3);

      var ddm = new ArincWord173(net.Lib) { Ddm = -0.155 };
      Assert.Equal(-0.155, ddm.Ddm, 4);

      var angle = new ArincWord105(net.Lib) { Angle = -45.0 };
      Assert.Equal(ESignEnum.SignNegative, angle.Word.Sign);
      Assert.Equal(-45.0, angle.Angle, 3);
    }

    [Fact]
    public void Frequency_grids_step_within_their_channels()
    {
      var freqs = ArincWord033.GetAvailableFrequencies();
      // The grid has 40 entries, keyed by the frequency text with two decimals and holding the
      // value in Hz, as 108.10 → 108100000 shows.
      Assert.Equal(40, freqs.Count);
      Assert.Equal(108100000, freqs["108.10"]);
      Assert.Equal(0, ArincWord033.ConvertToGpFrequence(108.0));

      var vor = new ArincWord034(net.Lib);
      Assert.Equal(160, vor.GetAvailableFreqCount());
      vor.Frequence = 111.85;
      // Steps follow the available list rather than a fixed increment: 111.85 goes up one step to
      // 112.00, and two steps down from there reach 111.80.
      vor.IncrementFrequency();
      Assert.Equal(112.0, vor.Frequence, 2);
      vor.DecrementFrequency();
      vor.DecrementFrequency();
      Assert.Equal(111.80, vor.Frequence, 2);
    }
  }
}
