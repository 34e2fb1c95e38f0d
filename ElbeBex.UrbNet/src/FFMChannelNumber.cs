/*
 * Converts a two-value channel enum to and from the strings ecnCh1 and ecnCh2 stored as an
 * instance's value.
 */
using System;
using Tormeno.Net.Desc;

namespace ElbeBex.UrbNet
{
	public class FFMChannelNumber : IUrbType
	{
		public FFMChannelNumberEnum Value { get; set; }

		public void SerializeTo(Instance inst)
		{
			switch (Value)
			{
				case FFMChannelNumberEnum.Channel1:
					inst.Value = "ecnCh1";
					break;
				case FFMChannelNumberEnum.Channel2:
					inst.Value = "ecnCh2";
					break;
				default:
					// Any enum value other than the two channels throws, and nothing is written.
					throw new ArgumentOutOfRangeException();
			}
		}

		public void DeserializeFrom(Instance inst)
		{
			// Only ecnCh1 is tested, so every other string, even an unknown one, becomes Channel2.
			Value = (string)inst.Value == "ecnCh1"
				? FFMChannelNumberEnum.Channel1
				: FFMChannelNumberEnum.Channel2;
		}
	}
}
