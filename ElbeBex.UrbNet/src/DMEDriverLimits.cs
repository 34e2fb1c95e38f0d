/*
 * Groups minimum and maximum bounds for DME driver measurements, each set to a default range that
 * callers can replace.
 */
namespace ElbeBex.UrbNet
{
	/// <summary>
	/// The bounds are not checked against each other.
	/// </summary>
	public class DMEDriverLimitsMinMax
	{
		public double Min { get; set; }
		public double Max { get; set; }
	}
	public class DMEDriverLimits
	{
		/// <summary>
		/// Each property gets its own new object for every DMEDriverLimits, so changing one limits
		/// object leaves the others at their defaults.
		/// </summary>
		public DMEDriverLimitsMinMax TransmitterPowerPum { get; set; } = new DMEDriverLimitsMinMax { Min = 100, Max = 300 };
		public DMEDriverLimitsMinMax TransmitterPowerDirect { get; set; } = new DMEDriverLimitsMinMax { Min = 50, Max = 250 };
		/// <summary>
		/// Only this range spans zero, from -20 to 20; all the others are positive.
		/// </summary>
		public DMEDriverLimitsMinMax TransmitterDeltaPower { get; set; } = new DMEDriverLimitsMinMax { Min = -20, Max = 20 };
		public DMEDriverLimitsMinMax TransmitterVswr { get; set; } = new DMEDriverLimitsMinMax { Min = 1, Max = 2 };
		public DMEDriverLimitsMinMax ImpulsWidth { get; set; } = new DMEDriverLimitsMinMax { Min = 2.5, Max = 4 };
		public DMEDriverLimitsMinMax ImpulsRising { get; set; } = new DMEDriverLimitsMinMax { Min = 1.5, Max = 3 };
		public DMEDriverLimitsMinMax ImpulsFalling { get; set; } = new DMEDriverLimitsMinMax { Min = 1.5, Max = 3 };
		public DMEDriverLimitsMinMax ImpulsReply { get; set; } = new DMEDriverLimitsMinMax { Min = 11, Max = 13 };

		/// <summary>
		/// All three delay ranges share one window, 47.5 to 48.5.
		/// </summary>
		public DMEDriverLimitsMinMax ImpulsDelay6 { get; set; } = new DMEDriverLimitsMinMax { Min = 47.5, Max = 48.5 };
		public DMEDriverLimitsMinMax ImpulsDelay4 { get; set; } = new DMEDriverLimitsMinMax { Min = 47.5, Max = 48.5 };
		public DMEDriverLimitsMinMax ImpulsDelay2 { get; set; } = new DMEDriverLimitsMinMax { Min = 47.5, Max = 48.5 };
	}
}
