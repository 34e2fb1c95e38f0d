using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using CommonKit;
using Devices;
using ElbeBex.UrbNet;
using Semver;
using Tests.Shared;
using Tormeno.Net;
using Tormeno.Net.FrontEnd;
using Xunit;
using Instance = Tormeno.Net.Desc.Instance;

namespace ElbeBex.Rdf.Tests
{
  /// <summary>
  /// The bearing poll of a direction finder with interface version 4 through the driver that
  /// RdfDriverProxy.Connect picks for it (RdfDriverV3V4), against the stand-in (stubs/Devices) of
  /// the RDF734v4 device on a stepped net; the net work runs on one thread of its own, as in the
  /// program. The proxy's own Connect reaches the net through UrbNetService (a WPF
  /// DispatcherObject), and a bearing frame carries a WPF brush: the poll replies with the
  /// station state and no bearings, so the path loads no WPF type.
  /// </summary>
  public class PelengPollTests
  {
    [Fact]
    public void Version4PollReportsTheStationState()
    {
      var ticker = new StepTicker();
      var bin = TestNet.start("rdf-poll-tests", ticker);
      using var scheduler = new SingleThreadTaskScheduler("net", 1000);
      var net = new TaskFactory(scheduler);
      try
      {
        var vnet = NetManager.Instance.createNet("RDF");
        // The direction finder is a plain device (one socket, no NODE): bound by its socket 0.
        var device = StandIn.create("RDF734v4Device");
        device.installURBDriver();
        TestNet.check(vnet.bind(new NetPath("1"), device, 0));
        var rdf = StandIn.of(device).getInterface("RDF734v4");
        rdf.set("pChannelConfigs", "{pelengatorNumber: 3}");
        rdf.set("mPollPelengListV3", "{integralEvaluation: easWarning, switchState: essOn, MuDu: emdDu, selfControlState: running}");
        var ifc = vnet.makeCustomRemoteInterface(new MailAddress(new NetPath("1")), rdf.Server.Description.ID, 371);
        var driver = new RdfDriverV3V4(new RemoteUrb(ifc, net), new SemVersion(4, 0, 0));

        var connect = driver.Connect("1");
        for (int t = 0; t < 10000 && !connect.IsCompleted; t += 20)
        {
          net.StartNew(() => ticker.step(20)).Wait();
          Thread.Sleep(20);
        }
        connect.GetAwaiter().GetResult();

        Assert.Equal(3, driver.PelengatorNumber);
        var state = driver.CurrentState;
        Assert.Equal(RdfConnectionState.Connected, state.ConnectionState);
        Assert.Equal(RdfStateEnum.Warning, state.State);
        Assert.Equal(RdfSwitchState.PassiveEnabled, state.SwitchState);
        Assert.Equal(RdfWorkModeEnum.Passive, state.WorkMode);
        Assert.Equal(RdfSelfControlState.Running, state.SelfControlState);
        driver.DisposeAsync().Wait();
      }
      finally
      {
        try { Directory.Delete(bin, true); } catch { }
      }
    }
  }

  /// <summary>
  /// 027's IUrbDriver over one interface of a device on the stepped net, as far as the RDF driver
  /// calls it (027's own UrbDriver is a WPF DispatcherObject): methods called and properties read,
  /// each request sent on the net's thread.
  /// </summary>
  class RemoteUrb : IUrbDriver
  {
    readonly iRemoteClientInterface _ifc;
    readonly TaskFactory _net;

    public RemoteUrb(iRemoteClientInterface ifc, TaskFactory net)
    {
      _ifc = ifc;
      _net = net;
    }

    Task<Instance> Send<T>(Func<ReplyDelegate<T>, FailDelegate<T>, T> create) where T : class, iRequest<T>
    {
      var done = new TaskCompletionSource<Instance>(TaskCreationOptions.RunContinuationsAsynchronously);
      _net.StartNew(() =>
      {
        var request = create((h, ret, tag) => { done.TrySetResult(ret?.clone()); h.Dispose(); },
          (h, side, rc, tag) => { done.TrySetException(new InvalidOperationException(rc.ToString())); h.Dispose(); });
        if (request == null)
          throw new InvalidOperationException("the interface has no such element");
        request.send(3000);
      }).ContinueWith(t => done.TrySetException(t.Exception.InnerExceptions), TaskContinuationOptions.OnlyOnFaulted);
      return done.Task;
    }

    public IUrbMethod Method(string name) => new Element(() => Send<iMethodRequest>((r, f) => _ifc.call(name, r, f)));
    public IUrbProperty Property(string name) => new Element(() => Send<iPropertyRequest>((r, f) => _ifc.get(name, r, f)));
    public string Title => null;
    public string Description => null;
    public Task Init(string devicePath, string ifcName) => Task.CompletedTask;
    public Task InitNotExist(string devicePath, string ifcName, int vid) => Task.CompletedTask;
    public IEnumerable<string> Methods => new string[0];
    public IEnumerable<string> Properties => new string[0];
    public string VirtualPath => null;
    public bool IsDisposed => false;
    public Task DisposeAsync() => Task.CompletedTask;

    /// <summary>A method called without arguments, or a property read.</summary>
    class Element : IUrbMethod, IUrbProperty
    {
      readonly Func<Task<Instance>> _send;

      public Element(Func<Task<Instance>> send)
      {
        _send = send;
      }

      public Task<Instance> Call(Instance args = null) => args == null ? _send() : throw new NotSupportedException();
      public Task<Instance> Read() => _send();

      public async Task<T> Read<T>() where T : IUrbDeserializable, new()
      {
        var value = new T();
        value.DeserializeFrom(await _send());
        return value;
      }

      public MethodInfo Info => throw new NotSupportedException();
      PropertyInfo IUrbProperty.Info => throw new NotSupportedException();
      public bool IsBusy => false;
      public bool IsDisposed => false;
      public Task<Instance> Call<TArg>(TArg arg) where TArg : IUrbSerializable => throw new NotSupportedException();
      public Task<TResult> Call<TArg, TResult>(TArg arg) where TArg : IUrbSerializable where TResult : IUrbDeserializable, new() => throw new NotSupportedException();
      public Instance CreateArgs() => throw new NotSupportedException();
      public Instance CreateReturn() => throw new NotSupportedException();
      public Task<T> ReadSimple<T>() where T : struct => throw new NotSupportedException();
      public Task Write(Instance value = null) => throw new NotSupportedException();
      public Task WriteSimple<T>(T value) => throw new NotSupportedException();
      public Task Write<T>(T value) where T : IUrbSerializable => throw new NotSupportedException();
      public Instance CreateValue() => throw new NotSupportedException();
      public void Dispose() { }
    }
  }
}
