using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Tormeno.Net.Desc;

namespace Net.Services.Rdf
{
  /// <summary>
  /// One pair of a calibration table: the real bearing (from the aircraft) and the one the
  /// direction finder measured, in degrees.
  /// </summary>
  public class CalibrationPoint
  {
    public double Real { get; set; }
    public double Measure { get; set; }
  }

  /// <summary>
  /// The calibration table of one frequency (Hz).
  /// </summary>
  public class CalibrationTable
  {
    public CalibrationTable()
    {
      Points = new List<CalibrationPoint>();
    }

    public long Freq { get; set; }
    public List<CalibrationPoint> Points { get; set; }
  }

  /// <summary>
  /// Progress of reading or writing tables: the table's frequency, the one-based count done, the
  /// slot and the number of tables in all.
  /// </summary>
  public delegate void ProgressDelegate(long freq, int index, int tableNumber, int size);

  /// <summary>
  /// Layouts of a calibration file (.csv). Auto reads whichever the file holds; a file written
  /// with Auto is written as Version2.
  /// </summary>
  public enum TableFormatVersion
  {
    Auto,
    Version1,
    Version1_1,
    Version2
  }

  /// <summary>
  /// Where calibration tables are kept: a fixed number of slots, each read and written whole.
  /// </summary>
  public interface ICalibrationDataSource
  {
    /// <summary>
    /// The device path or the file name.
    /// </summary>
    string GetPath();

    Task<int> GetCapacity();

    /// <summary>
    /// The table of the slot (no points when the slot is empty); throws
    /// InvalidOperationException, with the slot in its Data, when the slot cannot be read.
    /// </summary>
    Task<CalibrationTable> Read(int slot);

    Task Write(int slot, CalibrationTable table);
  }

  public static class CalibTableHelper
  {
    public const string ReadMethod = "mReadCalibrationTable";
    public const string WriteMethod = "mWriteCalibrationTable";
    public const string CountMethod = "mGetCalibrationTableCount";

    /// <summary>
    /// The tables of the RDF-734 at the path, or null when its interface has no calibration tables.
    /// </summary>
    public static async Task<ICalibrationDataSource> GetRdf734CalibrationFromDevice(IUrbHost host, string path)
    {
      var remote = await RdfRemote.Open(host, path);
      if (remote == null || !remote.HasMethod(ReadMethod))
      {
        remote?.Dispose();
        return null;
      }
      return new DeviceCalibrationDataSource(remote);
    }

    /// <summary>
    /// As <see cref="GetRdf734CalibrationFromDevice"/>, with the interface taken from the
    /// description of <paramref name="vid"/>, so the device need not be in the map yet.
    /// </summary>
    public static async Task<ICalibrationDataSource> GetRdf734CalibrationFromDeviceByMem(IUrbHost host, string path, int vid)
    {
      var remote = await RdfRemote.Open(host, path, vid);
      if (remote == null || !remote.HasMethod(ReadMethod))
      {
        remote?.Dispose();
        return null;
      }
      return new DeviceCalibrationDataSource(remote);
    }

    public static ICalibrationDataSource GetRdf734CalibrationFromFile(IUrbHost host, string file, TableFormatVersion version)
    {
      return new FileCalibrationDataSource(file, version);
    }

    public static async Task<bool> IsSupportCalibrationDataSource(IUrbHost host, string path)
    {
      using (var remote = await RdfRemote.Open(host, path))
        return remote != null && remote.HasMethod(ReadMethod) && remote.HasMethod(WriteMethod);
    }

    /// <summary>
    /// Writes each table to its slot, reporting after each one.
    /// </summary>
    public static async Task UnloadTables(ICalibrationDataSource dest, IEnumerable<KeyValuePair<int, CalibrationTable>> tables, ProgressDelegate progress)
    {
      var list = tables.ToList();
      var index = 0;
      foreach (var table in list)
      {
        await dest.Write(table.Key, table.Value);
        index++;
        progress?.Invoke(table.Value.Freq, index, table.Key, list.Count);
      }
    }
  }

  /// <summary>
  /// Tables kept by the device: read with mReadCalibrationTable(number) -> sCalibrationTable, written with
  /// mWriteCalibrationTable(number, table), counted with mGetCalibrationTableCount -> u8.
  /// A table is {freq; points[] of {real; measure}}.
  /// </summary>
  internal class DeviceCalibrationDataSource : ICalibrationDataSource
  {
    private readonly RdfRemote _remote;

    public DeviceCalibrationDataSource(RdfRemote remote)
    {
      _remote = remote;
    }

    public string GetPath()
    {
      return _remote.Path;
    }

    public async Task<int> GetCapacity()
    {
      var ret = await _remote.Call(CalibTableHelper.CountMethod);
      return (int)((IntegerInstance)ret).IntegerValue;
    }

    public async Task<CalibrationTable> Read(int slot)
    {
      Instance ret;
      try
      {
        ret = await _remote.Call(CalibTableHelper.ReadMethod, args => args["number"].Value = slot);
      }
      catch (InvalidOperationException ex)
      {
        ex.Data["slot"] = slot;
        throw;
      }
      var table = ret;
      var result = new CalibrationTable { Freq = ((IntegerInstance)table.getItem("freq")).IntegerValue };
      var points = (ArrayInstance)table.getItem("points");
      for (var i = 0; i < points.Length; i++)
      {
        var p = points.getItem(i);
        result.Points.Add(new CalibrationPoint
        {
          Real = ((RealInstance)p.getItem("real")).RealValue,
          Measure = ((RealInstance)p.getItem("measure")).RealValue
        });
      }
      return result;
    }

