/*
 * Builds a small Word document in memory with Open XML, fills it through DocxTemplate, saves it to
 * a temporary file and reopens it to check the text. The document holds a tagged content control
 * in a paragraph and a table row of tagged cells. DynamicTable is called once per column tag with
 * the values for every row. The saved table must then hold one row per value, each pairing the
 * values of the same index.
 */
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Net.Services.Utils;
using Xunit;

namespace Net.Services.Tests
{
  public class DocxTemplateTests
  {
    /// <summary>
    /// A table cell wrapped in a content control tagged with tag. Its text is the tag as well, so a
    /// cell left unfilled would show up in the row text.
    /// </summary>
    static SdtCell Cell(string tag) =>
      new SdtCell(new SdtProperties(new Tag { Val = tag }),
        new SdtContentCell(new TableCell(new Paragraph(new Run(new Text(tag))))));

    /// <summary>
    /// A template as 022's act uses it: a table row with one control per column, and a tag in text.
    /// </summary>
    static MemoryStream Template()
    {
      var stream = new MemoryStream();
      // The package is written into the stream when the document is disposed, so the using block
      // must close before the stream is rewound.
      using (var doc = WordprocessingDocument.Create(stream, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
      {
        doc.AddMainDocumentPart().Document = new Document(new Body(
          new Paragraph(new SdtRun(new SdtProperties(new Tag { Val = "NowDate" }), new SdtContentRun(new Run(new Text("date"))))),
          new Table(new TableRow(Cell("ChanNum"), Cell("Frequency")))));
      }
      // Rewinding lets DocxTemplate read the package from its start.
      stream.Position = 0;
      return stream;
    }

    [Fact]
    public void Dynamic_tables_get_a_row_per_value_and_tags_their_text()
    {
      var file = Path.GetTempFileName();
      using (var template = new DocxTemplate(Template()))
      {
        template.DynamicTable("ChanNum", new[] { "1", "2", "3" });
        template.DynamicTable("Frequency", new[] { "108.1", "108.2", "108.3" });
        template.Tag("NowDate", "13.12.2026");
        template.Save(file);
      }

      using (var doc = WordprocessingDocument.Open(file, false))
      {
        var body = doc.MainDocumentPart.Document.Body;
        var rows = body.Descendants<TableRow>().Select(r => string.Join("|", r.Descendants<Text>().Select(t => t.Text))).ToArray();
        // Each row's texts are joined with |, and only the three filled rows are present: the
        // template row itself is gone.
        Assert.Equal(new[] { "1|108.1", "2|108.2", "3|108.3" }, rows);
        // Tag replaced the text of the date run in the first paragraph.
        Assert.Equal("13.12.2026", body.Elements<Paragraph>().First().InnerText);
      }
      File.Delete(file);
    }
  }
}
