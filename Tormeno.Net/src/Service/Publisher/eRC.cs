/*
 * Ok is zero, so a default eRC value means Ok.
 */
using Tormeno.Net.Gears;

namespace Tormeno.Net.Service.Publisher
{
	public enum eRC : int
	{
		Ok,
		UnknownError,
		UnknownFeed,
		UnknownHandle,
		TooManySubscription,
		UnsuporedCommand,
		AccessDenied,
	}
}
