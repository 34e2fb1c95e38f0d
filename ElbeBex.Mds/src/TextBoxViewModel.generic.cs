/*
 * Text row bound to a model of type T through delegates: Update refreshes the title and text from
 * the model without firing OnChanged, and WriteChanges hands the current text back to the setter,
 * doing nothing when no setter was given.
 */
using System;

namespace ElbeBex.Mds
{
    public class TextBoxViewModel<T> : TextBoxViewModel, IUpdatable<T>
    {
        private readonly Func<T, string> _title;
        private readonly Func<T, string> _getter;
        private readonly Action<string, T> _setter;

        public TextBoxViewModel(Func<T, string> title, Func<T, string> getter, Action<string,T> setter = null)
        {
            _title = title;
            _getter = getter;
            _setter = setter;
        }


        public void Update(T value)
        {
            DisplayName = _title(value);
            IsInternalChange = true;
            Value = _getter(value);
            IsInternalChange = false;
        }

        public void WriteChanges(T value)
        {
            _setter?.Invoke(Value, value);
        }
    }
}
