/*
 * Shows a nullable number as formatted text and takes such numbers from a stream as an IObserver.
 * OnNext keeps the raw value in LastValue for subclasses and sets TextValue using ValueFormat,
 * showing "?" for null.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using Caliburn.Micro;

namespace ElbeBex.View
{
    public class SimpleDigitViewModel : Screen, IObserver<double?>
    {
        private string _textValue;
        protected double? LastValue;

        public object Tag { get; set; }

        /// <summary>
        /// Starts in the unknown state; because OnNext is virtual, an override runs here before the
        /// subclass constructor body.
        /// </summary>
        public SimpleDigitViewModel(string valueFormat)
        {
            ValueFormat = valueFormat;
            SetValueUnknown();
        }

        private string _description;

        public string Description
        {
            get { return _description; }
            set
            {
                if (value == _description) return;
                _description = value;
                NotifyOfPropertyChange(() => Description);
            }
        }

        public string ValueFormat { get; set; }

        public string TextValue
        {
            get { return _textValue; }
            set
            {
                if (value == _textValue) return;
                _textValue = value;
                NotifyOfPropertyChange(() => TextValue);
            }
        }

        public virtual void OnNext(double? value)
        {
            LastValue = value;
            // With ValueFormat "{0:N2}", a value of 7.5 becomes 7.50.
            TextValue = value != null ? string.Format(ValueFormat, value.Value) : "?";
        }

        public void SetValueUnknown()
        {
            OnNext(null);
        }


        /// <summary>
        /// Errors and completion of the source are ignored, so the last text stays on screen.
        /// </summary>
        public void OnError(System.Exception error)
        {
        }

        public void OnCompleted()
        {
        }
    }
}
