/*
 * Connects the two text values to a model of type T. Update sets the title and loads values from
 * the getter's array without publishing. WriteChanges passes both values to the optional setter.
 */
using System;
using System.Linq;

namespace ElbeBex.Mds
{
    public class TextBoxTwoValuesViewModel<T> : TextBoxTwoValuesViewModel, IUpdatable<T>
    {
        private readonly Func<T, string> _title;
        private readonly Func<T, string[]> _getter;
        private readonly Action<string, string, T> _setter;

        public TextBoxTwoValuesViewModel(Func<T, string> title, Func<T, string[]> getter,
            Action<string, string, T> setter = null)
        {
            _title = title;
            _getter = getter;
            _setter = setter;
        }

        public void Update(T value)
        {
            DisplayName = _title(value);
            IsInternalChange = true;
            var values = _getter(value);

            // A null or empty array clears both values. A single-element array sets only Value1
            // and keeps the old Value2, so ["5"] after ["1", "2"] leaves 5 and 2. Elements past
            // the second are ignored.
            if (values == null || !values.Any())
            {
                Value1 = null;
                Value2 = null;
            }
            else
            {
                Value1 = values[0];

                if (values.Length >= 2)
                {
                    Value2 = values[1];
                }
            }

            IsInternalChange = false;
        }

        public void WriteChanges(T value)
        {
            _setter?.Invoke(Value1, Value2, value);
        }
    }
}
