/*
 * Modal password prompt shown by CapsItemViewModel.SwitchLocked. Save closes it with true and
 * Cancel with false, and the caller reads Password only after a true result.
 */
using Caliburn.Micro;

namespace ElbeBex.Caps
{
    public sealed class PassDialogViewModel : Screen
    {
        public PassDialogViewModel()
        {
            DisplayName = RS.PassDialogViewModel_PassDialogViewModel_Title;
        }

        public void Save()
        {
            TryClose(true);
        }

        public void Cancel()
        {
            TryClose(false);
        }

        #region Properties

        private string _password;
        public string Password
        {
            get { return _password; }
            set
            {
                if (value == _password) return;
                _password = value;
                 NotifyOfPropertyChange(() => Password);
            }
        }

        #endregion
    }
}
