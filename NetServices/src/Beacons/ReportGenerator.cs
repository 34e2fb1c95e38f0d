/*
 * Builds .docx reports of a beacon from the records of its device interface. Init opens a channel
 * to the device and lists the interface's property names. Each report keeps the names that start
 * with one of the subclass's prefixes and reads them one by one over the channel. It flattens each
 * record into path and value rows and writes them as tables between a heading and a signature
 * line. The control modes map keeps only alarm switch rows, while the telemetry report keeps every
 * scalar.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Tormeno.Net;
using Tormeno.Net.Desc;

namespace Net.Services
{
  /// <summary>
  /// Who prints a report and for what: shown in the report's heading.
  /// </summary>
  public class PrintParamConfig
  {
    public string Airfield { get; set; }
    public string Mlc { get; set; }
    public string Sn { get; set; }
    public string Position { get; set; }
    public string FullName { get; set; }
    public DateTime Date { get; set; }
  }

  /// <summary>
  /// Writes a beacon's reports as .docx: the map of its control modes (which limits raise an
  /// alarm) and its telemetry (current values).
  /// </summary>
  public interface IReportGenerator
  {
    /// <summary>
    /// Opens the device at the path for the reports.
    /// </summary>
    Task Init(string devicePath);

    Task GenerateControlModesMap(string path, PrintParamConfig config);

    Task GenerateTelemetryReport(string path, PrintParamConfig config);
  }

  /// <summary>
  /// Reads the records of the device's own interface whose names start with the beacon's
  /// configuration or telemetry prefixes and writes each as a table of its items.
  /// </summary>
  public abstract class ReportGeneratorBase : IReportGenerator, IDisposable
  {
    private readonly IUrbHost _host;
    private UrbChannel _channel;
    /// <summary>
    /// Starts empty, so before Init no records are listed.
    /// </summary>
    private string[] _records = new string[0];

    protected ReportGeneratorBase(IUrbHost host, string title, string[] configPrefixes, string[] telemetryPrefixes)
    {
      _host = host ?? throw new ArgumentNullException(nameof(host));
      Title = title;
      ConfigPrefixes = configPrefixes;
      TelemetryPrefixes = telemetryPrefixes;
    }

    public string Title { get; }
    public string[] ConfigPrefixes { get; }
    public string[] TelemetryPrefixes { get; }

    /// <summary>
    /// Closes the previous channel before opening one for the new path, so one generator can be
    /// pointed at another device. The record list comes from the device library's description of
    /// the VID, not from the device itself.
    /// </summary>
    public Task Init(string devicePath)
    {
      var net = _host.IoC.Resolve<IUddbNetService>();
      var vid = Beacons.BeaconBase.GetVid(_host, devicePath);
      _channel?.Dispose();
      _channel = new UrbChannel(net, devicePath, vid);
      var ifc = net.DeviceLibrary.getDevice(vid)?.getInterface(WellKnownStuff.getInterfaceID(WellKnownInterface.device));
      // An unknown device or missing interface leaves the list empty, giving reports with only the
      // heading and signature.
      _records = ifc == null ? new string[0] : ifc.Properties.Items.Select(p => p.Name).ToArray();
      return Task.CompletedTask;
    }

    public Task GenerateControlModesMap(string path, PrintParamConfig config)
    {
      // Uses the configuration prefixes with alarmOnly set, so the map holds only the alarm switch
      // items of each record.
      return Generate(path, config, "Карта режимов контроля", ConfigPrefixes, true);
    }

    public Task GenerateTelemetryReport(string path, PrintParamConfig config)
    {
      return Generate(path, config, "Текущие значения параметров", TelemetryPrefixes, false);
    }

    private async Task Generate(string path, PrintParamConfig config, string caption, string[] prefixes, bool alarmOnly)
    {
      // Before Init or after Dispose there is no channel, so the report fails here before any file
      // is written.
      if (_channel == null) throw new ObjectDisposedException(nameof(ReportGeneratorBase));
      var tables = new List<System.Tuple<string, List<string[]>>>();
      // Records keep the order of the interface's property list, and a name that matches two
      // prefixes is still read only once.
      foreach (var record in _records.Where(r => prefixes.Any(r.StartsWith)))
      {
        // Reads are awaited one at a time, so a failing read stops the report with its exception
        // and no file is written.
        var value = await _channel.Get(WellKnownStuff.getInterfaceID(WellKnownInterface.device), record).ConfigureAwait(false);
        var rows = new List<string[]>();
        Flatten(value, string.Empty, rows, alarmOnly);
        tables.Add(System.Tuple.Create(record, rows));
      }
      Write(path, config, caption, tables);
    }

    /// <summary>
    /// Rows "item path; value" of every scalar item (only the alarm switches when asked).
    /// </summary>
    public static void Flatten(Instance value, string prefix, List<string[]> rows, bool alarmOnly)
    {
      // Enums count as scalars even if they carry items, so their text, not their parts, becomes
      // the row value.
      if (value.ItemsCount > 0 && !(value is EnumInstance))
      {
        for (var i = 0; i < value.ItemsCount; i++)
        {
          var item = value.getItem(i);
          // Child paths are joined with dots: item ddm inside item limits becomes "limits.ddm".
          // The top level starts with an empty prefix, so no leading dot appears.
          Flatten(item, prefix.Length == 0 ? item.Name : prefix + "." + item.Name, rows, alarmOnly);
        }
        return;
      }
      // Filters by the end of the path, ignoring case: "ddm.alarmEnable" is kept and "ddm.upper"
      // is dropped. A scalar record has the empty path, so it is dropped when alarmOnly is set.
      if (alarmOnly && !prefix.EndsWith("alarmEnable", StringComparison.OrdinalIgnoreCase))
        return;
      rows.Add(new[] { prefix, value.Text });
    }

    private void Write(string path, PrintParamConfig config, string caption, List<System.Tuple<string, List<string[]>>> tables)
    {
      using (var doc = WordprocessingDocument.Create(path, WordprocessingDocumentType.Document))
      {
        var main = doc.AddMainDocumentPart();
        var body = new Body();
        body.Append(Line(Title + ". " + caption));
        body.Append(Line("Аэродром: " + config.Airfield));
        body.Append(Line("Объект: " + config.Mlc + ", зав. № " + config.Sn));
        body.Append(Line("Устройство: " + _channel.DevicePath));
        foreach (var t in tables)
        {
          body.Append(Line(t.Item1));
          // Every border is single and 4 eighths of a point wide, so each cell is framed.
          var table = new Table(new TableProperties(new TableBorders(
            new TopBorder { Val = BorderValues.Single, Size = 4 }, new BottomBorder { Val = BorderValues.Single, Size = 4 },
            new LeftBorder { Val = BorderValues.Single, Size = 4 }, new RightBorder { Val = BorderValues.Single, Size = 4 },
            new InsideHorizontalBorder { Val = BorderValues.Single, Size = 4 }, new InsideVerticalBorder { Val = BorderValues.Single, Size = 4 })));
          // Each row holds the path, then the value. A record with no rows still gets its title
          // and an empty table.
          foreach (var r in t.Item2)
            table.Append(new TableRow(r.Select(c => new TableCell(Line(c))).ToArray()));
          body.Append(table);
        }
        // The signature line carries the date in dd.MM.yyyy form.
        body.Append(Line(config.Position + " " + config.FullName + " " + config.Date.ToString("dd.MM.yyyy")));
        main.Document = new Document(body);
        main.Document.Save();
      }
    }

    /// <summary>
    /// Null text becomes empty, and Preserve keeps leading and trailing spaces in the text.
    /// </summary>
    private static Paragraph Line(string text)
    {
      return new Paragraph(new Run(new Text(text ?? string.Empty) { Space = SpaceProcessingModeValues.Preserve }));
    }

    public void Dispose()
    {
      // Clearing the field makes later reports throw at the channel check, while a later Init can
      // still open a new channel.
      _channel?.Dispose();
      _channel = null;
    }
  }

  public class LocReportGenerator : ReportGeneratorBase
  {
    /// <summary>
    /// The localizer and glide reports use the same prefixes and differ only in title.
    /// </summary>
    public LocReportGenerator(IUrbHost host) : base(host, "Курсовой радиомаяк", new[] { "monCfg", "modLimits" }, new[] { "monStat", "modStat" }) { }
  }

  public class GlideReportGenerator : ReportGeneratorBase
  {
    public GlideReportGenerator(IUrbHost host) : base(host, "Глиссадный радиомаяк", new[] { "monCfg", "modLimits" }, new[] { "monStat", "modStat" }) { }
  }

  public class DmeReportGenerator : ReportGeneratorBase
  {
    public DmeReportGenerator(IUrbHost host) : base(host, "Дальномерный радиомаяк", new[] { "txBound", "pulseBound", "rxSens" }, new[] { "txStat", "pulseStat", "rxStat" }) { }
  }

  public class FfmReportGenerator : ReportGeneratorBase
  {
    public FfmReportGenerator(IUrbHost host) : base(host, "Монитор поля", new[] { "channelLimits", "sidAlarm" }, new[] { "sidCode" }) { }
  }
}
