/*
 * Drives a console probe stream against a gateway reached over a local UDP link. Each test gets
 * its own ProbeLink and a Host that resolves every service to one NetService wrapping that link's
 * net. The tests open a profile, watch the stream's state and message observables, and close it.
 * All waiting goes through the fixture's ticker, which steps the net until a condition holds or a
 * limit passes. Tests in the "probe" collection run one at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Net.Services;
using Net.Services.Drivers;
using Net.Services.Probe;
using TELSAVEL.Net.Services.Probe;
using TELSAVEL.Net.Services.Probe.Model;
using TELSAVEL.Net.Services.Probe.Tests;
using Tormeno.Net;
using Tormeno.Net.Desc;
using Tormeno.Net.Desc.DSL.Symbol;
using Tormeno.Net.Desc.Profile;
using Tormeno.Net.FrontEnd;
using Tormeno.Net.Libs;
using Tormeno.UDDB;
using Xunit;

namespace ElbeBex.Probe.Tests
{
  /// <summary>
  /// The console's probe stream against a probe gateway (the device stand-in) over UDP on
  /// 127.0.0.1 (031's ProbeLink): the client net's master hub is the workstation.
  /// </summary>
  [Collection("probe")]
  public class ProbeStreamTests : IDisposable
  {
    /// <summary>
    /// Static and advanced by two per test instance, so no two instances in a run give ProbeLink
    /// the same starting port.
    /// </summary>
    static int next_port = 16520;
    const string cGatePath = "21";
    readonly ProbeFixture f;
    readonly ProbeLink link;
    readonly IUrbHost host;

    public ProbeStreamTests(ProbeFixture f)
    {
      this.f = f;
      link = new ProbeLink(next_port);
      next_port += 2;
      // The host's net service sits on the link's net, with a probe library built from the
      // fixture's library.
      host = new Host(new NetService(link.Net, new Library(f.Library)));
    }

    public void Dispose()
    {
      link.Dispose();
    }

    /// <summary>
    /// Steps the ticker until the task completes, with a limit of 20000. GetAwaiter().GetResult()
    /// then returns the result or rethrows the task's own exception, not an AggregateException.
    /// </summary>
    T Await<T>(Task<T> task)
    {
      f.Ticker.run(() => task.IsCompleted, 20000);
      return task.GetAwaiter().GetResult();
    }

    /// <summary>
    /// The topic IDs go into the profile as given; the first test checks that the gateway receives
    /// them as a bit mask.
    /// </summary>
    static ProbeStreamProfileConfig Config(params int[] topics) => new ProbeStreamProfileConfig
    {
      Password = 1, Policy = EAirPolicyEnum.Green, ProfileName = "console", TopicsIDS = topics, ReplaceOldMessage = true
    };

    [Fact]
    public void A_profile_opens_with_two_topics_passes_a_message_to_the_journal_and_closes()
    {
      link.link();
      // Sets the gateway's answer to openProfile, so the opened profile's handle is expected to be
      // 7.
      link.Gate.set("openProfile", "{handle: 7}");
      string opened = null;
      long started_topics = 0;
      // Records the profile name sent with openProfile and the topic mask sent with start1Profile,
      // for the checks after Open.
      link.Gate.Called += (name, args) =>
      {
        if (name == "openProfile") opened = args["name"].Value;
        if (name == "start1Profile") started_topics = (long)args["pc"]["topics"].Value;
      };
      var stream = Await(ProbeStreamHelper.GetProbeStream(host, cGatePath, ProbeFixture.cGateVid));
      var messages = new List<ProbeMessage>();
      var states = new List<ProbeStreamProfileInfo>();
      stream.OnMessage.Subscribe(messages.Add);
      stream.OnStateShanged.Subscribe(states.Add);
      var topics = stream.Topics.Where(t => t.Name == "Power" || t.Name == "Thermal").Select(t => t.ID).ToArray();
      Assert.Equal(2, topics.Length);

      // ContinueWith turns the non-generic Open task into a Task<bool> that Await can step.
      // GetResult inside it rethrows any failure of Open.
      Await(stream.Open(Config(topics)).ContinueWith(t => { t.GetAwaiter().GetResult(); return true; }));
      Assert.Equal(ProfileKeeper.eState.Online, states.Last().ConnectionState);
      Assert.Equal("console", opened);
      // Each topic ID t sets bit t. For example, IDs 2 and 5 give 4 + 32 = 36.
      Assert.Equal(topics.Sum(t => 1L << t), started_topics);
      Assert.Equal(7, states.Last().ProfileHandle);

      // The gateway sends a temperature for handle 7, the handle of the open profile. The message
      // row built from it should read "Temperature 215".
      link.sendTemperatures(7, 1, 215);
      Assert.True(f.Ticker.run(() => messages.Count == 1));
      var row = new ProbeEventViewModel(messages[0].Message);
      Assert.Equal("Temperature 215", row.DisplayText);

      Await(stream.Close().ContinueWith(t => { t.GetAwaiter().GetResult(); return true; }));
      // Closing should make the gateway see a kill action for the profile, after which the stream
      // reports Offline.
      Assert.True(f.Ticker.run(() => link.Actions.Contains(TELSAVEL.Net.Services.Probe.Driver.eProfileAction.paKill)));
      Assert.Equal(ProfileKeeper.eState.Offline, states.Last().ConnectionState);
      stream.Dispose();
    }

    [Fact]
    public void A_device_that_does_not_answer_shows_as_disconnected()
    {
      // The gateway's UDP port is not bound: nothing answers.
      var stream = Await(ProbeStreamHelper.GetProbeStream(host, cGatePath, ProbeFixture.cGateVid));
      var states = new List<ProbeStreamProfileInfo>();
      stream.OnStateShanged.Subscribe(states.Add);

      // link.link() is not called here, so Open has no peer to answer it.
      var open = stream.Open(Config(0));
      f.Ticker.run(() => open.IsCompleted, 10000);
      // Open is still pending after 10000 ticks of waiting. The only state published so far is
      // Offline.
      Assert.False(open.IsCompleted);
      Assert.Equal(ProfileKeeper.eState.Offline, states.Single().ConnectionState);

      // The continuation ignores how Close ends. Closing is expected to cancel the pending Open.
      Await(stream.Close().ContinueWith(t => true));
      Assert.True(open.IsCanceled);
      stream.Dispose();
    }

    class Host : IUrbHost, IUrbIoC
    {
      readonly IUddbNetService net;
      public Host(IUddbNetService net) { this.net = net; }
      public IUrbIoC IoC => this;
      public IMapService GetMap() => throw new NotSupportedException();
      /// <summary>
      /// Every Resolve casts the one NetService to T; a T it does not implement throws
      /// InvalidCastException.
      /// </summary>
      public T Resolve<T>() => (T)net;
      /// <summary>
      /// Reports success for every T and throws the same cast exception as Resolve on a mismatch.
      /// </summary>
      public bool TryResolve<T>(out T service) { service = (T)net; return true; }
      public void Register<T>(T service) => throw new NotSupportedException();
    }

    class NetService : IUddbNetService
    {
      /// <summary>
      /// Only Net, DeviceLibrary (taken from the net) and ProbeLibrary carry values. The other
      /// members return null or throw NotSupportedException, and Init completes at once.
      /// </summary>
      public NetService(iVirtualNet net, Library probes) { Net = net; ProbeLibrary = probes; }
      public iVirtualNet Net { get; }
      public iUDDB Uddb => null;
      public UddbInfo UddbInfo => null;
      public TaskFactory Factory => null;
      public iDeviceLibrary DeviceLibrary => Net.Library;
      public Library ProbeLibrary { get; }
      public global::Tormeno.Net.Service.Diag.Library DiagLibrary => throw new NotSupportedException();
      public SymbolLibrary SymbolLibrary => throw new NotSupportedException();
      public GlobalActionLibrary GlobalActionLibrary => throw new NotSupportedException();
      public Task Init(CancellationToken token) => Task.CompletedTask;
    }
  }
}
