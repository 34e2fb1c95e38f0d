/*
 * Declares the client and server sides of remote device interfaces. On the client side,
 * iRemoteDevice.getClientInterface yields an iRemoteClientInterface, whose get, set and call build
 * requests that are sent with an optional timeout and tag; the outcome arrives through an
 * iReplyReceiver. fire instead yields an iEventBroker with listener events. On the server side,
 * iLocalDevice.getServerInterface yields an iServerInterface whose properties, methods and events
 * expose assignable handler slots that receive handle objects, and those handles are passed back
 * to reply overloads.
 */
using System;
using Tormeno.Net.Desc;
using Tormeno.Net.Pkt;
using Tuple = Tormeno.Net.Desc.Tuple;

namespace Tormeno.Net.FrontEnd
{
	/// <summary>
	/// Used by FailDelegate and iReplyReceiver.fail to tell whether a failure arose on the local or
	/// the remote side.
	/// </summary>
	public enum eErrorSide
	{
		Local,
		Remote
	}

	/// <summary>
	/// With in T the delegate is contravariant: a handler written for a base host type can be
	/// assigned where a more derived host type is expected.
	/// </summary>
	public delegate void ReplyDelegate<in T>(T host, Instance ret_value, Object tag);
	public delegate void FailDelegate<in T>(T host, eErrorSide side, ResultCode rc, Object tag);

	/*
	 * Клиентские классы и интерфейсы
	 */

	public interface iRequest<TRequest> : IDisposable
	{
		iUser Sender { get; }
		iNetAddress Address { get; set; }
		int VID { get; }
		/// <summary>
		/// Its callbacks receive the request back as their first argument, typed as TRequest.
		/// </summary>
		iReplyReceiver<TRequest> OnComplete { get; set; }
		void send(int timeout, Object tag = null);
		void send(Object tag = null);
		/// <summary>
		/// Unlike send, multicast returns an iReplyStream and takes a receiver typed on that
		/// stream, so replies are reported against the stream, which also exposes a ReplyCounter.
		/// </summary>
		iReplyStream<TRequest> multicast(int timeout, iReplyReceiver<iReplyStream<TRequest>> receiver, Object tag = null);
	}

	public interface iMethodRequest : iRequest<iMethodRequest>, IDisposable
	{
		iClientMethod Method { get; }
		Tuple Args { get; }
	}


	public interface iPropertyRequest : iRequest<iPropertyRequest>, IDisposable
	{
		iClientProperty Property { get; }
		Instance Value { get; }
		bool isSetter { get; }
		bool isGetter { get; }
	}

	public interface iEventRequest : iRequest<iEventRequest>, IDisposable
	{
		iClientEvent Event { get; }
		Tuple Args { get; }
	}


	public interface iRemoteClientInterface : IDisposable
	{
		iClientInterface Interface { get; }
		iNetAddress Address { get; set; }
		Int32 VID { get; set; }
		iUser Sender { get; set; }

		/// <summary>
		/// Both get and set are overloaded by name and by numeric id and return an
		/// iPropertyRequest; isGetter and isSetter on the request tell which kind it is.
		/// </summary>
		iPropertyRequest get(String name);
		iPropertyRequest get(Int32 id);

		iPropertyRequest set(String name);
		iPropertyRequest set(Int32 id);

		iMethodRequest call(String name);
		iMethodRequest call(Int32 id);

		/// <summary>
		/// fire returns an iEventBroker rather than a request; listeners attach to its Listen or
		/// ListenEx events.
		/// </summary>
		iEventBroker fire(String name);
		iEventBroker fire(Int32 id);
	}

	public interface iClientInterface : iInterface, IDisposable
	{
		iNamedSelector<iClientProperty> Properties { get; }
		iNamedSelector<iClientMethod> Methods { get; }
		/// <summary>
		/// The client selector holds iServerEvent items. This mirrors iServerInterface, whose
		/// Events selector holds iClientEvent items.
		/// </summary>
		iNamedSelector<iServerEvent> Events { get; }
	}

	public interface iClientElement<out T> : iElement
	{
		/// <summary>
		/// out T makes this covariant. iClientProperty, iClientMethod and iClientEvent each fix T
		/// to their own request type, so createRequest yields the matching kind.
		/// </summary>
		T createRequest(iUser sender, iNetAddress address, Int32 vid);
	}

	public interface iClientProperty : iClientElement<iPropertyRequest>, iElement
	{
		iProperty Description { get; }
		/// <summary>
		/// Besides the inherited createRequest, a property has explicit getter and setter factories
		/// taking the same sender, address and vid.
		/// </summary>
		iPropertyRequest createGetRequest(iUser sender, iNetAddress address, Int32 vid);
		iPropertyRequest createSetRequest(iUser sender, iNetAddress address, Int32 vid);
	}

	public interface iClientMethod : iClientElement<iMethodRequest>, iElement
	{
		iMethod Description { get; }
	}

	public interface iClientEvent : iClientElement<iEventRequest>, iElement
	{
		iEvent Description { get; }
	}


	/// <summary>
	/// Contravariant in TRequest. delivery and timeout return bool and int to their caller, while
	/// reply and fail return nothing.
	/// </summary>
	public interface iReplyReceiver<in TRequest>
	{
		/// <summary>
		/// Besides the returned Instance, reply also carries the sender's vid and a reply backpath.
		/// </summary>
		void reply(TRequest request, Instance ret_value, int sender_vid, NetPath reply_backpath, object tag);
		bool delivery(TRequest request, NetPath backpath, object tag);
		void fail(TRequest request, eErrorSide side, ResultCode rc, NetPath backpath, object tag);
		int timeout(TRequest request, object tag);
	}

