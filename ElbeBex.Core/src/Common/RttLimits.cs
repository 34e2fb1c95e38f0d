/*
 * Holds the Min, Avg and Max thresholds an RttStream uses to classify each value as an error,
 * warning or normal.
 */
namespace ElbeBex.Core.Common
{
    public class RttLimits
    {
        public RttLimits(double min, double avg, double max)
        {
            Min = min;
            Avg = avg;
            Max = max;
        }

        public double Max { get; private set; }
        public double Avg { get; private set; }
        public double Min { get; private set; }
    }
}
