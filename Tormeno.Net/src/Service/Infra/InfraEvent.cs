/*
 * Declares node-level events, which carry the remote device involved, and instance-level events
 * that report an Instance being added, removed or changed.
 */
using Tormeno.Net.Gears;

namespace Tormeno.Net.Service.Infra
{
	public enum eInfraNodeEventID
	{
		Added,
		Droped,
		Updated,
		Freeing,
		ReSieve
	}
	public delegate void InfraNodeEvent(InfraNode sender, eInfraNodeEventID eve, iRemoteDevice stuffing);

	public enum eInfraEventType
	{
		Added,
		Removed,
		Changed

	}
	public delegate void InfraEvent(Instance sender, eInfraEventType type);
}
