using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using A = DocumentFormat.OpenXml.Drawing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using PIC = DocumentFormat.OpenXml.Drawing.Pictures;

namespace Net.Services.Utils
{
  /// <summary>
  /// Fills a Word (.docx) report template. The places to fill are content controls whose Tag is
  /// the name the methods take; the template is copied at construction, so its stream may be
  /// closed right after.
  /// </summary>
  public class DocxTemplate : IDisposable
  {
    private const long EmuPerPixel = 9525;

    private readonly MemoryStream _data = new MemoryStream();
    private WordprocessingDocument _document;
    private uint _drawingId;

    public DocxTemplate(Stream template)
    {
      template.CopyTo(_data);
      _data.Position = 0;
      _document = WordprocessingDocument.Open(_data, true);
    }

    /// <summary>
    /// Puts <paramref name="value"/> (null as empty) into every content control tagged
    /// <paramref name="tag"/>.
    /// </summary>
    public void Tag(string tag, string value)
    {
      foreach (var control in Controls(tag))
        SetText(control, value);
    }

    /// <summary>
    /// The n-th control tagged <paramref name="tag"/> gets the n-th value; controls beyond the
    /// values are emptied.
    /// </summary>
    public void FixedTable(string tag, IEnumerable<string> values)
    {
      var items = values?.ToArray() ?? new string[0];
      var controls = Controls(tag);
      for (int i = 0; i < controls.Count; i++)
        SetText(controls[i], i < items.Length ? items[i] : string.Empty);
    }

    /// <summary>
    /// One table row per value: the row holding the control tagged <paramref name="tag"/> is
    /// repeated until there are as many as values, then filled like
    /// <see cref="FixedTable"/>. A table whose columns are filled one call each (one tag per
    /// column) therefore gets its rows from the first call.
    /// </summary>
    public void DynamicTable(string tag, IEnumerable<string> values)
    {
      var items = values?.ToArray() ?? new string[0];
      var controls = Controls(tag);
      if (controls.Count == 0)
        return;
      while (controls.Count < items.Length)
      {
        var row = controls[controls.Count - 1].Ancestors<TableRow>().FirstOrDefault();
        if (row == null)
          break;
        var copy = (TableRow)row.CloneNode(true);
        foreach (var other in copy.Descendants<SdtElement>().Where(a => TagOf(a) != tag).ToList())
          SetText(other, string.Empty);
        row.InsertAfterSelf(copy);
        controls = Controls(tag);
      }
      FixedTable(tag, items);
    }

    /// <summary>
    /// Puts the picture file <paramref name="file"/> (at 96 dpi) in place of every control tagged
    /// <paramref name="tag"/>: the tag is used up, so a later <see cref="Tag"/> of that name (017's
    /// "n/a" for a picture not taken) leaves the picture.
    /// </summary>
    public void Image(string tag, string file)
    {
      var main = _document.MainDocumentPart;
      foreach (var control in Controls(tag))
      {
        var part = main.AddImagePart(ImageTypeOf(file));
        using (var stream = File.OpenRead(file))
          part.FeedData(stream);
        long width, height;
        using (var stream = File.OpenRead(file))
          ReadSize(stream, out width, out height);
        var run = new Run(CreateDrawing(main.GetIdOfPart(part), ++_drawingId, Path.GetFileName(file),
          width * EmuPerPixel, height * EmuPerPixel));
        SetContent(control, run);
        Unwrap(control);
      }
    }

    public void Save(string path)
    {
      _document.Save();
      using (var clone = _document.Clone(path))
      {
      }
    }

    public void Dispose()
    {
      _document?.Dispose();
      _document = null;
      _data.Dispose();
    }

    private List<SdtElement> Controls(string tag)
    {
      var main = _document.MainDocumentPart;
      var roots = new List<OpenXmlElement> { main.Document };
      roots.AddRange(main.HeaderParts.Select(a => (OpenXmlElement)a.Header));
      roots.AddRange(main.FooterParts.Select(a => (OpenXmlElement)a.Footer));
      return roots.SelectMany(a => a.Descendants<SdtElement>()).Where(a => TagOf(a) == tag).ToList();
    }

    private static string TagOf(SdtElement control)
    {
      return control.SdtProperties?.GetFirstChild<Tag>()?.Val?.Value;
    }

    /// <summary>
    /// Keeps the formatting of the control's first run and replaces its text.
    /// </summary>
    private static void SetText(SdtElement control, string value)
    {
      var firstRun = control.Descendants<Run>().FirstOrDefault();
      var run = new Run();
      if (firstRun?.RunProperties != null)
        run.RunProperties = (RunProperties)firstRun.RunProperties.CloneNode(true);
      run.AppendChild(new Text(value ?? string.Empty) { Space = SpaceProcessingModeValues.Preserve });
      SetContent(control, run);
    }