    public Task Write(int slot, CalibrationTable table)
    {
      return _remote.Call(CalibTableHelper.WriteMethod, args =>
      {
        args["number"].Value = slot;
        var t = args["table"];
        t.getItem("freq").Value = table.Freq;
        var points = (ArrayInstance)t.getItem("points");
        points.Length = table.Points.Count;
        for (var i = 0; i < table.Points.Count; i++)
        {
          points.getItem(i).getItem("real").Value = table.Points[i].Real;
          points.getItem(i).getItem("measure").Value = table.Points[i].Measure;
        }
      });
    }
  }

  /// <summary>
  /// Tables kept in a .csv file (';' separated, invariant numbers), 16 slots:
  /// Version1   - per table a line "freq;F", then one "real;measure" line per point, then an
  ///              empty line; empty slots are left out and the tables fill the first slots.
  /// Version1_1 - first line "RDF734;1.1", then as Version1 with "table;N;freq;F" heading each
  ///              table (N the slot), so empty slots keep their place.
  /// Version2   - first line "RDF734;2.0", then one line per slot:
  ///              "N;F;real1;measure1;real2;measure2...".
  /// The file is read at the first access and written whole after every write.
  /// </summary>
  internal class FileCalibrationDataSource : ICalibrationDataSource
  {
    public const int Capacity = 16;
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    private readonly string _file;
    private TableFormatVersion _version;
    private CalibrationTable[] _tables;

    public FileCalibrationDataSource(string file, TableFormatVersion version)
    {
      _file = file;
      _version = version;
    }

    public string GetPath()
    {
      return _file;
    }

    public Task<int> GetCapacity()
    {
      return Task.FromResult(Capacity);
    }

    public Task<CalibrationTable> Read(int slot)
    {
      Load();
      return Task.FromResult(_tables[slot] ?? new CalibrationTable());
    }

    public Task Write(int slot, CalibrationTable table)
    {
      if (_tables == null)
        _tables = File.Exists(_file) && _version == TableFormatVersion.Auto ? Parse(File.ReadAllLines(_file), ref _version) : new CalibrationTable[Capacity];
      _tables[slot] = table;
      File.WriteAllText(_file, Format(_tables, _version == TableFormatVersion.Auto ? TableFormatVersion.Version2 : _version), Encoding.UTF8);
      return Task.CompletedTask;
    }

    private void Load()
    {
      if (_tables != null)
        return;
      _tables = File.Exists(_file) ? Parse(File.ReadAllLines(_file), ref _version) : new CalibrationTable[Capacity];
    }

    internal static CalibrationTable[] Parse(string[] lines, ref TableFormatVersion version)
    {
      var tables = new CalibrationTable[Capacity];
      var rows = lines.Select(l => l.Trim()).ToList();
      var head = rows.FirstOrDefault(l => l.Length != 0)?.Split(';');
      if (version == TableFormatVersion.Auto)
        version = head != null && head[0] == "RDF734" && head.Length > 1
          ? (head[1] == "2.0" ? TableFormatVersion.Version2 : TableFormatVersion.Version1_1)
          : TableFormatVersion.Version1;
      if (version != TableFormatVersion.Version1)
        rows.RemoveAt(rows.FindIndex(l => l.Length != 0));

      if (version == TableFormatVersion.Version2)
      {
        foreach (var row in rows.Where(l => l.Length != 0))
        {
          var f = row.Split(';');
          var table = new CalibrationTable { Freq = long.Parse(f[1], Inv) };
          for (var i = 2; i + 1 < f.Length; i += 2)
            table.Points.Add(new CalibrationPoint { Real = double.Parse(f[i], Inv), Measure = double.Parse(f[i + 1], Inv) });
          tables[int.Parse(f[0], Inv)] = table;
        }
        return tables;
      }

      CalibrationTable current = null;
      var next = 0;
      foreach (var row in rows)
      {
        if (row.Length == 0)
        {
          current = null;
          continue;
        }
        var f = row.Split(';');
        if (f[0] == "freq" || f[0] == "table")
        {
          var slot = f[0] == "table" ? int.Parse(f[1], Inv) : next;
          current = new CalibrationTable { Freq = long.Parse(f[f.Length - 1], Inv) };
          tables[slot] = current;
          next = slot + 1;
          continue;
        }
        current.Points.Add(new CalibrationPoint { Real = double.Parse(f[0], Inv), Measure = double.Parse(f[1], Inv) });
      }
      return tables;
    }

    internal static string Format(CalibrationTable[] tables, TableFormatVersion version)
    {
      var sb = new StringBuilder();
      if (version == TableFormatVersion.Version2)
      {
        sb.AppendLine("RDF734;2.0");
        for (var i = 0; i < tables.Length; i++)
        {
          if (tables[i] == null || tables[i].Points.Count == 0)
            continue;
          sb.Append(i.ToString(Inv)).Append(';').Append(tables[i].Freq.ToString(Inv));
          foreach (var p in tables[i].Points)
            sb.Append(';').Append(p.Real.ToString("R", Inv)).Append(';').Append(p.Measure.ToString("R", Inv));
          sb.AppendLine();
        }
        return sb.ToString();
      }

      if (version == TableFormatVersion.Version1_1)
        sb.AppendLine("RDF734;1.1");
      for (var i = 0; i < tables.Length; i++)
      {
        if (tables[i] == null || tables[i].Points.Count == 0)
          continue;
        sb.AppendLine(version == TableFormatVersion.Version1_1
          ? string.Format(Inv, "table;{0};freq;{1}", i, tables[i].Freq)
          : string.Format(Inv, "freq;{0}", tables[i].Freq));
        foreach (var p in tables[i].Points)
          sb.Append(p.Real.ToString("R", Inv)).Append(';').AppendLine(p.Measure.ToString("R", Inv));
        sb.AppendLine();
      }
      return sb.ToString();
    }
  }
}
