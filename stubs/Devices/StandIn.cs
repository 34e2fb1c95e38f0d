// Stand-in for the devices on the network (beacons, generators, switch units, probe gateways ...):
// they are hosts and are not rebuilt. A stand-in device is put up from its description; the
// project's own server drivers serve their interfaces, the description answers the rest.
using System.Collections.Generic;
using Tormeno.Net;
using Tormeno.Net.Driver.CFG;
using Tormeno.Net.Driver.Infra;
using Tormeno.Net.Driver.RCU;
using Tormeno.Net.Driver.Server.Nav;

namespace Devices
{
    /// <summary>
    /// One stand-in device: every described interface answers through a DescribedInterface, then
    /// the project's server drivers take over their interfaces: INFRA (InfraDriver), CFG
    /// (RepoServer over an empty repository), RCU_C (RCUDriver over a plain complex status), Nav
    /// (NavDriver fed by a PelengFountain) and DIAG (DiagServer, where the device has a diagnostic
    /// description). URB and NODE are installed by NetBuilder's bind_device.
    /// </summary>
    public partial class StandIn
    {
        private static readonly Dictionary<iVirtualDevice, StandIn> all = new Dictionary<iVirtualDevice, StandIn>();
        private static uint last_sn;
        private readonly Dictionary<string, DescribedInterface> interfaces = new Dictionary<string, DescribedInterface>();

        /// <summary>
        /// NetBuilder's device factory: the device described under id, with its VID, CID and DID
        /// and a serial number of its own; null for an unknown id.
        /// </summary>
        public static iVirtualDevice create(string id)
        {
            var desc = NetManager.Instance.DeviceLibrary.getDevice(id);
            if (desc == null)
                return null;
            var card = new DeviceCard((ushort)desc.VID) { CID = (ushort)desc.CID, DID = (ushort)desc.DID, SN = ++last_sn };
            var s = new StandIn(new VirtualDevice(card, desc));
            all.Add(s.Device, s);
            return s.Device;
        }

        /// <summary>The stand-in behind a device, or null.</summary>
        public static StandIn of(iVirtualDevice device)
        {
            StandIn s;
            return device != null && all.TryGetValue(device, out s) ? s : null;
        }

        public StandIn(VirtualDevice device)
        {
            Device = device;
            foreach (var desc in device.Description.Interfaces)
            {
                var server = device.getServerInterface(desc.ID);
                if (server != null)
                    interfaces[desc.Name] = new DescribedInterface(device, server);
            }
            Status = new ComplexStatus
            {
                rating = ComplexStatus.eRating.Ok,
                state = ComplexStatus.eComplexState.On,
                mode = ComplexStatus.eMode.RemoteControl,
                RC = true,
                supply1 = ComplexStatus.SupplyState.Valid,
                supply2 = ComplexStatus.SupplyState.Valid,
            };
            Status.kit1.state = ComplexStatus.eKitState.Active;
            Status.kit1.rating = ComplexStatus.eRating.Ok;
            Status.kit2.state = ComplexStatus.eKitState.Reserve;
            Status.kit2.rating = ComplexStatus.eRating.Ok;
            Status.env.valid = true;
            installDrivers();
        }

        public VirtualDevice Device { get; }

        /// <summary>The complex status RCU_C reports; a script's set of RCU_C Status replaces it.</summary>
        public ComplexStatus Status { get; }

        /// <summary>The bearings the Nav interface reports (null without Nav).</summary>
        public PelengFountain Fountain { get; private set; }

        public DescribedInterface getInterface(string name)
        {
            DescribedInterface ifc;
            return interfaces.TryGetValue(name, out ifc) ? ifc : null;
        }

        private bool has(WellKnownInterface ifc)
        {
            return Device.getServerInterface(ifc.getInterfaceID()) != null;
        }

        private DescribedInterface described(WellKnownInterface ifc)
        {
            return getInterface(Device.getServerInterface(ifc.getInterfaceID()).Description.Name);
        }

        private void installDrivers()
        {
            if (has(WellKnownInterface.Infra))
            {
                InfraDriver infra = null;
                Device.Drivers.install(WellKnownInterface.Infra.getInterfaceID(), 0, d =>
                {
                    infra = (InfraDriver)d;
                    return infra.init(Device.Description.Name);
                });
                described(WellKnownInterface.Infra).Written += (name, v) =>
                {
                    if (name == "identity")
                        infra.InfraName = (string)v.Value.name;
                };
            }
            if (has(WellKnownInterface.Cfg))
            {
                var repo = new Repository();
                repo.addFolder(new Folder(0, 256, 0, 0));
                Device.Drivers.install(new RepoServer(Device.Logger) { Repository = repo });
            }
            if (has(WellKnownInterface.RCU_C))
            {
                // The status is also kept as the Status value, so a script's set changes only the
                // fields it gives.
                var rcu_ifc = described(WellKnownInterface.RCU_C);
                var status = rcu_ifc.Server.Description.Properties.getItem("Status").Type.instantiate();
                Status.save(status);
                rcu_ifc.store("Status", status);
                var rcu = Device.installRCUDriver();
                rcu.onMode = (s, mode) =>
                {
                    Status.mode = mode;
                    Status.save(status);
                    return true;
                };
                rcu.onCommand = (s, cmd) =>
                {
                    command(cmd);
                    Status.save(status);
                    return true;
                };
                rcu.onGetStatus = s => Status;
                rcu_ifc.Written += (name, v) =>
                {
                    if (name == "Status")
                    {
                        status = v;
                        Status.update(v);
                    }
                };
            }
            if (has(WellKnownInterface.Nav))
            {
                Fountain = new PelengFountain();
                Device.Drivers.install(new NavDriver(), d =>
                {
                    Fountain.bind((NavDriver)d);
                    return true;
                });
                NetManager.Instance.Ticker.TickEvent += Fountain.tick;
            }
            if (has(WellKnownInterface.Diag))
                installDiag();
        }

        /// <summary>DiagServer over the device's diagnostic description (DiagStandIn.cs).</summary>
        partial void installDiag();

        /// <summary>Off switches the complex off; On1/On2 switch it on with kit 1/kit 2 active.</summary>
        private void command(eCommand cmd)
        {
            switch (cmd)
            {
                case eCommand.Off:
                    Status.state = ComplexStatus.eComplexState.Off;
                    Status.kit1.state = ComplexStatus.eKitState.Off;
                    Status.kit2.state = ComplexStatus.eKitState.Off;
                    break;
                case eCommand.On1:
                    Status.state = ComplexStatus.eComplexState.On;
                    Status.kit1.state = ComplexStatus.eKitState.Active;
                    Status.kit2.state = ComplexStatus.eKitState.Reserve;
                    break;
                case eCommand.On2:
                    Status.state = ComplexStatus.eComplexState.On;
                    Status.kit1.state = ComplexStatus.eKitState.Reserve;
                    Status.kit2.state = ComplexStatus.eKitState.Active;
                    break;
            }
        }
    }
}
