using System;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Net.Services;
using Net.Services.Caps;
using Net.Services.Utils;
using Xunit;

namespace ElbeBex.Caps.Tests
{
  public class CapsTests : IClassFixture<CapsNet>
  {
    readonly CapsNet net;

    public CapsTests(CapsNet net)
    {
      this.net = net;
    }

    ICaps Open()
    {
      // Opens the driver through a new UrbHost over the fixture's service, for the device at "31"
      // with VID 1310.
      return net.Await(CapsHelpers.GetCaps(new UrbHost(net.Service), CapsNet.cPath, CapsNet.cVid));
    }

    [Fact]
    public void GetCaps_lists_the_described_keys_reads_one_over_udp_and_writes_one()
    {
      net.Device.set("get", "{rc: 0, value: \"SN-0042\"}");
      net.Device.set("set", "{rc: 0}");
      string written = null;
      // This records the key and value the device receives in a set call.
      net.Device.Called += (name, args) => { if (name == "set") written = args["key"].Value + "=" + args["value"].Value; };
      using (var caps = Open())
      {
        var keys = caps.GetAvalableKeys().ToArray();
        // The keys come back in described order, so the index checks below rely on that order.
        Assert.Equal(new[] { "SerialNumber", "Model", "ProductionDate", "Calibration" }, keys.Select(a => a.Name));
        Assert.Equal("Identity", keys[0].GroupDisplayName);
        Assert.True(keys[0].IsReadOnly);
        Assert.True(keys[2].IsSecure);
        Assert.True(keys[3].IsPrivate);
        Assert.Equal("SN-0042", net.Await(caps.Get("SerialNumber")));

        net.Await(caps.Set("Model", "X-2", null));
        // The device receives the key as "2", not as the name "Model".
        Assert.Equal("2=X-2", written);
      }
    }

    [Fact]
    public void A_write_the_device_refuses_comes_back_as_its_result_code()
    {
      // The refusal is scripted as the numeric result code in the reply.
      net.Device.set("set", "{rc: " + (int)EResultCodeEnum.CAPS_AccessDenied + "}");
      using (var caps = Open())
      {
        // The driver turns the device's result code into a CapsWriteException that carries the
        // same code.
        var denied = Assert.Throws<CapsWriteException>(() => net.Await(caps.Set("ProductionDate", "2021-02-02", "")));
        Assert.Equal(EResultCodeEnum.CAPS_AccessDenied, denied.Rc);
      }
    }

    [Fact]
    public void The_export_fills_the_template_sheet_with_the_key_values()
    {
      var file = Path.Combine(Path.GetTempPath(), "caps-export-" + Guid.NewGuid().ToString("N") + ".xlsx");
      try
      {
        using (var template = new XlsxTemplate(new MemoryStream(Properties.Resources.CapsTemplate)))
        {
          template.Tag(RS.CapsWindowViewModel_SheetName, "SerialNumber", "SN-0042");
          template.Tag(RS.CapsWindowViewModel_SheetName, "Model", "X-1");
          template.Save(file);
        }

        using (var doc = SpreadsheetDocument.Open(file, false))
        {
          var texts = doc.WorkbookPart.WorksheetParts.Single().Worksheet.Descendants<Cell>().Select(a => a.InnerText).ToArray();
          Assert.Contains("SN-0042", texts);
          Assert.Contains("X-1", texts);
          // A tag that was not filled stays in the sheet as literal text.
          Assert.Contains("{SoftwareVersion}", texts);
        }
      }
      finally
      {
        File.Delete(file);
      }
    }
  }
}
