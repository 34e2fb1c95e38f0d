/*
 * Builds the server-side and client-side views of a described device interface and binds their
 * elements to a URB point. Each interface constructor calls desc.instantiate(this), which drives
 * the iInterfaceBuilder callbacks that fill the named selectors through ServerFactory and
 * ClientFactory. Setting Point uninstalls the registered servers from the old point and installs
 * them on the new one, with SlotAdapter supplying each element's IDs and command.
 * RemoteClientInterface wraps a ClientInterface with an address, VID and sender, and turns lookups
 * into requests or shared event brokers. RemoteInterfaceFactory builds it from the device library,
 * and the extension class attaches reply callbacks or builds Gears actions.
 */
using System;
using System.Collections.Generic;
using Tormeno.Net.URB;
using Tormeno.Net.Desc;
using Tormeno.Net.Pkt;
using Tuple = Tormeno.Net.Desc.Tuple;

namespace Tormeno.Net.FrontEnd
{
  /// <summary>
  /// Представляет интерфейс на стороне сервера.
  /// </summary>
  public class ServerInterface : iServerInterface, iInterfaceBuilder
  {
    /// <summary>
    /// Null until Point is assigned. While it is null, installing or uninstalling event servers
    /// only changes the local dictionary.
    /// </summary>
    iURBPoint point = null;
    NamedSelector<iServerProperty> properties;
    NamedSelector<iServerMethod> methods;
    NamedSelector<iClientEvent> events;
    /// <summary>
    /// Event servers keyed by event description ID. Unlike properties and methods, they are not
    /// built during construction but only on demand by installEventServer.
    /// </summary>
    Dictionary<int, iServerEvent> event_servers;

    public ServerInterface(iDeviceLibrary libs, Desc.iInterface desc)
    {
      Library = libs;
      Description = desc;
      // DataFactory is set before desc.instantiate runs, so elements made inside the builder
      // callbacks can already reach it through this interface.
      DataFactory = Library.getDataFactory(desc.ID);

      properties = new NamedSelector<iServerProperty>();
      methods = new NamedSelector<iServerMethod>();
      events = new NamedSelector<iClientEvent>();
      event_servers = new Dictionary<int, iServerEvent>();

      // The selectors must exist by this point, because the builder callbacks that instantiate
      // triggers add elements to them.
      desc.instantiate(this);
    }

    #region SELECTORS

    public iNamedSelector<iServerProperty> Properties => properties;

    public iNamedSelector<iServerMethod> Methods => methods;

    public iNamedSelector<iClientEvent> Events => events;

    #endregion SELECTORS

    #region EVENTS

    /// <summary>
    /// Returns the already recorded server for this event ID, so repeated calls for the same event
    /// yield one instance. Otherwise it makes a server, records it and registers it on the point if
    /// one is attached. With no point, the server is registered on the next Point assignment.
    /// </summary>
    public iServerEvent installEventServer(iClientEvent eve)
    {
      iServerEvent server;
      if (event_servers.TryGetValue(eve.Description.ID, out server))
        return server;
      server = ServerFactory.make(this, eve.Description);
      event_servers.Add(eve.Description.ID, server);
      if (point != null)
        point.installServer(new SlotAdapter(server.Description), server);
      return server;
    }

    /// <summary>
    /// Returns false when no server with that event ID is recorded. The point is asked to uninstall
    /// only after the record is removed, and only when a point is attached.
    /// </summary>
    public bool uninstallEventServer(iServerEvent eve)
    {
      if (event_servers.Remove(eve.Description.ID))
      {
        if (point != null)
          point.uninstallServer(new SlotAdapter(eve.Description), eve);
        return true;
      }
      return false;
    }

    /// <summary>
    /// Resolves the client event to the server recorded under its event ID and delegates to the
    /// other overload; returns false if none is recorded.
    /// </summary>
    public bool uninstallEventServer(iClientEvent eve)
    {
      iServerEvent server;
      return event_servers.TryGetValue(eve.Description.ID, out server) && uninstallEventServer(server);
    }

