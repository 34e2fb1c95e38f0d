/*
 * Copies the current reading of each of three reply delay entries from a deserialized instance
 * into Delay1 to Delay3, through dynamic member access.
 */
using Tormeno.Net.Desc;

namespace ElbeBex.UrbNet
{
	public class DME2ReplyDelay : IUrbDeserializable
	{
		public double Delay1 { get; set; }
		public double Delay2 { get; set; }
		public double Delay3 { get; set; }

		public void DeserializeFrom(Instance inst)
		{
			Delay1 = inst.Value.tDelay_1.Value.current;
			Delay2 = inst.Value.tDelay_2.Value.current;
			Delay3 = inst.Value.tDelay_3.Value.current;
		}
	}
}
