using Tormeno.Net.Service.Push.Server;
using Tormeno.Net.URB;

namespace Tormeno.Net.Service.Push
{
	public enum eResultCode
	{
		Ok,
		WrongPassword,
		UnknownFeed,
		UnknownSubscription,
		SubscribersLimit,
		SubscribersPoolEmpty,
		UnknownAction
	};
	/// <summary>
	/// Signal codes count down from 255 and carry no payload.
	/// </summary>
	public enum eSignals
	{
		Ping = 255, // no payload
		Pong = 254, // no payload
		EOF = 253,  // no payload
		Closed = 252// no payload
	}
	/// <summary>
	/// Ping, Pong and Ack have explicit values; Unsubscribe is zero.
	/// </summary>
	public enum eAction
	{
		Unsubscribe,
		Ping = 10, // part of feed <-> subscriber conversation
		Pong = 11,
		Ack = 20   // part of feed <-> subscriber conversation
	}

	/// <summary>
	/// The reason is passed to complete and to receivers when a subscription ends.
	/// </summary>
	public enum eSubscriptionCloseReason
	{
		Eof, Unsubscribed, LinkTimeout, Fail, LocalSubscriberDisposed, RemotePublisherClosed
	}
}
