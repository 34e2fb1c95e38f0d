using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using ElbeBex.UrbNet;
using Xunit;

namespace ElbeBex.IndicationPanel.Tests
{
    /// <summary>
    /// A panel row of the settings section over 027's panel service. The service and its panels
    /// (IndicationPanelService, IndicationPanel: add, bind, save, the test frame on the serial port)
    /// are WPF DispatcherObjects, so they are followed through the code; here the service is a
    /// double that records the calls the row makes.
    /// </summary>
    public class IndicationPanelTests
    {
        readonly List<string> calls = new List<string>();

        IIndicationPanelService Service()
        {
            return Double.Create<IIndicationPanelService>((name, args) =>
            {
                if (name == "GetAvalablePorts") return new[] { "COM1", "COM5" };
                calls.Add(name + "(" + string.Join(",", args) + ")");
                return Task.CompletedTask;
            });
        }

        [Fact]
        public async Task A_chosen_port_goes_to_the_service_a_poll_does_not_and_Test_runs_the_panel_test()
        {
            var vm = new IndicationPanelViewModel(Service());
            vm.Info = new IndicationPanelStateInfo { Id = "p1", Direction1Path = "1.2", Direction1DeviceTitle = "DME", Direction1State = IndicationPanelState.Ok };

            Assert.Equal(new[] { "COM1", "COM5" }, vm.AvalablePorts);
            Assert.Equal("DME [Ok]", vm.Direction1);
            Assert.True(vm.CanTest);
            Assert.Empty(calls);

            vm.SelectedPort = "COM5";
            await vm.Test();

            Assert.Equal(new[] { "SetSerialPort(p1,COM5)", "RunTest(p1)" }, calls);
            Assert.True(vm.CanTest);

            vm.Info = new IndicationPanelStateInfo { Id = "p1", IsTestEnabled = true, IsDirection2Error = true };
            Assert.False(vm.CanTest);
            Assert.True(vm.HasErrors);
            Assert.Equal(2, calls.Count);
        }

        [Fact]
        public void A_port_the_service_fails_to_set_leaves_the_row_working()
        {
            var service = Double.Create<IIndicationPanelService>((name, args) =>
                name == "GetAvalablePorts" ? new[] { "COM1" } : (object)Task.FromException(new TimeoutException("no answer")));
            var vm = new IndicationPanelViewModel(service);
            vm.Info = new IndicationPanelStateInfo { Id = "p1" };

            vm.SelectedPort = "COM1";

            Assert.Equal("COM1", vm.SelectedPort);
        }
    }

    /// <summary>
    /// A test double of an interface: every call goes to one handler (method name, arguments).
    /// </summary>
    public class Double : DispatchProxy
    {
        Func<string, object[], object> handler;

        public static T Create<T>(Func<string, object[], object> handler)
        {
            var proxy = DispatchProxy.Create<T, Double>();
            ((Double)(object)proxy).handler = handler;
            return proxy;
        }

        protected override object Invoke(System.Reflection.MethodInfo targetMethod, object[] args)
        {
            return handler(targetMethod.Name, args);
        }
    }
}
