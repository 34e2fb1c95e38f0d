/*
 * Subscriber-side handle: close it, or send a command whose eRC arrives through a completer
 * callback.
 */
using System;

namespace Tormeno.Net.Service.Publisher
{
	public interface iSubscriberSubscription : IDisposable
	{
		void close();
		void command(eCommand cmd, Action<iSubscriberSubscription, eRC> completer);
	}
}
