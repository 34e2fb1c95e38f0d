/*
 * Produces a DOCX act that describes the device's channel configuration and its data exports. The
 * async CreateAct reads the channel configuration from the driver and the saved export settings,
 * then turns them into string rows for channels, ARP95 serial exports and TCP/IP exports. The
 * synchronous CreateAct fills one column of a resource template per field from those rows, stamps
 * the current date and saves the file. RdfActInfo, ChannelConfig, ExportToRdf95Format and
 * ExportToIp only carry these strings between the two steps.
 */
namespace ElbeBex.Rdf
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using System.Threading.Tasks;
  using Net.Services;
  using Net.Services.Utils;
  using ElbeBex.Rdf.Properties;

  public static class RdfPrintHelper
  {
    public static async Task CreateAct(IRdfDriver rdf, IRdfExportService export, string filePath)
    {
      // The configuration must be read before the data is built, because the channel rows are
      // projected from config.Channels.
      var config = await rdf.ReadConfig();

      // The sequences are lazy LINQ queries. They run only when the second CreateAct enumerates
      // them, and each column there enumerates its sequence twice (Any, then the values), so the
      // projections and the Load calls run again each time.
      CreateAct(
        new RdfActInfo
        {
          ChannelsConfig =
            config.Channels.Select(d => new ChannelConfig
            {
              Bound = d.Bound.ToString(),
              ChanNum = d.ChannelNumber.ToString(),
              CorrectionToTheNorth = d.CorrectionToTheNorth.ToString("F1"),
              Frequency = d.Frequency.ToString()
            }),
          ExportsToIp =
            export.SaveSettings().Where(d => d.Type == RdfExportType.TcpIp).Select(d =>
              {
                // Custom holds the TCP/IP-specific part of the setting; it is parsed here and
                // paired with the common record so the next Select can read both.
                var tcp = new TcpIpRdfSettings();
                tcp.Load(d.Custom);
                return new { IpSettings = tcp, commonSettings = d };
              })
              .Select(
                (d, i) => new ExportToIp
                {
                  DataRecipientIp =
                    !String.IsNullOrEmpty(d.IpSettings.LocalAddress)
                      ? d.IpSettings.LocalAddress
                      : @"-----",
                  DataRecipientPort = d.IpSettings.LocalPort.ToString(),
                  ExportNum = (i + 1).ToString(),
                  DataSourceAddress =
                    !String.IsNullOrEmpty(d.commonSettings.DevicePath)
                      ? d.commonSettings.DevicePath
                      : @"-----",
                }),
          ExportsToRdf95Format =
            export.SaveSettings().Where(d => d.Type == RdfExportType.Arp95).Select(
              d =>
                {
                  var arp95 = new Arp95Settings();
                  arp95.Load(d.Custom);
                  return new { Arp95 = arp95, Common = d };
                })
              .Select(
                (d, i) =>
                new ExportToRdf95Format
                {
                  DataSource =
                    !String.IsNullOrEmpty(d.Common.DevicePath)
                      ? d.Common.DevicePath
                      : @"-----",
                  ExportNum = (i + 1).ToString(),
                  PortName =
                    !String.IsNullOrEmpty(d.Arp95.SerialPort)
                      ? d.Arp95.SerialPort
                      : @"-----",
                  PortSpeed = d.Arp95.BaudRate.ToString(),
                  Protocol =
                    !String.IsNullOrEmpty(
                      Arp95ProtocolToDisplayName(d.Arp95.Type))
                      ? Arp95ProtocolToDisplayName(d.Arp95.Type)
                      : @"-----",
                })
        }, filePath);
    }

    /// <summary>
    /// Maps each of the three known ARP95 types to a fixed display label; any other value throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    private static string Arp95ProtocolToDisplayName(Arp95Type type)
    {
      switch (type)
      {
        case Arp95Type.Arp1:
          return @"'ТОПАЗ 2000', 'АЛЬФА', 'НОРД'";
        case Arp95Type.Arp2:
          return @"'СИНТЕЗ', 'РАДУГА–2', 'ВНИИРА–ОВД', радиолокатор МВРЛ–СВК";
        case Arp95Type.Arp3:
          return @"Коринф";
        default:
          throw new ArgumentOutOfRangeException("type", type, null);
      }
    }

    public static void CreateAct(RdfActInfo data, string filePath)
    {
      DocxTemplate template;

      // The template bytes come from an embedded resource. The stream is disposed as soon as the
      // constructor returns, and all later calls work on the template object alone.
      using (var mem = new MemoryStream(ActPattern.TemplateRDFAct))
      {
        template = new DocxTemplate(mem);
      }

      // Each DynamicTable call fills the column named by the tag. When the source is empty, a
      // one-element array holding an empty string is passed instead of an empty sequence.
      template.DynamicTable("ChanNum",
        data.ChannelsConfig.Select(d => d.ChanNum).Any()
          ? data.ChannelsConfig.Select(d => d.ChanNum)
          : new[] { String.Empty });
      template.DynamicTable("Frequency",
        data.ChannelsConfig.Select(d => d.Frequency).Any()
          ? data.ChannelsConfig.Select(d => d.Frequency)
          : new[] { String.Empty });
      template.DynamicTable("Bound",
        data.ChannelsConfig.Select(d => d.Bound).Any()
          ? data.ChannelsConfig.Select(d => d.Bound)
          : new[] { String.Empty });
      template.DynamicTable("CorrectionToTheNorth",
        data.ChannelsConfig.Select(d => d.CorrectionToTheNorth).Any()
          ? data.ChannelsConfig.Select(d => d.CorrectionToTheNorth)
          : new[] { String.Empty });
      // All ARP95 columns are projected from the same list, so the nth value in each column
      // belongs to the same export.
      template.DynamicTable("ExpRDF95Num",
        data.ExportsToRdf95Format.Select(d => d.ExportNum).Any()
          ? data.ExportsToRdf95Format.Select(d => d.ExportNum)
          : new[] { String.Empty });
      template.DynamicTable("PortName",
        data.ExportsToRdf95Format.Select(d => d.PortName).Any()
          ? data.ExportsToRdf95Format.Select(d => d.PortName)
          : new[] { String.Empty });
      template.DynamicTable("PortSpeed",
        data.ExportsToRdf95Format.Select(d => d.PortSpeed).Any()
          ? data.ExportsToRdf95Format.Select(d => d.PortSpeed)
          : new[] { String.Empty });
      template.DynamicTable("Protocol",
        data.ExportsToRdf95Format.Select(d => d.Protocol).Any()
          ? data.ExportsToRdf95Format.Select(d => d.Protocol)
          : new[] { String.Empty });
      template.DynamicTable("DataSrcRDF95",
        data.ExportsToRdf95Format.Select(d => d.DataSource).Any()
          ? data.ExportsToRdf95Format.Select(d => d.DataSource)
          : new[] { String.Empty });
      // The TCP/IP columns are built the same way from ExportsToIp.
      template.DynamicTable("ExpIPNum",
        data.ExportsToIp.Select(d => d.ExportNum).Any()
          ? data.ExportsToIp.Select(d => d.ExportNum)
          : new[] { String.Empty });
      template.DynamicTable("DataRecIp",
        data.ExportsToIp.Select(d => d.DataRecipientIp).Any()
          ? data.ExportsToIp.Select(d => d.DataRecipientIp)
          : new[] { String.Empty });
      template.DynamicTable("DataRecPort",
        data.ExportsToIp.Select(d => d.DataRecipientPort).Any()
          ? data.ExportsToIp.Select(d => d.DataRecipientPort)
          : new[] { String.Empty });
      template.DynamicTable("DataSrcPI",
        data.ExportsToIp.Select(d => d.DataSourceAddress).Any()
          ? data.ExportsToIp.Select(d => d.DataSourceAddress)
          : new[] { String.Empty });
      // The date is the local date at the moment the act is built, in the current culture's short
      // format.
      template.Tag("NowDate", DateTime.Now.ToShortDateString());

      template.Save(filePath);
    }
  }

  public partial class RdfActInfo
  {
    public RdfActInfo()
    { }

    /// <summary>
    /// All three sequences are read without a null check in CreateAct, so each must be set; the
    /// async CreateAct sets all of them.
    /// </summary>
    public IEnumerable<ChannelConfig> ChannelsConfig { get; set; }

    public IEnumerable<ExportToRdf95Format> ExportsToRdf95Format { get; set; }

    public IEnumerable<ExportToIp> ExportsToIp { get; set; }
  }

  public class ChannelConfig
  {
    /// <summary>
    /// The constructors default every field to an empty string rather than null; the same holds for
    /// the two export row classes.
    /// </summary>
    public ChannelConfig()
    {
      ChanNum = String.Empty;
      Frequency = String.Empty;
      Bound = String.Empty;
      CorrectionToTheNorth = String.Empty;
    }

    public string ChanNum { get; set; }

    public string Frequency { get; set; }

    public string Bound { get; set; }

    public string CorrectionToTheNorth { get; set; }
  }

  public class ExportToRdf95Format
  {
    public ExportToRdf95Format()
    {
      ExportNum = String.Empty;
      PortName = String.Empty;
      PortSpeed = String.Empty;
      Protocol = String.Empty;
      DataSource = String.Empty;
    }

    public string ExportNum { get; set; }

    public string PortName { get; set; }

    public string PortSpeed { get; set; }

    public string Protocol { get; set; }

    public string DataSource { get; set; }
  }

  public class ExportToIp
  {
    public ExportToIp()
    {
      ExportNum = String.Empty;
      DataRecipientIp = String.Empty;
      DataRecipientPort = String.Empty;
      DataSourceAddress = String.Empty;
    }

    public string ExportNum { get; set; }

    public string DataRecipientIp { get; set; }

    public string DataRecipientPort { get; set; }

    public string DataSourceAddress { get; set; }
  }
}
