/*
 * A sender with a handle, priority, address and readiness flag. popTxData writes into a given
 * stream, returns a bool and outputs a packet id, and reply takes the result code.
 */
using Tormeno.Net.Gears;
using Tormeno.Net.Libs;
using Tormeno.Net.URB;

namespace Tormeno.Net.Service.Publisher.Server
{
	public interface iSender
	{
		int Handle { get; }

		int Priority { get; }
		iNetAddress Address { get; }

		bool IsReadyToSend { get; }

		bool popTxData(iSerialStream dst, out int packet_id);
		void reply(ResultCode rc);
	}
}
