/*
 * Maps the eight string codes an instance can carry to commissioning-state enum values. The type
 * only reads these codes and offers no mapping back to strings.
 */
using System;
using Tormeno.Net.Desc;

namespace ElbeBex.UrbNet
{
	public class FFMCommissioningState : IUrbDeserializable
	{
		public FFMCommissioningStateEnum Value { get; private set; }

		public void DeserializeFrom(Instance inst)
		{
			// Matching is exact and case-sensitive, and the cast expects the value to be a string.
			switch ((string)inst.Value)
			{
				case "essSearch":
					Value = FFMCommissioningStateEnum.Search;
					break;
				case "essCapture":
					Value = FFMCommissioningStateEnum.Capture;
					break;
				case "essAbsence":
					Value = FFMCommissioningStateEnum.Absence;
					break;
				case "essLowSignal":
					Value = FFMCommissioningStateEnum.LowSignal;
					break;
				case "essCalibr":
					Value = FFMCommissioningStateEnum.Calibr;
					break;
				case "essCalibrFail":
					Value = FFMCommissioningStateEnum.CalibrFail;
					break;
				case "essUnknown":
					Value = FFMCommissioningStateEnum.Unknown;
					break;
				case "essFinish":
					Value = FFMCommissioningStateEnum.Finish;
					break;
				default:
					// Unlike the channel-number parsing, an unrecognized code throws instead of
					// falling back, and Value keeps its previous state.
					throw new ArgumentOutOfRangeException("inst");
			}
		}
	}
}
