/*
 * Settings: a frequency range, 108.0 to 117.95 by default, plus a short-grid flag.
 */
namespace ElbeBex.Mds
{
	public class VorSensitivityThresholdDownFreqGrid
	{
		public bool IsShortFreqGrid { get; set; } = true;
		public double FreqFrom { get; set; } = 108.0;
		public double FreqTo { get; set; } = 117.95;
	}
}
