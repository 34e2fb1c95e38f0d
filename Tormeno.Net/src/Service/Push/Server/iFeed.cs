/*
 * A push feed publishes byte arrays through tryPub, which returns a bool. It ends with complete,
 * whose reason defaults to Eof, and onEvent reports subscribe, unsubscribe, sent and acked events
 * for each subscription.
 */
using Tormeno.Net.Libs;
using System;
using System.Collections.Generic;

namespace Tormeno.Net.Service.Push.Server
{
	public enum eFeedEvent
	{
		Subscribe,
		Unsubscribe,
		Sended,
		Acked
	}
	public interface iFeed : IDisposable,iUnique,iUndead
	{
		bool tryPub(byte[] data);
		void complete(eSubscriptionCloseReason reason = eSubscriptionCloseReason.Eof);
		FeedOption Option { get; }
		IReadOnlyList<ServerSubscription> Subscriptions { get; }

		event Action<iFeed, ServerSubscription, eFeedEvent> onEvent;
	}
}
