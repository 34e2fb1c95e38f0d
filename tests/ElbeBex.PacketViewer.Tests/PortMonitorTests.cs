using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using ElbeBex.UrbNet;
using Tormeno.Net.Pipeline;
using Xunit;
using MethodInfo = System.Reflection.MethodInfo;

namespace ElbeBex.PacketViewer.Tests
{
    /// <summary>
    /// The port monitor polls 027's packet tracer service for the master hub's directions. The service is a WPF
    /// DispatcherObject, so here it is a double that hands back the statistic of 030 pipelines in its slots, one
    /// per direction id, an unbound direction's slot null.
    /// </summary>
    public class PortMonitorTests
    {
        public class Hub : DispatchProxy
        {
            public volatile HubStatistic Statistic;

            protected override object Invoke(MethodInfo method, object[] args)
            {
                if (method.Name != nameof(IPacketTracerService.GetStatistic))
                    throw new NotSupportedException(method.Name);
                return Task.FromResult(Statistic);
            }
        }

        static DirectionStat Dir(int id, eState state)
        {
            var pipeline = new Pipeline { State = state };
            pipeline.Stats.inc(Statistics.Value.RxPacket);
            return new DirectionStat(pipeline, id);
        }

        static bool WaitFor(Func<bool> done)
        {
            for (var i = 0; i < 100 && !done(); i++)
                Thread.Sleep(50);
            return done();
        }

        [Fact]
        public void The_monitor_shows_the_plugged_directions_by_id_past_an_unbound_one_and_drops_one_that_is_unbound()
        {
            var service = DispatchProxy.Create<IPacketTracerService, Hub>();
            var hub = (Hub)(object)service;
            // The hub's own direction 0, the client device at 1, an unplugged port at 2, none at 3 (removed), a port at 4.
            hub.Statistic = new HubStatistic { Dirs = new[] { Dir(0, eState.Online), Dir(1, eState.Online), Dir(2, eState.Unpluged), null, Dir(4, eState.Online) } };
            var vm = new PortStatisticViewModel(service);
            ((IActivate)vm).Activate();

            Assert.True(WaitFor(() => vm.Items.Count == 3));
            Assert.Equal(new[] { 0, 1, 4 }, vm.Items.Select(d => d.Direction));
            Assert.Equal("1", vm.Items[2].Items.Single(r => r.DisplayName == "Rx pkt").Value);

            hub.Statistic = new HubStatistic { Dirs = new[] { Dir(0, eState.Online), Dir(1, eState.Online), null, null, null } };
            Assert.True(WaitFor(() => vm.Items.Count == 2));
            Assert.Equal(new[] { 0, 1 }, vm.Items.Select(d => d.Direction));
            ((IDeactivate)vm).Deactivate(true);
        }
    }
}
