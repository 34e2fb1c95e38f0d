using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using Net.Services.Boot;
using Net.Services.Booty;
using Net.Services.Drivers.Boot;
using Tormeno.Net.Desc;
using Xunit;

namespace ElbeBex.Boot.Tests
{
  public class ImageFileTests
  {
    [Fact]
    public void An_image_and_the_same_inside_a_zip_open_with_their_header()
    {
      var dir = Path.Combine(Path.GetTempPath(), "boot-image-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(dir);
      try
      {
        // The body holds 300 bytes with values 0 to 255 and then 0 to 43, so the content can be
        // compared exactly.
        var body = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();
        var img = Path.Combine(dir, "fw.img");
        File.WriteAllBytes(img, Image.Make("VOR-MOD", 0x01020003, "BRD7", new ushort[] { 0x0203, 0x0301 }, 86400, body));
        var zip = Path.Combine(dir, "fw.zip");
        // With recursion off and the filter "\.img$", only fw.img goes into the archive, and the
        // zip being written is left out.
        new FastZip().CreateZip(zip, dir, false, @"\.img$");

        // The loader window unpacks a picked .zip as SelectFile does, into a folder of its own.
        var extract = typeof(BootWindowViewModel).GetMethod("ExtractZip", BindingFlags.NonPublic | BindingFlags.Static);
        // The same header checks run on the original image and on the copy the private ExtractZip
        // unpacks, and ExtractZip returns that copy's path.
        foreach (var path in new[] { img, (string)extract.Invoke(null, new object[] { zip }) })
        {
          using (var file = ImageFile.Open(path))
          {
            var h = file.Header;
            Assert.Equal("VOR-MOD", h.SoftName);
            // 0x01020003 reads as major 1, minor 2 and a low word of 3, which gives "1.2.3".
            Assert.Equal("1.2.3", ImageHeaderEx.ToVersion(h.SoftVersion));
            Assert.Equal("BRD7", h.BoardSignature);
            // The unused revision slots are written as zero and dropped here; 0x0203 and 0x0301
            // become "2.3" and "3.1".
            Assert.Equal("2.3, 3.1", string.Join(", ", h.BoardRevisionList.Where(v => v != 0).Select(BootWindowViewModel.ConvertToVersion)));
            Assert.Equal(300u, h.DeflatedSize);
            // 86400 seconds is one day, so a result of 2000-01-02 puts TimeOrigin at 2000-01-01.
            Assert.Equal(new DateTime(2000, 1, 2), ImageFile.TimeOrigin.AddSeconds(h.Timestamp));
            var read = new byte[400];
            // The 400-byte buffer is larger than the body, but only the 300 body bytes come back.
            Assert.Equal(300, file.Read(read, 0, read.Length));
          }
        }

        var cut = Path.Combine(dir, "cut.img");
        File.WriteAllBytes(cut, File.ReadAllBytes(img).Take(200).ToArray());
        // Keeping only the first 200 bytes leaves the image shorter than its header plus the
        // declared body, so opening it fails.
        Assert.Throws<InvalidDataException>(() => ImageFile.Open(cut));
      }
      finally
      {
        Directory.Delete(dir, true);
      }
    }
  }

  public class BootDriverTests : IClassFixture<BootNet>
  {
    readonly BootNet net;

    public BootDriverTests(BootNet net)
    {
      this.net = net;
    }

    /// <summary>Counts the calls of a loader method; uploadData's chunks are collected.</summary>
    Dictionary<string, int> Watch(List<byte> uploaded)
    {
      var calls = new Dictionary<string, int>();
      // The fixture is shared by the class, so each Watch adds another wrapper around the current
      // handlers and counts only in its own new dictionary.
      var server = net.Loader.getInterface("BOOT").Server;
      foreach (var name in new[] { "checkImage", "uploadBegin", "uploadData", "test", "burn", "reboot" })
      {
        var m = server.Methods.getItem(name);
        var answer = m.Call;
        calls[name] = 0;
        m.Call = h =>
        {
          calls[name]++;
          if (name == "uploadData")
          {
            var data = h.Args.getItem("data");
            for (var i = 0; i < data.ItemsCount; i++)
              uploaded.Add((byte)((IntegerInstance)data.getItem(i)).IntegerValue);
          }
          answer(h);
        };
      }
      return calls;
    }

