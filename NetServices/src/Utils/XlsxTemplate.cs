using System;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace Net.Services.Utils
{
  /// <summary>
  /// Fills an Excel (.xlsx) template: a place to fill is a cell whose text is the name in braces,
  /// "{name}". The template is copied at construction, so its stream may be closed right after.
  /// </summary>
  public class XlsxTemplate : IDisposable
  {
    private readonly MemoryStream _data = new MemoryStream();
    private SpreadsheetDocument _document;

    public XlsxTemplate(Stream template)
    {
      template.CopyTo(_data);
      _data.Position = 0;
      _document = SpreadsheetDocument.Open(_data, true);
    }

    /// <summary>
    /// Every cell of sheet <paramref name="sheetName"/> whose text is "{<paramref name="name"/>}"
    /// gets <paramref name="value"/> as text. An unknown sheet or name changes nothing.
    /// </summary>
    public void Tag(string sheetName, string name, string value)
    {
      var workbook = _document.WorkbookPart;
      var sheet = workbook.Workbook.Sheets?.Elements<Sheet>().FirstOrDefault(a => a.Name?.Value == sheetName);
      if (sheet == null)
        return;
      var worksheet = (WorksheetPart)workbook.GetPartById(sheet.Id.Value);
      var placeholder = "{" + name + "}";
      foreach (var cell in worksheet.Worksheet.Descendants<Cell>())
      {
        if (TextOf(workbook, cell) != placeholder)
          continue;
        cell.RemoveAllChildren();
        cell.DataType = CellValues.InlineString;
        cell.AppendChild(new InlineString(new Text(value ?? string.Empty)));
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

    private static string TextOf(WorkbookPart workbook, Cell cell)
    {
      if (cell.DataType?.Value == CellValues.InlineString)
        return cell.InlineString?.InnerText;
      if (cell.DataType?.Value == CellValues.SharedString)
      {
        int index;
        if (!int.TryParse(cell.CellValue?.Text, out index))
          return null;
        return workbook.SharedStringTablePart?.SharedStringTable.Elements<SharedStringItem>().ElementAtOrDefault(index)?.InnerText;
      }
      return cell.CellValue?.Text;
    }
  }
}
