/*
 * Turns three supply status strings from a deserialized instance into flags.
 */
using Tormeno.Net.Desc;

namespace ElbeBex.UrbNet
{
	public class DME2PowerSupply :IUrbDeserializable
	{
		public bool IsSupply15VNormal { get; private set; }
		public bool IsSupplyPum50VNormal { get; private set; }
		public bool IsSupplyUm50VNormal { get; private set; }

		public void DeserializeFrom(Instance inst)
		{
			// The match is case-sensitive and exact: only "OK" gives true, and a null value gives
			// false.
			IsSupply15VNormal = (string)inst.Value.supply15V == "OK";
			IsSupplyPum50VNormal = (string)inst.Value.supplyPum50V == "OK";
			IsSupplyUm50VNormal = (string)inst.Value.supplyUm50V == "OK";
		}
	}
}
