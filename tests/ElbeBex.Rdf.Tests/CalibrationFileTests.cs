/*
 * Writes calibration tables to a file through CalibTableHelper in a chosen format version, then
 * reads them back with the format detected from the content (Auto). The `Table` helper turns a
 * flat list of numbers into the points of one table. The first test checks values, progress
 * reports, capacity and an unwritten slot. The second checks where a table in a later slot lands
 * in format Version1 and in Version2.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Net.Services.Rdf;
using Xunit;

namespace ElbeBex.Rdf.Tests
{
  public class CalibrationFileTests
  {
    /// <summary>
    /// Numbers are taken two at a time as Real then Measure, so the list must be even: (0, 1.5,
    /// 90.25, 91) gives the points (0, 1.5) and (90.25, 91).
    /// </summary>
    static CalibrationTable Table(long freq, params double[] pairs)
    {
      var t = new CalibrationTable { Freq = freq };
      for (var i = 0; i < pairs.Length; i += 2)
        t.Points.Add(new CalibrationPoint { Real = pairs[i], Measure = pairs[i + 1] });
      return t;
    }

    /// <summary>
    /// Tables written in a format read back equal from the file, whose format is found from its
    /// content (Auto).
    /// </summary>
    [Theory]
    [InlineData(TableFormatVersion.Version1)]
    [InlineData(TableFormatVersion.Version1_1)]
    [InlineData(TableFormatVersion.Version2)]
    public async Task SavedTablesLoadBackEqual(TableFormatVersion version)
    {
      // The file does not exist yet, so writing has to create it.
      var file = Path.Combine(Path.GetTempPath(), "rdf-cal-" + System.Guid.NewGuid().ToString("N") + ".csv");
      try
      {
        var tables = new Dictionary<int, CalibrationTable>
        {
          [0] = Table(108100000, 0, 1.5, 90.25, 91, 359.5, 0.125),
          [1] = Table(117950000, 45, 44.75)
        };
        var progress = new List<int>();
        var dest = CalibTableHelper.GetRdf734CalibrationFromFile(null, file, version);
        await CalibTableHelper.UnloadTables(dest, tables, (freq, index, slot, size) => progress.Add(index));
        // With tables in slots 0 and 1, the reported indexes are 1 and then 2.
        Assert.Equal(new[] { 1, 2 }, progress);

        var src = CalibTableHelper.GetRdf734CalibrationFromFile(null, file, TableFormatVersion.Auto);
        // The read-back capacity is 16 even though only two tables were written.
        Assert.Equal(16, await src.GetCapacity());
        foreach (var pair in tables)
        {
          var read = await src.Read(pair.Key);
          Assert.Equal(pair.Value.Freq, read.Freq);
          // Points are compared as (Real, Measure) tuples, so the check is by value.
          Assert.Equal(pair.Value.Points.Select(p => (p.Real, p.Measure)), read.Points.Select(p => (p.Real, p.Measure)));
        }
        // Slot 2 was never written and reads as a table with no points.
        Assert.Empty((await src.Read(2)).Points);
      }
      finally
      {
        File.Delete(file);
      }
    }

    /// <summary>
    /// Version 1 lists tables compactly: a table after an empty slot moves up; the versions with a
    /// slot number keep it in place.
    /// </summary>
    [Fact]
    public async Task OnlyNumberedFormatsKeepEmptySlots()
    {
      // GetTempFileName leaves empty files, so the writers have to overwrite them.
      var v1 = Path.GetTempFileName();
      var v2 = Path.GetTempFileName();
      try
      {
        // Only slot 3 is filled, which leaves slots 0 to 2 empty.
        var tables = new[] { new KeyValuePair<int, CalibrationTable>(3, Table(110000000, 10, 11)) };
        await CalibTableHelper.UnloadTables(CalibTableHelper.GetRdf734CalibrationFromFile(null, v1, TableFormatVersion.Version1), tables, null);
        await CalibTableHelper.UnloadTables(CalibTableHelper.GetRdf734CalibrationFromFile(null, v2, TableFormatVersion.Version2), tables, null);

        Assert.Equal(110000000, (await CalibTableHelper.GetRdf734CalibrationFromFile(null, v1, TableFormatVersion.Auto).Read(0)).Freq);
        Assert.Equal(110000000, (await CalibTableHelper.GetRdf734CalibrationFromFile(null, v2, TableFormatVersion.Auto).Read(3)).Freq);
        Assert.Empty((await CalibTableHelper.GetRdf734CalibrationFromFile(null, v2, TableFormatVersion.Auto).Read(0)).Points);
      }
      finally
      {
        File.Delete(v1);
        File.Delete(v2);
      }
    }
  }
}
