/*
 * Empty marker event; PacketViewModel handles it by writing the send parameters into its packet.
 */
namespace ElbeBex.Mds
{
	public class SendParamChangedEvent
	{
	}
}
