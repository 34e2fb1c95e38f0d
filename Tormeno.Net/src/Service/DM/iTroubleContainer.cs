/*
 * Exposes a set of troubles and one event that reports each addition, removal or change, together
 * with the trouble concerned.
 */
using System;
using System.Collections.Generic;

namespace Tormeno.Net.Service.DM
{
	public interface iTroubleContainer
	{
		IEnumerable<Trouble> Troubles { get; }
		event Action<eTroubleListEvent, Trouble> OnEvent;
	}
	public enum eTroubleListEvent
	{
		TroubleAdded,
		TroubleRemoved,
		TroubleChanged
	}
}
