/*
 * Defines the client side of a push subscription: its states, identifiers, configuration and link
 * keeper, plus a state change event. It also defines the receiver that gets data, completion with
 * a close reason, and exceptions. _incoming takes a message id with a VariantInstance payload,
 * while the receiver's data call gets raw bytes.
 */
using Tormeno.Net.Gears;
using System;

namespace Tormeno.Net.Service.Push.Client
{
	/// <summary>
	/// Subscribing is zero, so a default state value is Subscribing.
	/// </summary>
	public enum eSubscriptionState : int
	{
		Subscribing, Listening, Offline, Closed
	};

   
	public interface iClientSubscription : IDisposable
	{
		PushSubscriptionService Service { get; }

		int FeedID { get; }
		int Handle { get; }
		iNetAddress Address { get; }
		int VID { get; }

		ClientSubscriptionConf Conf {get;}


		event Action<iClientSubscription, eSubscriptionState> onStateChanged;
		eSubscriptionState State {get;}
		LinkKeeper LinkKeeper { get; }
		iSubscriptionReceiver Listener { get; set; }

		void _incoming(int mid, Desc.VariantInstance data);
	}
	public interface iSubscriptionReceiver
	{
		void data(iClientSubscription s, int mid, byte[] msg);
		void complete(iClientSubscription s, eSubscriptionCloseReason reason);
		void exception(iClientSubscription s, SubscriptionException ex);
	}
}
