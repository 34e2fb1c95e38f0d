/*
 * Declares a network action that is started with an optional timeout and tag and can be aborted.
 * It reports through onComplete with a result code and backpath.
 */
using Tormeno.Net.Desc;
using Tormeno.Net.Pkt;

namespace Tormeno.Net.Gears
{
	public delegate void NetActionComplete(iNetAction act, ResultCode rc, NetPath backpath, object tag);

	public interface iNetAction
	{
		iUser User { get; }
		int VID { get; }
		iNetAddress Address { get; set; }
		bool Complete { get; }
		NetActionComplete onComplete { get; set; }
		ResultCode Result { get; }
		bool start(int timeout = 0, object tag = null);
		void abort();
	}
}
