/*
 * Drives the DmV4 client against an in-process DmsNet. The first test loads the configuration,
 * checks the single group and its two objects, and changes the simulated object through
 * net.Invoke. It then waits with WaitFor until each change shows in the client's state. The second
 * test seeds the server's history store and issues a trace, then queries both through the client
 * and pages the history. Each test disposes the loaded client before the net.
 */
using System.Linq;
using System.Threading;
using Net.Services.DmV4;
using Xunit;

namespace ElbeBex.DmRcu.Tests
{
  public class DmV4Tests
  {
    [Fact]
    public void GetDmV4_loads_the_airport_and_a_group_switches_its_kits_with_On1()
    {
      using (var net = new DmsNet())
      {
        // DmsNet.Wait blocks on the load task. Later state checks use WaitFor because updates keep
        // arriving after loading.
        var dm = DmsNet.Wait(DmV4Helper.GetDmV4(net, DmsNet.cDmsPath, CancellationToken.None, null));
        var group = dm.DefaultCluster.Groups.Single();
        Assert.Equal("A", group.Name);
        Assert.Equal(new[] { "A1", "A2" }, group.Items.Select(o => o.Name));
        var obj = group.Items.First();
        // The first object is expected on, with kit 1 on, before any change is made.
        Assert.True(net.WaitFor(() => obj.State.Value.State == EComplexStateEnum.On && obj.State.Value.Kit1_state == EKitStateEnum.On));

        // The temperature lies past bit 32 of the object's argument.
        net.Invoke(() => { net.Object.Status.env.temperature = -5; return 0; });
        // A negative value is used, so the assert also checks that the sign reaches the client
        // unchanged.
        Assert.True(net.WaitFor(() => obj.State.Value.Env_temp_value == -5));

        net.Invoke(() => { net.Object.Status.state = Tormeno.Net.Driver.RCU.ComplexStatus.eComplexState.Off; return 0; });
        Assert.True(net.WaitFor(() => obj.State.Value.State == EComplexStateEnum.Off));
        // ContinueWith turns the control task into its exception, so a null result means the On1
        // command finished without fault.
        Assert.Null(DmsNet.Wait(group.Control(EObjectCommandEnum.On1).ContinueWith(t => t.Exception)));
        // After On1 the object that was switched off is back on with kit 1 on.
        Assert.True(net.WaitFor(() => obj.State.Value.State == EComplexStateEnum.On && obj.State.Value.Kit1_state == EKitStateEnum.On));
        dm.Dispose();
      }
    }
  }
}

namespace ElbeBex.DmRcu.Tests
{
  using System;
  using TELSAVEL.DM.DMS;
  using Tormeno.Net;
  using Tormeno.Net.Gears;
  using Tormeno.Net.Service.DM;
  using Tormeno.Net.Service.Trace;
  using Tormeno.Net.Service.Trace.Entities;

  public class DmV4QueryTests
  {
    [Fact]
    public void History_query_pages_the_records_of_its_date_range_and_trace_query_returns_a_stored_record()
    {
      using (var net = new DmsNet())
      {
        var dm = DmsNet.Wait(DmV4Helper.GetDmV4(net, DmsNet.cDmsPath, CancellationToken.None, null));
        var t = new DateTime(2026, 1, 2, 3, 4, 5);
        net.Invoke(() =>
        {
          // Five records from t-1s to t+3s; the query range t..t+2s covers three of them: t, t+1s
          // and t+2s.
          for (int i = -1; i < 4; i++)
            net.Host.HistoryStore.insert(new HistoryRecord(eTraceID.TroubleRise, Handle.makeObject(0, 0).Value, t.AddSeconds(i)) { Trouble = eTroubleIDExt.EnvAC1Fail });
          // The trace carries the local user "operator", which the trace query below looks for.
          new PublisherService(net.Object.Device, new EchoAddress(1)).trace(EmptyField<eSubjectOption>.Instance, new LocalUserField("operator"),
            new StringNamespaceField("site"), EmptyField<eActionOption>.Instance, EmptyField<eObjectOption>.Instance);
          return 0;
        });

        // Skip 1, take 1: Filtered counts all three records in range, while Items holds only the
        // second, at t+1s.
        var page = DmsNet.Wait(dm.QueryHistory(new HistoryQueryVer1 { TextSearch = "EnvAC1Fail", Begin = t, End = t.AddSeconds(2) }, 1, 1));
        Assert.Equal(3, page.Filtered);
        var rec = page.Items.Single();
        Assert.Equal(t.AddSeconds(1), rec.DateTime);
        Assert.Equal("A1", rec.Object.Name);

        // The trace is queried only once the server's store holds a record, so the query does not
        // run before it is stored.
        Assert.True(net.WaitFor(() => net.Host.TraceStore is DmsServer.Stores.TraceStore s && s.Count > 0));
        var trace = DmsNet.Wait(dm.QueryTrace(new TraceQuery(), 0, 10));
        Assert.Contains(trace, r => r.User == "operator");
        dm.Dispose();
      }
    }
  }
}
