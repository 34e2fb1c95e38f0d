using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using CommonKit;
using ElbeBex.UrbNet;
using Tests.Shared;
using Tormeno.Net;
using Tormeno.Net.Desc.Profile;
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
    /// 008's job on a shipped complex: the localizer LOC put up by the device stand-in with 030's
    /// CPX server driver started from its described composition (as `bind_device 2 LOC` and
    /// `install_cpx_driver 2 288` do). The link is offered for it; ComplexWindowViewModel's Init and
    /// SaveToDevice go through 027's CpxDriver (its Init takes its connection from UrbNetService, a
    /// WPF DispatcherObject that does not load here: the test gives it NetUrb in the field Init
    /// sets). The complex types come from the descriptions, the editor shows LOC's units, and the
    /// edited composition written to the device reads back equal.
    /// </summary>
    [Fact]
    public void Offered_for_a_complex_whose_composition_reads_into_the_editor_and_written_back_reads_back_equal()
    {
      var ticker = new StepTicker();
      var bin = TestNet.start("cpx-tests", ticker);
      using var scheduler = new SingleThreadTaskScheduler("net", 1000);
      var factory = new TaskFactory(scheduler);
      try
      {
        var net = NetManager.Instance.createNet("cpx");
        TestNet.standIn(net, "LOC", "2").installCPXDriver(ProfileManager.Instance.getProfile<ComplexProfileManager>().getByCID(288).Data);
        TestNet.refresh(ticker, net);
        Assert.True(DeviceLinks.offered<CpxDeviceLink>(net, "2", new OpenCpxEditorPermission()));

        var driver = (CpxDriver)new CpxDriverFactory().Create(null, net, null, null);
        var urb = new NetUrb(net, net.MasterHub, factory);
        ticker.pump(factory, urb.Init("2", "CPX"));
        typeof(CpxDriver).GetField("_cpx", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(driver, urb);
        Assert.Equal("LOC", Assert.Single(driver.GetComplexTypes(), t => t.Cid == 288).DisplayName);
        var info = ticker.pump(factory, driver.Read());
        var complex = new ComplexViewModel(driver.GetDeviceTypes());
        var config = new ComplexConfigViewModel();
        complex.UpdateValues(info);
        config.UpdateValues(info);
        string kits(ComplexViewModel c) => string.Join(";", new[] { c.Kit1, c.Kit2, c.Kit3 }.Select(k =>
          string.Join(",", k.Items.Select(u => { var it = new ComplexItem(); u.SerializeTo(it); return $"{it.Vid}/{it.Direction}/{it.Optional}"; }))));
        Assert.Equal(288, info.Cid);
        Assert.Equal("292/1/False,295/3/False,292/5/False;292/2/False,295/4/False,292/6/False;", kits(complex));

        complex.Kit2.Items[0].CheckDirection(9);
        complex.Kit3.AddDevice(Item(295, 7, KitTypeEnum.Common, true));
        config.PowerOnDelay = 1.5; config.FirstKspDelay = 2; config.UnknowStateDelay = 0.25; config.LastWishDelay = 3; config.NotReadyDelay = 4; config.IsColdReserve = true; config.ReuseFailKit = true;
        config.SerializeTo(info);
        complex.SerializeTo(info);
        ticker.pump(factory, driver.Write(info));

        var back = ticker.pump(factory, driver.Read());
        var complex2 = new ComplexViewModel(driver.GetDeviceTypes());
        var config2 = new ComplexConfigViewModel();
        complex2.UpdateValues(back);
        config2.UpdateValues(back);
        Assert.Equal(288, back.Cid);
        Assert.Equal("292/1/False,295/3/False,292/5/False;292/9/False,295/4/False,292/6/False;295/7/True", kits(complex2));
        Assert.Equal((1.5, 2.0, 0.25, 3.0, 4.0, true, true),
          (config2.PowerOnDelay, config2.FirstKspDelay, config2.UnknowStateDelay, config2.LastWishDelay, config2.NotReadyDelay, config2.IsColdReserve, config2.ReuseFailKit));
      }
      finally
      {
        NetManager.Instance.removeNet("cpx");
        try { Directory.Delete(bin, true); } catch { }
      }
    }
  }
}
