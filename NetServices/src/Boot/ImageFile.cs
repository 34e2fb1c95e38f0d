using System;
using System.IO;
using System.Linq;
using System.Text;
using Tormeno.Net.Desc;

namespace Net.Services.Drivers.Boot
{
  /// <summary>
  /// The header of a firmware image (.img): what the image is (software name and version), which
  /// boards take it (signature and up to 8 revisions, 0 for an unused slot), when it was built
  /// (seconds since <see cref="ImageFile.TimeOrigin"/>) and the size of its deflated body.
  /// </summary>
  public class ImageHeaderEx
  {
    public const int NameSize = 32;
    public const int SignatureSize = 16;
    public const int RevisionCount = 8;

    public string SoftName { get; set; }
    public uint SoftVersion { get; set; }
    public string BoardSignature { get; set; }
    public ushort[] BoardRevisionList { get; set; } = new ushort[RevisionCount];
    public uint Timestamp { get; set; }
    public uint DeflatedSize { get; set; }

    /// <summary>
    /// Major, minor and build of a software version: 0x01020003 gives "1.2.3".
    /// </summary>
    public static string ToVersion(uint v)
    {
      return (v >> 24) + "." + ((v >> 16) & 0xFF) + "." + (v & 0xFFFF);
    }

    internal static ImageHeaderEx Read(BinaryReader reader)
    {
      var header = new ImageHeaderEx
      {
        SoftName = ReadText(reader, NameSize),
        SoftVersion = reader.ReadUInt32(),
        BoardSignature = ReadText(reader, SignatureSize)
      };
      for (var i = 0; i < RevisionCount; i++)
        header.BoardRevisionList[i] = reader.ReadUInt16();
      header.Timestamp = reader.ReadUInt32();
      header.DeflatedSize = reader.ReadUInt32();
      return header;
    }

    private static string ReadText(BinaryReader reader, int size)
    {
      var bytes = reader.ReadBytes(size);
      if (bytes.Length != size)
        throw new EndOfStreamException();
      var end = Array.IndexOf(bytes, (byte)0);
      return Encoding.UTF8.GetString(bytes, 0, end < 0 ? size : end);
    }

    /// <summary>
    /// Fills the BOOT interface's ImageHeader struct.
    /// </summary>
    public void Save(Instance header)
    {
      header.getItem("softName").Value = SoftName ?? string.Empty;
      header.getItem("softVersion").SetLong(SoftVersion);
      header.getItem("boardSignature").Value = BoardSignature ?? string.Empty;
      var revisions = header.getItem("boardRevisions");
      for (var i = 0; i < revisions.ItemsCount; i++)
        revisions.getItem(i).SetLong(i < BoardRevisionList.Length ? BoardRevisionList[i] : 0);
      header.getItem("deflatedSize").SetLong(DeflatedSize);
      header.getItem("timestamp").SetLong(Timestamp);
    }

    public override string ToString()
    {
      return SoftName + " " + ToVersion(SoftVersion);
    }
  }

  /// <summary>
  /// A firmware image file (.img), open for reading. Layout, little-endian: the magic "BIMG",
  /// software name (32 bytes, UTF-8, zero-padded), software version (u32), board signature (16
  /// bytes, as the name), 8 board revisions (u16 each), build time (u32), deflated size (u32),
  /// then the deflated body of that size.
  /// </summary>
  public class ImageFile : IDisposable
  {
    public static readonly byte[] Magic = { (byte)'B', (byte)'I', (byte)'M', (byte)'G' };

    /// <summary>
    /// Size of the magic and the header, where the body starts.
    /// </summary>
    public const int HeaderSize = 80;

    /// <summary>
    /// Origin of the header's build time (as URB time).
    /// </summary>
    public static readonly DateTime TimeOrigin = new DateTime(2000, 1, 1, 0, 0, 0);

    private readonly Stream _stream;
    private long _left;

    private ImageFile(string path, Stream stream, ImageHeaderEx header)
    {
      Path = path;
      _stream = stream;
      Header = header;
      _left = header.DeflatedSize;
    }

    public string Path { get; }

    public ImageHeaderEx Header { get; }

    /// <summary>
    /// Opens the image and reads its header; fails with <see cref="InvalidDataException"/> when
    /// the file is no image or its body is shorter than the header says.
    /// </summary>
    public static ImageFile Open(string path)
    {
      var stream = File.OpenRead(path);
      try
      {
        var reader = new BinaryReader(stream);
        if (!reader.ReadBytes(Magic.Length).SequenceEqual(Magic))
          throw new InvalidDataException(string.Format("{0}: not a firmware image", path));
        ImageHeaderEx header;
        try
        {
          header = ImageHeaderEx.Read(reader);
        }
        catch (EndOfStreamException)
        {
          throw new InvalidDataException(string.Format("{0}: the image header is cut short", path));
        }
        if (stream.Length - HeaderSize < header.DeflatedSize)
          throw new InvalidDataException(string.Format("{0}: the image body is shorter than {1} bytes", path, header.DeflatedSize));
        return new ImageFile(path, stream, header);
      }
      catch
      {
        stream.Dispose();
        throw;
      }
    }

    /// <summary>
    /// Reads the next bytes of the body (none past its deflated size); 0 at its end.
    /// </summary>
    public int Read(byte[] buffer, int offset, int count)
    {
      var n = _stream.Read(buffer, offset, (int)Math.Min(count, _left));
      _left -= n;
      return n;
    }

    public void Dispose()
    {
      _stream.Dispose();
    }
  }
}
