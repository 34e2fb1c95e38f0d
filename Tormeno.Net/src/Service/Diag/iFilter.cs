/*
 * Exposes a 32-bit channel map and 16-bit include and exclude attribute masks.
 */
namespace Tormeno.Net.Service.Diag
{
	public interface iFilter
	{
		uint ChannelsMap { get; }
		ushort AttributesInclude { get; }
		ushort AttributesExclude { get; }
	}
}
