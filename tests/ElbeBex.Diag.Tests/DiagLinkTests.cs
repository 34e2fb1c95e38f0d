using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using ElbeBex.Core;
using Net.Services;
using Tormeno.Net;
using Tormeno.Net.Desc;
using Tormeno.Net.Desc.DSL.Symbol;
using Tormeno.Net.Desc.Profile;
using Tormeno.Net.Service.Diag;
using Tormeno.UDDB;
using Xunit;
using Tests.Shared;
using DeviceInfo = ElbeBex.UrbNet.DeviceInfo;

namespace ElbeBex.Diag.Tests
{
    /// <summary>
    /// DiagDeviceLink.CheckDevice on the shipped descriptions: the DMS (and a Console, which has no
    /// diagnostics) bound into a net in memory and found on its map. The link's constructor merges
    /// its icons into the WPF application, which does not run here: the link is made without it
    /// and given the user service and the net service it checks with.
    /// </summary>
    [Collection("net")]
    public class DiagLinkTests : IDisposable
    {
        readonly iVirtualNet _net = CauseTests.CreateNet();
        readonly string _folder = Path.Combine(Path.GetTempPath(), "diag-link-tests-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            NetManager.Instance.removeNet(_net.Name);
            Directory.Delete(_folder, true);
        }

        DeviceInfo Bind(int vid, string path, int direction)
        {
            var dev = new VirtualDevice(new DeviceCard(vid) { SN = 1 }, NetManager.Instance.DeviceLibrary.getDevice(vid));
            Assert.Equal(eVirtualNetResult.Ok, _net.bind(new NetPath(path), dev, direction));
            dev.installURBDriver();
            var done = false;
            _net.Map.ping(new NetPath(path), (sender, p, result) => done = true);
            Assert.True(CauseTests.Run(() => done));
            return new DeviceInfo(_net.Map.getDevice(new NetPath(path)));
        }

        [Fact]
        public void The_link_offers_the_viewer_for_the_DMS_and_not_for_a_device_without_diagnostics()
        {
            Directory.CreateDirectory(_folder);
            using var auth = new AuthService(new AuthRepository(new TestAppInfo(_folder)), new UserPermission[] { new OpenDiagPermission() });
            auth.ForceLogin(AuthService.RootUserName);
            var service = new NetService(_net);
            var link = (DiagDeviceLink)RuntimeHelpers.GetUninitializedObject(typeof(DiagDeviceLink));
            typeof(DiagDeviceLink).GetField("_auth", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(link, auth);
            typeof(DiagDeviceLink).GetField("_netService", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(link, service);

            var dms = Bind((int)WellKnownDevice.DMS, "5", 0);
            Assert.True(link.CheckDevice(dms));
            Assert.False(link.CheckDevice(Bind((int)WellKnownDevice.Console, "6", 0)));

            // The viewer opens the symbol as DiagWindowViewModel.Open does: each of its nodes
            // links causes of the DMS's channels.
            var symbol = service.SymbolLibrary.findAllDiagnosticsSymbol(new DeviceCard(dms.Vid)).Single().Value;
            using var diag = new DiagSymbol(service.SymbolLibrary, service.DiagLibrary, symbol, dms.VirtualPath);
            Assert.Empty(diag.ExceptionLog.Exceptions);
            Assert.NotEmpty(diag.Root.Childs);
            Assert.All(diag.Root.Childs, node => Assert.NotEmpty(((DiagSymbolNode)node).Links));
        }

        /// <summary>
        /// The net service as 027's UrbNetServiceAdapter hands it over (its Init needs WPF's
        /// dispatcher): the libraries are built over the net's descriptions and their load errors
        /// thrown.
        /// </summary>
        class NetService : IUddbNetService
        {
            public NetService(iVirtualNet net)
            {
                Net = net;
                DiagLibrary = new Library(net.Library);
                DiagLibrary.ExceptionLog.defferedThrow();
                SymbolLibrary = new SymbolLibrary(net.Library);
                SymbolLibrary.ExceptionLog.defferedThrow();
            }

            public iVirtualNet Net { get; }
            public iUDDB Uddb => null;
            public UddbInfo UddbInfo => null;
            public TaskFactory Factory => null;
            public iDeviceLibrary DeviceLibrary => Net.Library;
            public TELSAVEL.Net.Services.Probe.Model.Library ProbeLibrary => throw new NotSupportedException();
            public Library DiagLibrary { get; }
            public SymbolLibrary SymbolLibrary { get; }
            public GlobalActionLibrary GlobalActionLibrary => throw new NotSupportedException();
            public Task Init(CancellationToken token) => Task.CompletedTask;
        }
    }
}
