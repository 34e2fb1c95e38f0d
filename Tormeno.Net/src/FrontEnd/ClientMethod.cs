using Tormeno.Net.Desc;
using Tormeno.Net.Pkt;
using Tormeno.Net.URB;

namespace Tormeno.Net.FrontEnd
{
  /// <summary>
  /// Представляет сторону сервера метода. Отвечает за передачу / прием фрейма вызова метода и аргументов, получение фрейма результата обработки и возвращаемого значения.
  /// </summary>
  public class ClientMethod : iClientMethod, iSlot
  {
    public ClientMethod(iInterface ifc, iMethod desc)
    {
      Interface = ifc;
      Description = desc;
    }

    #region POINT

    public iInterface Interface { get; private set; }

    public iMethod Description { get; private set; }

    /// <summary>
    /// Description and parent IDs are cast to a byte, so only 0 to 255 reach the wire unchanged.
    /// </summary>
    public byte InterfaceID { get { return (byte)Description.Parent.ID; } }

    public byte ElementID { get { return (byte)Description.ID; } }

    public eURBCommand Command => eURBCommand.Call;

    #endregion POINT

    public iMethodRequest createRequest(iUser sender, iNetAddress address, int vid)
    {
      Tuple mp;
      // Returns null when no argument tuple can be made for this vid and method ID.
      if (!Interface.DataFactory.instantiateMethodArgs(vid, Description.ID, out mp))
        return null;
      return new MethodRequest(this, sender, address, vid, mp);
    }
  }
}
