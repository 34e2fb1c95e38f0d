/*
 * Holds the data behind a time-series chart of a measured value: a rolling window of samples plus
 * five two-point horizontal series for the error, warning and average levels. The constructor
 * registers how LiveCharts maps a MeasureModel to X (the tick count of its time) and Y. It seeds
 * the sample window and starts every level series as two NaN points one minute apart. Add appends
 * a sample and trims the window. Each Add, and each change to Min, Avg, Max or WarnPercent, calls
 * UpdateSections, which stretches the level lines across the time span of the samples currently
 * held.
 */
using System;
using LiveCharts;
using LiveCharts.Configurations;

namespace ElbeBex.RcuV2
{
    using System.Linq;

    using Caliburn.Micro;

    public class LimitedValueGraphViewModel : PropertyChangedBase
    {
        #region Fields
        /// <summary>
        /// Add removes one sample from the front whenever a new sample pushes the count above this
        /// limit.
        /// </summary>
        private readonly int _historySampleLimit;
        /// <summary>
        /// Level values start as NaN, so the level lines have no plotted Y until the matching
        /// property is set.
        /// </summary>
        private double _min = double.NaN;
        private double _avg = double.NaN;
        private double _max = double.NaN;
        /// <summary>
        /// Percentage of the gap between a limit and Avg that forms the warning band; it stays 0
        /// until set, which puts each warning line right on its limit.
        /// </summary>
        private int _warnPercent;
        #endregion

        #region Ctors
        public LimitedValueGraphViewModel(int historySampleLimit, MeasureModel[] values)
        {
            _historySampleLimit = historySampleLimit;

            // Registers the MeasureModel mapping globally with LiveCharts' Charting so that X is
            // the tick count of the sample time; the axis formatter, step and unit below work in
            // ticks for that reason.
            Charting.For<MeasureModel>(Mappers.Xy<MeasureModel>()
                                              .X(model => model.DateTime.Ticks)
                                              .Y(model => model.Value));
            
            // Samples passed here are kept as given; the history limit is applied only when Add
            // runs.
            ChartValues = new ChartValues<MeasureModel>(values);

            // Axis labels turn a tick count back into a time; "hh" is the 12-hour clock hour.
            DateTimeFormatter = value => new DateTime((long)value).ToString("hh:mm:ss");
            // Step and unit are both one minute expressed in ticks, matching the X mapping.
            AxisStep = TimeSpan.FromMinutes(1).Ticks;
            AxisUnit = TimeSpan.TicksPerMinute;

            // Each level series holds exactly two points, the start and end of a horizontal line.
            // UpdateSections overwrites both by index, so these lists must keep two entries. NaN
            // values keep the lines empty until the levels are known.
            ErrorMaxValues = new ChartValues<MeasureModel>
                                 {
                                     new MeasureModel(DateTime.Now - TimeSpan.FromMinutes(1), double.NaN),
                                     new MeasureModel(DateTime.Now, double.NaN)
                                 };
            ErrorMinValues = new ChartValues<MeasureModel>
                                 {
                                     new MeasureModel(DateTime.Now - TimeSpan.FromMinutes(1), double.NaN),
                                     new MeasureModel(DateTime.Now, double.NaN)
                                 };

            WarnMaxValues = new ChartValues<MeasureModel>
                                 {
                                     new MeasureModel(DateTime.Now - TimeSpan.FromMinutes(1), double.NaN),
                                     new MeasureModel(DateTime.Now, double.NaN)
                                 };

            WarnMinValues = new ChartValues<MeasureModel>
                                 {
                                     new MeasureModel(DateTime.Now - TimeSpan.FromMinutes(1), double.NaN),
                                     new MeasureModel(DateTime.Now, double.NaN)
                                 };

            AvgValues = new ChartValues<MeasureModel>
                                 {
                                     new MeasureModel(DateTime.Now - TimeSpan.FromMinutes(1), double.NaN),
                                     new MeasureModel(DateTime.Now, double.NaN)
                                 };
        }
        #endregion