    #region POINT
    // iInterface

    public iURBPoint Point
    {
      get
      {
        return point;
      }
      // Moves every property, method and event server from the old point to the new one. A single
      // SlotAdapter is reused, with Element switched before each call, so the point sees the
      // interface ID, element ID and command of the element being moved. Assigning null only
      // detaches, and assigning the same point removes and reinstalls everything.
      set
      {
        var sa = new SlotAdapter(null);
        if (point != null)
        {
          foreach (var kv in properties.Items)
          {
            sa.Element = kv.Description;
            point.uninstallServer(sa, kv);
          }
          foreach (var kv in methods.Items)
          {
            sa.Element = kv.Description;
            point.uninstallServer(sa, kv);
          }
          foreach (var kv in event_servers.Values)
          {
            sa.Element = kv.Description;
            point.uninstallServer(sa, kv);
          }
        }
        // The field changes only after all uninstalls against the old point, so each server is
        // removed from the point it was installed on.
        point = value;
        if (point != null)
        {
          foreach (var kv in properties.Items)
          {
            sa.Element = kv.Description;
            point.installServer(sa, kv);
          }
          foreach (var kv in methods.Items)
          {
            sa.Element = kv.Description;
            point.installServer(sa, kv);
          }
          foreach (var kv in event_servers.Values)
          {
            sa.Element = kv.Description;
            point.installServer(sa, kv);
          }
        }
      }
    }

    #endregion POINT

    #region iInterfaceBuilder

    /// <summary>
    /// Builder callback reached from desc.instantiate. Each described property becomes a server
    /// property, registered under both its ID and its name.
    /// </summary>
    void iInterfaceBuilder.addProperty(iProperty p)
    {
      var prop = ServerFactory.make(this, p);
      properties.add(prop, p.ID, p.Name);
    }

    void iInterfaceBuilder.addMethod(iMethod m)
    {
      var meth = ServerFactory.make(this, m);
      methods.add(meth, m.ID, m.Name);
    }

    /// <summary>
    /// On the server side, events are client endpoints used for sending. The matching event servers
    /// appear only through installEventServer.
    /// </summary>
    void iInterfaceBuilder.addEvent(iEvent e)
    {
      var eve = ClientFactory.make(this, e);
      events.add(eve, e.ID, e.Name);
    }

    /// <summary>
    /// Defines and types produce no elements in either interface view.
    /// </summary>
    void iInterfaceBuilder.addDefine(iDefine d)
    {

    }

    void iInterfaceBuilder.addType(iType t)
    {

    }

    #endregion iInterfaceBuilder

    #endregion EVENTS

    public iDeviceLibrary Library { get; private set; }

    public Desc.iInterface Description { get; private set; }

    public iDataFactory DataFactory { get; private set; }

    /// <summary>
    /// The event servers are copied into a list first, because uninstallEventServer removes entries
    /// from the dictionary being iterated. Setting Point to null afterwards detaches the properties
    /// and methods from the point.
    /// </summary>
    public void Dispose()
    {
      foreach (var kv in new List<iServerEvent>(event_servers.Values))
        uninstallEventServer(kv);
      event_servers.Clear();
      Point = null;
    }
  }

  /// <summary>
  /// Представляет интерфейс сервера.
  /// </summary>
  public class ClientInterface : iClientInterface, iInterfaceBuilder
  {
    /// <summary>
    /// Roles are the reverse of ServerInterface. Properties and methods are client endpoints that
    /// only issue requests, while events are servers, and only these servers are installed on the
    /// point.
    /// </summary>
    iURBPoint point = null;
    NamedSelector<iClientProperty> properties;
    NamedSelector<iClientMethod> methods;
    NamedSelector<iServerEvent> events;

    public ClientInterface(iDeviceLibrary libs, Desc.iInterface desc)
    {
      Library = libs;
      Description = desc;
      DataFactory = Library.getDataFactory(desc.ID);

      properties = new NamedSelector<iClientProperty>();
      methods = new NamedSelector<iClientMethod>();
      events = new NamedSelector<iServerEvent>();

      desc.instantiate(this);
    }

