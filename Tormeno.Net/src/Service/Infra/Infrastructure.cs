/*
 * Builds and runs the infrastructure tree for one or more virtual nets. A topology DeviceAdded
 * event only queues the device on the root node. On each ticker tick the root sieves queued
 * devices into its groups, queues again any devices that instances freed, ticks the tree, and
 * raises onUpdated at most once a second if any node event bubbled up. Node events from instances
 * become Added, Removed and Changed infrastructure events. Extension methods add blacklist
 * conditions, and a console observer prints the tree with indentation.
 */
using System;
using System.Collections.Generic;

using Tormeno.Net.Desc.Attribute;
using Tormeno.Net.Libs;
using Tormeno.Net.Log;

namespace Tormeno.Net.Service.Infra
{
    public class Infrastructure : iInfrastructure, iSyncObject, iLogger
    {
        /// <summary>
        /// Shared glyphs read when nodes are created; the device glyph becomes InfraNode's initial
        /// Glyph.
        /// </summary>
        public static Glyph DefaultDeviceGlyph { get; set; }

        public static Glyph DefaultKitGlyph { get; set; }

        public static Glyph DefaultGroupGlyph { get; set; }

        /// <summary>
        /// Nets whose maps feed the tree; refresh and rebuild act on every entry.
        /// </summary>
        private readonly List<iVirtualNet> nets = new List<iVirtualNet>();

        public Infrastructure(iVirtualNet net)
        {
            Logger = new LogNode(NetManager.Instance.LogSystem, "Infra");
            Aliases = new AliasList();

            root = new RootNode(this) { Name = "Infrastructure" };

            Blacklist = new Blacklist(new LogNode(Logger, "blacklist"));
            Infra = new Infra(new LogNode(Logger, "infra"));
            Layout = new Layout(new LogNode(Logger, "layout"));
            // Restlist accepts any device and has a non-positive DropTimeout, the value that
            // Instance.tick treats as no timed drop.
            Restlist = new Group(new LogNode(Logger, "other"))
            {
                Name = "Rest",
                Title = "Другие устройства",
                AddToGroupPredicate = _ => true,
                DropTimeout = -1
            };

            // конструируем иерархию

            root.add(Restlist);
            // All four groups hang directly under the root, so their events bubble to
            // RootNode.bubbling.
            root.add(Layout);
            root.add(Infra);
            root.add(Blacklist);

            // инициируем работу дерева

            NetManager.Instance.Ticker.TickEvent += tick;

            // From here on the ticker drives tick(), and map events from the first net start
            // queuing devices.
            addNet(net);

            // These statics are set after the groups above were built, so those groups received
            // whatever DefaultDeviceGlyph held before this constructor ran; only nodes created
            // later get the new value.
            DefaultDeviceGlyph = net.Library.getDevice("UDDB")?.getGlyphDescription();
            DefaultKitGlyph = new Glyph("dns-outline", "#000000");
            DefaultGroupGlyph = new Glyph("dns-outline", "#000000");
        }

        public iInfraLocaliseService LocaliseService
        {
            // Reads and writes the process-wide locator, so setting it here changes the labels for
            // every Infrastructure and every node.
            get => InfraLocalisationServiceLocator.getLocalisationService();
            set => InfraLocalisationServiceLocator.LocalisationService = value;
        }

        public void addNet(iVirtualNet net)
        {
            if (net == null)
                throw new ArgumentNullException(nameof(net));

            // Active mode is switched on before subscribing; removeNet only unsubscribes and
            // leaves ActiveMode as it is.
            net.Map.ActiveMode = true;
            net.Map.Event += MapOnEvent;

            nets.Add(net);
        }

        public void removeNet(iVirtualNet net)
        {
            if (net == null)
                throw new ArgumentNullException(nameof(net));

            net.Map.Event -= MapOnEvent;

            nets.Remove(net);
        }

        /// <summary>
        /// Only DeviceAdded is acted on, and only by queuing it, so the device is placed on the
        /// next tick. Drops and updates reach instances through each device's own events instead.
        /// </summary>
        private void MapOnEvent(iNetTopology sender, iRemoteDevice dev, eTopologyEvent eventId, int i)
        {
            switch (eventId)
            {
                case eTopologyEvent.DeviceAdded:
                    root.addDevice(dev);
                    break;
                
                case eTopologyEvent.DeviceDroped: break;
                case eTopologyEvent.DeviceUpdated: break;
                case eTopologyEvent.DeviceCardUpdated: break;
                case eTopologyEvent.AbsPathUpdated: break;
                case eTopologyEvent.SynopsisUpdated: break;
                case eTopologyEvent.InfraUpdated: break;
                case eTopologyEvent.RefreshStart: break;
                case eTopologyEvent.RefreshComplete: break;
            }
        }

        public Blacklist Blacklist { get; private set; }

        public Layout Layout { get; private set; }

        public Infra Infra { get; private set; }

        public Group Restlist { get; private set; }

        public AliasList Aliases { get; private set; }

        public event InfraEvent onEvent;

        public event Action<Infrastructure> onUpdated;

