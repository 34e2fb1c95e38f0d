using Tormeno.Net.Libs;
using Tormeno.Net.Service.Diag.Server;
using Tormeno.Net.Service.Infra;
using System.Collections.Generic;

namespace Tormeno.Net.Service.Diag
{
	/// <summary>
	/// Unknown comes after Alarm, so code that compares states by ordering must treat it
	/// separately.
	/// </summary>
	public enum eCauseState
	{
		Ok,
		Warning,
		Alarm,
		Unknown
	}
	// eDiagDeviceEvent is declared once, in Device.cs (with MissingDevice added there).
	/// <summary>
	/// Contravariant, so an aggregator over a base type also serves lists of derived types.
	/// </summary>
	public interface iDiagStateAggregator<in T>
	{
		DiagState aggregate(IEnumerable<T> list);
	}
	public interface iDiagState
	{
		bool Disabled { get; }
		eCauseState State { get; }
	}
}
