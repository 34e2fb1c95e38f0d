using System;
using System.IO;
using Net.Services;
using Tests.Shared;
using Tormeno.Net;
using Xunit;

namespace Net.Services.Tests
{
  /// <summary>
  /// Compiles the descriptions (uddb/: the shipped ones and the test device NsTestDevice, VID
  /// 1300) once, starts 030's NetManager over them with a ticker the tests step by hand, and
  /// builds two nets joined over UDP on 127.0.0.1, as a workstation and the DMS are: "NET" with
  /// the client device (VID 13) at "1", as the ElbeBex start does, the test device (put up by the
  /// device stand-in) at "2" and the UDP port at "3"; "DMS" with its UDP port at "1".
  /// </summary>
  public class NetFixture : IDisposable
  {
    public const int cTestVid = 1300;
    public const string cTestPath = "2";

    public NetFixture()
    {
      Ticker = new StepTicker();
      bin = TestNet.start("netservices-tests", Ticker);

      Net = NetManager.Instance.createNet("NET");
      TestNet.client(Net, 13, "1");
      TestDevice = TestNet.standIn(Net, "NsTestDevice", cTestPath);

      Service = new TestNetService(Net);

      NetManager.Instance.PortManager.RefreshTime = 100;
      Dms = NetManager.Instance.createNet("DMS");
      TestNet.bindUdp(Net, 3, Dms, 1, 15201);
      DmsService = new TestNetService(Dms);
    }

    public iVirtualNet Net { get; }

    public iVirtualDevice TestDevice { get; }

    public iVirtualNet Dms { get; }

    public StepTicker Ticker { get; }

    public IUddbNetService Service { get; }

    public IUddbNetService DmsService { get; }

    public void Dispose()
    {
      try { Directory.Delete(bin, true); } catch { }
    }

    readonly string bin;
  }

  [CollectionDefinition("net")]
  public class NetCollection : ICollectionFixture<NetFixture> { }
}
