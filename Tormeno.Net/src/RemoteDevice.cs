/*
 * Tracks one device seen in the network topology: its device card, synopsis, instance card and
 * absolute path, each held as a copy and refreshed through update. Each field that changes raises
 * its own event, and update then raises one DeviceUpdated event whose argument is a bitmask of the
 * changed parts. While the map is in active mode, tick counts down a timer and pings the device
 * when it runs out, and every update pushes that timer back. It also builds client interfaces for
 * the device from the library entry that matches its VID and from the route out of the topology.
 */
using System;
using Tormeno.Net.Desc;
using Tormeno.Net.Driver.Infra;
using Tormeno.Net.Driver.NODE;
using Tormeno.Net.Driver.URB;
using Tormeno.Net.FrontEnd;
using Tormeno.Net.Map;

namespace Tormeno.Net
{
    public static class RemoteDeviceExt
    {
        /// <summary>
        /// Метод определяет уникальный идентификатор для одного и того же устройства.
        /// Так для 1 копии KSP101 уникальный идентификатор общий для разных сетей.
        /// </summary>
        public static long calcUID(this iRemoteDevice dev)
        {
            // The raw virtual path is the base, and card serial, CID (shifted 32 bits) and VID
            // (shifted 48 bits) are XORed over it, so the same card seen on different paths yields
            // different values.
            var rs = (long)dev.VirtualPath.Raw;
            if (dev.Card != null)
            {
                rs ^= dev.Card.SN;
                rs ^= ((long)dev.Card.CID) << 32;
                rs ^= ((long)dev.Card.VID) << 48;
            }
            // A missing InfraID or FullName adds 0, which leaves the result unchanged.
            if (dev.InstanceCard != null)
                rs ^= ((long)(dev.InstanceCard.InfraID?.FullName?.GetHashCode() ?? 0)) << 16; // NFINFO.FullName.GetHashCode() - по нему устройство, с тем же VID, найдет экземпляр NFINFO
            return rs;
        }
    }

    class RemoteDevice : Node, iRemoteDevice
    {
        private NetTopology map;
        public RemoteDevice(NetTopology host, NetPath path, int upDirection)
        {
            map = host;
            Timer = getNextPingTimeout();
            UpDirection = upDirection;
            Path.copyFrom(path);
        }

        public int UpDirection { get; private set; }
        public int Timer { get; private set; }
        public void tick(int dt)
        {
            // Outside active mode the countdown is frozen, so no automatic pings are sent.
            if (Map.ActiveMode)
            {
                this.Timer -= dt;
                if (this.Timer <= 0)
                {
                    this.Timer = getNextPingTimeout();
                    ping();
                }
            }
        }
        public void update(DeviceCard dc, NodeSynopsis syn, InstanceCard inst, Point apath)
        {
            // New data counts as contact with the device, so the next automatic ping is pushed
            // back.
            this.Timer = getNextPingTimeout();
            var a = update(dc);
            var b = update(syn);
            var c = update(inst);
            // When no absolute path is passed, the one carried by the instance card is used
            // instead.
            var d = apath == null && inst != null ? update(inst.APath) : update(apath);
            // Each argument has already raised its own event. The summary bitmask is 4 for the
            // card, 8 for the absolute path, 16 for the synopsis and 32 for the instance card, so
            // a changed card and synopsis give 20.
            if (a || b || d || c)
                internalEvent(eTopologyEvent.DeviceUpdated, (a ? 4 : 0) | (d ? 8 : 0) | (b ? 16 : 0) | (c ? 32 : 0));
        }
        private int getNextPingTimeout()
        {
            // Deeper devices wait longer, 1000 ms per path element plus a jitter from -500 to 499:
            // with AutoPingTimeout 10000 and a path of length 3, the wait falls between 12500 and
            // 13499.
            return Map.AutoPingTimeout + VirtualPath.Length * 1000 + rnd.Next(-500, 500);
        }

        public override void onPlaced()
        {
            Zombie = false;
            internalEvent(eTopologyEvent.DeviceAdded, 0);
        }
        public override void onLink(int direction_id)
        {
        }
        public override void onUnlink(int direction_id)
        {
        }
        public override void onDroped()
        {
            // The event fires before Zombie is set, so handlers still see the device as live.
            internalEvent(eTopologyEvent.DeviceDroped, 0);
            Zombie = true;
        }
        private void internalEvent(eTopologyEvent eventID, int arg)
        {
            OnEvent?.Invoke(this, eventID, arg);
        }

        public bool Zombie { get; private set; }

