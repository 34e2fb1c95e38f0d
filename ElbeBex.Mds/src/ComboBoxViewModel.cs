/*
 * Conducts a list of ComboBoxItemViewModel entries and tracks which one is selected, along with
 * enabled, read-only and visible flags for the view. A selection change always raises property
 * change. It reaches OnSelected subscribers only when IsInternalChange is false, so derived code
 * can set the selection from data without it being reported as a user choice. Closing the screen
 * disposes the selection subject.
 */
using System;
using System.Linq.Expressions;
using System.Reactive.Subjects;

namespace ElbeBex.Mds
{
    public class ComboBoxViewModel : KeyValueConductorBaseViewModel<ComboBoxItemViewModel>, ICanDisable, ICanReadOnly, IDisposable
    {
        private readonly Subject<ComboBoxItemViewModel> _onSelected = new Subject<ComboBoxItemViewModel>();
        private bool _isEnabled = true;
        private ComboBoxItemViewModel _selectedItem;
        /// <summary>
        /// Derived classes set this around programmatic selection; while it is true, SelectedItem
        /// changes are not pushed to OnSelected.
        /// </summary>
        protected bool IsInternalChange = false;
        private bool _isReadOnly;
        private bool _isVisible = true;

        public virtual ComboBoxItemViewModel SelectedItem
        {
            get => _selectedItem;
            set
            {
                // Object.Equals handles null on either side, so clearing an already empty
                // selection is a no-op.
                if (Equals(value, _selectedItem))
                {
                    return;
                }

                _selectedItem = value;
                NotifyOfPropertyChange(() => SelectedItem);

                if (IsInternalChange)
                {
                    return;
                }

                _onSelected.OnNext(_selectedItem);
            }
        }

        public IObservable<ComboBoxItemViewModel> OnSelected => _onSelected;

        protected override void OnDeactivate(bool close)
        {
            base.OnDeactivate(close);

            if (close)
            {
                Dispose();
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

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (value == _isVisible)
                {
                    return;
                }

                _isVisible = value;
                NotifyOfPropertyChange(() => IsVisible);
            }
        }

        public virtual void Dispose()
        {
            // Called from OnDeactivate when the screen closes, and public so IDisposable callers
            // can also release the subject.
            _onSelected?.Dispose();
        }
    }
}
