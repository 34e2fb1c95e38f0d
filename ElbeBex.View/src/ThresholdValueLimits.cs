/*
 * An immutable set of four bounds used to classify a value: minimum and maximum for errors and for
 * warnings.
 */
namespace ElbeBex.View
{
    public class ThresholdValueLimits
    {
        /// <summary>
        /// Warning and error bounds are made equal, so there is no warning band; a call with two
        /// doubles resolves here, not to the optional-parameter overload.
        /// </summary>
        public ThresholdValueLimits(double min, double max)
        {
            ErrorMax = WarningMax = max;
            ErrorMin = WarningMin = min;
        }

        /// <summary>
        /// Omitted bounds default to the double extremes, which leaves that side practically
        /// unreachable.
        /// </summary>
        public ThresholdValueLimits(double errorMin = double.MinValue, double warningMin = double.MinValue,
            double warningMax = double.MaxValue, double errorMax = double.MaxValue)
        {
            ErrorMin = errorMin;
            WarningMin = warningMin;
            WarningMax = warningMax;
            ErrorMax = errorMax;
        }

        public double WarningMin { get; private set; }
        public double WarningMax { get; private set; }
        public double ErrorMax { get; private set; }
        public double ErrorMin { get; private set; }
    }
}
