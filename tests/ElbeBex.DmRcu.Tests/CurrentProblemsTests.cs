using System.Linq;
using System.Threading;
using ElbeBex.DmRcu;
using ElbeBex.View;
using Net.Services.DmV4;
using Tormeno.Net.Driver.RCU;
using Xunit;

namespace ElbeBex.DmRcu.Tests
{
  public class CurrentProblemsTests
  {
    /// <summary>Hands each changed problem to the list, as DmWindowViewModel.Hanlde(ProblemChangedEvent) does.</summary>
    private class Window : IEventHub, IEventHanlde<ProblemChangedEvent>
    {
      public readonly CurrentProblemsViewModel Current = new CurrentProblemsViewModel();
      public void Buble<TMessage>(TMessage msg) => (this as IEventHanlde<TMessage>)?.Hanlde(msg);
      public void Tunnel<TMessage>(TMessage msg) { }
      public void Hanlde(ProblemChangedEvent message) => Current.OnNext(message.Problem);
    }

    [Fact]
    public void Current_problems_hold_exactly_the_beacons_that_are_not_OK()
    {
      using (var net = new DmsNet())
      {
        var dm = DmsNet.Wait(DmV4Helper.GetDmV4(net, DmsNet.cDmsPath, CancellationToken.None, null));
        var window = new Window();
        foreach (var obj in dm.DefaultCluster.Groups.SelectMany(g => g.Items))
        {
          // As DmBeaconViewModel.Init feeds its BeaconProblems.
          var problems = new BeaconProblems(obj) { Parent = window };
          obj.Status.Subscribe(problems);
          obj.State.Subscribe(problems);
          net.Invoke(() => { problems.OnNext(obj.Status.Value); problems.OnNext(obj.State.Value); return 0; });
        }
        var a2 = dm.DefaultCluster.Groups.Single().Items.Single(o => o.Name == "A2");
        Assert.True(net.WaitFor(() => a2.Status.Value == Dm734Status.Ok));

        net.Invoke(() => net.Object2.Status.rating = ComplexStatus.eRating.Alarm);
        Assert.True(net.WaitFor(() => window.Current.Items.Any()));
        Assert.True(net.WaitFor(() => window.Current.Items.All(p => p.OwnerName == "A2")));
        dm.Dispose();
      }
    }
  }
}
