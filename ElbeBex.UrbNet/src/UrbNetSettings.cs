/*
 * Holds the load settings: database folder, language, client serial number and port list. The copy
 * constructor copies every port, and ToString writes them all on one line.
 */
using System.Linq;

namespace ElbeBex.UrbNet
{
  public class UrbNetSettings
  {
    public UrbNetSettings(string uddbPath, uint serialNumber, string lang, params PortSettings[] ports)
    {
      UddbPath = uddbPath;
      Lang = lang;
      Ports = ports;
      SerialNumber = serialNumber;
    }

    public UrbNetSettings(UrbNetSettings copy)
    {
      this.UddbPath = copy.UddbPath;
      this.Lang = copy.Lang;
      // Needs a non-null Ports array with no null entries; the parameterless constructor leaves
      // Ports null.
      this.Ports = copy.Ports.Select(a => new PortSettings(a)).ToArray();
      this.SerialNumber = copy.SerialNumber;
    }

    public UrbNetSettings()
    {

    }

    public string UddbPath { get; set; }

    public string Lang { get; set; }

    public PortSettings[] Ports { get; set; }
    
    public uint SerialNumber { get; set; }

    public override string ToString()
    {
      // A null array prints as "{}" and null entries are skipped, so ToString does not throw on
      // partial settings.
      return string.Format("uddb:{0} lang:{1} ports:{2}", UddbPath, Lang, 
        Ports == null ? 
        "{}" : 
        string.Join(" ", Ports.Where(a => a != null).Select(a => a.ToString())));
    }
  }
}
