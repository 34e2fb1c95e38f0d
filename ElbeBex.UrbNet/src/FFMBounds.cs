/*
 * Copies three doubles between an instance's up, mid and down fields and this object's properties,
 * in both directions.
 */
using Tormeno.Net.Desc;

namespace ElbeBex.UrbNet
{
	public class FFMBounds : IUrbType
	{
		public void DeserializeFrom(Instance inst)
		{
			Up = inst.Value.up;
			Mid = inst.Value.mid;
			Dowm = inst.Value.down;
		}

		public double Up { get; set; }

		public double Mid { get; set; }

		public double Dowm { get; set; }

		/// <summary>
		/// Writes back exactly the fields DeserializeFrom reads.
		/// </summary>
		public void SerializeTo(Instance inst)
		{
			inst.Value.up = Up;
			inst.Value.mid = Mid;
			inst.Value.down = Dowm;
		}
	}
}
