/*
 * Describes one device instance by its card ids, infra name and address path, filled from another
 * card or from a Desc.Instance reply. Name, LastName, Namespace and Path read through the held
 * InfraID, so setting its full name updates them all.
 */
using System;
using System.Collections.Generic;
using Tormeno.Net.Driver.URB;

namespace Tormeno.Net.Driver.Infra {
    public class InstanceCard : IEquatable<InstanceCard> {
        public InstanceCard() {
            InfraID = new InfraID();
            APath = new Point();
        }

        public InfraID InfraID { get; private set; }
        public string Namespace { get { return InfraID.Namespace; } }
        public string Name { get { return InfraID.Path; } }
        public string LastName { get { return InfraID.Name; } }
        public IReadOnlyList<string> Path { get { return InfraID.PathItem; } }

        public Point APath { get; private set; }

        public ushort CID { get; private set; }
        public ushort VID { get; private set; }
        public uint SN { get; private set; }

        public void copyFrom(InstanceCard o) {
            this.SN = o.SN;
            this.VID = o.VID;
            this.CID = o.CID;
            this.InfraID.copyFrom(o.InfraID);
            this.APath.copyFrom(o.APath);
        }

        public void copyFrom(Desc.Instance o) {
            SN = o.Value.sn;
            VID = o.Value.vid;
            CID = o.Value.cid;
            // Goes through the FullName parser, splitting the received name into namespace, path
            // and last segment.
            this.InfraID.FullName = o.Value.name;
            Desc.InstanceStuff.get(o.getItem("point"), this.APath);
        }

        public bool Equals(InstanceCard o) {
            if (o == null)
                return false;
            // Equality needs all ids, the infra id and the address path to match.
            return SN == o.SN && VID == o.VID && CID == o.CID && InfraID.Equals(o.InfraID) && APath.Equals(o.APath);
        }

        public string parseName(out List<string> path) {
            path = new List<string>();
            var name = Name.Trim(new[] {' ', '\t', '.'});
            if (string.IsNullOrEmpty(name))
                return null;
            // E.g. Name "a.b.c" returns "c" and fills path with a and b; a name of only spaces or
            // dots returns null.
            var result = name.Split(InfraID.PathDivider);
            if (result.Length > 1) {
                for (var i = 0; i < result.Length - 1; i++) {
                    path.Add(result[i]);
                }
            }
            return result[result.Length - 1];
        }
    }
}
