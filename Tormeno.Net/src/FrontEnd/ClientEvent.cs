/*
 * Client endpoint of one interface event. It creates outgoing event requests and supplies their
 * slot data: the interface ID, the element ID and the Event command. createRequest returns null
 * when the data factory cannot build an argument tuple for the given VID and event ID.
 */
using Tormeno.Net.Desc;
using Tormeno.Net.Pkt;
using Tormeno.Net.URB;

namespace Tormeno.Net.FrontEnd
{
  /// <summary>
  /// Представляет сторону сервера события. Отвечает за передачу / прием фрейма события и аргументов.
  /// </summary>
  public class ClientEvent : iClientEvent, iSlot
  {
    public ClientEvent(iInterface ifc, iEvent desc)
    {
      Interface = ifc;
      Description = desc;
    }

    public iEventRequest createRequest(iUser user, iNetAddress address, int vid)
    {
      Tuple arg;
      if (!Interface.DataFactory.instantiateEventArgs(vid, Description.ID, out arg))
        return null;
      return new EventRequest(this, user, address, vid, arg);
    }

    #region POINT

    public iInterface Interface { get; private set; }

    public iEvent Description { get; private set; }

    public byte InterfaceID
    { get { return (byte)Description.Parent.ID; } }

    public byte ElementID
    { get { return (byte)Description.ID; } }

    public eURBCommand Command => eURBCommand.Event;

    #endregion POINT
  }
}
