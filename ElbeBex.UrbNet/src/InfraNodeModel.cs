/*
 * Holds a snapshot of one infrastructure tree node: its identity, parent, names and nesting level,
 * plus path, link state and device details for instance nodes. Equality and hashing cover these
 * fields, so InfraDeviceMapService can tell which nodes changed between two walks of the tree.
 */
using System;
using Tormeno.Net;
using Tormeno.Net.Desc.Attribute;
using Tormeno.Net.Gears;
using Tormeno.Net.Service.Infra;

namespace ElbeBex.UrbNet
{
    public class InfraNodeModel : IEquatable<InfraNodeModel>
    {
        /// <summary>
        /// Settable, and left out of Equals and GetHashCode together with Icon, so a change to
        /// either alone never makes a node count as updated.
        /// </summary>
        public string VirtualPath { get; set; }

        public global::Tormeno.Net.Desc.Attribute.Glyph Icon { get; set; }

        public DeviceInfo DeviceInfo { get; }

        public eLinkState LinkState { get; }

        public long Id { get; }

        public long ParentId { get;  }

        public InfraModelNodeType NodeType { get; }

        public string DisplayName { get;  }

        public string Text { get; }

        public string Name { get; }

        public string FullName { get; }

        public long Level { get; }

        public InfraNodeModel(global::Tormeno.Net.Service.Infra.InfraNode item, InfraModelNodeType type, int level)
        {
            Id = item.NodeID;
            // -1 when the parent is missing or is not an InfraNode.
            ParentId = (item.Parent as InfraNode)?.NodeID ?? -1;
            FullName = item.FullName;
            Name = item.Name;
            Text = item.Text;
            DisplayName = item.DisplayName;
            NodeType = type;
            Icon = item.Glyph;
            Level = level;
            // Only instance nodes get path, link state and device details; other nodes keep null
            // references and the default LinkState.
            if (item.isInstance)
            {
                // Falls back to the node viewed as a Unit and its TargetPath when the instance has
                // no virtual path.
                var path = ((Instance) item).VirtualPath ?? ((Unit) item).TargetPath;
                VirtualPath = path?.ToString();
                LinkState = ((Instance) item).Status.State;
                // DeviceInfo stays null when the instance has no device attached.
                DeviceInfo = ((Instance) item).Device == null ? null : new DeviceInfo(((Instance) item).Device);
            }
        }

        /// <summary>
        /// Maps three fixed names, compared ignoring case, to resource strings; any other name,
        /// null included, comes back unchanged.
        /// </summary>
        private string GetLocalizedDispalayName(string name)
        {
            if ("Комплект 1".Equals(name, StringComparison.OrdinalIgnoreCase))
            {
                return RS.InfraDeviceInfo_GetLocalizedDispalayName_Kit_1;
            }
            if ("Комплект 2".Equals(name, StringComparison.OrdinalIgnoreCase))
            {
                return RS.InfraDeviceInfo_GetLocalizedDispalayName_Kit_2;
            }
            if ("общий".Equals(name, StringComparison.OrdinalIgnoreCase))
            {
                return RS.InfraDeviceInfo_GetLocalizedDispalayName_Common;
            }
            return name;
        }

        public bool Equals(InfraNodeModel other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // DeviceInfo does not override Equals, so it is compared by its JSON form (every
            // public property); a rebuilt DeviceInfo of the same device counts as unchanged.
            return Equals(DeviceInfo?.ToString(), other.DeviceInfo?.ToString())
                   && LinkState == other.LinkState && Id == other.Id && ParentId == other.ParentId && NodeType == other.NodeType && string.Equals(DisplayName, other.DisplayName) && string.Equals(Text, other.Text) && string.Equals(Name, other.Name) && string.Equals(FullName, other.FullName) && Level == other.Level;
        }

        /// <summary>
        /// Requires the exact same runtime type, so an instance of a derived type never equals a
        /// base one, and then defers to the typed Equals.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((InfraNodeModel) obj);
        }

        public override int GetHashCode()
        {
            // Combines the same fields as Equals in a multiply-by-397 and XOR chain; unchecked
            // lets the products wrap on overflow instead of throwing.
            unchecked
            {
                var hashCode = (DeviceInfo != null ? DeviceInfo.ToString().GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (int) LinkState;
                hashCode = (hashCode*397) ^ Id.GetHashCode();
                hashCode = (hashCode*397) ^ ParentId.GetHashCode();
                hashCode = (hashCode*397) ^ (int) NodeType;
                hashCode = (hashCode*397) ^ (DisplayName != null ? DisplayName.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (Text != null ? Text.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (Name != null ? Name.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (FullName != null ? FullName.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ Level.GetHashCode();
                return hashCode;
            }
        }

        public override string ToString()
        {
            // Puts the Id in brackets before the display name, so Id 42 with name "Pump" gives
            // "[42]Pump".
            return string.Format("[{0}]{1}", Id, DisplayName);
        }
    }
}
