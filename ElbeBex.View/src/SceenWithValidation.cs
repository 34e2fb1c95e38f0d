/*
 * Adds per-property validation to a Caliburn Screen through IDataErrorInfo. Subclasses register
 * validators with Validate. When the binding engine asks the indexer about a property, that
 * property's validators run and the first error text is returned. The indexer also records a
 * per-property error flag and recomputes HasErrors from all the flags. This updates HasNoErrors
 * and, on a real change, pushes the new value to OnHasErrorsChanged subscribers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Subjects;
using Caliburn.Micro;

namespace ElbeBex.View
{
    /// <summary>
    /// Класс Screen с поддержкой валидации
    /// свойств
    /// </summary>
    public class SceenWithValidation : Screen, IDataErrorInfo
    {
        private readonly Dictionary<string, List<Func<string>>> _validators
            = new Dictionary<string, List<Func<string>>>();

        private readonly Dictionary<string, bool> _propErrors = new Dictionary<string, bool>();
        private readonly Subject<bool> _hasErrorChanged = new Subject<bool>();

        // ReSharper disable once RedundantDefaultMemberInitializer
        private bool _hasErrors = false;
        private bool _hasNoErrors;

        /// <summary>
        /// Добавить процедуру валидации свойства
        /// </summary>
        protected void Validate<TProperty>(Expression<Func<TProperty>> property, IValidator validator)
        {
            // Validators are keyed by member name, so the expression must be a simple property
            // access such as () => Name; the getter is compiled once here, not on each check.
            var name = property.GetMemberInfo().Name;
            var getter = property.Compile();
            if (!_validators.ContainsKey(name))
            {
                _validators.Add(name, new List<Func<string>>(4));
            }

            // IsValid returns null for a valid value and message text otherwise; the closure reads
            // the property's current value each time it runs.
            _validators[name].Add(() => validator.IsValid(getter()));
        }

        public IObservable<bool> OnHasErrorsChanged
        {
            get { return _hasErrorChanged; }
        }

        public bool HasErrors
        {
            get { return _hasErrors; }
            private set
            {
                // The subject emits only when the flag flips, but PropertyChanged is raised on
                // every assignment.
                bool isNew = _hasErrors != value;
                _hasErrors = value;
                HasNoErrors = !value;
                if (isNew)
                {
                    _hasErrorChanged.OnNext(value);
                }

                NotifyOfPropertyChange(() => HasErrors);
            }
        }

        public bool HasNoErrors
        {
            get { return _hasNoErrors; }
            private set
            {
                _hasNoErrors = value;
                NotifyOfPropertyChange(() => HasNoErrors);
            }
        }

        // Indexer that will return error messages for each property
        public string this[string columnName]
        {
            get
            {
                string errorMessage;
                // Select is lazy, so validators after the first failing one are not run.
                if (_validators.ContainsKey(columnName))
                {
                    errorMessage =
                        _validators[columnName]
                            .Select(func => func.Invoke())
                            .FirstOrDefault(err => err != null);
                }
                else
                {
                    errorMessage = null;
                }

                if (errorMessage != null)
                {
                    _propErrors[columnName] = true;
                    HasErrors = true;
                    return errorMessage;
                }

                // A property counts towards HasErrors only after the binding has asked about it.
                // Example: Name fails and Age passes, giving Name=true, Age=false, so HasErrors
                // stays true. Once Name passes too, every flag is false, HasErrors becomes false
                // and subscribers receive false.
                _propErrors[columnName] = false;
                HasErrors = _propErrors.Values.Any(a => a);
                return errorMessage;
            }
        }

        public string Error { get; private set; }
    }
}
