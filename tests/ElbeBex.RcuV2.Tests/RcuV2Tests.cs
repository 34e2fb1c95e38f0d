using System;
using System.IO;
using System.Reactive.Linq;
using System.Threading;
using CommonKit;
using ElbeBex.Core;
using ElbeBex.Core.Profiles;
using ElbeBex.Core.Profiles.JsonFileStorage;
using Net.Services;
using Net.Services.Beacons;
using Net.Services.Drivers.CfgLocV2;
using Net.Services.Drivers.LocModRev4;
using Net.Services.Rcu;
using Net.Services.RcuV2.Tests;
using Net.Services.Trace;
using Tormeno.Net;
using Xunit;

namespace ElbeBex.RcuV2.Tests
{
  /// <summary>
  /// Tests in the "beacons" collection don't run in parallel with each other and share the
  /// BeaconNet passed to the constructor.
  /// </summary>
  [Collection("beacons")]
  public class RcuV2Tests
  {
    readonly BeaconNet net;

    public RcuV2Tests(BeaconNet net)
    {
      this.net = net;
    }

    [Fact]
    public void The_right_panel_maps_a_complex_status_to_its_rating_mode_and_state()
    {
      var vm = new ComplexStatusViewModel();
      // Rating, mode and state are each expected to map to their own cell. Kit 1's reserve state
      // is set but not checked.
      var status = new ComplexStatus { Rating = RatingEnum.Wrn, Mode = EModeEnum.LocalEn, State = ComplexStateEnum.On1Action };
      status.Kit1.State = KitStateEnum.Reserve;

      vm.OnNext(new Sample<ComplexStatus>(status));

      Assert.Equal(StateEnum.Warning, vm.Content[RS.ComplexStatus_Rating].State);
      Assert.Equal(RS.ComplexStatusViewModel_MLocalControl, vm.Content[RS.ComplexStatus_Mode].Value);
      Assert.Equal(RS.ComplexStatusViewModel_On1Action, vm.Content[RS.ComplexStatus_State].Value);

      // A Sample carrying an exception in place of a status turns the rating Unknown.
      vm.OnNext(new Sample<ComplexStatus>(new Exception("no link")));
      Assert.Equal(StateEnum.Unknown, vm.Content[RS.ComplexStatus_Rating].State);
    }

    [Fact]
    public void The_environment_shows_a_tripped_smoke_or_movement_sensor_as_an_error()
    {
      var vm = new EnvironmentViewModel();
      var status = new ComplexStatus();
      // Only the smoke sensor trips, and the movement sensor stays Normal, so each sensor is shown
      // on its own.
      status.Env.Status.EsSmokeSensor = true;

      vm.OnNext(new Sample<ComplexStatus>(status));

      Assert.Equal(RS.EnvironmentViewModel_EsSmokeSensor_Fire, vm[RS.EnvironmentViewModel_EsSmokeSensor].Value);
      Assert.Equal(StateEnum.Error, vm[RS.EnvironmentViewModel_EsSmokeSensor].State);
      Assert.Equal(StateEnum.Normal, vm[RS.EnvironmentViewModel_EsMovementSensor].State);
    }

    [Fact]
    public void The_kit_work_time_shows_whole_hours_and_minutes()
    {
      var vm = new KitStatisticViewModel(new TestAuth());

      // Kit 2's 1 day 2 h 10 min is shown as 26 and 10: days fold into the hour count.
      vm.OnNext(new Sample<KitStat>(new KitStat(new TimeSpan(2, 45, 0), new TimeSpan(1, 2, 10, 0))));

      Assert.Equal(string.Format(RS.KitStatisticViewModel_TimeFormat, 2, 45), vm.Kit1Value);
      Assert.Equal(string.Format(RS.KitStatisticViewModel_TimeFormat, 26, 10), vm.Kit2Value);
    }

    [Fact]
    public void The_value_dialog_shows_the_callbacks_message_for_the_typed_value()
    {
      // The callback returns an error message, or null for a valid value. 12 > 10, so a message is
      // set.
      var vm = new TextBoxDialogViewModel<int>(v => v > 10 ? "too big: " + v : null);

      vm.Value = 12;

      // The indexer by property name gives that property's message, and a message blocks saving.
      Assert.Equal("too big: 12", vm["Value"]);
      Assert.False(vm.CanSave);
    }

