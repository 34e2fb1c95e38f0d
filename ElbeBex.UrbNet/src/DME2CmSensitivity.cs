/*
 * Holds an integer warn and alarm threshold pair and copies it to and from the warn and alarm
 * members of an instance's Value.
 */
using Tormeno.Net.Desc;

namespace ElbeBex.UrbNet
{
	public class DME2CmSensitivity : IUrbType, IUrbDeserializable, IUrbSerializable
	{
		public int Warn { get; set; }
		public int Alarm { get; set; }

		public void DeserializeFrom(Instance inst)
		{
			Warn = inst.Value.warn;
			Alarm = inst.Value.alarm;
		}

		public void SerializeTo(Instance inst)
		{
			inst.Value.warn = Warn;
			inst.Value.alarm = Alarm;
		}
	}
}
