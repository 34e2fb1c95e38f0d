/*
 * Two generic text screens bound to a model of type T. TextBlockViewModel recomputes its caption
 * and value from the model on each Update and writes nothing back. TextBoxWithUpDownViewModel adds
 * up and down presses to the text field. It only publishes those presses through subjects, so
 * subscribers carry out the step.
 */
using System;
using System.Reactive;
using System.Reactive.Subjects;
using ElbeBex.View;

namespace ElbeBex.Mds
{
    /// <summary>
    /// A read-only caption and value, taken from a model of type T on each update.
    /// </summary>
    public class TextBlockViewModel<T> : ScreenWithEvents, IUpdatable<T>
    {
        private readonly Func<T, string> _title;
        private readonly Func<T, string> _getter;
        private string _value;

        public TextBlockViewModel(Func<T, string> title, Func<T, string> getter)
        {
            _title = title;
            _getter = getter;
        }

        public string Value
        {
            get { return _value; }
            set
            {
                if (value == _value) return;
                _value = value;
                NotifyOfPropertyChange(() => Value);
            }
        }

        /// <summary>
        /// The caption is set before Value. Value raises PropertyChanged only when the string
        /// differs, so repeated updates with the same text send no notification.
        /// </summary>
        public void Update(T value)
        {
            DisplayName = _title(value);
            Value = _getter(value);
        }

        public void WriteChanges(T value)
        {
        }
    }

    /// <summary>
    /// A text field with step buttons beside it; the buttons are reported through OnUpClick and
    /// OnDownClick.
    /// </summary>
    public class TextBoxWithUpDownViewModel<T> : TextBoxViewModel<T>
    {
        private readonly Subject<Unit> _onUpClick = new Subject<Unit>();
        private readonly Subject<Unit> _onDownClick = new Subject<Unit>();

        public TextBoxWithUpDownViewModel(Func<T, string> title, Func<T, string> getter, Action<string, T> setter = null)
            : base(title, getter, setter)
        {
        }

        public IObservable<Unit> OnUpClick => _onUpClick;

        public IObservable<Unit> OnDownClick => _onDownClick;

        /// <summary>
        /// Each press emits one Unit. A Subject keeps no history, so anyone who subscribes after a
        /// press never sees that press.
        /// </summary>
        public void UpClick()
        {
            _onUpClick.OnNext(Unit.Default);
        }

        public void DownClick()
        {
            _onDownClick.OnNext(Unit.Default);
        }
    }
}
