/*
 * Backs one editable angle: Value text is validated as a number from 0 to 360, and only text that
 * passes updates the stored angle returned by GetAngleValue and publishes TabelChangedByUserEvent
 * up the event chain.
 */
using System;
using System.Globalization;
using System.Reactive.Linq;
using ElbeBex.View;

namespace ElbeBex.Rdf
{
    public class AngleValueViewModel : SceenWithValidation, IEventable
    {
        private const double MinCalibr = 0;
        private const double MaxCalibr = 360;
        private double _angleValue;
        private readonly Action<string> _setter;
        private readonly Func<string> _getter;
        private string _value;

        public AngleValueViewModel(IEventable parent, double value = 0)
        {
            string err;
            Validate(() => Value, Validators.StrIsDouble(MinCalibr, MaxCalibr));

            Broker = new DefaultEventBroker(() => parent);
            // On ValueUpdatedEvent the text is rebuilt from the stored angle, dropping any edit
            // that failed validation.
            Broker.OnEvent.OfType<ValueUpdatedEvent>().Subscribe(d =>
            {
                _value = _getter.Invoke();
                err = this[nameof(Value)];
                NotifyOfPropertyChange(() => Value);
            });

            // The text is the stored angle rounded to two places with a dot separator, e.g.
            // 12.345678 gives "12.35".
            _getter = () => Math.Round(_angleValue, 2).ToString(CultureInfo.InvariantCulture);

            _setter = strValue =>
            {
                // TryParse leaves _angleValue at 0 if the text cannot be read as a number.
                double.TryParse(strValue, NumberStyles.Any, NumberFormatInfo.InvariantInfo,
                    out _angleValue);
            };
            _angleValue = value;
            _value = _getter.Invoke();
            err = this[nameof(Value)];
            NotifyOfPropertyChange(() => Value);
        }


        public IEventBroker Broker { get; }

        public string Value
        {
            get { return _value; }
            set
            {
                if (value == _value) return;
                _value = value;
                NotifyOfPropertyChange(() => Value);
                var err = this[nameof(Value)];
                // Invalid text stays shown but leaves the stored angle unchanged and publishes
                // nothing.
                if (HasNoErrors)
                {
                    _setter(value);
                    Broker.Publish(new TabelChangedByUserEvent());
                }
            }
        }

        public double GetAngleValue()
        {
            return _angleValue;
        }
    }
}
