using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Devices;
using Tormeno.Net;
using Tormeno.Net.Driver.EVENT;
using Tormeno.Net.FrontEnd;
using Tormeno.Net.Libs;
using Tormeno.UDDB;
using Xunit;

namespace ElbeBex.Events.Tests
{
  /// <summary>
  /// The journal's source: 027's EventService subscribes each listened device with 030's
  /// EventPreprocessor and turns each Message into an EventMessage (class and text). Here a device
  /// on another net (put up by the device stand-in), over UDP on 127.0.0.1, raises its event to the
  /// echo channel it names.
  /// </summary>
  public class EventTests : IDisposable
  {
    const int cVid = 1320;
    const int cEcho = 5;
    readonly string bin;

    public EventTests()
    {
      Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
      bin = Path.Combine(Path.GetTempPath(), "events-tests-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(bin);
      Assert.True(new Compiler().compile(Path.Combine(AppContext.BaseDirectory, "uddb"), bin, new List<string> { "ru" }, new List<string>(), new List<string>()));
      var db = new UDDB();
      db.load(bin, "ru");
      NetManager.Instance.init(db, ticker);
      NetManager.Instance.PortManager.RefreshTime = 100;
    }

    public void Dispose()
    {
      try { Directory.Delete(bin, true); } catch { }
    }

    [Fact]
    public void A_device_event_reaches_the_preprocessor_as_a_message_with_its_class_and_text()
    {
      var net = NetManager.Instance.createNet("NET");
      var dev = NetManager.Instance.createNet("DEV");
      var device = StandIn.create("EventTestDevice");
      device.installURBDriver();
      device.installNODEDriver();
      Assert.Equal(eVirtualNetResult.Ok, dev.bind(new NetPath("1"), device, 1));
      var server = StandIn.of(device).getInterface("EVENT");
      Assert.True(server.set("TranslationEchoID", cEcho.ToString()));
      Assert.Equal(eVirtualNetResult.Ok, net.bindUDPPort(new NetPath("3"), "local(127.0.0.1:15241) remote(127.0.0.1:15242)"));
      Assert.Equal(eVirtualNetResult.Ok, dev.bindUDPPort(new NetPath("2"), "local(127.0.0.1:15242) remote(127.0.0.1:15241)"));
      Assert.True(run(() => net.MasterHub.Hub.getDirectionState(3) == Tormeno.Net.Pipeline.eState.Online));

      var received = new List<Message>();
      var events = new EventPreprocessor(net);
      var ifc = net.MasterHub.createRemoteInterface(new NetPath("31"), WellKnownStuff.getInterfaceID(WellKnownInterface.Event), cVid, SystemUser.Instance);
      var subscription = events.subscribe(ifc, (sender, message) => received.Add(message));
      subscription.EnableTranslation = true;
      Assert.True(run(() => (device.Echo.getAllEchoMap() & (1 << cEcho)) != 0));

      Assert.True(server.raise("EchoEvent", "(args: {sender_vid: " + cVid + ", class_id: Warning, event_id: DoorOpen, text: \"3\"})", new EchoAddress(cEcho)));
      Assert.True(run(() => received.Count > 0));

      Assert.Equal(eMessageClass.Warning, received[0].msg_class);
      Assert.Equal("Door 3 open", received[0].text);
      subscription.Dispose();
    }

    bool run(Func<bool> done, int ms = 5000, int dt = 20)
    {
      for (int t = 0; t < ms; t += dt)
      {
        if (done()) return true;
        ticker.step(dt);
        Thread.Sleep(1);
      }
      return done();
    }

    readonly StepTicker ticker = new StepTicker();

    class StepTicker : iTickDistributor
    {
      public int Multipler { get; set; } = 1;
      public event TickDelegate PrePreTickEvent;
      public event TickDelegate PreTickEvent;
      public event TickDelegate TickEvent;
      public event TickDelegate PostTickEvent;
      public event TickDelegate PostPostTickEvent;

      public int syncTick()
      {
        return step(20);
      }

      public int step(int dt)
      {
        PrePreTickEvent?.Invoke(dt);
        PreTickEvent?.Invoke(dt);
        TickEvent?.Invoke(dt);
        PostTickEvent?.Invoke(dt);
        PostPostTickEvent?.Invoke(dt);
        return dt;
      }
    }
  }
}
