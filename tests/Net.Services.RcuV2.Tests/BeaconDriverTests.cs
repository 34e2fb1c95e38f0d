/*
 * Exercises beacon drivers against the localizer and DME StandIn devices of the shared BeaconNet.
 * Each test seeds or watches the device side through its interfaces and runs the driver calls
 * through Pump, which steps the net until the task ends. It then checks what reached the other
 * side. The last test binds an FFM device at path 6, reads from it, unbinds it and expects the
 * next read to fail with UrbActionException naming that path. Each driver is disposed in finally,
 * so a failing assertion still releases it.
 */
using System.Threading.Tasks;
using Net.Services.Beacons;
using Net.Services.Drivers.CfgLocV2;
using Net.Services.Drivers.LocModRev4;
using Net.Services.Drivers.MonDevILSv3;
using Net.Services.Rcu;
using Tormeno.Net;
using Tormeno.Net.Desc;
using Xunit;
using RCU = Tormeno.Net.Driver.RCU;

namespace Net.Services.RcuV2.Tests
{
  [Collection("beacons")]
  public class BeaconDriverTests
  {
    readonly BeaconNet net;

    public BeaconDriverTests(BeaconNet net)
    {
      this.net = net;
    }

    [Fact]
    public void The_localizer_driver_reads_telemetry_and_configuration_writes_a_limit_applies_it_and_switches_the_kits()
    {
      var own = net.Loc.getInterface("LocV2");
      // The statistic is instantiated from the property's described type so it has the structure
      // the device serves; only Ddm.avg is set before storing.
      var stat = own.Server.Description.Properties.getItem("modStatModulator").Type.instantiate();
      stat.getItem("Ddm").getItem("avg").SetDouble(0.5);
      own.store("modStatModulator", stat);
      // The statistic is seeded before the driver is created, so the first read through the driver
      // has 0.5 to find.
      var loc = net.Pump(LocalizerV2Helper.GetLocalizerV2(net.Host, BeaconNet.LocPath));
      try
      {
        Assert.Equal(0.5, net.Pump(loc.GetStatistic(LocModDeviceEnum.Modulator)).GetStatistic(LocModParamEnum.Ddm).Avg, 3);

        var cfg = net.Pump(loc.GetConfiguration(ChannelNumberEnum.Channel2));
        cfg.GetConfiguration(LocTransmitChannelLimitParam.PowerWide).Up = 12;
        cfg.GetConfiguration(LocTransmitChannelLimitParam.PowerWide).AlarmEnable = MonDevILSv3AlarmEnabledEnum.Enabled;
        // The device-side check comes only after Cfg.Apply, so it covers SetConfiguration and
        // Apply together.
        net.Pump(loc.SetConfiguration(ChannelNumberEnum.Channel2, cfg));
        net.Pump(loc.Cfg.Apply());
        var written = own.get("monCfgChannel2").getItem("PowerWide");
        Assert.Equal(12, written.getItem("up").AsDouble(), 3);
        // The Enabled alarm setting reaches the device as 1 in alarmEnable.
        Assert.Equal(1, written.getItem("alarmEnable").AsLong());
        // Reading the configuration again through the driver returns the new limit of 12, so the
        // driver side and the device side agree.
        Assert.Equal(12, net.Pump(loc.GetConfiguration(ChannelNumberEnum.Channel2)).GetConfiguration(LocTransmitChannelLimitParam.PowerWide).Up, 3);

        // ControlOff is checked from both ends: the StandIn's own status state and the status the
        // driver reads.
        net.Pump(RcuCDriverHelper.ControlOff(loc.Rcu));
        Assert.Equal(RCU.ComplexStatus.eComplexState.Off, net.Loc.Status.state);
        Assert.Equal(ComplexStateEnum.Off, net.Pump(loc.Rcu.GetStatus()).State);
        net.Pump(RcuCDriverHelper.ControlOn1(loc.Rcu));
        var status = net.Pump(loc.Rcu.GetStatus());
        Assert.Equal(ComplexStateEnum.On, status.State);
        Assert.Equal(KitStateEnum.On, status.Kit1.State);
        // After ControlOn1, kit 1 is on and kit 2 is in reserve.
        Assert.Equal(KitStateEnum.Reserve, status.Kit2.State);
      }
      finally
      {
        loc.Dispose();
      }
    }

    [Fact]
    public void A_dme_kit_statistics_reset_reaches_the_device()
    {
      string unit = null;
      long kit = -1;
      // Records the arguments of resetStat calls that reach the device interface and ignores every
      // other method name.
      net.Dme.getInterface("DmeV2M1").Called += (name, args) =>
      {
        if (name != "resetStat") return;
        unit = (string)args["unit"].Value;
        kit = args["kit"].AsLong();
      };
      var dme = net.Pump(DmeV2M1Helper.GetDmeV2M1(net.Host, BeaconNet.DmePath));
      try
      {
        // Resetting Kit2 of Cdme must arrive as the unit name Cdme and the numeric kit 2.
        net.Pump(dme.Cdme.Kit2.ResetAllStat());
        Assert.Equal("Cdme", unit);
        Assert.Equal(2, kit);
      }
      finally
      {
        dme.Dispose();
      }
    }

    [Fact]
    public void A_read_from_a_device_that_went_away_fails_with_the_drivers_error()
    {
      // A fresh FfmV2 device is bound at path 6 on the net thread, then the map is refreshed so
      // the helper can find it there.
      var device = Devices.StandIn.create("FfmV2");
      device.installURBDriver();
      device.installNODEDriver();
      Assert.Equal(eVirtualNetResult.Ok, net.Factory.StartNew(() => net.Net.bind(new NetPath("6"), device, 1)).Result);
      net.Pump(net.Host.GetMap().RefreshDevice("6"));
      var ffm = net.Pump(FfmBeaconHelper.GetFfmBeacon(net.Host, "6"));
      try
      {
        // A first read that succeeds shows the driver works before the device is unbound.
        net.Pump(ffm.Ffm.GetEchoId());
        Assert.Equal(eVirtualNetResult.Ok, net.Factory.StartNew(() => net.Net.unbindDevice(new NetPath("6"))).Result);

        // Throws requires exactly UrbActionException, which carries the device path and an action
        // state other than None.
        var error = Assert.Throws<UrbActionException>(() => net.Pump(ffm.Ffm.GetEchoId()));
        Assert.Equal("6", error.DevicePath);
        Assert.NotEqual(UrbActionState.None, error.ActionState);
      }
      finally
      {
        ffm.Dispose();
      }
    }
  }
}