        public iInstance getInstance(NetPath vpath)
        {
            iInstance ret = null;

            // Local callback used for both walk delegates. Non-instances, instances without a path
            // and instances with another path return true; a match is stored in ret and returns
            // false.
            bool Check(iNode<InfraNode> node)
            {
                var inst = node.Value as Instance;
                if (inst == null) return true;
                if (inst.VirtualPath == null) return true;
                if (!inst.VirtualPath.Equals(vpath)) return true;
                ret = inst;
                return false;
            }

            root.walk<InfraNode>(Check, Check, null);

            return ret;
        }

        /// <summary>
        /// The instance a URL names, when the URL resolves.
        /// </summary>
        public iInstance getInstance(URL url)
        {
            if (url == null || !resolveAddress(url)) return null;
            iInstance ret = null;
            // Same pattern as the NetPath overload, matching the URL built from each instance's
            // instance card.
            bool Check(iNode<InfraNode> node)
            {
                var inst = node.Value as Instance;
                if (inst == null || !url.Equals(inst.createURL())) return true;
                ret = inst;
                return false;
            }
            root.walk<InfraNode>(Check, Check, null);
            return ret;
        }

        public bool resolveAddress(URL url)
        {
            return false;
        }

        public void observe(iInfraObserver obs)
        {
            // The root passes the observer down the tree, and each Instance reports itself either
            // as a device or as a complex followed by close.
            root.inspect(obs);
        }

        public void refresh(TopologyRefreshCompleter onComplete = null)
        {
            // The callback runs once per net, so with two nets the tree is rebuilt twice and
            // onComplete fires twice, each time with that net's map.
            nets.ForEach(a => a.Map.refresh(map =>
            {
                rebuild();
                onComplete?.Invoke(map);
            }));
        }

        /// <summary>
        /// Drops every node under the four groups, discards devices still waiting in the queue and
        /// queues every device of every net again; nothing is placed until the next tick.
        /// </summary>
        public void rebuild()
        {
            Blacklist.dropChild();
            Infra.dropChild();
            Layout.dropChild();
            Restlist.dropChild();

            // Instances dropped above raise Freeing, which the root queues separately. Clearing
            // here does not touch that queue, so those devices are queued again on the next tick
            // and sieved a tick later, alongside the ones added below.
            root.removeAllNewDevice();

            nets.ForEach(net =>
            {
                foreach (var map in net.Map.AllDevice) root.addDevice(map);
            });
        }

        readonly RootNode root;

        public void tick(int dt)
        {
            // A zero step is ignored, so root timers and child ticks run only when time has
            // passed.
            if (dt == 0) return;
            root.tick(dt);
        }

        public iLogNode Logger { get; private set; }

        /// <summary>
        /// Top of the tree. It queues incoming and freed devices, turns bubbled node events into
        /// Infrastructure events and batches onUpdated.
        /// </summary>
        public class RootNode : Group
        {
            public RootNode(Infrastructure host) : base(host.Logger)
            {
                Host = host;
                DropTimeout = -1;
            }

            public Infrastructure Host { get; }

            /// <summary>
            /// Devices waiting to be sieved on the next tick, filled by addDevice and from
            /// dropped_devices.
            /// </summary>
            readonly Queue<iRemoteDevice> new_devices = new Queue<iRemoteDevice>();
            /// <summary>
            /// Devices released by instances through Freeing events, moved into new_devices after
            /// each sieve pass.
            /// </summary>
            readonly Queue<iRemoteDevice> dropped_devices = new Queue<iRemoteDevice>();

            public void addDevice(iRemoteDevice dev)
            {
                if (dev == null)
                    throw new ArgumentNullException(nameof(dev));

                new_devices.Enqueue(dev);
            }

            private int bubbling_events_count;
            private int timer1s;

            public override void bubbling(InfraNode sender, eInfraNodeEventID eve, iRemoteDevice stuffing)
            {
                // Counts every event, including Freeing and ReSieve, so any of them makes the next
                // one-second check raise onUpdated.
                bubbling_events_count++;

                // Replaces the base method entirely, so the root's own onEvent is never raised.
                // Only instance senders reach Host.onEvent, and an unknown event ID throws.
                switch (eve)
                {
                    case eInfraNodeEventID.Added:
                        if (Host.onEvent != null && sender.isInstance)
                            Host.onEvent((Instance)sender, eInfraEventType.Added);
                        break;

                    case eInfraNodeEventID.Droped:
                        if (Host.onEvent != null && sender.isInstance)
                            Host.onEvent((Instance)sender, eInfraEventType.Removed);
                        break;

                    case eInfraNodeEventID.Updated:
                        if (Host.onEvent != null && sender.isInstance)
                            Host.onEvent((Instance)sender, eInfraEventType.Changed);
                        break;

                    case eInfraNodeEventID.Freeing:
                        // The freed device is queued so that it is sieved again after the current
                        // pass.
                        if (stuffing != null) dropped_devices.Enqueue(stuffing);
                        break;

                    case eInfraNodeEventID.ReSieve:
                        break;

                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            public override void tick(int dt)
            {
                // Zombie devices are discarded without sieving. Freed devices are moved over only
                // after this loop, so a device freed during this pass is sieved on the next tick
                // rather than again in this one.
                while (new_devices.Count != 0) {
                    var dev = new_devices.Dequeue();
                    if (!dev.Zombie)sieve(dev);
                }

                while (dropped_devices.Count != 0) new_devices.Enqueue(dropped_devices.Dequeue());

                base.tick(dt);

                // bubbling

                timer1s += dt;
                // Raises onUpdated at most once per check and only if events arrived. With dt 300
                // it fires on the fourth tick and leaves 200; with dt 2500 it subtracts only one
                // second, so the leftover 1500 lets the next tick fire too if more events came.
                if (timer1s >= 1000)
                {
                    timer1s -= 1000;
                    if (bubbling_events_count > 0)
                    {
                        bubbling_events_count = 0;
                        Host.onUpdated?.Invoke(Host);
                    }
                }
            }

            public void removeAllNewDevice() {
                new_devices.Clear();
            }
        }
    }

