using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using ElbeBex.Mds.Wizard;
using Net.Services.ASCD;
using Xunit;

namespace ElbeBex.Mds.Tests
{
  /// <summary>
  /// The wizard's report (TestWizardViewModel.CreateAct, which PrintReport calls after a run): the
  /// wizard itself cannot be made without WPF (its pages and the VOR set's configuration widgets
  /// are WPF), so its report step is called alone.
  /// </summary>
  [Collection("bench")]
  public class ReportTests
  {
    readonly Bench bench;

    public ReportTests(Bench bench)
    {
      this.bench = bench;
    }

    [Fact]
    public async Task The_vor_report_is_written_from_its_template_with_the_tags_and_pictures_of_the_run()
    {
      var dir = Path.Combine(Path.GetTempPath(), "mds-report-" + System.Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(Path.Combine(dir, "Img"));
      // A 1x1 PNG where the oscilloscope detail saves the telephone waveform of OperateVorTelephone.
      File.WriteAllBytes(Path.Combine(dir, "Img", "Operate_Tel_ON.png"), Convert.FromBase64String(
        "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg=="));
      var report = Path.Combine(dir, "VOR_0042.docx");
      try
      {
        using (var service = await bench.Open(EConnectedBlocksEnum.Vor))
        {
          var script = new OperateVorTelephone(service, bench.Net.Lib, 1, null);
          var config = new PrintConfig { UserName = "Петров", RruSN = "0042", CommonResult = ScriptResult.Passed, SelectedScripts = new[] { "Да" } };
          typeof(TestWizardViewModel).GetMethod("CreateAct", BindingFlags.NonPublic | BindingFlags.Static)
            .Invoke(null, new object[] { new IScript[] { script }, report, EConnectedBlocksEnum.Vor, config });
        }

        using (var doc = WordprocessingDocument.Open(report, false))
        {
          var body = doc.MainDocumentPart.Document.Body;
          var controls = body.Descendants<SdtElement>().ToLookup(a => a.SdtProperties.GetFirstChild<Tag>().Val.Value);
          Assert.Equal("Петров", controls["operator"].Single().InnerText);
          Assert.Equal("соответствует", controls["result"].Single().InnerText);
          Assert.Equal("Да", controls["isSelected"].First().InnerText);
          // A script's two default values fill its key and "<key>_r".
          Assert.Equal("n/a", controls["TLFw_frq"].Single().InnerText);
          Assert.Equal("n/a", controls["TLFw_frq_r"].Single().InnerText);
          // The picture taken stands in place of its tag; the one not taken reads "n/a".
          Assert.Empty(controls["Operate_Tel_ON"]);
          Assert.Single(body.Descendants<Drawing>());
          Assert.Single(doc.MainDocumentPart.ImageParts);
          Assert.Equal("n/a", controls["Operate_Tel_OFF"].Single().InnerText);
        }
      }
      finally
      {
        Directory.Delete(dir, true);
      }
    }
  }
}
