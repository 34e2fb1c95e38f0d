/*
 * Toggle button bound to a model of type T through delegates: Update sets the caption and pressed
 * state from the model without raising OnClick, and WriteChanges passes IsPressed to the setter,
 * doing nothing when none was given.
 */
using System;

namespace ElbeBex.Mds
{
    /// <summary>
    /// вьюха с двухпозиционной кнопкой
    /// </summary>
    public class ToggleButtonViewModel<T> : ToggleButtonViewModel, IUpdatable<T>
    {
        private readonly Func<T, string> _title;
        private readonly Func<T, bool> _getter;
        private readonly Action<bool, T> _setter;

        public ToggleButtonViewModel(Func<T, string> title, Func<T, bool> getter, Action<bool, T> setter = null)
        {
            _title = title;
            _getter = getter;
            _setter = setter;
        }


        public void Update(T value)
        {
            DisplayName = _title(value);
            IsPressed = _getter(value);
        }

        public void WriteChanges(T value)
        {
            _setter?.Invoke(IsPressed, value);
        }
    }
}
