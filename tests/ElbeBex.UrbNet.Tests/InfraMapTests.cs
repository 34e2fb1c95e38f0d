using System.Linq;
using Tests.Shared;
using Tormeno.Net;
using Tormeno.Net.Service.Infra;
using Xunit;

namespace ElbeBex.UrbNet.Tests
{
    /// <summary>
    /// The infrastructure map (InfraDeviceMapService, a WPF DispatcherObject, followed through the
    /// code) diffs the flattened tree of InfraNodeModelObserver: nodes are added and removed by Id
    /// and type, and updated when any shown field differs.
    /// </summary>
    public class InfraMapTests
    {
        [Fact]
        public void Tree_flattens_below_its_root_and_a_renamed_node_is_the_same_node_changed()
        {
            var root = new Layout(null);
            var kit = new Group(null) { Name = "kit" };
            var unit = new Group(null) { Name = "unit" };
            root.add(kit);
            kit.add(unit);
            var observer = new InfraNodeModelObserver(1);

            root.inspect(observer);
            var before = observer.Items[1];
            unit.Name = "unit 2";
            var after = new InfraNodeModel(unit, InfraModelNodeType.Group, 1);

            Assert.Equal(new[] { kit.NodeID, unit.NodeID }, observer.Items.Select(a => a.Id));
            Assert.Equal(new long[] { 0, 1 }, observer.Items.Select(a => a.Level));
            Assert.Equal(kit.NodeID, after.ParentId);
            Assert.Equal(before.Id, after.Id);
            Assert.NotEqual(before, after);
            Assert.Equal(after, new InfraNodeModel(unit, InfraModelNodeType.Group, 1));
        }
    }

    /// <summary>
    /// The map's nodes over a net on the compiled descriptions: a described device bound into the
    /// net and sorted into the infrastructure tree. In the "uddb" collection, as NetManager's start
    /// registers the configuration profiles again.
    /// </summary>
    [Collection("uddb")]
    public class InfraNetMapTests
    {
        readonly UddbFixture db;

        public InfraNetMapTests(UddbFixture db)
        {
            this.db = db;
        }

        [Fact]
        public void An_unchanged_instance_with_a_device_is_the_same_node_unchanged()
        {
            var ticker = new StepTicker();
            NetManager.Instance.init(db.Library.UDDB, ticker);
            try
            {
                var net = NetManager.Instance.createNet("infra");
                TestNet.client(net, 402, "2");
                var infra = new Infrastructure(net);
                var done = false;
                infra.refresh(_ => done = true);
                Assert.True(ticker.run(() => done && infra.getInstance(new NetPath("2")) != null));
                var instance = (Instance)infra.getInstance(new NetPath("2"));

                var before = new InfraNodeModel(instance, InfraModelNodeType.Device, 1);
                var after = new InfraNodeModel(instance, InfraModelNodeType.Device, 1);

                Assert.NotNull(before.DeviceInfo);
                Assert.Equal(before, after);
                Assert.Equal(before.GetHashCode(), after.GetHashCode());
            }
            finally
            {
                NetManager.Instance.removeNet("infra");
            }
        }
    }
}
