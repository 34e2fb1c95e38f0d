/*
 * Command numbers are set explicitly with gaps (1-3, 10, 20-21), so each keeps its value when
 * members are added. The close reasons tell unsubscribing apart from feed closure.
 */
using Tormeno.Net.Gears;
using Tormeno.Net.Libs;
using Tormeno.Net.URB;

namespace Tormeno.Net.Service.Publisher
{
	public enum eCommand : int
	{
		Ping=1,
		Start=2,
		Unsubscribe=3,
		Rewind = 10,
		ClearTxQueue = 20,
		ClearAllFilter = 21
	}
	public enum eCloseReason
	{
		Unsubscribe,
		CloseFeed
	}
}
