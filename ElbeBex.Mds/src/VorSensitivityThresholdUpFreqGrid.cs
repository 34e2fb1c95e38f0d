/*
 * Holds mutable frequency-grid settings: a short-grid flag, which is on by default, and a
 * frequency range.
 */
namespace ElbeBex.Mds
{
    public class VorSensitivityThresholdUpFreqGrid
    {
        /// <summary>
        /// Короткая сетка частот
        /// </summary>
        public bool IsShortFreqGrid { get; set; } = true;
        /// <summary>
        /// The range bounds default to 108 and 117.95.
        /// </summary>
        public double FreqFrom { get; set; } = 108;
        public double FreqTo { get; set; } = 117.9500;
    }
}
