using Tormeno.Net.Libs;
using Tormeno.Net.Service.Diag.Server;
using Tormeno.Net.Service.Infra;
using Tormeno.Net.Service.Push;
using Tormeno.Net.Service.Push.Client;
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
	public enum eDiagDeviceEvent
	{
		StartHandshake,
		UnsuportedDevice,
		MissingDevice,
		ConnectionLost,
		VidChanged,
		MapTypeChanged,
		StartSyncing,
		DoneSyncing,
		Poll
	}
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
