/*
 * A tree node bound to at most one remote device. Binding copies the device's cards, description
 * and paths into the node, subscribes to the device's events and rebuilds the complex layout,
 * whose children are sieved before the node itself. Losing the device through DeviceDroped, free
 * or drop unsubscribes, clears the complex and bubbles Freeing with the device, which the root
 * then sieves again. While unbound, tick marks the link failed every three seconds and drops the
 * node once DropTimeout is exceeded.
 */
using System;
using System.Collections.Generic;

using Tormeno.Net.Desc;
using Tormeno.Net.Desc.Attribute;

namespace Tormeno.Net.Service.Infra
{
    public class Instance : InfraNode, iInstance, FrontEnd.iRemoteDevice, FrontEnd.iDevice
    {
        /// <summary>
        /// Time without a device before status.fail() is called, and again after each further 3 s;
        /// with dt 1000 it fails on the fourth tick and the timer restarts at 1000.
        /// </summary>
        private const int OfflineTimeout = 3 * 1000; // 3 seconds
        private iRemoteDevice device;
        private readonly ComplexLayout complex;
        private readonly Gears.LinkStatus status = new Gears.LinkStatus();

        /// <summary>
        /// Milliseconds spent unbound since the last binding; only setting a device resets it.
        /// </summary>
        private int drop_timer;
        private int offline_timer;

        public Instance(Log.iLogNode log) : base(log)
        {
            complex = new ComplexLayout(this);

            // Any link state change bubbles Updated with the current device, which may be null.
            status.onStateChanged += tracker => { bubbling(this, eInfraNodeEventID.Updated, Device); };
        }

        public long ObjectUID
        {
            get;
            private set;
        }

        /// <summary>
        /// The instance card's LastName wins when it is non-empty; otherwise the title is used.
        /// </summary>
        public override string DisplayName =>
                (InstanceCard == null || string.IsNullOrEmpty(InstanceCard.LastName)) ? Title : InstanceCard.LastName;

        public iRemoteDevice Device
        {
            get => device;
            set
            {
                if (device == value) return;
                // A device with the same UID as the bound one is ignored, and so is null when
                // ObjectUID is already 0. free() sets ObjectUID to zero, so after a drop any
                // device with a nonzero UID can bind again.
                if (ObjectUID == (value?.calcUID() ?? 0)) return;

                // The old device is released first, which raises Freeing for it before the new one
                // is bound.
                if (device != null) free();
                device = value;

                if (device != null)
                {
                    device.OnEvent += device_OnEvent;

                    drop_timer = 0;
                    status.ok();

                    updateDevice(device);

                    // A complex device raises ReSieve, which Layout handles by sieving this node
                    // again and the root ignores.
                    complex.rebuild(device);
                    if (complex.isComplex)
                        bubbling(this, eInfraNodeEventID.ReSieve, null);
                }
            }
        }

        private void device_OnEvent(iRemoteDevice dev, eTopologyEvent eventID, int arg) {
            // Listeners get the event before this node reacts, and an ID outside the listed ones
            // throws.
            OnEvent?.Invoke(this, eventID, arg);
            switch (eventID) {
                case eTopologyEvent.DeviceDroped:
                    free();
                    break;

                case eTopologyEvent.DeviceUpdated:
                    updateDevice(dev);
                    break;

                case eTopologyEvent.DeviceAdded: break;
                case eTopologyEvent.DeviceCardUpdated: break;
                case eTopologyEvent.AbsPathUpdated: break;
                case eTopologyEvent.SynopsisUpdated: break;
                case eTopologyEvent.InfraUpdated: break;
                case eTopologyEvent.RefreshStart: break;
                case eTopologyEvent.RefreshComplete: break;

                default: throw new ArgumentOutOfRangeException(nameof(eventID));
            }
        }

        /// <summary>
        /// Always returns true. Updated is bubbled before ObjectUID, Name, Title and Text are
        /// refreshed, so handlers of that event still see the previous values; a Preset still
        /// overrides the names set here.
        /// </summary>
        private bool updateDevice(iRemoteDevice dev) {
            Net = dev.Map.Net;
            Synopsis = dev.Synopsis;
            InstanceCard = dev.InstanceCard;
            Card = dev.Card;
            Description = dev.Description;
            VirtualPath = dev.VirtualPath;
            APath = dev.APath;
            // Keeps the current glyph when the description has none.
            Glyph = Description?.getGlyphDescription() ?? Glyph;

            bubbling(this, eInfraNodeEventID.Updated, dev);

            var uid = dev.calcUID();
            ObjectUID = uid;

            if (Description != null) {
                Name = Description.Name;
                Title = Description.Title;
                Text = Description.Text;
            } else {
                Name = "Object";
                Title = "Unknown #" + Card?.VID ?? "?";
            }

            return true;
        }

        public iVirtualNet Net { get; private set; }

        #region iRemoteDevice: the bound device's map, state and events

        /// <summary>
        /// These members delegate to the bound device and fall back to null or do nothing when no
        /// device is bound.
        /// </summary>
        public iNetTopology Map => device?.Map;

        /// <summary>
        /// With no device bound the instance counts as a zombie.
        /// </summary>
        public bool Zombie => device == null || device.Zombie;

        public event RemoteDeviceEvent OnEvent;

        public void ping(TopologyPingCompleter completer = null) {
            device?.ping(completer);
        }

        #endregion

