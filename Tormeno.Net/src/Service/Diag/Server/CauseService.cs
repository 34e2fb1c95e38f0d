/*
 * Declares callbacks that observe a Cause and that save an addressed state, a flag and a value.
 */
using Tormeno.Net.Desc;
using Tormeno.Net.Service.Diag.Model;

namespace Tormeno.Net.Service.Diag.Server
{
	public interface iObserver
	{
		bool cause(Cause c);
	}
	public interface iSaver
	{
		bool save(int address, eCauseState state, bool disabled, Instance val);
	}
}
