/*
 * Sets up a fixture that copies the uddb descriptions into a fresh temporary folder, compiles them
 * there and loads the result as a device library. The fixture is built once and shared by every
 * test class in the "rdf-uddb" collection. CorrectionDevice is an IUrbDriver whose methods take
 * their argument and return types from that library. It answers them with a delegate: upload lines
 * are accepted only in index order and recorded, and the final check passes only at three lines.
 * FileUploadTests drives RdfFileUpload against it, covering success, a refused line, a rejected
 * set and a line that is too long.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using ElbeBex.UrbNet;
using Tormeno.Net.Desc;
using Tormeno.UDDB;
using Xunit;
using Instance = Tormeno.Net.Desc.Instance;

namespace ElbeBex.Rdf.Tests
{
  /// <summary>
  /// The collection name ties every class marked [Collection("rdf-uddb")] to one RdfUddbFixture
  /// instance, which is disposed after all of them.
  /// </summary>
  [CollectionDefinition("rdf-uddb")]
  public class RdfUddbCollection : ICollectionFixture<RdfUddbFixture>
  {
  }

  /// <summary>
  /// Compiles the RDF-734 descriptions (uddb/) once and opens them as 030's device library.
  /// </summary>
  public class RdfUddbFixture : IDisposable
  {
    readonly string bin;

    public RdfUddbFixture()
    {
      // Registers the code-page encodings before compiling and loading, since .NET Core offers
      // only Unicode and a few other encodings without this provider.
      Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
      // The sources go into a "src" subfolder, and the compiled output lands in this folder
      // itself, which is where db.load reads it.
      bin = Path.Combine(Path.GetTempPath(), "rdf-tests-" + Guid.NewGuid().ToString("N"));
      var src = Path.Combine(bin, "src");
      Directory.CreateDirectory(src);
      foreach (var f in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "uddb")))
        File.Copy(f, Path.Combine(src, Path.GetFileName(f)));
      new Compiler().compile(src, bin, new List<string> { "ru" }, new List<string>(), new List<string>());
      var db = new UDDB();
      db.load(bin, "ru");
      Library = new DeviceLibrary(db);
    }

    public iDeviceLibrary Library { get; }

    /// <summary>
    /// Finds the method by device VID, interface name and method name; First throws if no method of
    /// the interface has that name.
    /// </summary>
    public iMethod Method(int vid, string ifc, string name)
    {
      return Library.getDevice(vid).getInterface(ifc).Methods.Items.First(a => a.Name == name);
    }

    public void Dispose()
    {
      // Removes both the compiled output and the copied sources, since the sources sit inside it.
      Directory.Delete(bin, true);
    }
  }

  /// <summary>
  /// The correction methods of RDF734v4 as a device answers them: each line is accepted unless it
  /// is "bad", processing ends at once, and the upload is correct when every line arrived in order.
  /// </summary>
  class CorrectionDevice : IUrbDriver
  {
    readonly RdfUddbFixture _uddb;
    /// <summary>
    /// Public so that tests can compare the accepted lines with what was sent.
    /// </summary>
    public readonly List<string> Lines = new List<string>();

    public CorrectionDevice(RdfUddbFixture uddb)
    {
      _uddb = uddb;
    }

    public IUrbMethod Method(string name)
    {
      var desc = _uddb.Method(371, "RDF734v4", name);
      return new DeviceMethod(desc, args =>
      {
        switch (name)
        {
          case "Correction_uploadFile":
            // Argument 0 is the line index and argument 1 is the line text.
            var index = (int)args.getItem(0).Value;
            var line = (string)args.getItem(1).Value;
            // A line is refused (0) if it is "bad" or its index differs from the count accepted so
            // far: after "a;1" is accepted, the next line must carry index 1.
            if (line == "bad" || index != Lines.Count)
              return 0;
            Lines.Add(line);
            return 1;
          case "Correction_isUploadCorrect":
            // Passes only at exactly three accepted lines, which is why a complete two-line upload
            // is still rejected.
            return Lines.Count == 3 ? 1 : 0;
          default:
            // Every other correction method reports success.
            return 1;
        }
      });
    }

    public string Title => "RDF734v4";
    public string Description => null;
    public Task Init(string devicePath, string ifcName) => Task.CompletedTask;
    public Task InitNotExist(string devicePath, string ifcName, int vid) => Task.CompletedTask;
    public IEnumerable<string> Methods => new string[0];
    public IEnumerable<string> Properties => new string[0];
    public string VirtualPath => "1.2";
    public IUrbProperty Property(string name) => throw new NotSupportedException();
    public bool IsDisposed => false;
    public Task DisposeAsync() => Task.CompletedTask;

    class DeviceMethod : IUrbMethod
    {
      readonly iMethod _desc;
      readonly Func<Instance, long> _answer;

      public DeviceMethod(iMethod desc, Func<Instance, long> answer)
      {
        _desc = desc;
        _answer = answer;
      }

      /// <summary>
      /// Builds an argument tuple shaped by the description's argument types.
      /// </summary>
      public Instance CreateArgs() => new Tormeno.Net.Desc.Tuple(_desc.Args);
      public Instance CreateReturn() => _desc.RetType.instantiate();

      public Task<Instance> Call(Instance args = null)
      {
        // The return instance comes from the description's return type and takes the delegate's
        // number as its value; a call without arguments gets a fresh argument tuple.
        var ret = CreateReturn();
        ret.Value = _answer(args ?? CreateArgs());
        return Task.FromResult(ret);
      }

      public MethodInfo Info => new MethodInfo(_desc);
      public bool IsBusy => false;
      public bool IsDisposed => false;
      /// <summary>
      /// Only the Instance-based Call is served; the typed overloads throw.
      /// </summary>
      public Task<Instance> Call<TArg>(TArg arg) where TArg : IUrbSerializable => throw new NotSupportedException();
      public Task<TResult> Call<TArg, TResult>(TArg arg) where TArg : IUrbSerializable where TResult : IUrbDeserializable, new() => throw new NotSupportedException();
      public void Dispose() { }
    }
  }

  [Collection("rdf-uddb")]
  public class FileUploadTests
  {
    readonly RdfUddbFixture _uddb;

    public FileUploadTests(RdfUddbFixture uddb)
    {
      _uddb = uddb;
    }

    /// <summary>
    /// Each line goes to Correction_uploadFile with its index; progress runs from 0 to the line
    /// count and the device's final check passes.
    /// </summary>
    [Fact]
    public async Task SendsTheFileLineByLine()
    {
      var device = new CorrectionDevice(_uddb);
      var progress = new List<int>();
      await new RdfFileUpload(device).UploadData(new[] { "a;1", "b;2", "c;3" }, p => progress.Add(p.Action));
      Assert.Equal(new[] { "a;1", "b;2", "c;3" }, device.Lines);
      // Progress reports 0 twice before any line is sent, then 1, 2 and 3 as each of the three
      // lines is accepted.
      Assert.Equal(new[] { 0, 0, 1, 2, 3 }, progress);
    }

    /// <summary>
    /// A refused line stops the upload with its number; a rejected set fails at the final check.
    /// </summary>
    [Fact]
    public async Task ReportsTheDevicesRefusal()
    {
      // "bad" is the second line, index 1, so the device refuses it.
      var refused = await Assert.ThrowsAsync<FileUploadException>(() =>
        new RdfFileUpload(new CorrectionDevice(_uddb)).UploadData(new[] { "a;1", "bad", "c;3" }, null));
      Assert.Contains("№1", refused.Message);

      // Both lines are accepted, but the final check needs three.
      var rejected = await Assert.ThrowsAsync<FileUploadException>(() =>
        new RdfFileUpload(new CorrectionDevice(_uddb)).UploadData(new[] { "a;1", "b;2" }, null));
      Assert.Contains("отклонило", rejected.Message);
    }

    [Fact]
    public void RejectsTooLongLines()
    {
      // A null driver is enough because VerifyData only looks at the text; one 201-character line
      // fails the whole set.
      Assert.Throws<FormatException>(() => new RdfFileUpload(null).VerifyData(new[] { "ok", new string('x', 201) }));
    }
  }
}
