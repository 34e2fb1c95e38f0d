/*
 * Checks UrbGuid against a GUID struct type built by hand. Sign computes the checksum, SerializeTo
 * writes each field into the instance as packed BCD, and DeserializeFrom reads the fields back.
 * Signing a record again after reading it shows whether any byte changed. The last test bounds
 * GuidDriver's serial number between whole elapsed seconds measured just before and just after the
 * call.
 */
using System;
using Tormeno.Net.Desc;
using Xunit;

namespace ElbeBex.Guid.Tests
{
  public class GuidTests
  {
    /// <summary>The identity record as the URB "ID" property holds it: every field packed BCD.</summary>
    static Instance NewRecord()
    {
      var type = new StructType { Name = "GUID" };
      // Each size counts bytes of two BCD digits each, so the 4 bytes of dec_prefix hold the 8
      // digits of 12345678.
      void add(string name, int size) => type.addItem(new StructTypeItem(name, new IntegerType { Signed = false, Size = size }));
      add("dec_prefix", 4);
      add("dec_suffix", 2);
      add("number", 2);
      add("version_hw", 2);
      add("version_sw", 2);
      add("months", 1);
      add("year", 1);
      add("checksum", 1);
      return type.instantiate();
    }

    static UrbGuid Sample()
    {
      var guid = new UrbGuid { DecPrefix = 12345678, DecSufix = 1234, Number = 42, RevPref = 3, RevSuff = 12, SoftPref = 1, SoftSuff = 7, Months = 11, Year = 24 };
      guid.Sign();
      return guid;
    }

    [Fact]
    public void Record_is_written_as_bcd_and_read_back_with_its_checksum()
    {
      var guid = Sample();
      // digit sum 36 + 10 + 6 + 3 + 3 + 1 + 7 + 2 + 6 = 74 -> 99 - 74
      Assert.Equal(25, guid.Checksum);
      var inst = NewRecord();
      guid.SerializeTo(inst);
      // Read as hex, the stored values show the decimal digits: 12345678 is stored as 0x12345678,
      // and RevSuff 12 with RevPref 3 as 0x1203.
      Assert.Equal(0x12345678L, ((IntegerInstance)inst.getItem("dec_prefix")).IntegerValue);
      Assert.Equal(0x1203L, ((IntegerInstance)inst.getItem("version_hw")).IntegerValue);
      Assert.Equal(0x25L, ((IntegerInstance)inst.getItem("checksum")).IntegerValue);

      var read = new UrbGuid();
      read.DeserializeFrom(inst);
      // Comparing tuples checks every field in one assertion.
      Assert.Equal((guid.DecPrefix, guid.DecSufix, guid.Number, guid.RevPref, guid.RevSuff, guid.SoftPref, guid.SoftSuff, guid.Months, guid.Year, guid.Checksum),
        (read.DecPrefix, read.DecSufix, read.Number, read.RevPref, read.RevSuff, read.SoftPref, read.SoftSuff, read.Months, read.Year, read.Checksum));
      var stored = read.Checksum;
      // Sign recomputes the checksum from the fields just read, so an unchanged record gives back
      // the checksum it stored.
      read.Sign();
      Assert.Equal(stored, read.Checksum);
    }

    [Fact]
    public void A_changed_byte_fails_the_checksum()
    {
      var inst = NewRecord();
      Sample().SerializeTo(inst);
      // number 42 is stored as 0x42. Writing 0x43 reads back as 43, which raises the digit sum
      // from 74 to 75, so the new checksum is 24 against the stored 25.
      inst.getItem("number").Value = 0x43;
      var read = new UrbGuid();
      read.DeserializeFrom(inst);
      var stored = read.Checksum;
      read.Sign();
      Assert.NotEqual(stored, read.Checksum);
    }

    [Fact]
    public void Generated_serial_number_counts_seconds_from_2000()
    {
      // The serial number is a whole count of seconds, so the lower bound is floored and the upper
      // bound is left exact.
      var before = (DateTime.Now - new DateTime(2000, 1, 1)).TotalSeconds;
      var sn = new GuidDriver().GenerateSerialNumber();
      var after = (DateTime.Now - new DateTime(2000, 1, 1)).TotalSeconds;
      Assert.InRange((double)sn, Math.Floor(before), after);
    }
  }
}