    /// <summary>
    /// The control's content becomes <paramref name="run"/>, in a paragraph where the control
    /// holds paragraphs (block or cell controls), keeping the first paragraph's properties.
    /// </summary>
    private static void SetContent(SdtElement control, Run run)
    {
      control.SdtProperties?.RemoveAllChildren<ShowingPlaceholder>();
      var content = control.Elements().FirstOrDefault(a => a is SdtContentRun || a is SdtContentBlock || a is SdtContentCell);
      if (content == null)
      {
        content = control is SdtRun ? new SdtContentRun() : (OpenXmlElement)new SdtContentBlock();
        control.AppendChild(content);
      }
      if (content is SdtContentRun)
      {
        content.RemoveAllChildren();
        content.AppendChild(run);
        return;
      }
      var container = content is SdtContentCell
        ? (OpenXmlElement)(content.Elements<TableCell>().FirstOrDefault() ?? content.AppendChild(new TableCell()))
        : content;
      var paragraphProperties = container.Descendants<Paragraph>().FirstOrDefault()?.ParagraphProperties;
      container.RemoveAllChildren<Paragraph>();
      var paragraph = new Paragraph();
      if (paragraphProperties != null)
        paragraph.ParagraphProperties = (ParagraphProperties)paragraphProperties.CloneNode(true);
      paragraph.AppendChild(run);
      container.AppendChild(paragraph);
    }

    /// <summary>The control's content takes the control's place.</summary>
    private static void Unwrap(SdtElement control)
    {
      var content = control.Elements().First(a => a is SdtContentRun || a is SdtContentBlock || a is SdtContentCell);
      foreach (var child in content.ChildElements.ToList())
      {
        child.Remove();
        control.InsertBeforeSelf(child);
      }
      control.Remove();
    }

    private static PartTypeInfo ImageTypeOf(string file)
    {
      switch (Path.GetExtension(file).ToLowerInvariant())
      {
        case ".jpg":
        case ".jpeg":
          return ImagePartType.Jpeg;
        case ".gif":
          return ImagePartType.Gif;
        case ".bmp":
          return ImagePartType.Bmp;
        default:
          return ImagePartType.Png;
      }
    }

    /// <summary>
    /// Pixel size from a PNG header (width and height, big-endian, at bytes 16..23); other formats
    /// are placed at 640x480.
    /// </summary>
    private static void ReadSize(Stream stream, out long width, out long height)
    {
      width = 640;
      height = 480;
      var header = new byte[24];
      if (stream.Read(header, 0, header.Length) != header.Length)
        return;
      if (header[0] != 0x89 || header[1] != (byte)'P' || header[2] != (byte)'N' || header[3] != (byte)'G')
        return;
      width = (header[16] << 24) | (header[17] << 16) | (header[18] << 8) | header[19];
      height = (header[20] << 24) | (header[21] << 16) | (header[22] << 8) | header[23];
    }

    private static Drawing CreateDrawing(string relationshipId, uint id, string name, long cx, long cy)
    {
      return new Drawing(
        new DW.Inline(
          new DW.Extent { Cx = cx, Cy = cy },
          new DW.EffectExtent { LeftEdge = 0L, TopEdge = 0L, RightEdge = 0L, BottomEdge = 0L },
          new DW.DocProperties { Id = id, Name = name },
          new DW.NonVisualGraphicFrameDrawingProperties(new A.GraphicFrameLocks { NoChangeAspect = true }),
          new A.Graphic(
            new A.GraphicData(
              new PIC.Picture(
                new PIC.NonVisualPictureProperties(
                  new PIC.NonVisualDrawingProperties { Id = 0U, Name = name },
                  new PIC.NonVisualPictureDrawingProperties()),
                new PIC.BlipFill(
                  new A.Blip { Embed = relationshipId },
                  new A.Stretch(new A.FillRectangle())),
                new PIC.ShapeProperties(
                  new A.Transform2D(
                    new A.Offset { X = 0L, Y = 0L },
                    new A.Extents { Cx = cx, Cy = cy }),
                  new A.PresetGeometry(new A.AdjustValueList()) { Preset = A.ShapeTypeValues.Rectangle }))
            ) { Uri = "http://schemas.openxmlformats.org/drawingml/2006/picture" })
        ) { DistanceFromTop = 0U, DistanceFromBottom = 0U, DistanceFromLeft = 0U, DistanceFromRight = 0U });
    }
  }
}
