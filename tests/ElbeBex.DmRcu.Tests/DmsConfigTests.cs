/*
 * Checks two DMS configurations as the client sees them. A configure callback edits the DMS
 * records before DmsNet saves them and restarts the DMS. Then the navigation complex panel and the
 * export panel are built from the client's DmV4 model and compared with what was configured.
 */
using System;
using System.Linq;
using System.Threading;
using Net.Services.DmV4;
using Tormeno.Net.Driver.RCU;
using Xunit;

namespace ElbeBex.DmRcu.Tests
{
  public class DmsConfigTests
  {
    [Fact]
    public void The_navigation_complex_panel_shows_the_complex_configured_on_the_DMS_and_its_kit_state()
    {
      using (var net = new DmsNet(n =>
      {
        // The configure callback runs before the config is saved and the DMS restarts, so the
        // client reads these values on connection.
        dynamic nav = n.Host.DM.Conf.getConfByName("navcpx_1").Value;
        nav.enabled = 1;
        nav.title = "Пеленгатор 1";
        nav.rdf_base = "A1";
        n.Object.Fountain.ManualMode = true;
      }))
      {
        var dm = DmsNet.Wait(DmV4Helper.GetDmV4(net, DmsNet.cDmsPath, CancellationToken.None, null));
        var objects = dm.DefaultCluster.Groups.Single().Items.ToList();
        // Only A1, the object named in rdf_base, gets a complex config.
        Assert.Null(objects[1].ComplexConfig);
        var a1 = objects[0];
        Assert.Equal(eNavComplexType.KIT_A, a1.ComplexConfig.Type);

        // As DmBeaconViewModel.Init shows it.
        var panel = new DmNavComplexViewModel(a1.ComplexConfig);
        a1.NavigationComplexState.Subscribe(panel.Update);
        // The current state is pushed once on the net thread, because the subscription only
        // reports later changes.
        net.Invoke(() => { panel.Update(a1.NavigationComplexState.Value); return 0; });
        Assert.Equal("Комплекс: Пеленгатор 1", panel.DisplayName);
        // The complex works with kit A, which is in order.
        Assert.True(net.WaitFor(() => panel.Items[0].Value == "Kit A"));
        Assert.Equal("Complex", panel.Items[0].DisplayName);
        Assert.Equal(Dm734Status.Ok, panel.Items[1].Status);

        net.Invoke(() => net.Object.Fountain.State = ComplexStatus.eComplexState.Off);
        // When the fountain is switched off, the kit status shows the display name for kit OFF.
        Assert.True(net.WaitFor(() => panel.Items[1].Value == Dm734V4.GetDisplayName(ENavComplexKitStatusEnum.ENavComplexKitOFF)));
        dm.Dispose();
      }
    }

    [Fact]
    public void An_export_lists_the_groups_its_DMS_record_sends_and_its_state()
    {
      using (var net = new DmsNet(n =>
      {
        dynamic export = n.Host.DM.Conf.getConfByName("export1").Value;
        export.port.type = (int)TELSAVEL.DM.DMS.ePortType.TcpServer;
        // Port 0 lets the system choose a free port for the TCP server.
        export.port.option = "127.0.0.1:0";
        export.dir_a = 0;
        export.dir_c = 0;
      }))
      {
        var dm = DmsNet.Wait(DmV4Helper.GetDmV4(net, DmsNet.cDmsPath, CancellationToken.None, null));
        // As BottomTabPanelViewModel.Init hands the exports on.
        var panel = new ExportPanelViewModel();
        panel.Init(dm.IP);
        var export = panel.Items.Single();
        Assert.Equal("Export IP2 1", export.DisplayName);
        Assert.Equal(new[] { "A: Group A", "C: Group A" }, export.Directions.Select(d => d.Name + ": " + d.Value));
        // No client is connected to its TCP server.
        Assert.Equal(IPReasonEnum.NotResponding, export.IPReason);
        dm.Dispose();
      }
    }
  }
}
