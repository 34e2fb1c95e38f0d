/*
 * Declares echo subscriptions: a manager creates subscribers, exposes a UInt16 per direction id
 * and raises OnChanged with itself and an Int32.
 */
using System;
using Tormeno.Net.Pkt;

namespace Tormeno.Net.Proto
{
	public interface iEchoSubscriber : IDisposable
	{
		UInt16 EchoMap { get; set; }
		void subscribe(int echo_id);
		void unsubscribe(int echo_id);
		bool isSubscribed(int echo_id);
	}

	public interface iEchoManager
	{
		iEchoSubscriber createSubscriber();
		UInt16 this[int dir_id] { get; }
		event Action<iEchoManager, Int32> OnChanged;
	}
}
