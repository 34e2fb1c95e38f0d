/*
 * Describes a diagnostic device: refresh time and a refresh call, poll timer, online state, map,
 * remote filter, and an event for device events.
 */
using System;

namespace Tormeno.Net.Service.Diag
{
	/// <summary>
	/// USED IN DIAGNOSTIC SERVICE
	/// </summary>
	public interface iDiagDevice : IDisposable
	{
		iNetAddress Address { get; }
		DiagnosticService Service { get; }

		int RefreshTime { get; set; }
		bool refresh();

		event Action<iDiagDevice, eDiagDeviceEvent> onEvent;

		Map Map { get; }
		bool Online { get; }

		int PollTimer { get; }

		Filter RemoteFilter { get; }
	}
}
