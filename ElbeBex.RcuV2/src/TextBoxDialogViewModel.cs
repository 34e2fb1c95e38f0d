/*
 * Dialog view model for editing one value of type T. The constructor sets the button texts from
 * resources and, when given a callback, adds a validation rule: any non-null string from the
 * callback marks Value invalid and also serves as the message. Each change to Value recomputes
 * CanSave from HasError. Save and Cancel close the dialog with true or false, which
 * ShowTextBoxDialog returns.
 */
using System;
using Caliburn.Micro;

namespace ElbeBex.RcuV2
{
    public class TextBoxDialogViewModel<T> : ValidatingScreen
    {
        private string _caption;
        private string _saveButtonText;
        private string _cancelButtonText;
        private T _value;
        private bool _canSave;

        public TextBoxDialogViewModel(Func<T, string> validationCallback)
        {
            // CanSave starts true, and a Value assignment equal to the current value skips the
            // recompute. A dialog opened with default(T) that fails validation can therefore still
            // be saved.
            _canSave = true;
            SaveButtonText = RS.TextBoxDialogViewModel_SaveBtnText;
            CancelButtonText = RS.TextBoxDialogViewModel_CancelBtnText;
            if (validationCallback != null)
            {
                // The message is the callback's for the current Value.
                AddValidationRule(() => Value).Condition(() => validationCallback(Value) != null)
                    .Message(() => validationCallback(Value));
            }
        }

        public T Value
        {
            get { return _value; }
            set
            {
                // Static Equals handles a null reference T on either side.
                if (Equals(value, _value))
                {
                    return;
                }
                _value = value;
                NotifyOfPropertyChange(() => Value);
                CanSave = !HasError;
            }
        }

        public string Caption
        {
            get { return _caption; }
            set
            {
                if (value == _caption)
                {
                    return;
                }
                _caption = value;
                NotifyOfPropertyChange(() => Caption);
            }
        }

        public string SaveButtonText
        {
            get { return _saveButtonText; }
            set
            {
                if (value == _saveButtonText)
                {
                    return;
                }
                _saveButtonText = value;
                NotifyOfPropertyChange(() => SaveButtonText);
            }
        }

        public string CancelButtonText
        {
            get { return _cancelButtonText; }
            set
            {
                if (value == _cancelButtonText)
                {
                    return;
                }
                _cancelButtonText = value;
                NotifyOfPropertyChange(() => CancelButtonText);
            }
        }

        public bool CanSave
        {
            get { return _canSave; }
            set
            {
                if (value == _canSave)
                {
                    return;
                }
                _canSave = value;
                NotifyOfPropertyChange(() => CanSave);
            }
        }

        public void Save()
        {
           // Caliburn's Can-prefix convention binds CanSave as this action's guard; Save itself
           // does not check it.
           TryClose(true);
        }

        public void Cancel()
        {
            TryClose(false);
        }
    }
}
