/*
 * Shows a text value together with a separate ValueOverflowState for the view, and takes text from
 * a stream as an IObserver. Text and state change independently. OnNext sets only the text, and
 * SetValueNormal, SetValueWarning and SetValueError set only the state. SetValueUnknown resets
 * both, putting the dash placeholder in the text.
 */
using System;
using System.Linq.Expressions;
using Caliburn.Micro;

namespace ElbeBex.View
{
    public class StringStateViewModel : Screen, IObserver<string>
    {
        private string _textValue;
        private const string UnknownText = "-----------";

        public StringStateViewModel()
        {
            // Starts with the placeholder text; ValueState keeps its default enum value until one
            // of the Set methods is called.
            OnNext(UnknownText);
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

        private ValueOverflowState _valueState;

        public ValueOverflowState ValueState
        {
            get { return _valueState; }
            set
            {
                // Equals compares the enum values, so only a real change raises the notification.
                if (Equals(value, _valueState)) return;
                _valueState = value;
                NotifyOfPropertyChange(() => ValueState);
            }
        }


        public void OnNext(string value)
        {
            // A null string shows the placeholder rather than empty text.
            TextValue = value ?? UnknownText;
        }

        public void SetValueNormal()
        {
            ValueState = ValueOverflowState.Normal;
        }

        public void SetValueUnknown()
        {
            ValueState = ValueOverflowState.Unknown;
            TextValue = UnknownText;
        }

        public void SetValueWarning()
        {
            ValueState = ValueOverflowState.MaxWarning;
        }

        public void SetValueError()
        {
            ValueState = ValueOverflowState.MaxError;
        }


        /// <summary>
        /// Errors and completion are ignored, leaving the last text and state in place.
        /// </summary>
        public void OnError(System.Exception error)
        {
        }

        public void OnCompleted()
        {
        }
    }
}