    #region SELECTORS

    public iNamedSelector<iClientProperty> Properties => properties;

    public iNamedSelector<iClientMethod> Methods => methods;

    public iNamedSelector<iServerEvent> Events => events;

    #endregion SELECTORS

    #region POINT
    // iInterface

    public iURBPoint Point
    {
      get
      {
        return point;
      }
      // Moves only the event servers between points, using the same reused SlotAdapter scheme as
      // the server view.
      set
      {
        var sa = new SlotAdapter(null);
        if (point != null)
          foreach (var kv in events.Items)
          {
            sa.Element = kv.Description;
            point.uninstallServer(sa, kv);
          }
        point = value;
        if (point != null)
          foreach (var kv in events.Items)
          {
            sa.Element = kv.Description;
            point.installServer(sa, kv);
          }
      }
    }

    #endregion POINT

    #region iInterfaceBuilder
    void iInterfaceBuilder.addProperty(iProperty p)
    {
      var prop = ClientFactory.make(this, p);
      properties.add(prop, p.ID, p.Name);
    }

    void iInterfaceBuilder.addMethod(iMethod m)
    {
      var meth = ClientFactory.make(this, m);
      methods.add(meth, m.ID, m.Name);
    }

    void iInterfaceBuilder.addEvent(iEvent e)
    {
      // Events are served here, so event frames arriving through the point reach listeners that
      // subscribed through an event broker.
      var eve = ServerFactory.make(this, e);
      events.add(eve, e.ID, e.Name);
    }

    void iInterfaceBuilder.addDefine(iDefine d)
    {

    }

    void iInterfaceBuilder.addType(iType t)
    {

    }

    #endregion iInterfaceBuilder

    public iDeviceLibrary Library { get; private set; }

    public Desc.iInterface Description { get; private set; }

    public iDataFactory DataFactory { get; private set; }

    /// <summary>
    /// Detaching from the point is the only cleanup; the selectors keep their elements.
    /// </summary>
    public void Dispose()
    {
      Point = null;
    }
  }

  /// <summary>
  /// Представляет клиент, работающий с интерфейсом удаленного устройства.
  /// </summary>
  public class RemoteClientInterface : iRemoteClientInterface
  {
    /// <summary>
    /// Sits between one event server and any number of listeners. It subscribes to the server only
    /// while it has listeners of a kind, using one callback per kind. As a result, the server's
    /// listener list holds at most one entry per broker for each kind.
    /// </summary>
    class EventBroker : iEventBroker
    {
      public EventBroker(iRemoteClientInterface ifc, iServerEvent host)
      {
        Server = host;
        Interface = ifc;
        // Plain listeners receive only events whose VID and address match the owning remote
        // interface, and these values are read at delivery time. For example, an event from
        // another device address is dropped here.
        callback = delegate (iServerEvent s, iNetAddress addr, int vid, Tuple args)
        {
          if ((eve != null) && (Interface.VID == vid) && Interface.Address.Equals(addr))
            eve(this, args);
        };
        // Extended listeners receive every event from this server, unfiltered, together with its
        // address and VID.
        callback2 = delegate (iServerEvent s, iNetAddress addr, int vid, Tuple args)
        {
          if (eve2 != null)
            eve2(this, addr, vid, args);
        };
      }

      private ServerEventListener callback;
      private ServerEventListener callback2;
      event EventListener eve;
      event EventListenerEx eve2;

      #region iEventBroker

      /// <summary>
      /// The broker's callback is attached to the server when the first listener is added. It is
      /// detached when removing a listener leaves none.
      /// </summary>
      public event EventListener Listen
      {
        add
        {
          if (eve == null)
            Server.Listener += callback;
          eve += value;
        }
        remove
        {
          eve -= value;
          if (eve == null)
            Server.Listener -= callback;
        }
      }

