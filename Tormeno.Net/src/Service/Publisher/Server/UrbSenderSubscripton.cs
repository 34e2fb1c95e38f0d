/*
 * A publisher subscription has a handle, a subscriber address and a status. It checks a password,
 * closes with a reason and runs commands that return eRC. The factory returns an eRC and hands
 * back the subscription as an out value.
 */
using Tormeno.Net.Libs;
using Tormeno.Net.Service.Infra;
using Tormeno.Net.URB;

namespace Tormeno.Net.Service.Publisher.Server
{
	public interface iPublisherSubscription : iSubscriptor
	{
		int Handle { get; }
		iNetAddress SubscriptorAddress { get; }
		iStatus Status { get; }

		bool checkPass(int pass);
		void close(eCloseReason reason);
		eRC command(eCommand cmd, int arg);
	}
	public interface iPublisherSubscriptionFactory
	{
		eRC make(string feed, SubscriptionOption op, int pass, bool start, NetPath sender_addr, out iPublisherSubscription sub);
	}
	public interface iSubscriptor
	{
		void incoming(iMessage msg);
	}
}
