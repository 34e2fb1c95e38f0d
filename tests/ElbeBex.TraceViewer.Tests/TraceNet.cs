using System;
using System.IO;
using Tests.Shared;
using Tormeno.Net;

namespace ElbeBex.TraceViewer.Tests
{
  /// <summary>
  /// Two nets joined over UDP on 127.0.0.1, as a workstation and the DMS are: "NET" with the client
  /// device (VID 13) at "1" and the test device (VID 1300, put up by the device stand-in) at "2"; the
  /// trace viewer listens on "DMS".
  /// The tests step the net's ticker themselves.
  /// </summary>
  public class TraceNet : IDisposable
  {
    public const string cTestPath = "2";

    public TraceNet()
    {
      Ticker = new StepTicker();
      bin = TestNet.start("traceviewer-tests", Ticker);
      NetManager.Instance.PortManager.RefreshTime = 100;

      Net = NetManager.Instance.createNet("NET");
      TestNet.client(Net, 13, "1");
      TestNet.standIn(Net, "NsTestDevice", cTestPath);
      Dms = NetManager.Instance.createNet("DMS");
      TestNet.bindUdp(Net, 3, Dms, 1, 15221);
    }

    public iVirtualNet Net { get; }
    public iVirtualNet Dms { get; }
    public StepTicker Ticker { get; }

    public void Dispose()
    {
      try { Directory.Delete(bin, true); } catch { }
    }

    readonly string bin;
  }
}
