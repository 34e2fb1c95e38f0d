/*
 * A single monitored numeric signal with display metadata that publishes three Rx streams: values,
 * limit changes and an overflow state. UpdateValue records and emits the value and, when limits
 * are set, classifies it against them and emits the resulting state; without limits the state
 * stays at its last value, initially Unknown. UpdateLimits only stores and emits the new limits,
 * so the state is not reclassified until the next value arrives. Dispose disposes all three
 * subjects.
 */
namespace ElbeBex.Core.Common
{
    using System;
    using System.Reactive.Subjects;

    public class RttStream : IRttStream, IDisposable
    {
        private readonly Subject<double> _valueStraem = new Subject<double>();
        private readonly Subject<RttLimits> _limitsStream = new Subject<RttLimits>();
        private readonly Subject<RttStreamOverflowState> _stateStream = new Subject<RttStreamOverflowState>();
        private readonly object _sync = new object();

        public RttStream(double absoluteMin, double absoluteMax, string description, string title, string id, string limitFormatString, string valueFormatString, RttLimits limits = null, double overflowPercent = 0.2)
        {
            ValueFormatString = valueFormatString;
            LimitFormatString = limitFormatString;
            ID = id;
            Title = title;
            Description = description;
            AbsoluteMax = absoluteMax;
            AbsoluteMin = absoluteMin;
            LastState = RttStreamOverflowState.Unknown;
            LastLimits = limits;
            OverflowPercent = overflowPercent;
        }

        public string ValueFormatString { get; private set; }

        public string LimitFormatString { get; private set; }

        public string ID { get; private set; }

        public string Title { get; private set; }

        public string Description { get; private set; }

        public double AbsoluteMax { get; private set; }

        public double AbsoluteMin { get; private set; }

        public RttLimits LastLimits { get; private set; }

        /// <summary>
        /// Publicly settable and read again on each classification, so a change applies from the
        /// next value.
        /// </summary>
        public double OverflowPercent { get; set; }

        public double LastValue { get; private set; }

        public RttStreamOverflowState LastState { get; private set; }

        public IObservable<RttLimits> LimitsStream
        {
            get { return _limitsStream; }
        }

        public IObservable<double> ValueStraem
        {
            get { return _valueStraem; }
        }

        public IObservable<RttStreamOverflowState> StateStream
        {
            get { return _stateStream; }
        }

        public void UpdateLimits(RttLimits limits)
        {
            LastLimits = limits;
            _limitsStream.OnNext(limits);
        }

        public void UpdateValue(double newValue)
        {
            LastValue = newValue;
            _valueStraem.OnNext(newValue);

            if (LastLimits != null)
            {
                UpdateState(LastValue, LastLimits, OverflowPercent);
            }
        }

        private void UpdateState(double value, RttLimits limit, double overflowPercent)
        {
            // Error checks run first, so a value beyond a bound is never reported as a warning.
            if(value > limit.Max)
            {
                UpdateState(RttStreamOverflowState.MaxError);
                return;
            }

            if (value < limit.Min)
            {
                UpdateState(RttStreamOverflowState.MinError);
                return;
            }

            // The low warning band starts at Min and reaches toward Avg by overflowPercent of
            // their distance; with Min 0, Avg 50 and 0.2 it ends at 10, so a value of 5 is
            // MinWarning.
            var maxOverflow = Math.Abs(limit.Avg - limit.Min) * overflowPercent + limit.Min;
            // Strict comparisons mean a value exactly equal to Min or Max fails both its error
            // check and its own warning check.
            if(value > limit.Min && value < maxOverflow)
            {
                UpdateState(RttStreamOverflowState.MinWarning);
                return;
            }

            // Mirrored band below Max: with Avg 50, Max 100 and 0.2 it starts at 90, so 95 is
            // MaxWarning.
            var minOverflow = limit.Max - Math.Abs(limit.Avg - limit.Max) * overflowPercent;
            if (value < limit.Max && value > minOverflow)
            {
                UpdateState(RttStreamOverflowState.MaxWarning);
                return;
            }

            UpdateState(RttStreamOverflowState.Normal);
        }

        public void SetUnknownState()
        {
            UpdateState(RttStreamOverflowState.Unknown);
        }

        private void UpdateState(RttStreamOverflowState state)
        {
            LastState = state;
            _stateStream.OnNext(state);
        }

        public void Dispose()
        {
            _limitsStream.Dispose();
            _valueStraem.Dispose();
            _stateStream.Dispose();
        }
    }
}
