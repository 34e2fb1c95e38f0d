/*
 * Defines data holders that describe a net device, one of its interfaces and one interface
 * element. DeviceInfo copies a remote device's card identity, versions, description and
 * infrastructure naming into flat properties and can render itself as JSON, which InfraNodeModel
 * uses for comparison. The interface types copy a name, title and description from the net's
 * descriptors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Tormeno.Net;
using Tormeno.Net.Desc;
using Tormeno.UDDB;
using Tormeno.UDDB.Imp;
using Newtonsoft.Json;
using Version = System.Version;

namespace ElbeBex.UrbNet
{
    public class DeviceInfo
    {
        /// <summary>
        /// Builds an entry with only a display name; every other property stays null or zero.
        /// </summary>
        public DeviceInfo(string title)
        {
            DisplayName = title;
        }

        public DeviceInfo(iRemoteDevice device)
        {
            if (device == null)
            {
                throw new ArgumentNullException("device");
            }
            VirtualPath = device.VirtualPath.ToString();
            Vid = device.Card.VID;
            Cid = device.Card.CID;
            SN = device.Card.SN.ToString();
            // Hi and Low become the major and minor parts, so Hi 2 and Low 5 give version 2.5.
            HardvareVersion = new Version((int) device.Card.HV.Hi, (int) device.Card.HV.Low);
            SoftvareVersion = new Version((int) device.Card.SV.Hi, (int) device.Card.SV.Low);

            // Without a description the entry is named from the VID and CID, gets an empty
            // interface list and returns early, which leaves the Urb and infrastructure fields and
            // AbsolutePath null.
            if (device.Description?.Description == null)
            {
                DisplayName = string.Format(Net.Services.Drivers.Client.Beacons.BeaconsRS.DeviceInfo_DeviceInfo_UnknownDevice, device.Card.VID, device.Card.CID);
                Description = Net.Services.Drivers.Client.Beacons.BeaconsRS.DeviceInfo_DeviceInfo_UnknownDeviceDesc;
                ImplementIfc = new string[0];
                return;
            }
            UrbName = device.Description.Name;
            UrbTitle = device.Description.Title;
            UrbDescription = device.Description.Text;
            // Infrastructure naming is read only when the instance card has a non-blank name;
            // parseName returns the title and fills the out list with the path segments.
            if (!string.IsNullOrWhiteSpace(device.InstanceCard?.Name))
            {
                AbsolutePath = device.InstanceCard.APath.ToString();
                List<string> full;
                InfraTitle = device.InstanceCard.parseName(out full);
                InfraPath = full.ToArray();
            }
            ImplementIfc = device.Description.Description.AllInterfaces.Select(a=>a.Name).ToArray();
            // The infrastructure title wins over the description title when both exist.
            DisplayName = InfraTitle ?? UrbTitle;
            var sb = new StringBuilder();
            sb.Append(RS.DeviceInfo_DeviceInfo_Addr).AppendLine(string.Join(".", VirtualPath));
            // The net-name line is added only for a non-empty path, with segments joined by dots,
            // so ["A","B"] gives "A.B".
            if (InfraPath != null && InfraPath.Length != 0)
            {
                sb.Append(RS.DeviceInfo_DeviceInfo_NetName).AppendLine(string.Join(".", InfraPath));
            }
            Description = sb.ToString();
        }

        public Version SoftvareVersion { get;  set; }

        public Version HardvareVersion { get;  set; }

        public string DisplayName { get;  private set; }

        public string UrbName { get;  private set; }

        public string UrbTitle { get;  private set; }

        public string UrbDescription { get;  private set; }

        public string InfraTitle { get;  private set; }

        public string[] InfraPath { get;  private set; }

        public string VirtualPath { get;  private set; }

        public string AbsolutePath { get;  private set; }

        public string[] ImplementIfc { get;  private set; }

        public int Vid { get;  private set; }

        public int Cid { get;  private set; }

        public string SN { get;  private set; }

        public string Description { get; private set; }

        public override string ToString()
        {
            // Serializes every public property; InfraNodeModel compares and hashes DeviceInfo
            // through this string, so a change to any property makes two nodes unequal.
            return JsonConvert.SerializeObject(this);
        }

    }

    public class DeviceInterfaceInfo
    {
        public DeviceInterfaceInfo(string name, string title, string description)
        {
            Name = name;
            Title = title;
            Description = description;
        }

        public string Name { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
    }

    public class InterfaceElementInfo
    {

        /// <summary>
        /// Copies an interface property's name, title and text and tags it as Property.
        /// </summary>
        public InterfaceElementInfo(iProperty iProperty)
        {
            Type = InterfaceElementType.Property;
            Name = iProperty.Name;
            Title = iProperty.Title;
            Description = iProperty.Text;
        }

        /// <summary>
        /// Same mapping for a method, tagged as Method.
        /// </summary>
        public InterfaceElementInfo(iMethod iProperty)
        {
            Type = InterfaceElementType.Method;
            Name = iProperty.Name;
            Title = iProperty.Title;
            Description = iProperty.Text;
        }

        public InterfaceElementType Type { get; set; }

        public string Name { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }
    }
}
