namespace Tormeno.Net.Service.Publisher.Server
{
	/// <summary>
	/// Subscribe and unsubscribe must come in pairs for each subscription.
	/// </summary>
	public interface iFeed
	{
		iFeedDescriptor Descriptor { get; }
		void subscribe(iPublisherSubscription ss);
		void unsubscribe(iPublisherSubscription ss);
		/// <summary>
		/// Raised for each message the feed publishes.
		/// </summary>
		event System.Action<iFeed, iMessage> onMessage;
	}
}