    [Fact]
    public void Auto_limits_set_the_average_plus_minus_the_deltas_rounded()
    {
      // Seeds the suppressor statistics with an Sdm average of 10.32 on the LocV2 interface before
      // the localizer is loaded.
      var own = net.Loc.getInterface("LocV2");
      var stat = own.Server.Description.Properties.getItem("modStatSuppressor").Type.instantiate();
      stat.getItem("Sdm").getItem("avg").SetDouble(10.32);
      own.store("modStatSuppressor", stat);
      var loc = net.Pump(LocalizerV2Helper.GetLocalizerV2(net.Host, BeaconNet.LocPath));
      try
      {
        var cell = new LocModLimitCell(loc, LocModDeviceEnum.Suppressor, LocModParamEnum.Sdm, new TestAuth(), net.Host.GetMap(), TracerFactory.GetTracerTormeno(net.Host));
        // Worked numbers: the average 10.32 rounded to one decimal is mid 10.3. Then 10.3-2 = 8.3
        // gives down, and 10.3+3 = 13.3 gives up. WarnPercent 10 is written as warningPercent 10,
        // and Controled as alarmEnable 1.
        var done = cell.AutoConfig(new AutoConfigParams { DeltaMin = -2, DeltaMax = 3, RoundingDecimals = 1, WarnPercent = 10, Controled = true, AccumulateTime = TimeSpan.Zero }, CancellationToken.None);

        Assert.True(net.Pump(done));
        var limits = own.get("modLimitsSuppressor").getItem("Sdm");
        // The third argument makes Assert.Equal compare the doubles rounded to 3 decimals.
        Assert.Equal(10.3, limits.getItem("mid").AsDouble(), 3);
        Assert.Equal(8.3, limits.getItem("down").AsDouble(), 3);
        Assert.Equal(13.3, limits.getItem("up").AsDouble(), 3);
        Assert.Equal(10, limits.getItem("warningPercent").AsLong());
        Assert.Equal(1, limits.getItem("alarmEnable").AsLong());
      }
      finally
      {
        // Disposed in finally so that a failed assert still releases the localizer from the shared
        // net.
        loc.Dispose();
      }
    }

    [Fact]
    public void A_grid_cell_edit_changes_one_parameter_writes_it_and_applies_it()
    {
      var own = net.Loc.getInterface("LocV2");
      // Ddm is preset so the test can show that writing Power leaves the record's other fields as
      // they were.
      var cfg = own.Server.Description.Properties.getItem("modCfgKit2Course").Type.instantiate();
      cfg.getItem("Ddm").SetDouble(0.25);
      own.store("modCfgKit2Course", cfg);
      // The apply method of the device's Cfg server interface. Its handler is wrapped to count
      // calls and still forwards to the original.
      var apply = net.Loc.Device.getServerInterface(WellKnownInterface.Cfg.getInterfaceID()).Methods.getItem("apply");
      var served = apply.Call;
      var applied = 0;
      apply.Call = h => { applied++; served(h); };
      var loc = net.Pump(LocalizerV2Helper.GetLocalizerV2(net.Host, BeaconNet.LocPath));
      try
      {
        var cell = new LocModConfigCell(loc, LocModConfigDeviceEnum.Kit2Course, LocModConfigParamEnum.Power, new TestAuth(), net.Host.GetMap());

        // Committing 5.5 writes Power into the record and calls apply exactly once.
        Assert.True(net.Pump(cell.CommitChanges(5.5m)));

        var written = own.get("modCfgKit2Course");
        Assert.Equal(5.5, written.getItem("Power").AsDouble(), 3);
        Assert.Equal(0.25, written.getItem("Ddm").AsDouble(), 3);
        Assert.Equal(1, applied);
        Assert.Equal(5.5m, cell.EditedValue);
      }
      finally
      {
        // Puts the original handler back, because the net is shared with the other tests of the
        // collection.
        apply.Call = served;
        loc.Dispose();
      }
    }

