using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Tormeno.Net;
using Net.Services.Drivers.Client.Beacons;

namespace Net.Services
{
  /// <summary>
  /// A snapshot of one device of the net map: where it is, what it is and its display name (the
  /// infrastructure name when the device has one, else the title of its description).
  /// </summary>
  public class DeviceInfo
  {
    public DeviceInfo(iRemoteDevice device)
    {
      if (device == null)
        throw new ArgumentNullException(nameof(device));

      VirtualPath = device.VirtualPath.ToString();
      Vid = device.Card.VID;
      Cid = device.Card.CID;
      SerialNumber = device.Card.SN.ToString();

      if (device.Description?.Description == null)
      {
        DisplayName = string.Format(BeaconsRS.DeviceInfo_DeviceInfo_UnknownDevice, Vid, Cid);
        Description = BeaconsRS.DeviceInfo_DeviceInfo_UnknownDeviceDesc;
        ImplementIfc = new string[0];
        return;
      }

      string infraTitle = null;
      string[] infraPath = null;
      if (!string.IsNullOrWhiteSpace(device.InstanceCard?.Name))
      {
        List<string> full;
        infraTitle = device.InstanceCard.parseName(out full);
        infraPath = full.ToArray();
      }
      ImplementIfc = device.Description.Description.AllInterfaces.Select(a => a.Name).ToArray();
      DisplayName = infraTitle ?? device.Description.Title;

      var sb = new StringBuilder();
      sb.Append(BeaconsRS.DeviceInfo_DeviceInfo_Addr).AppendLine(VirtualPath);
      if (infraPath != null && infraPath.Length != 0)
        sb.Append(BeaconsRS.DeviceInfo_DeviceInfo_NetName).AppendLine(string.Join(".", infraPath));
      Description = sb.ToString();
    }

    public string DisplayName { get; private set; }

    public string Description { get; private set; }

    public string VirtualPath { get; private set; }

    public int Vid { get; private set; }

    public int Cid { get; private set; }

    public string SerialNumber { get; private set; }

    /// <summary>
    /// Names of the interfaces the device's description declares.
    /// </summary>
    public string[] ImplementIfc { get; private set; }

    public override string ToString()
    {
      return string.Format("{0}[{1}]", DisplayName, VirtualPath);
    }
  }
}
