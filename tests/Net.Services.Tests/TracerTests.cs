/*
 * Sends trace records through the tracer helpers and checks delivery across the two nets of the
 * fixture. A subscription on the DMS side must receive a record published from the workstation
 * side over the UDP link. A second test uses a TracerBase subclass with a service name the
 * database lacks, and checks that the send task fails with GlobalActionException.
 */
using System;
using System.Collections.Generic;
using Net.Services.Trace;
using Tormeno.Net;
using Xunit;

namespace Net.Services.Tests
{
  [Collection("net")]
  public class TracerTests
  {
    readonly NetFixture net;

    public TracerTests(NetFixture net)
    {
      this.net = net;
    }

    [Fact]
    public void A_tormeno_record_reaches_the_collector_of_the_other_net_over_udp()
    {
      var host = new UrbHost(net.Service);
      var dms = new UrbHost(net.DmsService);
      var received = new List<TraceMessageInfo>();
      using (TraceHelper.GetTraceService(dms).OnMessage.Subscribe(received.Add))
      {
        // The client device (an end point on the hub) sends to the trace echo once the collector's
        // subscription has reached the hub over the link.
        var hub = net.Net.MasterHub;
        // 1 << TraceEcho selects that echo's bit in the hub's echo mask, and the test does not
        // send until it is set.
        Assert.True(net.Ticker.run(() => (hub.Echo.getAllEchoMap() & (1 << TracePublisher.TraceEcho)) != 0));

        var sent = TracerFactory.GetTracerTormeno(host).PluginStart("tester", NetFixture.cTestPath, "Загрузчик");
        Assert.True(net.Ticker.run(() => received.Count > 0));
        // Waiting after the record has arrived still surfaces any failure of the send task.
        sent.Wait();
      }

      var message = received[0];
      Assert.Equal("tester", message.User);
      Assert.Equal("Запуск утилиты «Загрузчик»", message.Text);
      host.Dispose();
      dms.Dispose();
    }

    [Fact]
    public void A_service_the_database_does_not_describe_fails_the_record()
    {
      var host = new UrbHost(net.Service);
      var sent = new UndescribedTracer(TracerFactory.GetPublisher(host)).Start();

      // Task.Wait wraps the fault in AggregateException, so the cause is checked as its
      // InnerException.
      var error = Assert.Throws<AggregateException>(() => sent.Wait());
      Assert.IsType<Tormeno.Net.Desc.Profile.GlobalActionException>(error.InnerException);
    }

    class UndescribedTracer : TracerBase
    {
      /// <summary>
      /// The service name goes to TracerBase; the database has no description for it, which is what
      /// makes the record fail.
      /// </summary>
      public UndescribedTracer(TracePublisher publisher) : base(publisher, "NoSuchService") { }

      public System.Threading.Tasks.Task Start() => Trace("PluginStart", "tester", NetFixture.cTestPath);
    }
  }
}
