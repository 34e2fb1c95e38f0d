/*
 * Checks how beacon states become problems. The first test connects to a real DMS through DmsNet.
 * Each object's status and state are fed into a BeaconProblems whose parent is Window, and Window
 * passes each bubbled problem on to CurrentProblemsViewModel. The second test needs no net: a
 * Beacon object pushes ObjectArgs into an ObjectBaseViewModel whose parent is Map, and Map hands
 * item-state events to a ProblemListViewModel. Windows and Auth answer the view model's other
 * needs: no dialogs, and every permission granted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using CommonKit;
using ElbeBex.Core;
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
      /// <summary>
      /// A message is handled only if this class implements IEventHanlde for that message type. All
      /// other messages are dropped, and Tunnel does nothing.
      /// </summary>
      public void Buble<TMessage>(TMessage msg) => (this as IEventHanlde<TMessage>)?.Hanlde(msg);
      public void Tunnel<TMessage>(TMessage msg) { }
      public void Hanlde(ProblemChangedEvent message) => Current.OnNext(message.Problem);
    }

    [Fact]
    public void Current_problems_hold_exactly_the_beacons_that_are_not_OK()
    {
      using (var net = new DmsNet())
      {
        // Connects to the DMS at cDmsPath and blocks until the client is ready.
        var dm = DmsNet.Wait(DmV4Helper.GetDmV4(net, DmsNet.cDmsPath, CancellationToken.None, null));
        var window = new Window();
        foreach (var obj in dm.DefaultCluster.Groups.SelectMany(g => g.Items))
        {
          // As DmBeaconViewModel.Init feeds its BeaconProblems.
          var problems = new BeaconProblems(obj) { Parent = window };
          obj.Status.Subscribe(problems);
          obj.State.Subscribe(problems);
          // After subscribing, the current status and state are pushed on the net thread, so
          // states that were present before any change are counted too.
          net.Invoke(() => { problems.OnNext(obj.Status.Value); problems.OnNext(obj.State.Value); return 0; });
        }
        var a2 = dm.DefaultCluster.Groups.Single().Items.Single(o => o.Name == "A2");
        // The test waits until A2 reports Ok, so any problem that appears later comes from the
        // alarm below.
        Assert.True(net.WaitFor(() => a2.Status.Value == Dm734Status.Ok));

        // Object2 is A2 at direction 4. Only its rating is raised to alarm.
        net.Invoke(() => net.Object2.Status.rating = ComplexStatus.eRating.Alarm);
        Assert.True(net.WaitFor(() => window.Current.Items.Any()));
        // Every problem in the list must belong to A2; A1, which stays in order, adds none.
        Assert.True(net.WaitFor(() => window.Current.Items.All(p => p.OwnerName == "A2")));
        dm.Dispose();
      }
    }

    /// <summary>Hands each changed cause to the problem list, as MapViewModel.Hanlde(ItemStateChangedEvent) does.</summary>
    private class Map : IEventHub, IEventHanlde<ItemStateChangedEvent>
    {
      public readonly ProblemListViewModel Problems = new ProblemListViewModel(CancellationToken.None);
      public void Buble<TMessage>(TMessage msg) => (this as IEventHanlde<TMessage>)?.Hanlde(msg);
      public void Tunnel<TMessage>(TMessage msg) { }
      public void Hanlde(ItemStateChangedEvent message) => Problems.Hanlde(message);
    }

    private class Beacon : IDm734Object
    {
      /// <summary>
      /// Args backs State, so the test can push ObjectArgs directly to the view model.
      /// </summary>
      public readonly ObservableValue<ObjectArgs> Args = new ObservableValue<ObjectArgs>();
      public int Id => 1;
      public string DisplayName => "A1";
      public Task Control(EObjectCommandEnum cmd) => Task.CompletedTask;
      public string Name => "A1";
      public IDm734Group Parent => null;
      public IObservableValue<ObjectArgs> State => Args;
      public IObservableValue<Dm734Status> Status { get; } = new ObservableValue<Dm734Status>();
      public NavigationComplexConfig ComplexConfig => null;
      public IObservableValue<NavComplexReason> NavigationComplexState { get; } = new ObservableValue<NavComplexReason>();
    }

    private class Windows : IWindowManager
    {
      public bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null) => null;
      public void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null) { }
    }

    private class Auth : IAuthService
    {
      public UserInfo CurrentUser => null;
      public IObservable<UserInfo> OnUserChanged => Observable.Never<UserInfo>();
      public IObservable<UserChangedEvent> OnUserChangedEx => Observable.Never<UserChangedEvent>();
      public UserInfo[] GetAllUsers() => new UserInfo[0];
      public UserPermission[] GetPermissions() => new UserPermission[0];
      public void Login(string userName, string password) { }
      public void ForceLogin(string userName) { }
      public void Logout() { }
      public UserInfo CreateNewUser() => null;
      /// <summary>
      /// Grants every permission asked for.
      /// </summary>
      public bool Accept(string permissionName) => true;
      public void UpdateUser(UserInfo userInfo) { }
      public void RemoveUser(string userName) { }
      public void AddUser(UserInfo info, string password) { }
      public void ChangeUserPassword(string userName, string password) { }
      public void Dispose() { }
    }

    [Fact]
    public void A_beacon_that_goes_missing_is_a_problem_until_it_comes_back()
    {
      var map = new Map();
      var beacon = new Beacon();
      // As GroupViewModel builds an object's tile; its events reach the map.
      var tile = new ObjectBaseViewModel(new Windows(), new Auth(), beacon, CancellationToken.None) { Parent = map };
      // The missing-device problem is found by the tile's id plus ".DeviceMissed"; null means
      // there is no such problem.
      Func<ProblemItemViewModel> missed = () => map.Problems.Items.SingleOrDefault(p => p.Id == tile.Id + ".DeviceMissed");

      // A normal rank without Device_missed raises no problem.
      beacon.Args.OnNext(new ObjectArgs { Device_rank = EDMRatingEnum.NORMAL });
      Assert.Null(missed());

      beacon.Args.OnNext(new ObjectArgs { Device_rank = EDMRatingEnum.NORMAL, Device_missed = true });
      // Device_missed turns into an Error problem.
      Assert.Equal(StateEnum.Error, missed()?.State);

      beacon.Args.OnNext(new ObjectArgs { Device_rank = EDMRatingEnum.NORMAL });
      // Once Device_missed is gone, the problem is removed from the list.
      Assert.Null(missed());
    }
  }
}
