/*
 * Reports a subscription's position, length and dropped count as unsigned integers.
 */
using Tormeno.Net.Libs;

namespace Tormeno.Net.Service.Publisher
{
	public interface iStatus
	{
		uint Position { get; }
		uint Length { get; }
		uint Dropped { get; }
	}
}
