/*
 * eFeedCaps numbers four feed capabilities from 0 to 3; CapsExtension holds one private 64-bit
 * value.
 */
namespace Tormeno.Net.Service.Publisher
{
	public enum eFeedCaps : int
	{
		RewindForward,
		RewindBackward,
		TimeFilter,
		CustomFilter
	}
	public struct CapsExtension
	{
		ulong value;
	}
}
