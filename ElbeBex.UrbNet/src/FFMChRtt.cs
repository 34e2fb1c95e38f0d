/*
 * Reads five channel measurements from an instance into properties that only this type can set. It
 * never serializes them back.
 */
using Tormeno.Net.Desc;

namespace ElbeBex.UrbNet
{
	public class FFMChRtt : IUrbDeserializable
	{
		public double Channel0Mag { get; private set; }

		public double DDM { get; private set; }

		public double SDM { get; private set; }

		public int DeltaFreq { get; private set; }

		public int RealFreq { get; private set; }

		public void DeserializeFrom(Instance inst)
		{
			// The source field is mag_db_0.
			Channel0Mag = inst.Value.mag_db_0;
			DDM = inst.Value.ddm;
			SDM = inst.Value.sdm;
			DeltaFreq = inst.Value.deltaFreq;
			RealFreq = inst.Value.realFreq;
		}
	}
}
