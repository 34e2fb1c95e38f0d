/*
 * Runs drivers against the ASCD and GSPN-1 devices bound in the shared in-memory net, finishing
 * each driver task through MdsFixture.Wait, which ticks the net until the task ends. State is
 * written through the device's own interface, and the driver is then checked to read it back. A
 * call to a path with no device must fail with DeviceCallException.
 */
using System.Threading;
using Net.Services.ASCD;
using Net.Services.Gspn1.Cuba;
using Tormeno.Net;
using Xunit;

namespace Net.Services.Mds.Tests
{
  [Collection("mds")]
  public class DriverTests
  {
    readonly MdsFixture net;

    public DriverTests(MdsFixture net)
    {
      this.net = net;
    }

    [Fact]
    public void Ascd_reports_its_block_sets_commutation_and_reads_the_selector_back()
    {
      // Builds an instance of the EConnectedBlocksEnum type from the ASCD device interface, so it
      // has the shape the ConnectedBlocks property expects.
      var blocks = new Tormeno.Net.Desc.EnumInstance((Tormeno.Net.Desc.iEnumType)net.Lib.getDevice(AscdDescription.Vid)
        .getInterface(WellKnownStuff.getInterfaceID(WellKnownInterface.device)).Types["EConnectedBlocksEnum"]);
      blocks.EnumValue = (long)EConnectedBlocksEnum.Vor;
      // The store runs on the net thread through Factory and is waited on, so the value is in
      // place before Init reads the device.
      net.Factory.StartNew(() => net.Own(net.Ascd).store("ConnectedBlocks", blocks)).Wait();

      using (var ascd = new Ascd(net.Host))
      {
        // Init must complete before Connection and BlocksConnected are read; they then reflect the
        // value stored above.
        net.Wait(ascd.Init(MdsFixture.AscdPath, CancellationToken.None));
        Assert.Equal(CommonKit.ConnectionState.Connected, ascd.Connection.Value);
        Assert.Equal(EConnectedBlocksEnum.Vor, ascd.BlocksConnected.Value);

        net.Wait(ascd.Driver.SetVorCommutation(EVorCommutationEnum.lf_afu));
        Assert.Equal(EVorCommutationEnum.lf_afu, net.Wait(ascd.Driver.GetVorCommutation()));

        // The selector is changed through a callback that sets its fields, then read back as a
        // separate value to compare.
        net.Wait(ascd.Driver.SetVorOutputSelector(a => { a.Kit = EKitOutputEnum.Kit2; a.RpmBan = ERpmBanEnum.On; }));
        var selector = net.Wait(ascd.Driver.GetVorOutputSelector());
        Assert.Equal(EKitOutputEnum.Kit2, selector.Kit);
        Assert.Equal(ERpmBanEnum.On, selector.RpmBan);
      }
    }

    [Fact]
    public void Gspn1_sets_a_loc_mode_and_reads_it_back()
    {
      var gen = net.Wait(Gspn1Helper.GetGspn1(net.Host, MdsFixture.GspnPath));
      net.Wait(gen.SetLocMode(a => { a.Baseparam.Freq = 108100000; a.Ddm = 0.155; a.Id.ID = ETurnOnOffEnum.On; }));

      var loc = net.Wait(gen.GetLocMode());
      Assert.Equal(108100000, loc.Baseparam.Freq);
      Assert.Equal(0.155, loc.Ddm, 4);
      Assert.Equal(ETurnOnOffEnum.On, loc.Id.ID);
      Assert.Equal(Gspn1Helper.Vid, Gspn1Helper.GetGspn1DeviceVid(net.Service));
    }

    [Fact]
    public void A_call_to_a_device_that_is_gone_fails_with_the_drivers_error()
    {
      // Path 7 has no device bound. The driver is built on the net thread, and only its first call
      // fails.
      var driver = net.Wait(net.Factory.StartNew(() => new Mds.MdsDriver(net.Service, "7")));
      // Wait finishes through GetAwaiter().GetResult(), so the driver's exception comes out
      // unwrapped, and IsType then demands exactly DeviceCallException, not a subclass.
      var error = Assert.ThrowsAny<System.Exception>(() => net.Wait(driver.ConnectedBlocks()));
      Assert.IsType<DeviceCallException>(error);
    }
  }
}
