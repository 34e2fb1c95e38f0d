/*
 * Checks that the net map lists a device after RefreshDevice, taking its display name from the
 * INFRA identity property. A path without a device gives null and falls back to the path itself as
 * its id.
 */
using Devices;
using Xunit;

namespace Net.Services.Tests
{
  [Collection("net")]
  public class MapServiceTests
  {
    readonly NetFixture net;

    public MapServiceTests(NetFixture net)
    {
      this.net = net;
    }

    [Fact]
    public void A_device_bound_into_the_net_is_listed_with_its_display_name()
    {
      var map = new UrbHost(net.Service).GetMap();
      // The identity is set on the device before the refresh, so the map can pick up the new name.
      StandIn.of(net.TestDevice).getInterface("INFRA").set("identity", "{name: \"Runway 1\"}");

      var refresh = map.RefreshDevice(NetFixture.cTestPath);
      // The net is stepped by hand, so Ticker.run drives it until the refresh task completes.
      Assert.True(net.Ticker.run(() => refresh.IsCompleted));

      var device = map.GetDevice(NetFixture.cTestPath);
      Assert.NotNull(device);
      Assert.Equal("Runway 1", device.DisplayName);
      Assert.Equal(NetFixture.cTestVid, device.Vid);
      Assert.Equal(net.TestDevice.Card.SN.ToString(), device.SerialNumber);
      Assert.Contains("URB", device.ImplementIfc);
      // The id is the display name followed by the path in brackets: Runway 1 at path 2 gives
      // Runway 1[2].
      Assert.Equal("Runway 1[2]", map.GetDeviceId(NetFixture.cTestPath));
    }

    [Fact]
    public void A_path_without_a_device_gives_null_and_the_path_as_id()
    {
      var map = new UrbHost(net.Service).GetMap();

      Assert.Null(map.GetDevice("7"));
      Assert.Equal("7", map.GetDeviceId("7"));
    }
  }
}