      public event EventListenerEx ListenEx
      {
        add
        {
          if (eve2 == null)
            Server.Listener += callback2;
          eve2 += value;
        }
        remove
        {
          eve2 -= value;
          if (eve2 == null)
            Server.Listener -= callback2;
        }
      }

      #endregion iEventBroker

      #region POINT

      public iServerEvent Server { get; private set; }

      public iRemoteClientInterface Interface { get; private set; }

      #endregion POINT

      public void Dispose()
      {
        // Each listener is removed one by one through the remove accessor, so the server
        // subscription is dropped when the last one goes.
        if (eve != null)
          foreach (Delegate x in eve.GetInvocationList())
            Listen -= (EventListener)x;
        if (eve2 != null)
          foreach (Delegate x in eve2.GetInvocationList())
            ListenEx -= (EventListenerEx)x;
      }
    }

    /// <summary>
    /// One broker per event server. getEventBroker finds it by a linear scan that compares
    /// references.
    /// </summary>
    List<EventBroker> events;

    public RemoteClientInterface(iClientInterface ifc)
    {
      Interface = ifc;
      events = new List<EventBroker>(4);
    }

    #region POINT

    public iClientInterface Interface { get; private set; }

    /// <summary>
    /// Address, VID and Sender are read on each request, so changing them redirects later requests
    /// without rebuilding the interface.
    /// </summary>
    public iNetAddress Address { get; set; } = null;

    public int VID { get; set; }

    public iUser Sender { get; set; } = null;

    #endregion POINT

    #region iRemoteClientInterface

    /// <summary>
    /// Returns null when the interface has no property with that name. Otherwise it returns a new
    /// get request built from the current sender, address and VID.
    /// </summary>
    public iPropertyRequest get(string name)
    {
      var prop = Interface.Properties.getItem(name);
      if (prop == null)
        return null;
      return prop.createGetRequest(Sender, Address, VID);
    }

    public iPropertyRequest get(int id)
    {
      var prop = Interface.Properties.getItem(id);
      if (prop == null)
        return null;
      return prop.createGetRequest(Sender, Address, VID);
    }

    public iPropertyRequest set(string name)
    {
      var prop = Interface.Properties.getItem(name);
      if (prop == null)
        return null;
      return prop.createSetRequest(Sender, Address, VID);
    }

    public iPropertyRequest set(int id)
    {
      var prop = Interface.Properties.getItem(id);
      if (prop == null)
        return null;
      return prop.createSetRequest(Sender, Address, VID);
    }

    public iMethodRequest call(string name)
    {
      var prop = Interface.Methods.getItem(name);
      if (prop == null)
        return null;
      return prop.createRequest(Sender, Address, VID);
    }

    public iMethodRequest call(int id)
    {
      var prop = Interface.Methods.getItem(id);
      if (prop == null)
        return null;
      return prop.createRequest(Sender, Address, VID);
    }

    /// <summary>
    /// Returns the broker for the named event, creating it on first use. Repeated calls therefore
    /// share one broker and its listener subscriptions.
    /// </summary>
    public iEventBroker fire(string name)
    {
      var e = Interface.Events.getItem(name);
      if (e == null)
        return null;
      return getEventBroker(e);
    }

    public iEventBroker fire(int id)
    {
      var e = Interface.Events.getItem(id);
      if (e == null)
        return null;
      return getEventBroker(e);
    }

    /// <summary>
    /// The comparison is made on Object references, which bypasses any equality operator overloads;
    /// the first broker found for a server is returned.
    /// </summary>
    private EventBroker getEventBroker(iServerEvent e)
    {
      EventBroker wr = null;
      foreach (var x in events)
        if ((Object)e == (Object)x.Server)
        {
          wr = x;
          break;
        }
      if (wr == null)
      {
        // Создаем.
        wr = new EventBroker(this, e);
        events.Add(wr);
      }
      return wr;
    }

    #endregion iRemoteClientInterface

    /// <summary>
    /// Detaches the wrapped client interface from its point, which uninstalls its event servers. It
    /// then disposes each broker, dropping any subscriptions still held on the servers.
    /// </summary>
    public void Dispose()
    {
      if (Interface != null)
        Interface.Point = null;
      Interface = null;
      foreach (var x in events)
        x.Dispose();
      events.Clear();
    }
  }

