using System;
using System.IO;
using NLog;
using Xunit;

namespace ElbeBex.Rdf.Tests
{
  public class ExportLogTests
  {
    /// <summary>
    /// The export service's per-finder logs (RdfExportService through NLogLoggerList): the state
    /// logger of one device, asked for again under another finder's folder, writes to both folders.
    /// </summary>
    [Fact]
    public void EachFolderOfALoggerGetsItsLines()
    {
      var root = Path.Combine(Path.GetTempPath(), "rdf-log-tests-" + Guid.NewGuid());
      try
      {
        using (var logs = new NLogLoggerList(root))
        {
          logs["STATE[1.2]", "RDF-1", "Состояние"].Info("first");
          logs["STATE[1.2]", "RDF-2", "Состояние"].Info("second");
          LogManager.Flush();

          Assert.NotEmpty(Directory.GetFiles(Path.Combine(root, "RDF-1", "Состояние")));
          Assert.NotEmpty(Directory.GetFiles(Path.Combine(root, "RDF-2", "Состояние")));
        }
      }
      finally
      {
        try { Directory.Delete(root, true); } catch { }
      }
    }
  }
}
