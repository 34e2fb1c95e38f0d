/*
 * Extension on a Caliburn IWindowManager that opens a modal TextBoxDialogViewModel for a value of
 * type T, hands the edited value back through the ref argument and returns the dialog result.
 */
using System;
using Caliburn.Micro;

namespace ElbeBex.RcuV2
{
    public static class DialogHelper
    {
        public static bool? ShowTextBoxDialog<T>(this IWindowManager wndManager,
                                                 string displayName,
                                                 string caption,
                                                 ref T value,
                                                 Func<T, string> validationCallback,
                                                 string saveButtonText = null,
                                                 string cancelButtonText = null)
        {
            var vm = new TextBoxDialogViewModel<T>(validationCallback)
            {
                DisplayName = displayName,
                Caption = caption,
                Value = value,
            };
            // A null text keeps the resource default that the view model's constructor set.
            vm.CancelButtonText = cancelButtonText ?? vm.CancelButtonText;
            vm.SaveButtonText = saveButtonText ?? vm.SaveButtonText;
            var res = wndManager.ShowDialog(vm);
            // The value is copied back whatever the result, so a cancelled dialog still writes its
            // last Value.
            value = vm.Value;
            return res;
        }
    }
}
