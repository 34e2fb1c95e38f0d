using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace ElbeBex.Rdf.Tests
{
  public class TcpExportTests
  {
    /// <summary>
    /// The exporter listens on its local address; a connected client gets the station state as an
    /// "RDF734State{...}" line.
    /// </summary>
    [Fact]
    public void ConnectedClientGetsTheStateLine()
    {
      var settings = TcpIpRdfSettings.GetDefaultSettings();
      settings.LocalAddress = "127.0.0.1";
      settings.LocalPort = 16201;
      using (var exporter = new TcpIpRdfExporter(new RdfExportSettings
             {
               Type = RdfExportType.TcpIp, Id = Guid.NewGuid(), DevicePath = "1.2", Custom = settings.Save()
             }))
      using (var client = new TcpClient("127.0.0.1", 16201))
      {
        client.ReceiveTimeout = 5000;
        // The description ends with the count of accepted clients.
        var deadline = DateTime.Now.AddSeconds(5);
        while (exporter.GetInfo().Description?.EndsWith(": 1") != true && DateTime.Now < deadline)
          Thread.Sleep(50);

        exporter.Handle(new RdfExportStateEvent("1.2", new RdfState(RdfConnectionState.Connected, RdfStateEnum.Warning,
          RdfSwitchState.On, RdfWorkModeEnum.Remote, RdfSelfControlState.Off), 1));

        var buffer = new byte[256];
        var text = Encoding.ASCII.GetString(buffer, 0, client.GetStream().Read(buffer, 0, buffer.Length));
        Assert.StartsWith("\nRDF734State{state:", text);
        Assert.EndsWith("}\r", text);
      }
    }

    /// <summary>
    /// Disposing the exporter closes its clients' connections: a connected client reads the end of
    /// the stream instead of waiting on a socket that stays open.
    /// </summary>
    [Fact]
    public void DisposeClosesConnectedClients()
    {
      var settings = TcpIpRdfSettings.GetDefaultSettings();
      settings.LocalAddress = "127.0.0.1";
      settings.LocalPort = 16202;
      var exporter = new TcpIpRdfExporter(new RdfExportSettings
      {
        Type = RdfExportType.TcpIp, Id = Guid.NewGuid(), DevicePath = "1.2", Custom = settings.Save()
      });
      using (var client = new TcpClient("127.0.0.1", 16202))
      {
        client.ReceiveTimeout = 5000;
        var deadline = DateTime.Now.AddSeconds(5);
        while (exporter.GetInfo().Description?.EndsWith(": 1") != true && DateTime.Now < deadline)
          Thread.Sleep(50);

        exporter.Dispose();

        Assert.Equal(0, client.GetStream().Read(new byte[16], 0, 16));
      }
    }

    /// <summary>A byte pipe standing for the export's serial line.</summary>
    class Line : Tormeno.Net.Libs.iBufferedFlow
    {
      public readonly System.Collections.Generic.List<byte> Sent = new();
      public int BytesToRead => 0;
      public int BytesToWrite => 4096;
      public bool WriteComplete => true;
      public int copyFrom(Tormeno.Net.Libs.iFlow src, int cnt = -1) => 0;
      public int read(byte[] dest, int off, int count) => 0;
      public int write(byte[] src, int off, int count) { Sent.AddRange(new ArraySegment<byte>(src, off, count)); return count; }
    }

    /// <summary>
    /// ARP-95 No. 2 sets the alarm bit (bit 5 of the channel byte) while the station is faulted and
    /// clears it while the station is Ok.
    /// </summary>
    [Fact]
    public void Arp952SetsTheAlarmBitOnlyWhileFaulted()
    {
      var line = new Line();
      var arp = new Arp952();
      arp.Start(line, null);

      arp.State(EExportState.Alarm);
      arp.Data(90, 0, 1, ExportDataEventEnum.Begin);
      arp.State(EExportState.Ok);
      arp.Data(90, 0, 2, ExportDataEventEnum.Begin);

      Assert.Equal(10, line.Sent.Count);
      Assert.Equal(32, line.Sent[1] & 32);
      Assert.Equal(0, line.Sent[6] & 32);
    }
  }
}