  /// <summary>
  /// Фабрика удаленных клиентских интерфейсов.
  /// </summary>
  public static class RemoteInterfaceFactory
  {
    /// <summary>
    /// VID & Interface ID
    /// </summary>
    public static iRemoteClientInterface create(int vid, int interfaceID)
    {
      // Uses the global device library and returns null when that library has no such interface
      // for the VID. The result has no point, address or sender yet, so it cannot send until these
      // are set.
      var lib = NetManager.Instance.DeviceLibrary;
      var desc = lib.getInterface(vid, interfaceID);
      if (desc == null)
        return null;
      var ifc = new ClientInterface(lib, desc);
      return new RemoteClientInterface(ifc)
      {
        VID = vid,
      };
    }

    /// <summary>
    /// VID & Interface name
    /// </summary>
    public static iRemoteClientInterface create(int vid, string interfaceName)
    {
      var lib = NetManager.Instance.DeviceLibrary;
      var desc = lib.getInterface(vid, interfaceName);
      if (desc == null)
        return null;
      var ifc = new ClientInterface(lib, desc);
      return new RemoteClientInterface(ifc)
      {
        VID = vid,
      };
    }

    /// <summary>
    /// Имя интерфейса.
    /// </summary>
    public static iRemoteClientInterface create(iLocalDevice host, iNetAddress address, int vid, string interfaceName, iUser sender)
    {
      // Looks up the interface and attaches it to the host device's point, which installs its
      // event servers there. It then fills in the address, sender and VID used by later requests.
      var ifc = create(vid, interfaceName);
      if (ifc == null)
        return null;
      ifc.Interface.Point = host.Point;
      ifc.Address = address;
      ifc.Sender = sender;
      ifc.VID = vid;
      return ifc;
    }

    /// <summary>
    /// Идентификатор интерфейса.
    /// </summary>
    public static iRemoteClientInterface create(iLocalDevice host, iNetAddress address, int vid, int interfaceID, iUser sender)
    {
      var ifc = create(vid, interfaceID);
      if (ifc == null)
        return null;
      ifc.Interface.Point = host.Point;
      ifc.Address = address;
      ifc.Sender = sender;
      ifc.VID = vid;
      return ifc;
    }
  }

  /// <summary>
  /// Расширения iRemoteClientInterface
  /// </summary>
  public static class iRemoteClientInterfaceStuff
  {
    #region ASYNC

    /// <summary>
    /// Returns null when the property is unknown. Otherwise the request's completion receiver is a
    /// ClientProxy wrapping reply and fail, and the caller still has to send the request.
    /// </summary>
    public static iPropertyRequest get(this iRemoteClientInterface self, string name, ReplyDelegate<iPropertyRequest> reply, FailDelegate<iPropertyRequest> fail)
    {
      var req = self.get(name);
      if (req == null)
        return null;
      req.OnComplete = new ClientProxy<iPropertyRequest>(reply, fail);
      return req;
    }

    public static iPropertyRequest get(this iRemoteClientInterface self, int id, ReplyDelegate<iPropertyRequest> reply, FailDelegate<iPropertyRequest> fail)
    {
      var req = self.get(id);
      if (req == null)
        return null;
      req.OnComplete = new ClientProxy<iPropertyRequest>(reply, fail);
      return req;
    }

    public static iPropertyRequest set(this iRemoteClientInterface self, string name, ReplyDelegate<iPropertyRequest> reply, FailDelegate<iPropertyRequest> fail)
    {
      var req = self.set(name);
      if (req == null)
        return null;
      req.OnComplete = new ClientProxy<iPropertyRequest>(reply, fail);
      return req;
    }

    public static iPropertyRequest set(this iRemoteClientInterface self, int id, ReplyDelegate<iPropertyRequest> reply, FailDelegate<iPropertyRequest> fail)
    {
      var req = self.set(id);
      if (req == null)
        return null;
      req.OnComplete = new ClientProxy<iPropertyRequest>(reply, fail);
      return req;
    }