	public interface iReplyStream<TData> : IDisposable
	{
		iReplyReceiver<iReplyStream<TData>> OnReceive { get; set; }
		iRequest<TData> Request { get; }
		Int32 Timer { get; set; }
		Int32 ReplyCounter { get; }
	}




	/*
	 * Серверные классы и интерфейсы
	 */

	public interface iServerInterface : iInterface, IDisposable
	{
		iNamedSelector<iServerProperty> Properties { get; }
		iNamedSelector<iServerMethod> Methods { get; }
		iNamedSelector<iClientEvent> Events { get; }

		/// <summary>
		/// installEventServer turns a client event into a server event. It can be removed again by
		/// either object through the two uninstall overloads, each returning bool.
		/// </summary>
		iServerEvent installEventServer(iClientEvent eve);
		bool uninstallEventServer(iServerEvent  eve);
		bool uninstallEventServer(iClientEvent  eve);
	}


	public interface iServerProperty : iElement, URB.iServer
	{
		iProperty Description { get; }
		/// <summary>
		/// Get and Set are slots that server code assigns. Each receives a handle whose Value holds
		/// the property data; the handle is then passed to reply, with or without an explicit
		/// eURBResultCode.
		/// </summary>
		Action<iServerPropertyHandle> Get { get; set; }
		Action<iServerPropertyHandle> Set { get; set; }
		void reply(iServerPropertyHandle handle);
		void reply(iServerPropertyHandle handle, eURBResultCode result_code);
	}

	public interface iServerMethod : iElement, URB.iServer
	{
		iMethod Description { get; }
		Action<iServerMethodHandle> Call { get; set; }
		void reply(iServerMethodHandle handle);
		void reply(iServerMethodHandle handle, eURBResultCode result_code);
	}

	public interface iServerEvent : iElement, URB.iServer
	{
		iEvent Description { get; }
		Action<iServerEventHandle> Event { get; set; }
		/// <summary>
		/// A ServerEventListener also receives the address and vid alongside the event arguments.
		/// </summary>
		event ServerEventListener Listener;
		void reply(iServerEventHandle handle);
		void reply(iServerEventHandle handle, eURBResultCode result_code);
	}



	public interface iHandle
	{
		bool Alive { get; }
		int Timer { get; set; }
		URB.iServerSession Session { get; }
	}

	public interface iServerPropertyHandle : iHandle
	{
		iServerProperty Property { get; }
		Instance Value { get; set; }
	}

	public interface iServerMethodHandle : iHandle
	{
		iServerMethod Method { get; }
		Tuple Args { get; set; }
		Instance RetValue { get; set; }
	}

	public interface iServerEventHandle : iHandle
	{
		iServerEvent Event { get; }
		Tuple Args { get; set; }
	}



	/*
	 * Базовые интерфейсы
	 */

	public interface iInterface : IDisposable
	{
		URB.iURBPoint Point { get; set; }
		iDeviceLibrary Library { get; }
		Desc.iInterface Description { get; }
		iDataFactory DataFactory { get; }
	}

	public interface iElement
	{
		iInterface Interface { get; }
	}

	public interface iDevice
	{
		DeviceCard Card { get; }
		Desc.iDevice Description { get; }
		NetPath VirtualPath { get; set; }
		Driver.URB.Point APath { get; }
	}

	public interface iRemoteDevice : iDevice
	{
		/// <summary>
		/// A client interface is looked up by id or by name. The caller passes its own iLocalDevice
		/// and the iUser acting as sender.
		/// </summary>
		iRemoteClientInterface getClientInterface(int id, iLocalDevice client, iUser sender);
		iRemoteClientInterface getClientInterface(string name, iLocalDevice client, iUser sender);
	}

	public delegate void EventListener(iEventBroker sender, Tuple event_args);
	/// <summary>
	/// EventListenerEx extends EventListener with the source address and vid.
	/// </summary>
	public delegate void EventListenerEx(iEventBroker sender, iNetAddress addr, int vid, Tuple event_args);

	public interface iEventBroker : IDisposable
	{
		event  EventListener   Listen;
		event  EventListenerEx ListenEx;
		iServerEvent           Server { get; }
		iRemoteClientInterface Interface { get; }
	}

	/// <summary>
	/// Because it extends iRemoteDevice, a local device can also hand out client interfaces. It
	/// adds its URB point and server interfaces looked up by id or name.
	/// </summary>
	public interface iLocalDevice : iRemoteDevice, iDevice
	{
		URB.iURBPoint Point { get; }
		iServerInterface getServerInterface(Int32 interface_id);
		iServerInterface getServerInterface(String interface_name);
	}

	public interface iCustomUrbDataHandler
	{
		/// <summary>
		/// As an out parameter, args must be assigned on every return path of an implementation;
		/// the eURBResultCode is returned separately.
		/// </summary>
		eURBResultCode loadArgs(OuroborosFrame frame, iDataFactory factory, out Instance args);
	}


	public delegate void ServerEventListener(iServerEvent server, iNetAddress address, int vid, Tuple args);
}
