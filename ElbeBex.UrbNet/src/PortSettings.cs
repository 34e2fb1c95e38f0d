/*
 * Describes one port of the net: its type, label, optional address on the net, connection string
 * and enabled flag. The factory methods build USB, serial and UDP settings with no address, so the
 * service picks a free one, and with the label equal to the type. The copy constructor copies all
 * five values and is used when a whole settings object is copied. Static helpers return the local
 * host name and, on a background task, list the computer names found through the WinNT directory
 * provider.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using ElbeBex.Core.Extentions;

namespace ElbeBex.UrbNet
{
  public class PortSettings
  {
    /// <summary>
    /// These names must match the case labels in UrbNetService.InternalAddPort, where any other
    /// type is rejected.
    /// </summary>
    public const string UsbPortTypeName = "USB";
    public const string UdpPortTypeName = "UDP";
    public const string UdpRawPortTypeName = "RawUDP";
    public const string SerialPortTypeName = "Serial";

    public bool IsEnabled { get; set; } = true;

    public static PortSettings CreateUsbPort()
    {
      return new PortSettings(null, UsbPortTypeName, null, true, UsbPortTypeName);
    }

    public static PortSettings CreateSerialPort(string portNumber)
    {
      return new PortSettings(null, SerialPortTypeName, portNumber, true, SerialPortTypeName);
    }

    public static PortSettings CreateUdbPort(string localHost, int localPort, string remoteHost, int remotePort)
    {
      // For example, hosts "hostA" and "hostB" with ports 5000 and 6000 give
      // "local(hostA:5000)remote(hostB:6000)".
      string connStr = "local({0}:{1})remote({2}:{3})".FormatWith(localHost, localPort, remoteHost, remotePort);
      return new PortSettings(null, UdpPortTypeName, connStr, true, UdpPortTypeName);
    }

    public PortSettings()
    {
    }

    public PortSettings(PortSettings port)
    {
      this.Address = port.Address;
      this.Type = port.Type;
      this.ConnectionString = port.ConnectionString;
      this.IsEnabled = port.IsEnabled;
      this.Label = port.Label;
    }

    public PortSettings(string address, string type, string connectionString, bool isEnabled, string label)
    {
      Address = address;
      Type = type;
      ConnectionString = connectionString;
      IsEnabled = isEnabled;
      Label = label;
    }

    public string Label { get; set; }

    /// <summary>
    /// A null or blank address tells the service to bind the port at the first free direction.
    /// </summary>
    public string Address { get; set; }

    public string Type { get; set; }

    public string ConnectionString { get; set; }

    public override string ToString()
    {
      return string.Format("{0}: {1} addr:{2} conn:{3}", Type, Label, Address, ConnectionString);
    }

    public static string GetLocalHost
    {
      get
      {
        return Dns.GetHostName();
      }
    }

    public static Task<string[]> GetNetworkHosts()
    {
      // Runs the directory walk on a separate task, because enumerating the network can take long.
      return Task.Factory.StartNew(() => ListNetworkComputers());
    }

    private static string[] ListNetworkComputers()
    {
      var result = new List<string>();
      DirectoryEntry root = new DirectoryEntry("WinNT:");
      // Walks two levels: each workgroup or domain under the WinNT: root, then each child whose
      // schema class name contains "computer", compared case-insensitively.
      foreach (DirectoryEntry workGroup in root.Children)
      foreach (DirectoryEntry computer in workGroup.Children)
        if (computer.SchemaClassName.ToLower().Contains("Computer".ToLower()))
          result.Add(computer.Name);

      return result.ToArray();
    }
  }
}