    [Fact]
    public void A_profile_saves_and_loads_a_widgets_state()
    {
      var device = Devices.StandIn.create("FfmV2");
      device.installURBDriver();
      device.installNODEDriver();
      Assert.Equal(eVirtualNetResult.Ok, net.Factory.StartNew(() => net.Net.bind(new NetPath("8"), device, 1)).Result);
      net.Pump(net.Host.GetMap().RefreshDevice("8"));
      var ffm = net.Pump(FfmBeaconHelper.GetFfmBeacon(net.Host, "8"));
      var file = Path.Combine(Path.GetTempPath(), "rcuv2-profile-" + Guid.NewGuid().ToString("N") + ".json");
      try
      {
        // IsVisible false differs from the default true checked at the load, so only Load can make
        // the new view model false.
        var saved = new FfmSidCodeViewModel(ffm) { IsVisible = false };
        saved.Save(new JsonFileProfile(new ProfileInfo { Id = file, Title = "test", Type = "FFM" }));
        saved.Dispose();

        var loaded = new FfmSidCodeViewModel(ffm);
        Assert.True(loaded.IsVisible);
        loaded.Load(new JsonFileProfile(file));
        Assert.False(loaded.IsVisible);
        loaded.Dispose();
      }
      finally
      {
        ffm.Dispose();
        File.Delete(file);
      }
    }

    [Fact]
    public void A_grid_row_shows_its_refresh_indicator_while_the_live_reading_is_read()
    {
      var row = new PendingRow();

      // The update is started but not awaited, so the flag is checked while the live read is still
      // pending.
      var update = row.UpdateRtt();
      Assert.True(row.IsDataRefreshing);

      // Completing the source lets the update finish, after which the flag is cleared.
      row.Rtt.SetResult(new object());
      Assert.True(update.Wait(5000));
      Assert.False(row.IsDataRefreshing);
    }
  }

  /// <summary>
  /// A grid row whose live reading comes when the test gives it.
  /// </summary>
  class PendingRow : ExtendedGridRow<object, object>
  {
    /// <summary>
    /// Completed by hand in the test; InternalReadRtt returns its task, so the live reading waits
    /// until then.
    /// </summary>
    public readonly System.Threading.Tasks.TaskCompletionSource<object> Rtt = new System.Threading.Tasks.TaskCompletionSource<object>();
    public PendingRow() : base("row") { }
    /// <summary>
    /// The configuration read completes at once with null, so only the live read is held.
    /// </summary>
    protected override System.Threading.Tasks.Task<object> InternalReadCfg() => System.Threading.Tasks.Task.FromResult<object>(null);
    protected override System.Threading.Tasks.Task<object> InternalReadRtt() => Rtt.Task;
  }

  /// <summary>
  /// The signed-in user the cells log and trace under.
  /// </summary>
  class TestAuth : IAuthService
  {
    /// <summary>
    /// Fixed user "tester". Accept grants every permission, and the other members do nothing or
    /// return fixed values.
    /// </summary>
    public UserInfo CurrentUser { get; } = new UserInfo(new UserData { UserName = "tester" });
    /// <summary>
    /// Never-completing streams, so the user never changes during a test.
    /// </summary>
    public IObservable<UserInfo> OnUserChanged => Observable.Never<UserInfo>();
    public IObservable<UserChangedEvent> OnUserChangedEx => Observable.Never<UserChangedEvent>();
    public UserInfo[] GetAllUsers() => new[] { CurrentUser };
    public UserPermission[] GetPermissions() => new UserPermission[0];
    public void Login(string userName, string password) { }
    public void ForceLogin(string userName) { }
    public void Logout() { }
    public UserInfo CreateNewUser() => new UserInfo(new UserData());
    public bool Accept(string permissionName) => true;
    public void UpdateUser(UserInfo userInfo) { }
    public void RemoveUser(string userName) { }
    public void AddUser(UserInfo info, string password) { }
    public void ChangeUserPassword(string userName, string password) { }
    public void Dispose() { }
  }
}
