using System;
using System.Collections.Generic;
using System.IO;
using Devices;
using Tests.Shared;
using Tormeno.Net;
using Tormeno.Net.Driver.EVENT;
using Tormeno.Net.FrontEnd;
using Xunit;

namespace ElbeBex.Events.Tests
{
  /// <summary>
  /// The journal's source: 027's EventService finds each listened device on the net's map,
  /// subscribes it with 030's EventPreprocessor and turns each Message into an EventMessage (class
  /// and text; EventService is a WPF DispatcherObject and does not load here, so the test takes its
  /// steps). Here the localizer complex LOC (uddb/LOC.dev) on another net, put up by the device
  /// stand-in and reached over UDP on 127.0.0.1, raises its event to the echo channel it names.
  /// </summary>
  public class EventTests : IDisposable
  {
    const int cVid = 288;
    const int cEcho = 5;
    readonly string bin;

    public EventTests()
    {
      bin = TestNet.start("events-tests", ticker);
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
      var device = StandIn.create("LOC");
      device.installURBDriver();
      device.installNODEDriver();
      Assert.Equal(eVirtualNetResult.Ok, dev.bind(new NetPath("1"), device, 1));
      var server = StandIn.of(device).getInterface("EVENT");
      Assert.True(server.set("TranslationEchoID", cEcho.ToString()));
      Assert.Equal(eVirtualNetResult.Ok, net.bindUDPPort(new NetPath("3"), "local(127.0.0.1:15241) remote(127.0.0.1:15242)"));
      Assert.Equal(eVirtualNetResult.Ok, dev.bindUDPPort(new NetPath("2"), "local(127.0.0.1:15242) remote(127.0.0.1:15241)"));
      Assert.True(ticker.run(() => net.MasterHub.Hub.getDirectionState(3) == Tormeno.Net.Pipeline.eState.Online));

      TestNet.refresh(ticker, net);

      // EventService.AddListenDevice: the device on the map, subscribed, then its translation enabled.
      var received = new List<Message>();
      var events = new EventPreprocessor(net);
      var subscription = events.subscribe(net.Map.getDevice(new NetPath("31")), (sender, message) => received.Add(message));
      subscription.EnableTranslation = true;
      Assert.True(ticker.run(() => (device.Echo.getAllEchoMap() & (1 << cEcho)) != 0));

      Assert.True(server.raise("EchoEvent", "(args: {sender_vid: " + cVid + ", class_id: Warning, event_id: Message, text: \"Kit 1 failed\"})", new EchoAddress(cEcho)));
      Assert.True(ticker.run(() => received.Count > 0));

      Assert.Equal(eMessageClass.Warning, received[0].msg_class);
      Assert.Equal("Kit 1 failed", received[0].text);
      subscription.Dispose();
    }

    readonly StepTicker ticker = new StepTicker();
  }
}