    public static iMethodRequest call(this iRemoteClientInterface self, string name, ReplyDelegate<iMethodRequest> reply, FailDelegate<iMethodRequest> fail)
    {
      var req = self.call(name);
      if (req == null)
        return null;
      req.OnComplete = new ClientProxy<iMethodRequest>(reply, fail);
      return req;
    }

    public static iMethodRequest call(this iRemoteClientInterface self, int id, ReplyDelegate<iMethodRequest> reply, FailDelegate<iMethodRequest> fail)
    {
      var req = self.call(id);
      if (req == null)
        return null;
      req.OnComplete = new ClientProxy<iMethodRequest>(reply, fail);
      return req;
    }

    #endregion ASYNC

    #region SYNC

    /// <summary>
    /// Builds a Gears action bound to this interface's VID and sender. The action takes a clone of
    /// the current Address, so self.Address must be set before this call.
    /// </summary>
    public static Gears.GetAction getAction(this iRemoteClientInterface self, string name)
    {
      var prop = self.Interface.Properties.getItem(name);
      if (prop == null)
        return null;
      return new Gears.GetAction(prop, self.VID, self.Sender) { Address = self.Address.clone() };
    }

    public static Gears.GetAction getAction(this iRemoteClientInterface self, int id)
    {
      var prop = self.Interface.Properties.getItem(id);
      if (prop == null)
        return null;
      return new Gears.GetAction(prop, self.VID, self.Sender) { Address = self.Address.clone() };
    }

    public static Gears.SetAction setAction(this iRemoteClientInterface self, string name)
    {
      var prop = self.Interface.Properties.getItem(name);
      if (prop == null)
        return null;
      return new Gears.SetAction(prop, self.VID, self.Sender) { Address = self.Address.clone() };
    }

    public static Gears.SetAction setAction(this iRemoteClientInterface self, int id)
    {
      var prop = self.Interface.Properties.getItem(id);
      if (prop == null)
        return null;
      return new Gears.SetAction(prop, self.VID, self.Sender) { Address = self.Address.clone() };
    }

    public static Gears.CallAction callAction(this iRemoteClientInterface self, string name)
    {
      var meth = self.Interface.Methods.getItem(name);
      if (meth == null)
        return null;
      return new Gears.CallAction(meth, self.VID, self.Sender) { Address = self.Address.clone() };
    }

    public static Gears.CallAction callAction(this iRemoteClientInterface self, int id)
    {
      var meth = self.Interface.Methods.getItem(id);
      if (meth == null)
        return null;
      return new Gears.CallAction(meth, self.VID, self.Sender) { Address = self.Address.clone() };
    }

    #endregion SYNC
  }

  /// <summary>
  /// Адаптер iSlot для элементов интерфейса сервера.
  /// </summary>
  public class SlotAdapter : iSlot
  {
    /// <summary>
    /// Element may be null at construction, as in the Point setters, but it must be set before any
    /// ID or command is read.
    /// </summary>
    public SlotAdapter(Desc.iElement e = null)
    {
      Element = e;
    }

    public Desc.iElement Element { get; set; }

    /// <summary>
    /// IDs are cast to byte, so only the low eight bits survive; for example, an element ID of 300
    /// is read as 44.
    /// </summary>
    public byte InterfaceID
    { get { return (byte)Element.Parent.ID; } }

    public byte ElementID
    { get { return (byte)Element.ID; } }

    /// <summary>
    /// Properties map to Set, methods to Call and events to Event. Any other element kind throws.
    /// </summary>
    public eURBCommand Command
    {
      get
      {
        if (Element is iMethod)
          return eURBCommand.Call;
        if (Element is iProperty)
          return eURBCommand.Set;
        if (Element is iEvent)
          return eURBCommand.Event;
        throw new Exception("Попытка получить eURBCommand по неизвестному типу элемента: " + Element.ToString());
      }
    }
  }
}
