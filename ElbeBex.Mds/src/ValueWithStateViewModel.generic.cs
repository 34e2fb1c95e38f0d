/*
 * Value-with-state row bound to a model of type T: Update reads the title, state and text and
 * applies them through Set(string, bool); WriteChanges does nothing, so this row never writes
 * back.
 */
using System;

namespace ElbeBex.Mds
{
    /// <summary>
    /// Модель вьюхи конфигурации с изменяемым значением состояния
    /// </summary>
    public class ValueWithStateViewModel<T> : ValueWithStateViewModel, IUpdatable<T>
    {
        private readonly Func<T, string> _title;
        private readonly Func<T, bool> _state;
        private readonly Func<T, string> _value;

        public ValueWithStateViewModel(Func<T, string> title, Func<T, bool> state, Func<T, string> value = null)
        {
            _title = title;
            _state = state;
            // Without a value delegate, the text follows the state, giving the same words as
            // Set(bool).
            _value = value ?? (a => (_state(a)? "Включено" : "Отключено"));
        }

        public void Update(T value)
        {
            DisplayName = _title(value);
            Set(_value(value),_state(value));
        }

        public void WriteChanges(T value)
        {
            
        }
    }
}