    string Write(byte[] body)
    {
      var path = Path.Combine(Path.GetTempPath(), "boot-drv-" + Guid.NewGuid().ToString("N") + ".img");
      File.WriteAllBytes(path, Image.Make("DME", 0x02000001, "BRD1", new ushort[] { 0x0100 }, 0, body));
      return path;
    }

    [Fact]
    public void The_drivers_reboot_to_the_loader_upload_test_burn_and_reboot_over_udp()
    {
      var uploaded = new List<byte>();
      var calls = Watch(uploaded);
      var body = Enumerable.Range(0, 1000).Select(i => (byte)(i * 7)).ToArray();
      var path = Write(body);
      var progress = new List<int>();
      try
      {
        // The driver at "34" is asked to switch to bootloader mode and is disposed before the
        // loader at "31" is opened.
        using (var booty = net.Await(net.Host.GetBooty(BootNet.BoardPath)))
          net.Await(booty.RebootToBootloaderMode("pw"));
        using (var boot = net.Await(net.Host.GetBoot(BootNet.LoaderPath)))
        using (var file = ImageFile.Open(path))
        {
          net.Await(boot.CheckImageCompatibility(file.Header));
          net.Await(boot.Upload(1, "pw", file, progress.Add));
          net.Await(boot.Test(1));
          net.Await(boot.Burn(1));
          net.Await(boot.Reboot(false));
        }
      }
      finally
      {
        File.Delete(path);
      }

      Assert.Equal(body, uploaded);
      // All 1000 bytes arrive, spread over eight uploadData calls.
      Assert.Equal(8, calls["uploadData"]);
      Assert.Equal(new[] { 1, 1, 1, 1, 1 }, new[] { "checkImage", "uploadBegin", "test", "burn", "reboot" }.Select(a => calls[a]));
      Assert.Equal(100, progress.Last());
    }

    [Fact]
    public void A_step_the_loader_refuses_fails_with_its_result_and_the_sequence_stops()
    {
      var calls = Watch(new List<byte>());
      var path = Write(new byte[10]);
      // From here the loader's test step answers BadImage; the finally block sets it back to OK so
      // other tests on the shared fixture see a working loader.
      net.Loader.getInterface("BOOT").set("test", "BadImage");
      try
      {
        using (var boot = net.Await(net.Host.GetBoot(BootNet.LoaderPath)))
        using (var file = ImageFile.Open(path))
        {
          var error = Assert.Throws<BootException>(() =>
          {
            net.Await(boot.Upload(2, "pw", file));
            net.Await(boot.Test(2));
            net.Await(boot.Burn(2));
          });
          // The exception carries the device's result code and the name of the failed step, and
          // Burn never runs.
          Assert.Equal(EResultEnum.BadImage, error.Rc);
          Assert.Equal("test", error.Operation);
        }
      }
      finally
      {
        net.Loader.getInterface("BOOT").set("test", "OK");
        File.Delete(path);
      }
      Assert.Equal(1, calls["test"]);
      Assert.Equal(0, calls["burn"]);
    }
  }

  /// <summary>Writes an .img as Net.Services' ImageFile reads it.</summary>
  static class Image
  {
    /// <summary>
    /// Layout: magic, zero-padded name, version, zero-padded signature, RevisionCount revisions
    /// padded with zeros, timestamp, body length and body. BinaryWriter writes the numbers
    /// little-endian.
    /// </summary>
    public static byte[] Make(string name, uint version, string signature, ushort[] revisions, uint timestamp, byte[] body)
    {
      var s = new MemoryStream();
      var w = new BinaryWriter(s);
      w.Write(ImageFile.Magic);
      w.Write(Fixed(name, ImageHeaderEx.NameSize));
      w.Write(version);
      w.Write(Fixed(signature, ImageHeaderEx.SignatureSize));
      for (var i = 0; i < ImageHeaderEx.RevisionCount; i++)
        w.Write(i < revisions.Length ? revisions[i] : (ushort)0);
      w.Write(timestamp);
      w.Write((uint)body.Length);
      w.Write(body);
      return s.ToArray();
    }

    /// <summary>
    /// The text is copied as UTF-8 into a zeroed array; text longer than size makes CopyTo throw.
    /// </summary>
    static byte[] Fixed(string text, int size)
    {
      var bytes = new byte[size];
      Encoding.UTF8.GetBytes(text).CopyTo(bytes, 0);
      return bytes;
    }
  }
}
