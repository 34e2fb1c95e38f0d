/*
 * Holds a floating-point min and max pair and copies it to and from the min and max members of an
 * instance's Value.
 */
using Tormeno.Net.Desc;

namespace ElbeBex.UrbNet
{
	public class DME2CmTime : IUrbType, IUrbDeserializable, IUrbSerializable
	{
		public double Min { get; set; }
		public double Max { get; set; }

		public void DeserializeFrom(Instance inst)
		{
			Min = inst.Value.min;
			Max = inst.Value.max;
		}

		public void SerializeTo(Instance inst)
		{
			inst.Value.min = Min;
			inst.Value.max = Max;
		}
	}
}
