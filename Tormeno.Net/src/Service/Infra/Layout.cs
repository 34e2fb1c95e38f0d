/*
 * Groups devices whose instance card carries a non-empty last name, leaving out consoles, into a
 * tree built from the route that the card's name parses into. Devices are offered to existing
 * children first, and only unmatched ones create nodes. ReSieve requests from below are handled
 * here and not passed up.
 */
using System;

using Tormeno.Net.Log;
using Tormeno.Net.Libs;


namespace Tormeno.Net.Service.Infra
{
    public class Layout : Group
    {
        public Layout(iLogNode log) : base(log) {
            AddToGroupPredicate = device => device.Card.VID != WellKnownStuff.getDeviceVid(WellKnownDevice.Console) && device.InstanceCard != null && !string.IsNullOrEmpty(device.InstanceCard.LastName);
            Name = "Layout";
            DropTimeout = -1;
        }

        public override InfraNode sieve(iRemoteDevice dev) {
            for (var ptr = Child; ptr != null; ptr = ptr.Next) {
                var ret = ptr.Value.sieve(dev);
                if (ret != null) return ret;
            }

            if (AddToGroupPredicate(dev)) return addToLayout(dev);

            return null;
        }

        public override void bubbling(InfraNode sender, eInfraNodeEventID eve, iRemoteDevice stuffing) {
            if (eve == eInfraNodeEventID.ReSieve) {
                resieve(sender);
            } else {
                base.bubbling(sender, eve, stuffing);
            }
        }

        /// <summary>
        /// Walks the route, reusing the child with each step's name and creating a group where none
        /// exists or where the name belongs to an instance. Route [Floor1, Hall] with name Lamp
        /// places the instance under Layout &gt; Floor1 &gt; Hall.
        /// </summary>
        private Instance addToLayout(iRemoteDevice dev) {
            var name = dev.InstanceCard.parseName(out var route);
            // Returns null when the parsed name is empty, and sieve then returns null as well.
            if (string.IsNullOrEmpty(name)) return null;

            InfraNode host = this;

            for (var i = 0; i < route.Count; i++)
            {
                var node = host.getChild(route[i]);

                if (node == null || node.isInstance)
                {
                    node = new Group(Logger) {Name = route[i]};

                    host.add(node);
                }

                host = node;
            }

            var ret = new Instance(Logger) {Name = name};
            // The instance is attached before Device is set, so the events raised while binding
            // bubble through Layout to the root.
            host.add(ret);
            ret.Device = dev;
            return ret;
        }
    }
}
