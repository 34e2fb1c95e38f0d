/*
 * Holds a settable frequency-grid choice: a full-grid flag, defaulting to true, plus from/to
 * bounds.
 */
namespace ElbeBex.Mds
{
    public class LocSensitivityThresholdUpFreqGrid
    {
        public bool IsFullFreqGrid { get; set; } = true;
        public double FreqFrom { get; set; } = 108.100;
        public double FreqTo { get; set; } = 111.950;
    }
}
