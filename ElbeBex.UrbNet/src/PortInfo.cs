/*
 * Copies a port holder's path, settings, connection state, last error and accumulated receive and
 * transmit counts into a plain object with settable properties. The parameterless constructor
 * leaves every value at its default.
 */
using Tormeno.Net.Ports;

namespace ElbeBex.UrbNet {

  public class PortInfo {

    public PortInfo() {
    }

    public PortInfo(iPortHolder portHolder) {
      VirtualPath = portHolder.Path.ToString();
      Settings = new PortSettings(portHolder.Path.ToString(), portHolder.Explorer.Type, portHolder.PortID, !portHolder.Disabled, portHolder.Label);
      // Any logical state other than the enum's default value counts as connected.
      IsConnected = (portHolder.LogicalState != default(Tormeno.Net.Pipeline.eState));
      // The port's last exception is kept only while disconnected, so a connected port always
      // reports null here.
      LastException = IsConnected ? null : portHolder.LastPortException;
      RxAcc = portHolder.History.RxAcc;
      TxAcc = portHolder.History.TxAcc;
    }

    public string VirtualPath { get; set; }
    public bool IsConnected { get; set; }
    public System.Exception LastException { get; set; }
    public PortSettings Settings { get; set; }

    public long RxAcc { get; set; }
    public long TxAcc { get; set; }

  }

}