    /// <summary>
    /// Blacklist helpers; each adds one condition to the Blacklist group and returns the
    /// IDisposable that addCondition gives back.
    /// </summary>
    public static class InfraExtention
    {
        /// <summary>
        /// Matches only devices of the given net and skips any whose virtual path is in the
        /// exception list. Otherwise it matches an empty path, or a path equal to one of the net's
        /// own devices. For example, with exceptions {A}, a device at A is not matched, while one
        /// at B is matched when B is in net.AllDevices.
        /// </summary>
        public static IDisposable addAllVirtualDevice2BlacklistExceptPath(this iInfrastructure self, iVirtualNet net, params NetPath[] excep_list) {
            return self.Blacklist.addCondition(
                    device => {
                        if (net != device.Map.Net) return false;
                        foreach (var i in excep_list) if (i.Equals(device.VirtualPath)) return false;
                        if (device.VirtualPath.Length == 0) return true;
                        foreach (var d in net.AllDevices) if (d.VirtualPath.Equals(device.VirtualPath)) return true;

                        return false;
                    });
        }

        /// <summary>
        /// Reduces the excepted devices to their virtual paths and delegates.
        /// </summary>
        public static IDisposable addAllVirtualDevice2BlacklistExceptDevice(this iInfrastructure self, iVirtualNet net, params iVirtualDevice[] excep_list) {
            var tmp = new NetPath[excep_list.Length];
            for (var i = 0; i < excep_list.Length; i++) tmp[i] = excep_list[i].VirtualPath;

            return addAllVirtualDevice2BlacklistExceptPath(self, net, tmp);
        }

        /// <summary>
        /// Matches the one device that has the same net and virtual path as dev.
        /// </summary>
        public static IDisposable addDevice2Blacklist(this iInfrastructure self, iVirtualDevice dev) {
            return self.Blacklist.addCondition(device => {
                return dev.Net == device.Map.Net && dev.VirtualPath.Equals(device.VirtualPath);
            });
        }

        public static IDisposable addDevice2Blacklist(this iInfrastructure self, iVirtualNet net, NetPath ban_address) {
            return self.Blacklist.addCondition(device => {
                return net == device.Map.Net && device.VirtualPath.Equals(ban_address);
            });
        }

        /// <summary>
        /// Matches by the VID on the device card; setting either flag to false leaves that kind
        /// out.
        /// </summary>
        public static IDisposable addAllHubAndConsoleDevice2Blacklist(this iInfrastructure self, bool ban_hub = true, bool ban_console = true) {
            return self.Blacklist.addCondition(device => {
                if (ban_hub && device.Card.VID == WellKnownStuff.getDeviceVid(WellKnownDevice.Hub)) return true;
                if (ban_console && device.Card.VID == WellKnownStuff.getDeviceVid(WellKnownDevice.Console)) return true;
                return false;
            });
        }
    }

    /// <summary>
    /// Prints the tree to the console, indenting four characters for each open group or complex and
    /// counting each kind of node it sees.
    /// </summary>
    public class ConsObserver : iInfraObserver {
        private System.Text.StringBuilder tabs = new System.Text.StringBuilder(256);

        public int ObservedGroupCount { get; set; }

        public int ObservedComplexCount { get; set; }

        public int ObservedDeviceCount { get; set; }

        public bool group(InfraNode node) {
            ObservedGroupCount++;
            Console.Write(tabs);
            Console.WriteLine(node.DisplayName);
            tabs.Append("    ");
            return true;
        }
        public bool complex(Instance node) {
            ObservedComplexCount++;
            Console.Write(tabs);
            Console.WriteLine(node.VirtualPath + " - " + node.DisplayName + " : " + node.Preset?.Title ?? "");
            tabs.Append("|   ");
            return true;
        }
        public void device(Instance node) {
            ObservedDeviceCount++;
            Console.Write(tabs);
            Console.WriteLine(node.VirtualPath + " - " + node.DisplayName + " : " + node.Preset?.Title ?? "");
        }
        /// <summary>
        /// Removes the four characters added by group or complex, so each of those calls must be
        /// paired with exactly one close.
        /// </summary>
        public void close() { tabs.Length -= 4; }
    }
}
