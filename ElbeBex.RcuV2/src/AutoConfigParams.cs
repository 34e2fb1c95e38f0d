/*
 * Carries the inputs for one automatic limit setup: offsets around the sampled average, warning
 * level, sampling time, rounding and control flag.
 */
using System;

namespace ElbeBex.RcuV2
{
    public class AutoConfigParams
    {
        public double DeltaMin { get; set; }
        public double DeltaMax { get; set; }
        public int WarnPercent { get; set; }
        public TimeSpan AccumulateTime { get; set; }
        public int RoundingDecimals { get; set; }
        public bool Controled { get; set; }
    }
}
