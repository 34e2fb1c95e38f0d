/*
 * Editable text row built on the key-value screen base. Value changes are pushed to OnChanged
 * subscribers unless they come from an internal update, and Enter in the text box moves focus out
 * and back. IsEnabled and IsReadOnly are plain notifying flags for the view, and closing the
 * screen disposes the change stream.
 */
using System;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Input;

namespace ElbeBex.Mds
{
    /// <summary>
    /// Модель вьюхи с текстовым полем
    /// </summary>
    public class TextBoxViewModel : KeyValueScreenBaseViewModel, ICanDisable, ICanReadOnly, IDisposable
    {
        private readonly Subject<string> _onChanged = new Subject<string>();
        private string _value;
        private bool _isEnabled = true;
        private bool _isReadOnly;

        public string Value
        {
            get { return _value; }
            set
            {
                if (value == _value) return;
                _value = value;
                NotifyOfPropertyChange(() => Value);
                // Writes made while IsInternalChange is set, such as the generic Update refreshing
                // from the model, change the text without being reported as user edits.
                if (!IsInternalChange) _onChanged.OnNext(_value);
            }
        }

        public IObservable<string> OnChanged
        {
            get { return _onChanged; }
        }

        /// <summary>
        /// Set by derived classes around programmatic writes to Value.
        /// </summary>
        protected bool IsInternalChange;

        protected override void OnDeactivate(bool close)
        {
            base.OnDeactivate(close);
            if (close) Dispose();
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                if (value == _isEnabled) return;
                _isEnabled = value;
                NotifyOfPropertyChange(() => IsEnabled);
            }
        }

        public bool IsReadOnly
        {
            get { return _isReadOnly; }
            set
            {
                if (value == _isReadOnly) return;
                _isReadOnly = value;
                NotifyOfPropertyChange(() => IsReadOnly);
            }
        }

        public void HandleApplyingChangesEvent(KeyEventArgs keyArgs)
        {
            // обработка нажатия enter для TextBox
            if (keyArgs.Key == Key.Return)
            {
                // Focus goes to the next element and then back, so the box is left and re-entered
                // while the user stays in it; the key is marked handled when a move succeeds.
                MoveToUIElement(keyArgs, FocusNavigationDirection.Next);
                MoveToUIElement(keyArgs, FocusNavigationDirection.Previous);
            }
        }

        private void MoveToUIElement(KeyEventArgs e, FocusNavigationDirection direction)
        {
            var request = new TraversalRequest(direction);
            var elementWithFocus = Keyboard.FocusedElement as UIElement;
            // Nothing happens when the focused element is not a UIElement.
            if (elementWithFocus == null) return;
            if (elementWithFocus.MoveFocus(request)) e.Handled = true;
        }

        /// <summary>
        ///     Обратная связь
        /// </summary>
        public virtual void Dispose()
        {
            _onChanged?.Dispose();
        }
    }
}
