/*
 * Tests the trace viewer end to end and in isolation. One test sends a record from the workstation
 * net over UDP and checks that the DMS-side trace service passes it to the journal and to the user
 * filter. The other feeds hand-made records to the user and object filters and checks which
 * records pass. Both tests share the two joined nets of the TraceNet fixture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Net.Services;
using Net.Services.Trace;
using Tests.Shared;
using Tormeno.Net;
using Xunit;

namespace ElbeBex.TraceViewer.Tests
{
  public class TraceViewerTests : IClassFixture<TraceNet>
  {
    readonly TraceNet net;

    public TraceViewerTests(TraceNet net)
    {
      this.net = net;
    }

    [Fact]
    public void A_tormeno_record_sent_over_udp_reaches_the_journal_and_its_filters()
    {
      var host = new UrbHost(new TestNetService(net.Net));
      var dms = new UrbHost(new TestNetService(net.Dms));
      var users = new UserNameFilterViewModel();
      var received = new List<TraceEventViewModel>();
      using (TraceHelper.GetTraceService(dms).OnMessage.Select(a => new TraceEventViewModel(a)).Subscribe(a =>
        {
          users.OnMessage(a);
          received.Add(a);
        }))
      {
        var hub = net.Net.MasterHub;
        // Steps the ticker until the master hub's echo map has the TracePublisher.TraceEcho bit
        // set, so the record is sent only once that echo is present.
        Assert.True(net.Ticker.run(() => (hub.Echo.getAllEchoMap() & (1 << TracePublisher.TraceEcho)) != 0));

        var sent = TracerFactory.GetTracerTormeno(host).PluginStart("tester", TraceNet.cTestPath, "Загрузчик");
        // The record arrives asynchronously, so run keeps stepping until the subscriber has seen
        // at least one; sent.Wait then lets the publish task finish.
        Assert.True(net.Ticker.run(() => received.Count > 0));
        sent.Wait();
      }

      Assert.Equal("tester", received[0].UserName);
      Assert.Equal("Запуск утилиты «Загрузчик»", received[0].Text);
      Assert.Equal(new[] { "tester" }, users.Items.Select(a => a.Name));
      host.Dispose();
      dms.Dispose();
    }

    [Fact]
    public void The_tag_filters_keep_records_by_user_and_by_object_and_drop_the_rest()
    {
      var users = new UserNameFilterViewModel();
      var objects = new ObjectFilterViewModel();
      var records = new[]
      {
        Record("ivanov", "RCU-1"), Record("petrov", "RCU-1"), Record("ivanov", "DME-2"), Record("ivanov", null)
      };
      foreach (var record in records)
      {
        users.OnMessage(record);
        objects.OnMessage(record);
      }
      users.Items.Single(a => a.Name == "petrov").IsChecked = false;
      objects.Items.Single(a => a.Name == "DME-2").IsChecked = false;

      var filters = new[] { users.GenerateFilter(), objects.GenerateFilter() };
      // A record is shown only if every filter accepts it: records[1] fails on the user petrov and
      // records[2] on the object DME-2.
      var shown = records.Where(r => filters.All(f => f(r))).ToArray();

      // A record without an object is not filtered by object.
      Assert.Equal(new[] { records[0], records[3] }, shown);
      Assert.Equal(2, objects.Items.Count);
    }

    static TraceEventViewModel Record(string user, string obj)
    {
      return new TraceEventViewModel(new TraceMessageInfo { Created = DateTime.Now, User = user, Object = obj, Text = "text" });
    }
  }
}