        /// <summary>
        /// The instance's infrastructure name as a URL.
        /// </summary>
        public URL createURL() {
            // Builds the URL from a null string when the instance has no instance card.
            return new URL(InstanceCard?.InfraID.FullName);
        }

        public Gears.iLinkState Status => status;

        public iComplex Complex => complex;

        public Driver.NODE.NodeSynopsis Synopsis { get; private set; }

        public Driver.Infra.InstanceCard InstanceCard { get; private set; }

        public DeviceCard Card { get; private set; }

        public iDevice Description { get; private set; }

        public NetPath VirtualPath { get; set; }

        public Driver.URB.Point APath { get; private set; }

        /// <summary>
        /// Returns null unless the net, card, path, library device and interface id all exist. The
        /// result carries the client's Point and is addressed to this instance's virtual path.
        /// </summary>
        public FrontEnd.iRemoteClientInterface getClientInterface(int id, FrontEnd.iLocalDevice client, iUser sender) {
            if (Net == null) return null;
            if (Card == null) return null;
            if (VirtualPath == null) return null;

            var d1 = Net.Library.getDevice((int)Card.VID);
            if (d1 == null) return null;

            var i1 = d1.getInterface(id);
            if (i1 == null) return null;

            var i2 = new FrontEnd.ClientInterface(Net.Library, i1) {Point = client.Point};

            return new FrontEnd.RemoteClientInterface(i2) {Sender = sender, VID = Card.VID, Address = new MailAddress(VirtualPath)};
        }

        /// <summary>
        /// Same checks and result as the id overload, but looks the interface up by name.
        /// </summary>
        public FrontEnd.iRemoteClientInterface getClientInterface(string name, FrontEnd.iLocalDevice client, iUser sender) {
            if (Net == null) return null;
            if (Card == null) return null;
            if (VirtualPath == null) return null;

            var d1 = Net.Library.getDevice((int)Card.VID);
            if (d1 == null) return null;

            var i1 = d1.getInterface(name);
            if (i1 == null) return null;

            var i2 = new FrontEnd.ClientInterface(Net.Library, i1) { Point = client.Point };

            return new FrontEnd.RemoteClientInterface(i2) { Sender = sender, VID = Card.VID, Address = new MailAddress(VirtualPath) };
        }

        public override bool isInstance => true;

        /// <summary>
        /// The complex children get first pick; otherwise the node claims a device whose card
        /// equals its own, which is how a device queued again finds its old instance.
        /// </summary>
        public override InfraNode sieve(iRemoteDevice dev) {
            var ret = complex.sieve(dev);

            if (ret != null) return ret;

            if (dev.Card.Equals(Card)) return this;

            return null;
        }

        public override void tick(int dt) {
            // offline_timer resets whenever a device is bound, but drop_timer keeps adding up
            // unbound time until a new binding resets it.
            if (device == null) {
                offline_timer += dt;
                if (offline_timer > OfflineTimeout) {
                    offline_timer -= OfflineTimeout;
                    status.fail();
                }

                // A DropTimeout of zero or less disables the timed drop.
                if (DropTimeout > 0) {
                    drop_timer += dt;
                    if (drop_timer > DropTimeout) drop();
                }
            } else offline_timer = 0;
        }

        /// <summary>
        /// A complex opens a level with obs.complex, and visits its children and calls close only
        /// when that call returns true.
        /// </summary>
        public override void inspect(iInfraObserver obs) {
            if (!complex.isComplex) {
                obs.device(this);
                return;
            }

            if (!obs.complex(this)) return;

            for (var ptr = Child; ptr != null; ptr = ptr.Next) ptr.Value.inspect(obs);

            obs.close();
        }

        /// <summary>
        /// Freeing and Droped are bubbled while the node is still attached, because bubbling
        /// follows Parent; dettach comes last.
        /// </summary>
        public override void drop() {
            free();

            bubbling(this, eInfraNodeEventID.Droped, null);

            dettach();
        }

        public override void free() {
            // ObjectUID is cleared even when no device is bound, so the Device setter's UID check
            // no longer matches.
            ObjectUID = 0;
            if (device == null) return;

            device.OnEvent -= device_OnEvent;

            complex.clear();

            var dev = device;
            // The field is cleared before Freeing is raised, so handlers see the node already
            // unbound.
            device = null;

            bubbling(this, eInfraNodeEventID.Freeing, dev);
        }

        public override string ToString() {
            return (Device?.VirtualPath?.ToString() ?? string.Empty)
                    + "  " + Name + " " + Title + " - " + status.State + (Complex.isComplex ? " <cpx>" : string.Empty);
        }
    }

    public static class InstanceExtension
    {
        public static IReadOnlyList<string> getFullDisplayName(this iInstance inst) {
            var ret = new List<string>();
            fullName(inst as Instance, ret);

            return ret;
        }

        /// <summary>
        /// Returns each node's depth, with the root at 0. A node is added only when its parent's
        /// call returned more than 0, which leaves out the root and its direct children; root &gt;
        /// Layout &gt; Hall &gt; Lamp gives [Hall, Lamp].
        /// </summary>
        private static int fullName(InfraNode inst, List<string> dst) {
            if (inst.Parent == null) return 0;

            var rc = fullName(inst.Parent.Value, dst);

            if (rc > 0)
                dst.Add(inst.DisplayName);

            return rc + 1;
        }
    }
}
