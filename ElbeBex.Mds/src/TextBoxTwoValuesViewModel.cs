/*
 * Holds two text values for one key-value row, plus enabled and read-only flags. Whenever either
 * value changes through user input, both are published together as a new two-element array of
 * Value1 then Value2, so subscribers always get the pair in the same order. IsInternalChange lets
 * derived code set the values from a model without publishing anything. Closing the screen
 * disposes the subject.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reactive.Subjects;

namespace ElbeBex.Mds
{
    public class TextBoxTwoValuesViewModel : KeyValueScreenBaseViewModel, ICanDisable, ICanReadOnly
    {

        private readonly Subject<IEnumerable<string>> _onChanged = new Subject<IEnumerable<string>>();

        private bool _isEnabled = true;

        private string _value1;
        private string _value2;
        private bool _isReadOnly;
        /// <summary>
        /// Derived classes set this around loading values; while it is true, changes to either
        /// value are not sent to OnChanged.
        /// </summary>
        protected bool IsInternalChange = false;

        public virtual string Value1
        {
            get => _value1;
            set
            {
                // String == compares contents, so assigning an equal string is ignored, and null
                // equals only null.
                if (value == _value1)
                {
                    return;
                }

                _value1 = value;
                NotifyOfPropertyChange(() => Value1);

                if (IsInternalChange)
                {
                    return;
                }

                // For example, with Value2 set to "b", changing Value1 from "a" to "c" pushes
                // ["c", "b"].
                _onChanged.OnNext(new[] { _value1, _value2 });
            }
        }

        public virtual string Value2
        {
            get => _value2;
            set
            {
                if (value == _value2)
                {
                    return;
                }

                _value2 = value;
                NotifyOfPropertyChange(() => Value2);

                if (IsInternalChange)
                {
                    return;
                }

                _onChanged.OnNext(new[] { _value1, _value2 });
            }
        }

        public IObservable<IEnumerable<string>> OnChanged => _onChanged;

        protected override void OnDeactivate(bool close)
        {
            base.OnDeactivate(close);

            if (close)
            {
                _onChanged.Dispose();
            }
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                if (value == _isEnabled)
                {
                    return;
                }

                _isEnabled = value;
                NotifyOfPropertyChange(() => IsEnabled);
            }
        }

        public bool IsReadOnly
        {
            get => _isReadOnly;
            set
            {
                if (value == _isReadOnly)
                {
                    return;
                }

                _isReadOnly = value;
                NotifyOfPropertyChange(() => IsReadOnly);
            }
        }
    }
}
