/*
 * Signal helpers for sampled data: an in-place moving-average smoother and a frequency estimate
 * from zero crossings. GetFrequence accepts a crossing only after the new sign has held long
 * enough. It then takes each span of two crossings as one period and averages the resulting
 * frequencies.
 */
using System.Collections.Generic;
using System.Linq;
using ElbeBex.Mds.Drivers;

namespace ElbeBex.Mds
{
    public static class MathHelper
    {
        /// <summary>
        /// Orders by Value only; a null other sorts before any instance.
        /// </summary>
        private class PeakValue : System.IComparable<PeakValue>
        {
            public PeakValue(double value, int index)
            {
                Value = value;
                Index = index;
            }

            public double Value { get; }

            public double Index { get; }

            public int CompareTo(PeakValue other)
            {
                if (ReferenceEquals(this, other)) return 0;
                if (ReferenceEquals(null, other)) return 1;
                return Value.CompareTo(other.Value);
            }
        }

        /// <summary>
        /// Each of att passes fills tmp from the current data before copying it back, so every
        /// element in a pass is averaged from the previous pass's values. For i &gt;= step, the
        /// window is elements i-step to i+step-1; nearer the start, it is 0 to i+step-1. With step
        /// 10, i=3 averages elements 0..12 and i=15 averages 5..24. Near the end, Take stops at the
        /// list length. If att &lt;= 0 or the list is empty, nothing changes.
        /// </summary>
        public static void Averaging(IList<double> data, int att = 1, int step = 10)
        {
            var tmp = new double[data.Count];
            for (var j = 0; j < att; j++)
            {
                for (var i = 0; i < data.Count; i++)
                {
                    tmp[i] = data.Skip(i - step < 0 ? 0 : i - step)
                        .Take(i - step < 0 ? i + step : 2 * step)
                        .Average();

                }

                for (var i = 0; i < data.Count; i++)
                {
                    data[i] = tmp[i];
                }
            }
        }

        /// <summary>
        /// Needs at least one sample, because WaveFormData[0] sets the starting sign. Fewer than
        /// three confirmed crossings return 0.
        /// </summary>
        public static double GetFrequence(DeviceWaveFormDataArgs data)
        {
            var ind = new List<int>();
            // A sample of exactly 0 is on neither side: it does not start a run and it resets a
            // run already started.
            var up = data.WaveFormData[0] > 0;
            var hasBase = false;
            var baseIndex = 0;
            for (var i = 0; i < data.WaveFormData.Length; i++)
            {
                if (up)
                {
                    if (data.WaveFormData[i] < 0)
                    {
                        if (!hasBase)
                        {
                            hasBase = true;
                            baseIndex = i;
                        }

                        // A crossing is confirmed when i exceeds baseIndex by more than 10. That
                        // needs 12 consecutive opposite-sign samples (baseIndex..baseIndex+11),
                        // and baseIndex, the start of the run, is recorded.
                        if (i - baseIndex > 10)
                        {
                            ind.Add(baseIndex);
                            up = false;
                            hasBase = false;
                        }
                    }
                    else
                    {
                        hasBase = false;
                    }
                }
                else
                {
                    if (data.WaveFormData[i] > 0)
                    {
                        if (!hasBase)
                        {
                            hasBase = true;
                            baseIndex = i;
                        }

                        if (i - baseIndex > 10)
                        {
                            ind.Add(baseIndex);
                            up = true;
                            hasBase = false;
                        }
                    }
                    else
                    {
                        hasBase = false;
                    }
                }
            }

            var freq = new List<double>();
            // ind[i+2] - ind[i] covers two crossings, which is one full period. Crossings at 0, 50
            // and 100 with XIncr 0.001 and XUnit "s" give 1 / (100 * 0.001) = 10. For "ms", k =
            // 1000 converts the result to per-second.
            for (var i = 0; i < ind.Count - 2; i++)
            {
                var k = 1;
                if (data.XUnit.Equals("ms", System.StringComparison.OrdinalIgnoreCase))
                {
                    k = 1000;
                }
                freq.Add(k / ((ind[i + 2] - ind[i]) * data.XIncr));
            }
            return freq.Any() ? freq.Average() : 0d;
        }
    }
}
