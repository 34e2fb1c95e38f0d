/*
 * Mutable settings: a full-grid flag, true by default, and a 108.1 to 111.95 range.
 */
namespace ElbeBex.Mds
{
    public class GpSensitivityThresholdUpFreqGrid
    {
        public bool IsFullFreqGrid { get; set; } = true;
        public double FreqFrom { get; set; } = 108.1;
        public double FreqTo { get; set; } = 111.95;
    }

}