        public event RemoteDeviceEvent OnEvent;
        public iNetTopology Map { get { return map; } }
        public void ping(TopologyPingCompleter completer = null)
        {
            Map.ping(VirtualPath, completer);
        }
        public iRemoteClientInterface getClientInterface(int iid, iLocalDevice client, iUser sender)
        {
            if (Card == null) return null;
            // No interface is returned unless the topology can find a route from the client to
            // this device. That route becomes the mail address of the result.
            var path = Map.findPath(client.VirtualPath, VirtualPath);
            if (path == null)
                return null;
            var dev = Map.Net.Library.getDevice((int)Card.VID);
            if (dev == null)
                return null;
            var iface = dev.getInterface(iid);
            if (iface == null)
                return null;
            var cif = new ClientInterface(Map.Net.Library, iface);
            cif.Point = client.Point;
            return new RemoteClientInterface(cif) { Sender = sender, VID = Card.VID, Address = new MailAddress(path) };
        }
        public iRemoteClientInterface getClientInterface(string name, iLocalDevice client, iUser sender)
        {
            if (Card == null) return null;
            var path = Map.findPath(client.VirtualPath, VirtualPath);
            if (path == null)
                return null;
            if (Description == null)
                return null;
            // Unlike the overload that takes an id, this one first checks that the interface name
            // exists in the cached Description.
            if (Description.getInterface(name) == null)
                return null;

            var dev = Map.Net.Library.getDevice((int)Card.VID);
            if (dev == null)
                return null;
            var iface = dev.getInterface(name);
            if (iface == null)
                return null;
            var cif = new ClientInterface(Map.Net.Library, iface);
            cif.Point = client.Point;
            return new RemoteClientInterface(cif) { Sender = sender, VID = Card.VID, Address = new MailAddress(path) };
        }

        public DeviceCard Card { get; private set; }

        public Desc.iDevice Description { get; private set; }
        public NetPath VirtualPath
        {
            get { return Path; }
            // Assignments are ignored, because the path is always the node's own Path.
            set { }
        }
        public Point APath { get; set; }
        public NodeSynopsis Synopsis { get; private set; }
        public InstanceCard InstanceCard { get; private set; }
        private bool update(NodeSynopsis syn)
        {
            // The comparison uses safeEquals, so identical data, including two nulls, changes
            // nothing and raises no event.
            if (Synopsis.safeEquals(syn))
                return false;
            if (syn == null)
                Synopsis = null;
            else
            {
                // The incoming synopsis is copied into an instance this device owns, so later
                // changes the caller makes to its object do not reach this device.
                if (Synopsis == null)
                {
                    Synopsis = new NodeSynopsis();
                    Synopsis.copyFrom(syn);
                }
                else Synopsis.copyFrom(syn);
            }
            internalEvent(eTopologyEvent.SynopsisUpdated, 0);
            return true;
        }

        private bool update(InstanceCard card)
        {
            if (InstanceCard.safeEquals(card))
                return false;
            if (card == null)
                InstanceCard = null;
            else
            {
                if (InstanceCard == null)
                {
                    InstanceCard = new InstanceCard();
                    InstanceCard.copyFrom(card);
                }
                else InstanceCard.copyFrom(card);
            }
            internalEvent(eTopologyEvent.InfraUpdated, 0);
            return true;
        }
        private bool update(DeviceCard dc)
        {
            if (Card.safeEquals(dc))
                return false;
            if (dc == null)
                Card = null;
            else
            {
                if (Card == null)
                {
                    Card = new DeviceCard(dc);
                }
                else Card.copyFrom(dc);
            }

            // Description is looked up again on every card change and becomes null once the card
            // is removed.
            Description = Card == null ? null : NetManager.Instance.DeviceLibrary.getDevice((int)Card.VID);
            internalEvent(eTopologyEvent.DeviceCardUpdated, 0);
            return true;
        }
        private bool update(Point apath)
        {
            if (APath.safeEquals(apath))
                return false;
            if (apath == null)
                APath = null;
            else
            {
                if (APath == null)
                {
                    APath = new Point();
                    APath.copyFrom(apath);
                }
                else APath.copyFrom(apath);
            }
            internalEvent(eTopologyEvent.AbsPathUpdated, 0);
            return true;
        }
        public override string ToString()
        {

            // The asterisk marks that a synopsis is known. The name falls back to the numeric VID,
            // then to "Unknown".
            return VirtualPath + (Synopsis != null ? " *" : " ") +
                ((Description != null ? Description.Name : (Card == null ? "Unknown" : Card.VID.ToString())));
        }
        /// <summary>
        /// One generator, seeded from the clock, is shared by all instances to spread their ping
        /// times apart.
        /// </summary>
        static Random rnd = new Random((int)DateTime.Now.Ticks);
    }
}
