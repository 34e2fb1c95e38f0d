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
  }
}
