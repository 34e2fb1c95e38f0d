using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using ElbeBex.UrbNet;
using Tormeno.Net;
using Tormeno.Net.FrontEnd;
using Tormeno.Net.Libs;
using Tormeno.UDDB;
using Xunit;

namespace ElbeBex.Cpx.Tests
{
  public class CpxTests
  {
    static readonly DeviceTypeInfo[] Types = { new DeviceTypeInfo { Vid = 354, Title = "LOC" }, new DeviceTypeInfo { Vid = 355, Title = "GP" } };

    static ComplexItem Item(int vid, int dir, KitTypeEnum kit, bool optional = false) =>
      new ComplexItem { Vid = vid, Direction = dir, Optional = optional, Kit = new KitType { Value = kit } };

    [Fact]
    public void Adding_checking_and_removing_a_device_keeps_the_direction_flags()
    {
      var common = new DirectionViewModel(false);
      common.SetAll(true);
      var kit = new KitViewModel(common, KitTypeEnum.Kit1, Types);

      kit.AddDevice(Item(354, 3, KitTypeEnum.Kit1));
      var unit = kit.Items.Single();
      Assert.False(common.Dir3);
      Assert.True(unit.LocalDirections.Dir3);

      unit.CheckDirection(5);
      Assert.True(common.Dir3);
      Assert.False(common.Dir5);
      Assert.True(unit.LocalDirections.Dir5);
      Assert.False(unit.LocalDirections.Dir3);

      kit.Remove(unit);
      Assert.Empty(kit.Items);
      Assert.True(common.Dir5);
    }

    /// <summary>
    /// Save's round: the editor's kits and timing, written to a device's CPX "complex" property
    /// (030's CPX server driver, in memory) and read back into a new editor, come back equal.
    /// </summary>
    [Fact]
    public void Composition_written_to_the_CPX_driver_reads_back_equal()
    {
      Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
      var bin = Path.Combine(Path.GetTempPath(), "cpx-tests-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(bin);
      try
      {
        Assert.True(new Compiler().compile(Path.Combine(AppContext.BaseDirectory, "uddb"), bin,
          new List<string> { "ru" }, new List<string>(), new List<string>()));
        var db = new UDDB();
        db.load(bin, "ru");
        NetManager.Instance.init(db, new ManualTicker());
        var net = NetManager.Instance.createNet("cpx");
        const int vid = 1330;
        var dev = new VirtualDevice(new DeviceCard(vid) { SN = 7 }, NetManager.Instance.DeviceLibrary.getDevice(vid));
        Assert.Equal(eVirtualNetResult.Ok, net.bind(new NetPath("3"), dev, 1));
        dev.installURBDriver();
        dev.installNODEDriver();
        dev.installCPXDriver();
        var cpx = net.MasterHub.createRemoteInterface(new NetPath("3"),
          WellKnownStuff.getInterfaceID(WellKnownInterface.Cpx), vid, SystemUser.Instance);

        var complex = new ComplexViewModel(Types);
        complex.Kit1.AddDevice(Item(354, 2, KitTypeEnum.Kit1));
        complex.Kit2.AddDevice(Item(354, 4, KitTypeEnum.Kit2, true));
        complex.Kit3.AddDevice(Item(355, 6, KitTypeEnum.Common));
        complex.Kit2.Items[0].CheckDirection(9);
        var config = new ComplexConfigViewModel { PowerOnDelay = 1.5, FirstKspDelay = 2, UnknowStateDelay = 0.25, LastWishDelay = 3, NotReadyDelay = 4, IsColdReserve = true, ReuseFailKit = true };
        var info = new ComplexInfo { Cid = 352 };
        config.SerializeTo(info);
        complex.SerializeTo(info);

        var set = cpx.setAction("complex");
        info.SerializeTo(set.Value);
        Assert.True(set.start());
        Assert.True(Run(() => set.Complete));
        Assert.True(set.Result.Ok, set.Result.ToString());

        var get = cpx.getAction("complex");
        Assert.True(get.start());
        Assert.True(Run(() => get.Complete));
        Assert.True(get.Result.Ok, get.Result.ToString());
        var back = new ComplexInfo();
        back.DeserializeFrom(get.Value);
        var complex2 = new ComplexViewModel(Types);
        var config2 = new ComplexConfigViewModel();
        complex2.UpdateValues(back);
        config2.UpdateValues(back);

        Assert.Equal(352, back.Cid);
        string kits(ComplexViewModel c) => string.Join(";", new[] { c.Kit1, c.Kit2, c.Kit3 }.Select(k =>
          string.Join(",", k.Items.Select(u => { var it = new ComplexItem(); u.SerializeTo(it); return $"{it.Vid}/{it.Direction}/{it.Optional}"; }))));
        Assert.Equal("354/2/False;354/9/True;355/6/False", kits(complex2));
        Assert.Equal((1.5, 2.0, 0.25, 3.0, 4.0, true, true),
          (config2.PowerOnDelay, config2.FirstKspDelay, config2.UnknowStateDelay, config2.LastWishDelay, config2.NotReadyDelay, config2.IsColdReserve, config2.ReuseFailKit));
      }
      finally
      {
        NetManager.Instance.removeNet("cpx");
        Directory.Delete(bin, true);
      }
    }

    static bool Run(Func<bool> done)
    {
      var end = DateTime.Now.AddSeconds(5);
      while (DateTime.Now < end)
      {
        NetManager.Instance.syncTick();
        if (done()) return true;
        Thread.Sleep(2);
      }
      return done();
    }
  }
}
