/*
 * Backs the editable frequency of a calibration table in the same way as the angle field: Value
 * text is validated as a whole number from 100000000 to 450000000, and only text that passes
 * updates the stored number and publishes TabelChangedByUserEvent. The default is 127000000.
 */
using System;
using System.Globalization;
using System.Reactive.Linq;
using ElbeBex.View;

namespace ElbeBex.Rdf
{
    public class FrequencyViewModel : SceenWithValidation, IEventable
    {
        private const long FreqMin = 100000000;
        private const long FreqMax = 450000000;
        private const long FreqDefault = 127000000;
        private readonly Func<string> _getter;
        private readonly Action<string> _setter;
        private long _freqLongValue;
        private string _value;

        public FrequencyViewModel(IEventable parent, long frequency = FreqDefault)
        {
            Validate(() => Value, Validators.StrIsLong(FreqMin, FreqMax, false));
            Broker = new DefaultEventBroker(() => parent);
            // On ValueUpdatedEvent the text is rebuilt from the stored number, dropping any edit
            // that failed validation.
            Broker.OnEvent.OfType<ValueUpdatedEvent>().Subscribe(d =>
            {
                _value = _getter.Invoke();
                var e = this[nameof(Value)];
                NotifyOfPropertyChange(() => Value);
            });

            _getter = () => _freqLongValue.ToString();

            // long.Parse throws on text it cannot read; it is only called once HasNoErrors holds.
            _setter = d => _freqLongValue =
                long.Parse(d, NumberStyles.Any, new NumberFormatInfo());
            _freqLongValue = frequency;
            _value = _getter.Invoke();
            var err = this[nameof(Value)];
            NotifyOfPropertyChange(() => Value);
        }

        public long GetFrequency()
        {
            return _freqLongValue;
        }

        public string Value
        {
            get { return _value; }
            set
            {
                if (value == _value) return;
                _value = value;
                NotifyOfPropertyChange(() => Value);
                var err = this[nameof(Value)];
                // Invalid text stays on screen while GetFrequency keeps returning the last
                // accepted number.
                if (HasNoErrors)
                {
                    _setter(value);
                    Broker.Publish(new TabelChangedByUserEvent());
                }
            }
        }

        public IEventBroker Broker { get; }
    }
}
