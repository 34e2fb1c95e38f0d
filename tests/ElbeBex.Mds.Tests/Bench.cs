using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommonKit;
using ElbeBex.Mds.Drivers;
using NationalInstruments.VisaNS;
using Net.Services.ASCD;
using Net.Services.Gspn1.Cuba;
using Net.Services.Mds;
using Net.Services.Mds.Tests;
using Tormeno.Net;
using Xunit;

namespace ElbeBex.Mds.Tests
{
  /// <summary>
  /// The test bench: the in-memory net of Net.Services.Mds.Tests (ASCD stand-in at "2", GSPN-1
  /// stand-in at "3") ticked on its thread all the time, and the VISA stand-in's oscilloscope.
  /// </summary>
  public class Bench : IDisposable
  {
    private readonly CancellationTokenSource _stop = new CancellationTokenSource();
    private readonly Thread _ticker;

    public Bench()
    {
      Net = new MdsFixture();
      _ticker = new Thread(() =>
      {
        while (!_stop.IsCancellationRequested)
        {
          Net.Factory.StartNew(() => NetManager.Instance.syncTick()).Wait();
          Thread.Sleep(2);
        }
      }) { IsBackground = true };
      _ticker.Start();
    }

    public MdsFixture Net { get; }

    public SimulatedOscilloscope Scope => SimulatedOscilloscope.Instruments[0];

    /// <summary>The block the ASCD stand-in reports from now on.</summary>
    public void SetBlock(EConnectedBlocksEnum block)
    {
      var blocks = new Tormeno.Net.Desc.EnumInstance((Tormeno.Net.Desc.iEnumType)Net.Lib.getDevice(AscdDescription.Vid)
        .getInterface(WellKnownStuff.getInterfaceID(WellKnownInterface.device)).Types["EConnectedBlocksEnum"]);
      blocks.EnumValue = (long)block;
      Net.Factory.StartNew(() => Net.Own(Net.Ascd).store("ConnectedBlocks", blocks)).Wait();
    }

    /// <summary>
    /// The equipment as the wizard gets it: the ASCD opened at its path, the generator driver of
    /// the GSPN-1 stand-in and the Tektronix oscilloscope found over VISA.
    /// </summary>
    public async Task<Equipment> Open(EConnectedBlocksEnum block)
    {
      SetBlock(block);
      var ascd = new Ascd(Net.Host);
      await ascd.Init(MdsFixture.AscdPath, CancellationToken.None);
      var generator = new Generator(await Gspn1Helper.GetGspn1(Net.Host, MdsFixture.GspnPath));
      var scope = new TektronixOscilloscope();
      for (int i = 0; i < 100 && scope.State != ConnectionState.Connected; i++)
        await Task.Delay(50);
      Assert.Equal(ConnectionState.Connected, scope.State);
      return new Equipment(ascd, generator, scope);
    }

    public void Dispose()
    {
      _stop.Cancel();
      _ticker.Join();
      Net.Dispose();
    }

    public class Equipment : IAscdComplexService
    {
      public Equipment(IAscd ascd, IGenerator generator, IOscilloscope oscilloscope)
      {
        Ascd = ascd;
        Generator = generator;
        Oscilloscope = oscilloscope;
      }

      public IAscd Ascd { get; }
      public IGenerator Generator { get; }
      public IOscilloscope Oscilloscope { get; }

      public void Dispose()
      {
        Oscilloscope.Dispose();
        Ascd.Dispose();
      }
    }

    /// <summary>Stand-in for GspnGenerator (which follows 027's device map): one connected GSPN-1.</summary>
    private class Generator : IGenerator
    {
      public Generator(IGspn1 driver)
      {
        Driver = driver;
      }

      public string DeviceName => Driver.VirtualPath;
      public ConnectionState State => ConnectionState.Connected;
      public IObservable<ConnectionState> DeviceOnState => System.Reactive.Linq.Observable.Never<ConnectionState>();
      public IGspn1 Driver { get; }
      public Task<string> GetSerialNumber() => Task.FromResult("2026001");
      public void Dispose() { }
    }
  }

  [CollectionDefinition("bench")]
  public class BenchCollection : ICollectionFixture<Bench> { }
}
