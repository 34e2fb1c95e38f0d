/*
 * Connects the switch to a model of type T. Update sets DisplayName and IsSwitchedOn from the
 * title and getter delegates without emitting. WriteChanges hands the current state to the
 * optional setter, which does nothing when none was given.
 */
using System;

namespace ElbeBex.Mds
{
    public class SliderViewModel<T> : SliderViewModel, IUpdatable<T>
    {
        private readonly Func<T, string> _title;
        private readonly Func<T, bool> _getter;
        private readonly Action<bool, T> _setter;

        public SliderViewModel(Func<T, string> title, Func<T, bool> getter, Action<bool, T> setter = null)
        {
            _title = title;
            _getter = getter;
            _setter = setter;
        }

        public void Update(T value)
        {
            DisplayName = _title(value);
            IsInternalChanged = true;
            IsSwitchedOn = _getter(value);
            IsInternalChanged = false;
        }

        public void WriteChanges(T value)
        {
            _setter?.Invoke(IsSwitchedOn, value);
        }
    }
}
