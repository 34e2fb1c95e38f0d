/*
 * Describes a feed by an integer descriptor, a name, and 32-bit caps and topics values.
 */
namespace Tormeno.Net.Service.Publisher
{
	public interface iFeedDescriptor
	{
		int Descriptor { get; }
		string Name { get; }
		uint Caps { get; }
		uint Topics { get; }
	}
}
