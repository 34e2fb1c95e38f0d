using Tormeno.Net.Libs;

namespace Tormeno.Net.Service.Publisher.Server
{
	/// <summary>
	/// A message of a feed: its topics (bits matched against a subscription's topics filter) and
	/// its bytes, written into the subscriber's "feed1" event.
	/// </summary>
	public interface iMessage
	{
		uint Topics { get; }
		void save(iSerialStream dst);
	}
}