        #region Methods
        /// <summary>
        /// Appends a sample, then drops only the oldest one if the count exceeds the limit. A
        /// window that started larger than the limit therefore shrinks by at most one per call.
        /// Example: with a limit of 3 and 3 samples held, Add makes 4, and RemoveAt(0) leaves 3.
        /// </summary>
        public void Add(MeasureModel measure)
        {
            ChartValues.Add(measure);
            if (ChartValues.Count > _historySampleLimit)
            {
                ChartValues.RemoveAt(0);
            }
        
            UpdateSections();
        }
        #endregion

        #region Properties
        public ChartValues<MeasureModel> ChartValues { get; }
        public ChartValues<MeasureModel> ErrorMaxValues { get; }
        public ChartValues<MeasureModel> ErrorMinValues { get; }
        public ChartValues<MeasureModel> AvgValues { get; }
        public ChartValues<MeasureModel> WarnMaxValues { get; }
        public ChartValues<MeasureModel> WarnMinValues { get; }
        
        public Func<double, string> DateTimeFormatter { get; }

        public double AxisStep { get; set; }
        public double AxisUnit { get; set; }
        #endregion

        /// <summary>
        /// Recomputes all five level lines from the current samples and levels. The time span comes
        /// from the earliest and latest sample. Enumerable.Min and Max throw on an empty sequence,
        /// so ChartValues must hold at least one sample whenever this runs, including when it is
        /// called from the property setters.
        /// </summary>
        private void UpdateSections()
        {
            var from = ChartValues.Min(c => c.DateTime);
            var to = ChartValues.Max(c => c.DateTime);

            // The error lines sit at Max and Min across the sample span; replacing points by index
            // keeps the same collection instances the chart is bound to.
            ErrorMinValues[0] = new MeasureModel(from, this.Max);
            ErrorMinValues[1] = new MeasureModel(to, this.Max);
            ErrorMaxValues[0] = new MeasureModel(from, this.Min);
            ErrorMaxValues[1] = new MeasureModel(to, this.Min);

            // Warning levels move inward from each limit toward Avg by WarnPercent of the gap.
            // Example: Min 10, Avg 20, Max 40 and WarnPercent 25 give 10 + 10*25/100 = 12.5 and 40
            // - 20*25/100 = 35. WarnPercent is an int, but multiplying it by the double gap keeps
            // the division in floating point.
            var warnMax = this.Min + (Math.Abs(this.Min - this.Avg) * this.WarnPercent / 100);
            var warnMin = this.Max - (Math.Abs(this.Max - this.Avg) * this.WarnPercent / 100);
            
            WarnMinValues[0] = new MeasureModel(from, warnMax);
            WarnMinValues[1] = new MeasureModel(to, warnMax);
            WarnMaxValues[0] = new MeasureModel(from, warnMin);
            WarnMaxValues[1] = new MeasureModel(to, warnMin);

            AvgValues[0] = new MeasureModel(from, this.Avg);
            AvgValues[1] = new MeasureModel(to, this.Avg);
        }

        public double Min
        {
            get
            {
                return this._min;
            }

            set
            {
                // double.Equals treats NaN as equal to NaN, so setting NaN again is ignored. Any
                // real change raises PropertyChanged and then rebuilds the lines.
                if (value.Equals(this._min)) return;
                this._min = value;
                this.NotifyOfPropertyChange(() => this.Min);
                this.UpdateSections();
            }
        }

        public double Avg
        {
            get
            {
                return this._avg;
            }

            set
            {
                if (value.Equals(this._avg)) return;
                this._avg = value;
                this.NotifyOfPropertyChange(() => this.Avg);
                this.UpdateSections();
            }
        }

        public double Max
        {
            get
            {
                return this._max;
            }

            set
            {
                if (value.Equals(this._max)) return;
                this._max = value;
                this.NotifyOfPropertyChange(() => this.Max);
                this.UpdateSections();
            }
        }

        public int WarnPercent
        {
            get
            {
                return this._warnPercent;
            }

            set
            {
                // An unchanged percentage is ignored; otherwise the warning lines are recomputed.
                if (value == this._warnPercent) return;
                this._warnPercent = value;
                this.NotifyOfPropertyChange(() => this.WarnPercent);
                this.UpdateSections();
            }
        }
    }
}
