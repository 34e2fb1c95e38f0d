/*
 * Describes one live cause: its type, value, channel and online flag, a text rendering that can
 * pass string pairs to a receptor, and a change event.
 */
using Tormeno.Net.Desc;
using Tormeno.Net.Service.Diag.Model;
using System;

namespace Tormeno.Net.Service.Diag
{
	public interface iCauseInstance : iDiagState
	{
		Cause Type { get; }
		Instance Value { get; }

		string renderValue(Action<string, string> line_receptor = null);
		event Action<iCauseInstance> onChanged;

		ChannelInstance Channel { get; }
		bool Online { get; }
	}
}
