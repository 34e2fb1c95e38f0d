// Stand-in for LiveCharts.Defaults.DateTimePoint: a chart point of a time and a value.
using System;

namespace LiveCharts.Defaults
{
    public class DateTimePoint
    {
        public DateTimePoint()
        {
        }

        public DateTimePoint(DateTime dateTime, double value)
        {
            DateTime = dateTime;
            Value = value;
        }

        public DateTime DateTime { get; set; }

        public double Value { get; set; }
    }
}
